/*
 * Imports object dictionaries from each supported file form and checks the result: an ESI device
 * with its modules, given inline or through an InfoReference to a module file, an EtherCATDict
 * file, and CSV, EDS and TMC tables read by ObjectInfoCollection.Parse. The constants and builders
 * assemble the XML text by concatenation, and AssertDevice checks the same device objects after
 * every form that carries DataTypes and DeviceObjects. Unsupported content is rejected with the
 * exception of the handler that reads it.
 */
using System;
using System.IO;
using System.Linq;
using ET9300Utilities.ApplicationHandler;
using Xunit;

namespace ET9300Utilities.Tests.ApplicationHandler
{
    public class ImportFormatsTests
    {
        /// <summary>
        /// Defines DT6000 as a 32 bit record: sub index 0 of 8 bits, and Value, a 16 bit UINT at
        /// bit offset 16, mappable into a TxPDO through PdoMapping T.
        /// </summary>
        private const string DataTypes =
            "<DataTypes><DataType><Name>UINT</Name><BitSize>16</BitSize></DataType>" +
            "<DataType><Name>DT6000</Name><BitSize>32</BitSize>" +
            "<SubItem><SubIdx>0</SubIdx><Name>SubIndex 000</Name><Type>USINT</Type><BitSize>8</BitSize><BitOffs>0</BitOffs><Flags><Access>ro</Access></Flags></SubItem>" +
            "<SubItem><SubIdx>1</SubIdx><Name>Value</Name><Type>UINT</Type><BitSize>16</BitSize><BitOffs>16</BitOffs><Flags><Access>ro</Access><PdoMapping>T</PdoMapping></Flags></SubItem>" +
            "</DataType></DataTypes>";

        /// <summary>
        /// Object 0x1000 is a plain UDINT; 0x6000 uses DT6000, so it becomes a record whose sub
        /// item Value takes its default from the object's own Info rather than from the data type.
        /// </summary>
        private const string DeviceObjects =
            "<Objects><Object><Index>#x1000</Index><Name>Device type</Name><Type>UDINT</Type><BitSize>32</BitSize><Info><DefaultData>89130000</DefaultData></Info><Flags><Access>ro</Access></Flags></Object>" +
            "<Object><Index>#x6000</Index><Name>Inputs</Name><Type>DT6000</Type><BitSize>32</BitSize><Info><SubItem><Name>Value</Name><Info><DefaultData>3412</DefaultData></Info></SubItem></Info></Object></Objects>";

        /// <summary>
        /// The ident goes into ModuleIdent as eight hex digits but into the names in decimal, so
        /// Module(0x12) is named Module 18 and its object Out 18. The object's rw access with
        /// WriteRestrictions PreOP is what gives the flags checked below.
        /// </summary>
        private static string Module(uint ident)
        {
            return string.Format("<Module><Type ModuleIdent=\"#x{0:X8}\">M{0}</Type><Name>Module {0}</Name><Profile><ProfileNo>5001</ProfileNo><Dictionary>" +
                "<Objects><Object><Index>#x7000</Index><Name>Out {0}</Name><Type>UINT</Type><BitSize>16</BitSize><Flags><Access WriteRestrictions=\"PreOP\">rw</Access><PdoMapping>R</PdoMapping></Flags></Object></Objects>" +
                "</Dictionary></Profile></Module>", ident);
        }

        private static string Esi(string modules, string reference)
        {
            // A null reference or modules argument concatenates as nothing, so the same builder
            // gives a device with inline modules or one that only references a module file; the
            // slot lists ModuleIdent 0x11.
            return "<EtherCATInfo>" + reference + "<Descriptions><Devices><Device><Type ProductCode=\"#x1\" RevisionNo=\"#x1\">Dev</Type><Name>Dev</Name>" +
                "<Profile><ProfileNo>5001</ProfileNo><Dictionary>" + DataTypes + DeviceObjects + "</Dictionary></Profile>" +
                "<Slots><Slot><Name>Slot</Name><ModuleIdent>#x11</ModuleIdent></Slot></Slots></Device></Devices>" + modules + "</Descriptions></EtherCATInfo>";
        }

        private static void AssertDevice(ObjectInfoCollection od)
        {
            Assert.Equal("89130000", od[(ushort)0x1000].Entries[0].DefaultData);
            ObjectInfo inputs = od[(ushort)0x6000];
            Assert.Equal(ObjectCode.Record, inputs.ObjCode);
            Assert.Equal(EntryFlags.ronly | EntryFlags.mapTxPDO, inputs.Entries[1].Flags);
            Assert.Equal("3412", inputs.Entries[1].DefaultData);
            Assert.Equal("Value", inputs.Entries[1].Name);
        }

        [Fact]
        public void ImportsEsiDeviceWithModulesAndReferencedModuleFile()
        {
            string dir = TestData.NewFolder();
            string esi = Path.Combine(dir, "dev.xml");
            File.WriteAllText(esi, Esi("<Modules>" + Module(0x11) + Module(0x12) + "</Modules>", null));

            var app = new SlaveApplication(new ListLogger(), new[] { esi });

            AssertDevice(app.ObjectDictionary);
            Assert.Equal(5001, app.ObjectDictionary.DeviceProfile);
            // Module dictionaries come in the order of the Modules element and are reached by
            // their ident.
            Assert.Equal(new uint?[] { 0x11, 0x12 }, app.ModuleDictionaries.Select(x => x.ModuleIdent).ToArray());
            ObjectInfo output = app.ModuleDictionaries[0x12][(ushort)0x7000];
            Assert.Equal("Out 18", output.Name);
            // rw restricted to PreOP for writing reads as read only in every state plus write in
            // PreOP.
            Assert.Equal(EntryFlags.ronly | EntryFlags.wP | EntryFlags.mapRxPDO, output.Entries[0].Flags);

            string referencing = Path.Combine(dir, "ref.xml");
            // mods.xml is named without a folder and written next to the referencing file, where
            // the import finds it; this device has no Modules element, so 0x13 is its only module.
            File.WriteAllText(referencing, Esi(null, "<InfoReference>mods.xml</InfoReference>"));
            File.WriteAllText(Path.Combine(dir, "mods.xml"), "<EtherCATModule><Modules>" + Module(0x13) + "</Modules></EtherCATModule>");
            app = new SlaveApplication(new ListLogger(), new[] { referencing });
            Assert.Equal(0x13u, app.ModuleDictionaries.Single().ModuleIdent);
        }

        [Fact]
        public void ImportsEtherCATDictFile()
        {
            string file = Path.Combine(TestData.NewFolder(), "dict.xml");
            File.WriteAllText(file, "<EtherCATDict><Dictionary>" + DataTypes + DeviceObjects + "</Dictionary></EtherCATDict>");

            var app = new SlaveApplication(new ListLogger(), file);

            AssertDevice(app.ObjectDictionary);
            Assert.False(app.ContainsModules);

            // a short default of a 16 bit sub item keeps its lowest byte first; an array without elements is written
            app.ObjectDictionary[(ushort)0x6000].Entries[1].DefaultData = "01";
            app.ObjectDictionary.Add(new ObjectInfo(0x2100, "Empty", ObjectCode.Array));
            System.Xml.XmlNode dict = app.ObjectDictionary.CreateOfflineDictionary(false, true);
            // The one byte default 01 of a 16 bit entry is widened to 0100, the value one with its
            // lowest byte first.
            Assert.Equal("0100", dict.SelectSingleNode("//Object[Index='#x6000']/Info/SubItem[Name='Value']/Info/DefaultData").InnerText);
            Assert.NotNull(dict.SelectSingleNode("//Object[Index='#x2100']"));
            // The copy keeps the dictionary name, which comes from the file name dict.xml.
            Assert.Equal("dict", app.Copy().ObjectDictionary.Name);
        }

        [Fact]
        public void ParsesCsvEdsAndTmcFiles()
        {
            string dir = TestData.NewFolder();
            string csv = Path.Combine(dir, "app.csv");
            File.WriteAllLines(csv, new[] { "Device Profile;5001;CsvDevice", "Index;SI;DataType;Name;Access;RX/TX;Default", "0x7010;;;Outputs", ";1;UINT8;Out;rw;RX;0x01", ";2;UINT8;Out2;rw;RX;0x02" });
            ObjectInfoCollection od = ObjectInfoCollection.Parse(csv);
            Assert.Equal("CsvDevice", od.Name);
            // Hex defaults are stored as hex digits with the lowest byte first, so 0x02 of a UINT8
            // becomes 02.
            Assert.Equal("02", od[(ushort)0x7010].Entries[2].DefaultData);
            Assert.Equal(EntryFlags.rw | EntryFlags.mapRxPDO, od[(ushort)0x7010].Entries[1].Flags);

            string eds = Path.Combine(dir, "app.eds");
            // The EDS has a variable 0x1000, a record 0x2000 (ObjectType 0x9) with four sub
            // indices of different data types, and 0x3000 without ObjectType.
            File.WriteAllLines(eds, new[] { "[1000]", "ParameterName=Device type", "ObjectType=0x7", "DataType=0x0007", "AccessType=ro", "DefaultValue=0x00001389", "",
                "[2000]", "ParameterName=Params", "ObjectType=0x9", "", "[2000sub1]", "ParameterName=Gain", "ObjectType=0x7", "DataType=0x0006", "AccessType=rw", "DefaultValue=0x1234", "",
                "[2000sub2]", "ParameterName=Real", "ObjectType=0x7", "DataType=0x0008", "DefaultValue=1.5", "", "[2000sub3]", "ParameterName=Small", "ObjectType=0x7", "DataType=0x0002", "DefaultValue=-1", "",
                "[2000sub4]", "ParameterName=Bytes", "ObjectType=0x7", "DataType=0x000A", "DefaultValue=0x0102", "",
                "[3000]", "ParameterName=No type", "DataType=0x0006", "DefaultValue=0x10", "" });
            od = ObjectInfoCollection.Parse(eds);
            Assert.Equal("app", od.Name);
            // DefaultValue 0x00001389 is stored with its bytes reversed, lowest first: 89 13 00
            // 00.
            Assert.Equal("89130000", od[(ushort)0x1000].Entries[0].DefaultData);
            // Each default turns into bytes the same way: 0x1234 gives 3412, the real 1.5 its four
            // byte single precision pattern lowest byte first, -1 the single byte FF, while the
            // byte string 0x0102 keeps its written order.
            Assert.Equal(new[] { "3412", "0000C03F", "FF", "0102" }, od[(ushort)0x2000].Entries.Select(x => x.DefaultData).ToArray());
            Assert.Equal(EntryFlags.rw, od[(ushort)0x2000].Entries[1].Flags);
            Assert.Equal("Gain", od[(ushort)0x2000].Entries[1].Name);
            // an object without ObjectType is a variable
            Assert.Equal("1000", od[(ushort)0x3000].Entries[0].DefaultData);

            string tmc = Path.Combine(dir, "app.tmc");
            File.WriteAllText(tmc, "<TcModuleClass><DataTypes><DataType><Name>DT0800EN02</Name><BaseType>USINT</BaseType><BitSize>2</BitSize>" +
                "<EnumInfo><Text>Off</Text><Enum>0</Enum></EnumInfo><EnumInfo><Text>On</Text><Enum>1</Enum></EnumInfo></DataType></DataTypes>" +
                "<Objects><Object><Index>#x8000</Index><Name>Mode</Name><Type>UINT</Type><BitSize>16</BitSize><Flags><Access>rw</Access></Flags></Object></Objects></TcModuleClass>");
            // The enumeration type DT0800EN02 shows up as object 0x0800 with one entry per
            // EnumInfo named by its Text; On's default 01 is its Enum value.
            od = ObjectInfoCollection.Parse(tmc);
            Assert.Equal(new[] { "Off", "On" }, od[(ushort)0x0800].Entries.Where(x => x.Subindex > 0).Select(x => x.Name).ToArray());
            Assert.Equal("01", od[(ushort)0x0800].Entries[2].DefaultData);
            Assert.Equal(EntryFlags.rw, od[(ushort)0x8000].Entries[0].Flags);
        }

        [Fact]
        public void RejectsUnsupportedFilesWithTheHandlersException()
        {
            string dir = TestData.NewFolder();
            string tmc = Path.Combine(dir, "other.tmc");
            File.WriteAllText(tmc, "<Other/>");
            // A TMC file with the root Other gives NotSupportedException, while an XML file with
            // that root reaches SlaveApplication as an XmlException.
            Assert.Throws<NotSupportedException>(() => ObjectInfoCollection.Parse(tmc));

            string xml = Path.Combine(dir, "other.xml");
            File.WriteAllText(xml, "<Other/>");
            Assert.Throws<System.Xml.XmlException>(() => new SlaveApplication(new ListLogger(), xml));
        }
    }
}
