/*
 * Generates the device description of a project with the CiA402 sample application switched on,
 * and checks that every slot's module ident is defined by some module type.
 */
using System.IO;
using System.Linq;
using System.Xml;
using ET9300Utilities.ET9300Project;
using Xunit;

namespace ET9300Utilities.Tests.ProjectTests
{
    public class EsiSchemaTests
    {
        [Fact]
        public void Cia402SampleDescriptionHoldsTheModuleOfEverySlot()
        {
            string dir = TestData.NewFolder();
            ProjectData.WriteConfiguration(dir, "", "", new[] { "CiA402_SAMPLE_APPLICATION", "bool", "1", "APPLICATION" });
            string esi = Path.Combine(dir, "e.xml");
            new SlaveProject(dir).CreateDeviceDescription(esi);

            var doc = new XmlDocument();
            doc.Load(esi);
            // Parses each text as hex after its two-character prefix, so "#x00000042" and "#x42"
            // both give 0x42 and compare equal.
            System.Func<string, uint[]> idents = p => doc.SelectNodes(p).Cast<XmlNode>().Select(x => System.Convert.ToUInt32(x.InnerText.Substring(2), 16)).ToArray();
            Assert.NotEmpty(idents("//Slot/ModuleIdent"));
            Assert.All(idents("//Slot/ModuleIdent"), x => Assert.Contains(x, idents("//Module/Type/@ModuleIdent")));
        }
    }
}
