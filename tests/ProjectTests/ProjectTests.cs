/*
 * Runs one round trip: writes the default configuration with a single main.c into a fresh folder
 * and opens it as a SlaveProject. It checks the version, a string setting, a typed setting and the
 * file list, then renames DEVICE_NAME, saves to Test.esp and reopens. It compares the rename and
 * main.c content, and checks that CopyTo keeps the rename.
 */
using System.IO;
using System.Linq;
using ET9300Utilities.ET9300Project;
using Xunit;

namespace ET9300Utilities.Tests.ProjectTests
{
    public class ProjectTests
    {
        /// <summary>
        /// The file body branches on COE_SUPPORTED, which the settings table sets to "1".
        /// </summary>
        private const string MainC = "<File Name=\"main.c\" Type=\"source\">\n#if COE_SUPPORTED\nint coe = 1;\n#else\nint coe = 0;\n#endif\nint main(void){return 0;}\n</File>";

        [Fact]
        public void OpensAConfigurationAndSavesAndReopensTheProject()
        {
            string dir = TestData.NewFolder();
            ProjectData.WriteConfiguration(dir, MainC);

            var project = new SlaveProject(dir);

            Assert.Equal("5.13", project.Version);
            Assert.Equal("TestDevice", project.SlaveSettings["DEVICE_NAME"].Value);
            // The table gives DEF_MBX_SIZE as uint16 text "0x0080", expected back as the ushort
            // 128.
            Assert.Equal((ushort)0x80, project.SlaveSettings["DEF_MBX_SIZE"].FormattedValue);
            Assert.True(project.SlaveFiles.Contains("main.c"));

            string esp = Path.Combine(dir, "Test.esp");
            // The rename happens before Save, so the reopened project shows whether the edit was
            // persisted.
            project.SlaveSettings["DEVICE_NAME"].Value = "Renamed";
            project.Save(esp);
            var reopened = new SlaveProject(esp);
            Assert.Equal("Renamed", reopened.SlaveSettings["DEVICE_NAME"].Value);
            Assert.Equal(project.SlaveFiles["main.c"].Content, reopened.SlaveFiles["main.c"].Content);
            Assert.Equal("Renamed", project.CopyTo().SlaveSettings["DEVICE_NAME"].Value);
        }
    }
}
