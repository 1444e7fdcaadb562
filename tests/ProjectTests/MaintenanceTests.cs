/*
 * Covers project maintenance: applying a patch from the configuration, evaluating setting
 * conflicts, migrating an older project, and reading a file's change log header. It also covers
 * the ESI utilities (reading settings back, combining files, updating a device from an
 * application, writing an offline dictionary), user ESI fragments and modules, and saving
 * UpdateInfo and Options. Each test starts from a fresh folder and a ProjectData configuration
 * built around MainC, whose header carries a version, a group summary and a change log.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using ET9300Utilities.ET9300Project;
using ET9300Utilities.ET9300Project.ESI;
using Xunit;

namespace ET9300Utilities.Tests.ProjectTests
{
    public class MaintenanceTests
    {
        private const string MainC = "<File Name=\"main.c\" Type=\"source\">/**\n\\addtogroup Main Main program\n\\version 5.13\n&lt;br&gt;Changes to version V5.12:&lt;br&gt;\nV5.13 MAIN1: first change\ncontinued\nV5.12 MAIN2: older change\n*/\nint main(void){return 0;}</File>";

        [Fact]
        public void AppliesThePatchAndEvaluatesConflicts()
        {
            string dir = TestData.NewFolder();
            // the second hunk starts beyond the original length, after the lines the first one adds
            string patch = "<File Name=\"fix.patch\" Type=\"patch\">--- main.c\n+++ main.c\n@@ -8,2 +8,4 @@\n */\n+/*a*/\n+/*b*/\n int main(void){return 0;}\n@@ -9,1 +11,2 @@\n int main(void){return 0;}\n+/*patched*/</File>";
            // Each conflict joins its Define with its LinkedExpression, giving FOE_SUPPORTED &&
            // !MAILBOX_SUPPORTED as an error and EOE_SUPPORTED||AOE_SUPPORTED as info.
            string conflicts = "<SettingConflicts><SettingConflict Define=\"FOE_SUPPORTED\" LinkedExpression=\"&amp;&amp; !MAILBOX_SUPPORTED\" Type=\"error\">FoE needs a mailbox</SettingConflict>" +
                "<SettingConflict Define=\"EOE_SUPPORTED\" LinkedExpression=\"||AOE_SUPPORTED\" Type=\"info\">EoE or AoE</SettingConflict></SettingConflicts>";
            ProjectData.WriteConfiguration(dir, MainC + patch, conflicts);
            var project = new SlaveProject(dir);

            string src = Path.Combine(dir, "src");
            project.CreateNewSourceFiles(src);
            string[] main = File.ReadAllLines(Path.Combine(src, "main.c"));
            // Empty lines are skipped, so a trailing newline does not hide the last patched line.
            Assert.Equal("/*patched*/", main.Last(x => x.Length > 0));
            // The patched file's \version line gets a ".1" suffix, and the line count stays the
            // same.
            Assert.Contains("\\version 5.13.1", main);
            Assert.Equal(new[] { "/*a*/", "/*b*/" }, main.Skip(8).Take(2).ToArray());

            // a failed patch logs the reason
            string badDir = TestData.NewFolder();
            ProjectData.WriteConfiguration(badDir, MainC + patch.Replace(" */", " wrong"));
            var listener = new StringWriter();
            var trace = new System.Diagnostics.TextWriterTraceListener(listener);
            System.Diagnostics.Trace.Listeners.Add(trace);
            // Any exception from generation is ignored here, because only the traced message is
            // checked.
            try { new SlaveProject(badDir).CreateNewSourceFiles(Path.Combine(badDir, "src")); } catch (Exception) { }
            System.Diagnostics.Trace.Listeners.Remove(trace);
            trace.Flush();
            Assert.Contains("Failed to patch file \"main.c\": The expected equal line '*/'", listener.ToString());

            SettingsConflict conflict = project.Conflicts[0];
            // The mailbox is on at first, so FOE_SUPPORTED && !MAILBOX_SUPPORTED is false; Active
            // follows the setting change without another call.
            Assert.False(conflict.Active);
            project.SlaveSettings["MAILBOX_SUPPORTED"].Value = "0";
            Assert.True(conflict.Active);
            Assert.Equal(ConflictType.Error, conflict.InfoType);

            // a define right after an or is linked too
            Assert.False(project.Conflicts[1].Active);
            // EOE and AOE start off, so setting AOE alone makes the or true.
            project.SlaveSettings["AOE_SUPPORTED"].Value = "1";
            Assert.True(project.Conflicts[1].Active);
        }

        [Fact]
        public void MigratesAnOlderProject()
        {
            string oldDir = TestData.NewFolder();
            string file = ProjectData.WriteConfiguration(oldDir, MainC, "", new[] { "DEVICE_NAME", "string(32)", "OldDevice", "SLAVE_INFORMATION" });
            // Both SSCVersion and MinSSCVersion become 5.12, which makes this an older project.
            File.WriteAllText(file, File.ReadAllText(file).Replace("SSCVersion=\"5.13\"", "SSCVersion=\"5.12\"").Replace("MinSSCVersion=\"5.13\"", "MinSSCVersion=\"5.12\""));
            var oldProject = new SlaveProject(oldDir);

            string newDir = TestData.NewFolder();
            // Step 5.12→5.13 marks a hardware interface change, adds NEW_FEATURE and deletes
            // EOE_SUPPORTED; step 5.8→5.9 does not cover the old project's version.
            ProjectData.WriteConfiguration(newDir, MainC, "<Migrations><Migration From=\"5.12\" To=\"5.13\"><InterfaceChanges HwInterface=\"true\" ApplInterface=\"false\"/>" +
                "<Settings><Setting CodeDefine=\"NEW_FEATURE\" Type=\"new\" ValueType=\"bool\" Value=\"1\"/><Setting CodeDefine=\"EOE_SUPPORTED\" Type=\"delete\"/></Settings>migrate</Migration>" +
                "<Migration From=\"5.8\" To=\"5.9\"><InterfaceChanges HwInterface=\"false\" ApplInterface=\"false\"/>older</Migration></Migrations>");
            var newProject = new SlaveProject(newDir);
            // The target of the migration is the new project's version.
            Assert.Equal("5.13", newProject.SettingsMigration.TargetVersion);

            // AdaptProject carries the old project's settings into the new project through the
            // migration steps.
            MigrationResult result = newProject.AdaptProject(oldProject);

            // ResultText is shown as the failure message.
            Assert.True(result.succeed, result.ResultText);
            // Set by HwInterface="true" on the 5.12→5.13 step.
            Assert.True(result.HwInterfaceChanged);
            Assert.Equal("OldDevice", newProject.SlaveSettings["DEVICE_NAME"].Value);
        }

        [Fact]
        public void ReadsTheChangeLogOfAFile()
        {
            string dir = TestData.NewFolder();
            // one.c adds a second file whose header has a single V5.12 entry.
            ProjectData.WriteConfiguration(dir, MainC + "<File Name=\"one.c\" Type=\"source\">/**\n\\version 5.13\nV5.12 ONE: only change\n*/\nint one;</File>");
            var project = new SlaveProject(dir);
            // The description is the text after the "V5.12 ONE:" marker, trimmed.
            Assert.Equal("only change", project.SlaveFiles["one.c"].HistoryLog.Single().Description.Trim());
            SlaveFile file = project.SlaveFiles["main.c"];

            // Version comes from the \version line and Summary from the \addtogroup text.
            Assert.Equal("5.13", file.Version);
            Assert.Equal("Main Main program", file.Summary);
            var logs = file.HistoryLog.ToList();
            // Sorting ascending by file version puts V5.12 (MAIN2) before V5.13 (MAIN1).
            logs.Sort(new SlaveFileChangeLogComparer("FileVersion", SortOrder.ascending));
            Assert.Equal(new[] { "MAIN2", "MAIN1" }, logs.Select(x => x.CodeMarkup).ToArray());
            // The "continued" line is appended to the MAIN1 description after " ; ".
            Assert.Equal("first change ; continued", logs[1].Description.Trim());

            // a copy has its own change log, and a file of the same name replaces the held one only when asked
            SlaveFile copy = file.Copy();
            // Disposing the copy leaves the original's two entries, and each still points to the
            // original file.
            copy.Dispose();
            Assert.Equal(2, file.HistoryLog.Count);
            Assert.All(file.HistoryLog, x => Assert.Same(file, x.File));
            project.SlaveFiles.Add(file.Copy(), false);
            Assert.Same(file, project.SlaveFiles["main.c"]);
            project.SlaveFiles.Add(copy, true);
            Assert.Same(copy, project.SlaveFiles["main.c"]);
        }

        [Fact]
        public void EsiUtilitiesReadAndCombineDeviceDescriptions()
        {
            string dir = TestData.NewFolder();
            ProjectData.WriteConfiguration(dir, MainC);
            var project = new SlaveProject(dir);
            string esi = Path.Combine(dir, "dev.xml");
            project.CreateDeviceDescription(esi);

            // ParseESI reads settings back from a generated description: the mailbox addresses and
            // the product code.
            SlaveSetting[] settings = SlaveSetting.ParseESI(esi);
            Assert.Equal("0x1000", settings.Single(x => x.Name == "DEF_MBX_WRITE_ADDRESS").Value);
            Assert.Equal("0x1080", settings.Single(x => x.Name == "DEF_MBX_READ_ADDRESS").Value);
            Assert.Equal("0x00000123", settings.Single(x => x.Name == "PRODUCT_CODE").Value);

            // another project that takes these settings describes the same device
            string otherDir = TestData.NewFolder();
            // The other project starts with different values for PREOPTIMEOUT,
            // DEF_MBX_WRITE_ADDRESS (0x1800) and ESC_EEPROM_SIZE (0x100).
            ProjectData.WriteConfiguration(otherDir, MainC, "", new[] { "PREOPTIMEOUT", "hex(4)", "0x1", "SLAVE_INFORMATION" }, new[] { "DEF_MBX_WRITE_ADDRESS", "uint16", "0x1800", "MAILBOX" }, new[] { "ESC_EEPROM_SIZE", "hex(8)", "0x100", "EEPROM" });
            var other = new SlaveProject(otherDir);
            // Only settings the other project also has are copied.
            foreach (SlaveSetting setting in settings.Where(x => other.SlaveSettings.Contains(x.Name)))
                other.SlaveSettings[setting.Name].Value = setting.Value;
            string otherEsi = Path.Combine(otherDir, "dev.xml");
            other.CreateDeviceDescription(otherEsi);
            var first = new XmlDocument();
            first.Load(esi);
            var doc = new XmlDocument();
            doc.Load(otherEsi);
            // XPath indices start at 1, so Sm[1] and Sm[2] are the first two sync managers;
            // timeouts, their addresses and sizes, and the EEPROM size must match the first
            // description.
            foreach (string path in new[] { "//Timeout/PreopTimeout", "//Timeout/SafeopOpTimeout", "//Sm[1]/@StartAddress", "//Sm[1]/@DefaultSize", "//Sm[2]/@StartAddress", "//Eeprom/ByteSize" })
                Assert.Equal(first.SelectSingleNode(path).InnerText, doc.SelectSingleNode(path).InnerText);
            other.CreateNewSourceFiles(Path.Combine(otherDir, "src"));
            // \b keeps 0x1000 from matching as the start of a longer hex number; the copied value
            // replaced 0x1800.
            Assert.Matches(@"#define DEF_MBX_WRITE_ADDRESS\s+0x1000\b", File.ReadAllText(Path.Combine(otherDir, "src", "ecat_def.h")));

            string second = Path.Combine(dir, "dev2.xml");
            File.Copy(esi, second);
            string combined = Path.Combine(dir, "all.xml");
            // Combining a description with its copy gives one file holding both devices.
            EsiGenerator.CombineEsiFiles(new[] { esi, second }, combined);
            doc.Load(combined);
            Assert.Equal(2, doc.SelectNodes("/EtherCATInfo/Descriptions/Devices/Device").Count);

            // the device of an ESI file takes the objects and PDOs of an application
            string csv = Path.Combine(dir, "MyApp.csv");
            File.WriteAllLines(csv, new[] { "Device Profile;5001;MyApp", "Index;SI;DataType;Name;Access;RX/TX;Default", "0x6000;0;UINT32;Status;ro;TX;0x0000" });
            var app = new ET9300Utilities.ApplicationHandler.SlaveApplication(new ListLogger(), csv);
            // PDO mapping objects are created first, so the update has a TxPDO to write.
            app.AutoCreatePdoMappingObjects(null, false);
            doc.Load(esi);
            // An element the generator did not write is added before the update.
            doc.SelectSingleNode("//Device").AppendChild(doc.CreateElement("VendorSpecific"));
            doc.Save(esi);
            // After the update, the device has a TxPdo entry for #x6000 and the Status object in
            // its dictionary.
            EsiGenerator.UpdateEsiFile(esi, 1, app);
            doc.Load(esi);
            Assert.Equal("#x6000", doc.SelectSingleNode("//Device/TxPdo/Entry/Index").InnerText);
            Assert.Equal("Status", doc.SelectSingleNode("//Device/Profile/Dictionary/Objects/Object[Index='#x6000']/Name").InnerText);

            string od = Path.Combine(dir, "od.xml");
            // The offline dictionary written from the built dictionary can be read back as an
            // application that holds 0x1018.
            EsiGenerator.CreateOfflineDictionary(od, project.GetObjectDictionary(), false);
            Assert.True(new ET9300Utilities.ApplicationHandler.SlaveApplication(new ListLogger(), od).ObjectDictionary.Contains((ushort)0x1018));
        }

        [Fact]
        public void EsiFragmentsAndModulesReachTheDeviceDescription()
        {
            string dir = TestData.NewFolder();
            const string device = "/EtherCATInfo/Descriptions/Devices/Device";
            // These user-specific fragments work as follows: AttributeNode attributes are set on
            // the node at Path, [Key:NAME] is replaced by that setting's value, and Value children
            // are added under the node.
            ProjectData.WriteConfiguration(dir, MainC, "<ESI Path=\"" + device + "\" Userspecific=\"true\"><Value><AttributeNode GeeHw=\"[Key:DEVICE_HW_VERSION]-[Key:DEVICE_SW_VERSION]\" GeeSecond=\"second\" GeeThird=\"third\"/></Value></ESI>" +
                "<ESI Path=\"" + device + "/Info\" Userspecific=\"true\"><Value><Electrical><EBusCurrent>120</EBusCurrent></Electrical></Value></ESI>" +
                "<ESI Path=\"/EtherCATInfo/Vendor\" Userspecific=\"true\"><Value><URL>http://vendor.example</URL></Value></ESI>" +
                "<ESI Path=\"" + device + "/Mailbox/CoE\" Userspecific=\"true\"><Value><AttributeNode GeeFlag=\"1\"/></Value></ESI>" +
                "<ESI Path=\"" + device.Substring(1) + "/Profile/Dictionary/DataTypes\" Userspecific=\"true\"><Value><DataType><Name>DT1018</Name><BitSize>144</BitSize></DataType></Value></ESI>" +
                "<ESI Path=\"" + device.Substring(1) + "/Profile/Dictionary/Objects\" Userspecific=\"true\"><Value><Object><Index>#x1018</Index><Name>User identity</Name><Type>DT1018</Type><BitSize>144</BitSize></Object></Value></ESI>" +
                "<ESI Path=\"/EtherCATInfo/Vendor\" Userspecific=\"true\"><!--no values--></ESI>",
                new[] { "DEVICE_HW_VERSION", "string(8)", "2.1", "SLAVE_INFORMATION" }, new[] { "DEVICE_SW_VERSION", "string(8)", "3.4", "SLAVE_INFORMATION" });
            string esi = Path.Combine(dir, "dev.xml");
            var project = new SlaveProject(dir);
            // Saving after generation must also succeed with these fragments in the project.
            project.CreateDeviceDescription(esi);
            project.Save(Path.Combine(dir, "Fragments.esp"));

            var doc = new XmlDocument();
            doc.Load(esi);
            XmlNode dev = doc.SelectSingleNode(device);
            // [Key:DEVICE_HW_VERSION]-[Key:DEVICE_SW_VERSION] becomes "2.1-3.4". The ?. makes a
            // missing node fail the assert as null rather than throw.
            Assert.Equal(new[] { "2.1-3.4", "second", "third" }, new[] { "GeeHw", "GeeSecond", "GeeThird" }.Select(x => dev.Attributes[x]?.Value).ToArray());
            Assert.Equal("120", dev.SelectSingleNode("Info/Electrical/EBusCurrent")?.InnerText);
            // The last Vendor fragment holds only a comment and leaves the URL from the earlier
            // one in place.
            Assert.Equal("http://vendor.example", doc.SelectSingleNode("/EtherCATInfo/Vendor/URL")?.InnerText);
            Assert.Equal("1", dev.SelectSingleNode("Mailbox/CoE/@GeeFlag")?.Value);
            // a user data type or object (on a relative path) replaces the generated one of the same name or index
            Assert.Single(dev.SelectNodes("Profile/Dictionary/DataTypes/DataType[Name='DT1018']").Cast<XmlNode>());
            Assert.Equal(new[] { "User identity" }, dev.SelectNodes("Profile/Dictionary/Objects/Object[Index='#x1018']/Name").Cast<XmlNode>().Select(x => x.InnerText).ToArray());

            // an application with a module adds the Modules the ESI lacks
            string app = Path.Combine(dir, "Pump.xml");
            File.WriteAllText(app, "<EtherCATInfo><Descriptions><Devices><Device><Type ProductCode=\"#x1\" RevisionNo=\"#x1\">Pump</Type><Name>Pump</Name><Profile><Dictionary/></Profile>" +
                "<Slots><Slot><Name>Slot</Name><ModuleIdent>#x42</ModuleIdent></Slot></Slots></Device></Devices><Modules><Module><Type ModuleIdent=\"#x42\">M</Type><Name>Mod42</Name><Profile><Dictionary><Objects>" +
                "<Object><Index>#x7000</Index><Name>Out</Name><Type>UINT</Type><BitSize>16</BitSize><Flags><Access>rw</Access><PdoMapping>R</PdoMapping></Flags></Object></Objects></Dictionary></Profile></Module></Modules></Descriptions></EtherCATInfo>");
            // The application's slot refers to module #x42, which the generated description does
            // not yet have.
            EsiGenerator.UpdateEsiFile(esi, 1, new ET9300Utilities.ApplicationHandler.SlaveApplication(new ListLogger(), app));
            doc.Load(esi);
            // The module ident is written with eight hex digits.
            Assert.Equal("#x00000042", doc.SelectSingleNode("/EtherCATInfo/Descriptions/Modules/Module/Type/@ModuleIdent")?.Value);
        }

        [Fact]
        public void UpdateInfoAndOptionsAreSavedAndRead()
        {
            string dir = TestData.NewFolder();
            string file = Path.Combine(dir, "update.xml");
            // PatchHash is computed from the Patch text.
            var info = new UpdateInfo() { LatestSscVersion = new Version(5, 13), Patch = "--- a.c" };
            info.Save(file);
            UpdateInfo loaded = UpdateInfo.Load(file);
            Assert.Equal(new Version(5, 13), loaded.LatestSscVersion);
            // A save and load round trip keeps the hash, while a different patch text gives a
            // different hash.
            Assert.Equal(info.PatchHash, loaded.PatchHash);
            Assert.NotEqual(info.PatchHash, new UpdateInfo() { Patch = "--- b.c" }.PatchHash);

            string optionFile = Path.Combine(dir, "Options.xml");
            // TryLoadOptions gives .xlsx as the application file format.
            Assert.Equal(".xlsx", Options.TryLoadOptions().ApplicationFileFormat);
            var options = new Options(optionFile) { AddDeleteComment = true };
            DependentSettingChange seen = DependentSettingChange.ApplyAll;
            // OptionChanged fires when the property is set, and the handler reads the new value at
            // that moment.
            options.OptionChanged += x => seen = options.DependentSettingChangeBehaviour;
            options.DependentSettingChangeBehaviour = DependentSettingChange.ApplyReadOnly;
            Assert.Equal(DependentSettingChange.ApplyReadOnly, seen);
            // WriteOptionFile writes to optionFile, and a new Options on that path reads both
            // values back.
            options.WriteOptionFile();
            var read = new Options(optionFile);
            Assert.True(read.AddDeleteComment);
            Assert.Equal(DependentSettingChange.ApplyReadOnly, read.DependentSettingChangeBehaviour);
        }
    }
}
