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
                    "|0|UINT8||ro||0x03",
                    "|1..3|UINT16||rw||0x0A00"),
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
            var back = new SlaveApplication(node);
            Assert.Equal(app.ObjectDictionary, back.ObjectDictionary);
            Assert.True(app.Equals(back));

            XmlNode dict = app.ObjectDictionary.CreateOfflineDictionary(false, false);
            Assert.Null(dict.Attributes["Name"]);
            var od = new ObjectInfoCollection(dict);
            Assert.All(app.ObjectDictionary, x => Assert.Equal(x, od[x.Index]));

            SlaveApplication copy = app.Copy();
            Assert.True(app.Equals(copy));
            copy.ObjectDictionary[(ushort)0x7000].Entries[2].DefaultData = "06";
            Assert.False(app.Equals(copy));
            Assert.Equal("05", app.ObjectDictionary[(ushort)0x7000].Entries[2].DefaultData);
        }

        [Fact]
        public void ProfileFileReadsBackTheWrittenObjects()
        {
            string dir = TestData.NewFolder();
            ObjectInfoCollection od = Import(dir).ObjectDictionary;
            string file = Path.Combine(dir, "MyDevice.profile");
            using (var writer = XmlWriter.Create(file))
            {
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
            Assert.Equal(od[(ushort)0x6000], back[(ushort)0x6000]);
            Assert.Equal(od[(ushort)0x7000], back[(ushort)0x7000]);
            // an array of equal entries is written as one entry range (without sub index 0)
            Assert.Equal(od[(ushort)0x8000].Entries.Skip(1), back[(ushort)0x8000].Entries);
            Assert.Equal(new ushort[] { 1, 3 }, new[] { back[(ushort)0x8000].EntryGroups.Single().FirstSi, back[(ushort)0x8000].EntryGroups.Single().LastSi });
        }
    }
}
