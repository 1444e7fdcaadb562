/*
 * Checks that an imported application survives its own outputs: the application XML element, the
 * offline dictionary in both forms, a copy, and a profile file written with CreateProfileElement
 * all read back as equal objects. Import builds the shared input, a workbook whose device sheet
 * holds a variable, a record, an array given as a sub index range and a module list, plus one
 * module sheet.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using ET9300Utilities.ApplicationHandler;
using Xunit;

namespace ET9300Utilities.Tests.ApplicationHandler
{
    public class KeepApplicationTests
    {
        private static SlaveApplication Import(string dir)
        {
            // RDPREOP,WRPREOPSAFEOP is the upper case form of the access keywords; the 1..3 row
            // expands to three equal UINT16 entries.
            string file = TestData.WriteXlsx(Path.Combine(dir, "MyApp.xlsx"),
                TestData.Sheet("Device",
                    "Device Profile|5001|MyDevice",
                    "Index|SI|DataType|Name|Access|RX/TX|Default",
                    "0x6000|0|UINT16|Status Word|ro|TX|0x1234",
                    "0x7000|||Outputs",
                    "|0|UINT8||ro||0x02",
                    "|1|BOOLEAN|Switch 1|rw|RX|0x01",
                    "|2|UINT8|Level|RDPREOP,WRPREOPSAFEOP|RX|0x05",
                    "0x8000|||Settings",
                    "|1..3|UINT16||rw||0x0A00",
                    "0xF030|||Module list",
                    "|1|UINT32|Slot 1|ro||0x42"),
                TestData.Sheet("Module",
                    "Device Profile|5001|IO Module",
                    "Module Ident|0x11",
                    "Index|SI|DataType|Name|Access|RX/TX|Default",
                    "0x6000|0|UINT8|Input|ro|TX|0x07"));
            return new SlaveApplication(new ListLogger(), new[] { file });
        }

        [Fact]
        public void ApplicationXmlAndOfflineDictionaryReadBackEqual()
        {
            SlaveApplication app = Import(TestData.NewFolder());

            XmlNode node = app.CreateXmlElement();
            // An application built from the element it wrote must give an equal dictionary and
            // compare equal as a whole.
            var back = new SlaveApplication(node);
            Assert.Equal(app.ObjectDictionary, back.ObjectDictionary);
            Assert.True(app.Equals(back));
            Assert.Equal("Slot 1", back.ObjectDictionary[(ushort)0xF030].Entries[1].Name);
            // The UINT32 default 0x42 is widened to four bytes, lowest first.
            Assert.Equal("42000000", back.ObjectDictionary[(ushort)0xF030].Entries[1].DefaultData);
            Assert.Equal(app.ObjectDictionary, new ObjectInfoCollection(app.ObjectDictionary.CreateOfflineDictionary(false, true)));

            XmlNode dict = app.ObjectDictionary.CreateOfflineDictionary(false, false);
            // With false as second argument the dictionary element has no Name attribute.
            Assert.Null(dict.Attributes["Name"]);
            // 0x8000 and 0xF030 have no sub index 0 in the workbook, so they are left out of the
            // comparison below.
            var od = new ObjectInfoCollection(dict);
            // the ESI form gives every array and record a sub index 0
            Assert.All(app.ObjectDictionary.Where(x => x.Index < 0x8000), x => Assert.Equal(x, od[x.Index]));

            SlaveApplication copy = app.Copy();
            Assert.True(app.Equals(copy));
            // Changing an entry's default in the copy makes Equals false and leaves the original's
            // 05 as it was.
            copy.ObjectDictionary[(ushort)0x7000].Entries[2].DefaultData = "06";
            Assert.False(app.Equals(copy));
            Assert.Equal("05", app.ObjectDictionary[(ushort)0x7000].Entries[2].DefaultData);
        }

        [Fact]
        public void ProfileFileReadsBackTheWrittenObjects()
        {
            string dir = TestData.NewFolder();
            ObjectInfoCollection od = Import(dir).ObjectDictionary;
            od[(ushort)0x6000].ReqObjectCode = ObjectCode.Variable;
            // Object code, test flags and unit are set here so that writing and reading the
            // profile must carry them.
            od[(ushort)0x6000].Entries[0].TestFlags = (ET9300Utilities.ApplicationHandler.Tests.TestFlags)0x500;
            od[(ushort)0x6000].Entries[0].Unit = "mV";
            string file = Path.Combine(dir, "MyDevice.profile");
            using (var writer = XmlWriter.Create(file))
            {
                // The Profile element carries DeviceProfile and Name, which Parse returns as the
                // dictionary's DeviceProfile and Name.
                writer.WriteStartElement("Profiles");
                writer.WriteStartElement("Profile");
                writer.WriteAttributeString("DeviceProfile", "5001");
                writer.WriteAttributeString("Name", "MyDevice");
                foreach (ObjectInfo oi in od)
                    oi.CreateProfileElement(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            ObjectInfoCollection back = ObjectInfoCollection.Parse(file);

            Assert.Equal("MyDevice", back.Name);
            Assert.Equal(5001, back.DeviceProfile);
            Assert.Contains("ObjectCode=\"Variable\"", File.ReadAllText(file));
            Assert.Equal(od[(ushort)0x6000], back[(ushort)0x6000]);
            Assert.Equal(od[(ushort)0x7000], back[(ushort)0x7000]);
            // an array of equal entries is written as one entry range
            Assert.Equal(od[(ushort)0x8000].Entries, back[(ushort)0x8000].Entries);
            Assert.Equal(new ushort[] { 1, 3 }, new[] { back[(ushort)0x8000].EntryGroups.Single().FirstSi, back[(ushort)0x8000].EntryGroups.Single().LastSi });
        }
    }
}
