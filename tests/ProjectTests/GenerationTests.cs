/*
 * Tests source and device description generation. CreateProjectWithApplication writes a project
 * with EEPROM content switched on and parses a CSV application into it. The tests then read the
 * generated main.c, ecat_def.h and eeprom.h, the dictionary built by GetObjectDictionary, and the
 * ESI from CreateDeviceDescription. Further cases cover a modular ESI application, a read-only
 * setting with conditional defaults, and how settings and objects react when the mailbox or the
 * application is switched off.
 */
using System.IO;
using System.Linq;
using System.Xml;
using ET9300Utilities.ApplicationHandler;
using ET9300Utilities.ET9300Project;
using ET9300Utilities.ET9300Project.GenericSettingOption;
using Xunit;

namespace ET9300Utilities.Tests.ProjectTests
{
    public class GenerationTests
    {
        /// <summary>
        /// Covers several preprocessor cases: an #if/#else on FOE_SUPPORTED, an #ifndef block, a
        /// CODE_INSERT region for DEVICE_NAME, a line that closes and reopens a comment, an ||
        /// without a space, and an #elif on a define the project does not have.
        /// </summary>
        private const string MainC = "<File Name=\"main.c\" Type=\"source\">\n#if FOE_SUPPORTED\nint foe = 1;\n#else\nint foe = 0;\n#endif\n#ifndef FOE_SUPPORTED\nint nofoe;\n#endif\n/*CODE_INSERT_START (DEVICE_NAME)*/\nold\n/*CODE_INSERT_END*/\n" +
            "end */ int cmt; /* more */\n#if AOE_SUPPORTED ||FOE_SUPPORTED\nint either;\n#endif\n#if AOE_SUPPORTED\nint aoe;\n#elif UNKNOWN_DEFINE\nint unknown;\n#endif\n</File>";

        private static SlaveProject CreateProjectWithApplication(string dir)
        {
            ProjectData.WriteConfiguration(dir, MainC, "", new[] { "CREATE_EEPROM_CONTENT", "bool", "1", "EEPROM" });
            var project = new SlaveProject(dir);
            string csv = Path.Combine(dir, "MyApp.csv");
            // The row "0x7000;;;Outputs" opens a record whose subindex rows 1 and 2 follow with an
            // empty index column; 0x6000 is a single UINT32 TX object.
            File.WriteAllLines(csv, new[] { "Device Profile;5001;MyApp", "Index;SI;DataType;Name;Access;RX/TX;Default",
                "0x6000;0;UINT32;Status;ro;TX;0x0000", "0x7000;;;Outputs", ";1;UINT8;Level;rw;RX;0x00", ";2;UINT8;Mode;rw;RX;0x00" });
            project.Application = project.ParseApplicationFile(csv);
            return project;
        }

        [Fact]
        public void ImportedApplicationAddsFilesSettingsAndObjects()
        {
            string dir = TestData.NewFolder();
            SlaveProject project = CreateProjectWithApplication(dir);

            // The import adds three files named after the application name from the first CSV
            // line.
            Assert.Equal(new[] { "MyApp.c", "MyApp.h", "MyAppObjects.h" }, project.SlaveFiles.Cast<SlaveFile>().Select(x => x.Name).Where(x => x.StartsWith("MyApp")).ToArray());
            Assert.Equal("#include \"MyApp.h\"", project.SlaveSettings["APPLICATION_FILE"].Value);
            // The only TX object is UINT32, so the process data input is 4 bytes.
            Assert.Equal((ushort)4, project.SlaveSettings["MAX_PD_INPUT_SIZE"].FormattedValue);
            // Below 0x6000 the import created one RxPDO mapping, one TxPDO mapping and the two SM
            // assignment objects.
            Assert.Equal(new ushort[] { 0x1600, 0x1A00, 0x1C12, 0x1C13 }, project.Application.ObjectDictionary.Select(x => x.Index).Where(x => x < 0x6000).ToArray());

            ObjectInfoCollection od = project.GetObjectDictionary();
            // Default data is hex text in swapped byte order. Profile 5001 is 0x00001389, which is
            // written as 89 13 00 00; vendor ID 9 gives 09000000.
            Assert.Equal("89130000", od[(ushort)0x1000].Entries[0].DefaultData);
            Assert.Equal("09000000", od[(ushort)0x1018].Entries[1].DefaultData);
            Assert.True(od.Contains((ushort)0x7000));

            // leading zeros of swapped values stay (4 ms cycle time, profile 0x100)
            project.SlaveSettings["MIN_PD_CYCLE_TIME"].Value = "0x3D0900";
            project.SlaveSettings["DEVICE_PROFILE_TYPE"].Value = "0x00000100";
            od = project.GetObjectDictionary();
            // 0x3D0900 is padded to four bytes (00 3D 09 00) and reversed to 00093D00; 0x00000100
            // becomes 00010000 in the same way, keeping its zeros.
            Assert.Equal("00093D00", od[(ushort)0x1C32].Entries[5].DefaultData);
            Assert.Equal("00010000", od[(ushort)0x1000].Entries[0].DefaultData);

            // without a mailbox the SM assignment objects move to 0x1C10/0x1C11, the application keeps its own
            project.SlaveSettings["MAILBOX_SUPPORTED"].Value = "0";
            // The dictionary is built twice with the mailbox off, and the asserts check the second
            // result, so a rebuild must give the same moved layout.
            project.GetObjectDictionary();
            od = project.GetObjectDictionary();
            Assert.Equal("SyncManager 2 assignment", od[(ushort)0x1C10].Name);
            Assert.False(od.Contains((ushort)0x1C12));
            string esp = Path.Combine(dir, "NoMailbox.esp");
            project.Save(esp);
            // The move happens only in the built dictionary; the saved application still holds
            // 0x1C12.
            Assert.True(new SlaveProject(esp).Application.ObjectDictionary.Contains((ushort)0x1C12));
            project.SlaveSettings["MAILBOX_SUPPORTED"].Value = "1";
            // With the mailbox back on, 0x1C12 returns with two entries.
            Assert.Equal(2, project.GetObjectDictionary()[(ushort)0x1C12].Entries.Count);

            // removing the application resets its settings
            project.Application = null;
            // Setting Application to null clears APPLICATION_FILE and makes TEST_APPLICATION
            // editable again.
            Assert.Equal("", project.SlaveSettings["APPLICATION_FILE"].Value);
            Assert.Equal(Tristate.False, project.SlaveSettings["TEST_APPLICATION"].Flags.bReadOnly);
        }

        [Fact]
        public void ModularApplicationSourcesDeclareTheModuleTypes()
        {
            string dir = TestData.NewFolder();
            ProjectData.WriteConfiguration(dir, MainC);
            var project = new SlaveProject(dir);
            string esi = Path.Combine(dir, "Pump.xml");
            File.WriteAllText(esi, "<EtherCATInfo><Descriptions><Devices><Device><Type ProductCode=\"#x1\" RevisionNo=\"#x1\">Pump</Type><Name>Pump</Name><Profile><ProfileNo>5001</ProfileNo><Dictionary><Objects>" +
                "<Object><Index>#x6000</Index><Name>In</Name><Type>UINT</Type><BitSize>16</BitSize><Flags><Access>ro</Access><PdoMapping>T</PdoMapping></Flags></Object></Objects></Dictionary></Profile>" +
                "<Slots><Slot><Name>Slot</Name><ModuleIdent>#x42</ModuleIdent></Slot></Slots></Device></Devices><Modules><Module><Type ModuleIdent=\"#x42\">M</Type><Name>Mod42</Name><Profile><Dictionary><Objects>" +
                "<Object><Index>#x7000</Index><Name>Out</Name><Type>UINT</Type><BitSize>16</BitSize><Flags><Access>rw</Access><PdoMapping>R</PdoMapping></Flags></Object></Objects></Dictionary></Profile></Module></Modules></Descriptions></EtherCATInfo>");
            // An ESI file used as the application: device Pump has one slot for module ident #x42,
            // and module Mod42 defines object 0x7000.
            project.Application = project.ParseApplicationFile(esi);
            string src = Path.Combine(dir, "src");
            project.CreateNewSourceFiles(src);

            // the module header has its own guard and is included where PROTO is defined
            string module = File.ReadAllText(Path.Combine(src, "Mod42Objects.h"));
            // The module header's guard differs from the device header's guard, so both headers
            // can be included in one unit.
            Assert.Contains("#ifndef _PUMP_M42_OBJECTS_H_", module);
            Assert.DoesNotContain("_PUMP_OBJECTS_H_", module);
            string c = File.ReadAllText(Path.Combine(src, "Pump.c"));
            // Pump.c defines PROTO only around the module header's include.
            Assert.Matches("#define PROTO\\s+#include \"Mod42Objects.h\"\\s+#undef PROTO", c);
        }

        [Fact]
        public void ReadOnlySettingKeepsItsConditionalDefaults()
        {
            string dir = TestData.NewFolder();
            // The XML escape in the value is undone, so the setting reads "Vendor & Co".
            string file = ProjectData.WriteConfiguration(dir, MainC, "", new[] { "VENDOR_NAME", "string(32)", "Vendor &amp; Co", "SLAVE_INFORMATION" });
            // Adds a read-only EXTRA_SIZE whose default depends on COE_SUPPORTED or EOE_SUPPORTED.
            // It also switches on ADDITIONAL_INFO_ADD_CODE_CONFIG_TO_ESI, for the SSC/Settings
            // block read at the end.
            File.WriteAllText(file, File.ReadAllText(file).Replace("</Settings>", "<Setting CodeDefine=\"EXTRA_SIZE\" ValueType=\"uint16\" FileArea=\"MAILBOX\"><DefaultValues>" +
                "<Value Expression=\"COE_SUPPORTED\" Value=\"0x0005\"/><Value Expression=\"EOE_SUPPORTED\" Value=\"0x0006\"/></DefaultValues><Flags ReadOnly=\"true\"/>extra</Setting>" +
                "<Setting CodeDefine=\"ADDITIONAL_INFO_ADD_CODE_CONFIG_TO_ESI\" ValueType=\"bool\" Value=\"1\"/></Settings>"));
            var project = new SlaveProject(dir);
            string src = Path.Combine(dir, "src");
            project.CreateNewSourceFiles(src);
            // ecat_def.h gets 0x0005, the value of the COE_SUPPORTED condition.
            Assert.Matches(@"#define EXTRA_SIZE\s+0x0005", File.ReadAllText(Path.Combine(src, "ecat_def.h")));

            // the conditional defaults are kept as conditions
            string esp = Path.Combine(dir, "Extra.esp");
            project.Save(esp);
            var doc = new XmlDocument();
            // The saved .esp is gzip-compressed XML, so it is read through GZipStream.
            using (var gz = new System.IO.Compression.GZipStream(File.OpenRead(esp), System.IO.Compression.CompressionMode.Decompress))
                doc.Load(gz);
            XmlNode defaults = doc.SelectSingleNode("//Setting[@CodeDefine='EXTRA_SIZE']/DefaultValues");
            // Saving keeps both conditional Value elements and writes no single default attribute
            // in their place.
            Assert.Null(defaults.Attributes["default"]);
            Assert.Equal(2, defaults.SelectNodes("Value").Count);

            // a value with an ampersand reaches the device description
            string esi = Path.Combine(dir, "esi.xml");
            project.CreateDeviceDescription(esi);
            doc.Load(esi);
            // The ESI escapes the ampersand again, so the parsed attribute gives back the original
            // text.
            Assert.Equal("Vendor & Co", doc.SelectSingleNode("//SSC/Settings/Setting[@Name='VENDOR_NAME']/@Value").Value);
        }

        [Fact]
        public void GeneratesSourceFilesAndDeviceDescription()
        {
            string dir = TestData.NewFolder();
            SlaveProject project = CreateProjectWithApplication(dir);
            string src = Path.Combine(dir, "src");

            project.CreateNewSourceFiles(src);

            string main = File.ReadAllText(Path.Combine(src, "main.c"));
            // FOE_SUPPORTED is on in this project, so the #if branch stays and the #else branch is
            // removed.
            Assert.Contains("int foe = 1;", main);
            Assert.DoesNotContain("foe = 0", main);
            // The #ifndef block stays as written; line endings are normalised so the compare holds
            // for CRLF output.
            Assert.Contains("#ifndef FOE_SUPPORTED\nint nofoe;\n#endif", main.Replace("\r\n", "\n"));
            Assert.Contains("MyApp", main);
            // a comment that ends and opens on one line, an or without space, an unknown #elif that leaves the project's file as it is
            Assert.Contains("end */ int cmt; /* more */", main);
            // The condition written with || and no space is evaluated and its directive removed,
            // while the guarded line stays.
            Assert.Contains("int either;", main);
            Assert.DoesNotContain("||FOE", main);
            // Generation does not change the project's own copy of main.c.
            Assert.Contains("#elif UNKNOWN_DEFINE", (string[])project.SlaveFiles["main.c"].Content);
            // Generating a second time into the same folder must give the same main.c.
            project.CreateNewSourceFiles(src);
            Assert.Equal(main, File.ReadAllText(Path.Combine(src, "main.c")));
            string ecatDef = File.ReadAllText(Path.Combine(src, "ecat_def.h"));
            Assert.Contains("#define SSC_VERSION_MINOR 13", ecatDef);
            // Vendor ID 9 is padded to eight hex digits and aligned to a column.
            Assert.Contains("#define VENDOR_ID                                 0x00000009", ecatDef);
            // an area without settings leaves its marker in a comment
            Assert.DoesNotMatch(@"(?m)^\[\w+\]\s*$", ecatDef);
            // A bare line holding only a bracketed area name must not remain.
            Assert.Contains("/* [COMPILER] */", ecatDef);
            // eeprom.h is written because CREATE_EEPROM_CONTENT is 1.
            Assert.Contains("0x80, 0x03, 0x00, 0x6E", File.ReadAllText(Path.Combine(src, "eeprom.h")));
            Assert.True(File.Exists(Path.Combine(src, "MyAppObjects.h")));

            string esi = Path.Combine(dir, "esi.xml");
            project.CreateDeviceDescription(esi);
            var doc = new XmlDocument();
            doc.Load(esi);
            XmlNode device = doc.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device");
            Assert.Equal("#x00000009", doc.SelectSingleNode("/EtherCATInfo/Vendor/Id").InnerText);
            Assert.Equal("#x00000123", device.SelectSingleNode("Type/@ProductCode").Value);
            // Sync managers come in the order mailbox out, mailbox in, outputs, inputs.
            Assert.Equal(new[] { "MBoxOut", "MBoxIn", "Outputs", "Inputs" }, device.SelectNodes("Sm").Cast<XmlNode>().Select(x => x.InnerText).ToArray());
            // The two RX entries are subindexes 1 and 2 of 0x7000.
            Assert.Equal(new[] { "#x7000", "#x7000" }, device.SelectNodes("RxPdo/Entry/Index").Cast<XmlNode>().Select(x => x.InnerText).ToArray());
            Assert.Equal("true", device.SelectSingleNode("Mailbox/CoE/@CompleteAccess").Value);
            Assert.NotNull(device.SelectSingleNode("Mailbox/FoE"));
            Assert.NotNull(device.SelectSingleNode("Profile/Dictionary/Objects/Object[Index='#x6000']"));
            // The EEPROM size is written as 2048 bytes.
            Assert.Equal("2048", device.SelectSingleNode("Eeprom/ByteSize").InnerText);
        }
    }
}
