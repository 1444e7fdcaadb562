/*
 * Checks how a slave project takes on a tool configuration. The inputs are a configuration XML
 * that carries settings, files, an application CSV and an ESI fragment; a header file ecat_def.h
 * read as a configuration; a configuration with an older SSC version, which triggers the migration
 * chain; and a project exported as a configuration from its .esp file. Each test builds a fresh
 * folder with TestData and ProjectData, writes its inputs, loads them with
 * SscToolConfiguration.Load and passes the single ConfigurationType to ApplyConfiguration.
 */
using System.IO;
using System.Linq;
using ET9300Utilities.ET9300Project;
using ET9300Utilities.ET9300Project.Configuration;
using Xunit;

namespace ET9300Utilities.Tests.ProjectTests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// A minimal main.c entry for the project configuration; its body plays no part in these
        /// tests.
        /// </summary>
        private const string MainC = "<File Name=\"main.c\" Type=\"source\">int main(void){return 0;}</File>";

        [Fact]
        public void AppliesALoadedConfiguration()
        {
            string dir = TestData.NewFolder();
            ProjectData.WriteConfiguration(dir, MainC);
            var project = new SlaveProject(dir);
            string cfgDir = Path.Combine(dir, "config");
            Directory.CreateDirectory(Path.Combine(cfgDir, "files"));
            File.WriteAllText(Path.Combine(cfgDir, "files", "user.c"), "int user;\r\n");
            // The first line gives profile 5001 and the application name CfgApp, the second is the
            // column header, and the third defines object 0x6000.
            File.WriteAllLines(Path.Combine(cfgDir, "app.csv"), new[] { "Device Profile;5001;CfgApp", "Index;SI;DataType;Name;Access;RX/TX;Default", "0x6000;0;UINT16;Status;ro;TX;0x0000" });
            string file = Path.Combine(cfgDir, "MyConfig.xml");
            // The paths in this configuration (Output SourceFolder "out", File Path "files\",
            // ApplicationFile app.csv) are resolved against the folder of this XML file, which is
            // why user.c and app.csv are written under cfgDir.
            File.WriteAllText(file, "<SscToolConfiguration SSCVersion=\"5.13\" VendorID=\"0x9\" VendorName=\"Test Vendor\"><Configurations><Configuration Name=\"Cfg\" Version=\"1.0\" Info=\"Test\">" +
                "<Output SourceFolder=\"out\" ESIFolder=\"esi\"/><Setting CodeDefine=\"FOE_SUPPORTED\" Value=\"0\"><Flags Visible=\"false\"/></Setting>" +
                "<File Name=\"user.c\" Path=\"files\\\" Type=\"source\"><Flags ApplFile=\"true\"/></File><ApplicationFile>app.csv</ApplicationFile>" +
                "<ESI Path=\"/EtherCATInfo/Descriptions/Devices/Device\"><Value><Comment>From config</Comment></Value></ESI>" +
                "</Configuration></Configurations></SscToolConfiguration>");

            ConfigurationType cfg = SscToolConfiguration.Load(file).Configurations.Single();
            // ToString joins the configuration name with the vendor name in angle brackets.
            Assert.Equal("Cfg <Test Vendor>", cfg.ToString());
            Assert.True(project.ApplyConfiguration(cfg, false, true));

            // The FOE_SUPPORTED value "0" comes back formatted as false, and its Visible flag
            // false is applied as well.
            Assert.Equal(false, project.SlaveSettings["FOE_SUPPORTED"].FormattedValue);
            Assert.Equal(Tristate.False, project.SlaveSettings["FOE_SUPPORTED"].Flags.bVisible);
            // The output folder lies under cfgDir, not under the project folder.
            Assert.Equal(Path.Combine(cfgDir, "out"), project.SourceCodeOutputDir);
            // File content is held as lines, with the trailing CRLF split off.
            Assert.Equal(new[] { "int user;" }, (string[])project.SlaveFiles["user.c"].Content);
            Assert.Equal("CfgApp", project.Application.Name);
            string esi = Path.Combine(dir, "dev.xml");
            project.CreateDeviceDescription(esi);
            // The ESI fragment of the configuration is carried into the generated device
            // description.
            Assert.Contains("<Comment>From config</Comment>", File.ReadAllText(esi));
        }

        [Fact]
        public void AppliesAHeaderConfigurationAndMigratesAnOlderOne()
        {
            string dir = TestData.NewFolder();
            string projectFile = ProjectData.WriteConfiguration(dir, MainC, "<Migrations><Migration From=\"5.11\" To=\"5.12\"><InterfaceChanges HwInterface=\"true\" ApplInterface=\"false\"/>first</Migration>" +
                "<Migration From=\"5.12\" To=\"5.13\"><InterfaceChanges HwInterface=\"false\" ApplInterface=\"false\"/>second</Migration></Migrations>");
            // Lowers the project's MinSSCVersion to 5.11 so that a 5.11 configuration is accepted;
            // the project's own SSCVersion stays 5.13.
            File.WriteAllText(projectFile, File.ReadAllText(projectFile).Replace("MinSSCVersion=\"5.13\"", "MinSSCVersion=\"5.11\""));
            var project = new SlaveProject(dir);
            string header = Path.Combine(dir, "ecat_def.h");
            // The SSC version is taken from the comment line, and each #define becomes a setting
            // value, with the quotes around DEVICE_NAME dropped.
            File.WriteAllLines(header, new[] { "/*", "------  SSC version : 5.13", "*/", "#define VENDOR_ID 0x00000042", "#define DEVICE_NAME \"HeaderDevice\"" });

            ConfigurationType cfg = SscToolConfiguration.Load(header).Configurations.Single();
            Assert.True(project.ApplyConfiguration(cfg, false, false));
            Assert.Equal("HeaderDevice", project.SlaveSettings["DEVICE_NAME"].Value);
            // A header configuration lists no slave files.
            Assert.Empty(cfg.GetSlaveFiles());

            // a 5.11 configuration runs both migration steps, each text on its own line
            string file = Path.Combine(dir, "Old.xml");
            File.WriteAllText(file, "<SscToolConfiguration SSCVersion=\"5.11\" VendorID=\"0x9\" VendorName=\"Test Vendor\"><Configurations><Configuration Name=\"Old\" Version=\"1.0\">" +
                "<Setting CodeDefine=\"DEVICE_NAME\" Value=\"OldDevice\"/></Configuration></Configurations></SscToolConfiguration>");
            // The migration steps are written through System.Diagnostics.Trace, so a listener on a
            // StringWriter captures them. It is removed and flushed before the log is read.
            var log = new StringWriter();
            var trace = new System.Diagnostics.TextWriterTraceListener(log);
            System.Diagnostics.Trace.Listeners.Add(trace);
            bool applied = project.ApplyConfiguration(SscToolConfiguration.Load(file).Configurations.Single(), false, false);
            System.Diagnostics.Trace.Listeners.Remove(trace);
            trace.Flush();
            Assert.True(applied);
            // Going from 5.11 to the project's 5.13 runs both steps in order, each header line
            // followed by that step's text.
            Assert.Contains("5.11 -> 5.12" + System.Environment.NewLine + "first" + System.Environment.NewLine + "5.12 -> 5.13", log.ToString());

            // a 5.12 project takes the first step of the chain alone
            File.WriteAllText(projectFile, File.ReadAllText(projectFile).Replace("SSCVersion=\"5.13\"", "SSCVersion=\"5.12\""));
            // The same writer and listener are reused, so the writer is cleared first and only the
            // second run's output is checked.
            log.GetStringBuilder().Clear();
            System.Diagnostics.Trace.Listeners.Add(trace);
            // The project is reopened from its folder after its SSCVersion was set to 5.12, so the
            // 5.11 configuration now needs only the step to 5.12.
            applied = new SlaveProject(dir).ApplyConfiguration(SscToolConfiguration.Load(file).Configurations.Single(), false, false);
            System.Diagnostics.Trace.Listeners.Remove(trace);
            trace.Flush();
            Assert.True(applied);
            Assert.Contains("5.11 -> 5.12", log.ToString());
            Assert.DoesNotContain("5.12 -> 5.13", log.ToString());
        }

        [Fact]
        public void ExportsAProjectAsConfiguration()
        {
            string dir = TestData.NewFolder();
            ProjectData.WriteConfiguration(dir, MainC);
            var project = new SlaveProject(dir);
            string esp = Path.Combine(dir, "Export.esp");
            project.Save(esp);

            string file = Path.Combine(dir, "Export.xml");
            // The constructor reads the saved .esp and Save writes it as configuration XML.
            new SscToolConfiguration(esp).Save(file);
            // Saving into a folder that does not exist must fail; ThrowsAny accepts any
            // IOException subtype.
            Assert.ThrowsAny<IOException>(() => new SscToolConfiguration(esp).Save(Path.Combine(dir, "missing", "Export.xml")));
            SscToolConfiguration loaded = SscToolConfiguration.Load(file);

            ConfigurationType cfg = loaded.Configurations.Single();
            // The name, vendor ID and PRODUCT_CODE come from the project that ProjectData wrote.
            Assert.Equal("TestDevice", cfg.Name);
            Assert.Equal(9u, cfg.VendorID);
            Assert.Equal("0x00000123", cfg.Setting.Single(x => x.CodeDefine == "PRODUCT_CODE").Value);

            // the project file itself is a configuration, also for a project opened from a project file
            ConfigurationType espCfg = SscToolConfiguration.Load(esp).Configurations.Single();
            string other = Path.Combine(dir, "Other.esp");
            // A project with PRODUCT_CODE 0x00000777 is saved as Other.esp and reopened from that
            // file. Applying the configuration loaded from Export.esp must then set the value back
            // to 0x00000123.
            ProjectData.WriteConfiguration(dir, MainC, "", new[] { "PRODUCT_CODE", "uint32", "0x00000777", "SLAVE_INFORMATION" });
            new SlaveProject(dir).Save(other);
            var reopened = new SlaveProject(other);
            Assert.True(reopened.ApplyConfiguration(espCfg, false, false));
            Assert.Equal("0x00000123", reopened.SlaveSettings["PRODUCT_CODE"].Value);
        }
    }
}
