/*
 * Imports a workbook of device and module sheets into a SlaveApplication and checks the objects,
 * flags, defaults and increments read from it, plus how a bad data type or a second device sheet
 * stops the import. WriteWorkbook builds the three sheets and takes one row of the device's 0x7000
 * record as an argument, so each test sets its own.
 */
using System;
using System.IO;
using System.Linq;
using ET9300Utilities.ApplicationHandler;
using Xunit;

namespace ET9300Utilities.Tests.ApplicationHandler
{
    public class XlsxImportTests
    {
        private static readonly string Header = "Index|SI|DataType|Name|Access|RX/TX|Default";

        private static string WriteWorkbook(string dir, string deviceRow)
        {
            // IndexIncrement and PdoIndexIncrement rows sit between the profile row and the
            // header; the Module sheet uses n in its sub indices, and the Sparse sheet has empty
            // header cells between columns.
            return TestData.WriteXlsx(Path.Combine(dir, "MyApp.xlsx"),
                TestData.Sheet("Device",
                    "Device Profile|5001|MyDevice",
                    "IndexIncrement|0x10",
                    "PdoIndexIncrement|0x1",
                    Header,
                    "0x6000|0|UINT16|Status Word|ro|TX|0x1234",
                    "0x7000|||Outputs",
                    "|1|BOOLEAN|Switch 1|rw|RX|0x01",
                    deviceRow,
                    "0x8000|||Settings",
                    "|1..3|UINT16||rw||0x0A00"),
                TestData.Sheet("Module",
                    "Device Profile|5001|IO Module",
                    "Module Ident|0x00000011",
                    Header,
                    "0x6000|n|UINT8|Input|ro|TX|",
                    "0x6010|||Channels",
                    "|n+1..n+3|UINT8||ro|TX|"),
                TestData.Sheet("Sparse",
                    "Device Profile|5001|Sparse Module",
                    "Module Ident|0x00000012",
                    "Index||SI|DataType|Name|Access|RX/TX||Default",
                    "0x6000||0|UINT16|Value|ro|TX||0x1234"));
        }

        [Fact]
        public void ImportsDeviceAndModuleDictionariesFromWorkbook()
        {
            // rdPreOp, wrPreOp is the lower case, spaced form of the access keywords.
            string file = WriteWorkbook(TestData.NewFolder(), "|2|UINT8|Level|rdPreOp, wrPreOp|RX|0x05");

            var app = new SlaveApplication(new ListLogger(), new[] { file });

            ObjectInfoCollection od = app.ObjectDictionary;
            // The dictionary name comes from the file name MyApp, not from the profile row's
            // MyDevice; the device sheet has no module ident.
            Assert.Equal("MyApp", od.Name);
            Assert.Null(od.ModuleIdent);
            Assert.Equal(5001, od.DeviceProfile);
            Assert.Equal(0x10, od.ObjectIndexIncrement);

            ObjectInfo status = od[(ushort)0x6000];
            Assert.Equal(ObjectCode.Variable, status.ObjCode);
            Assert.Equal("Status Word", status.Name);
            Assert.Equal(BaseDataTypeHandler.GetDataTypeID("UINT16"), status.Entries[0].DataTypeId);
            Assert.Equal(EntryFlags.ronly | EntryFlags.mapTxPDO, status.Entries[0].Flags);
            // 0x1234 is stored lowest byte first as 3412.
            Assert.Equal("3412", status.Entries[0].DefaultData);

            ObjectInfo outputs = od[(ushort)0x7000];
            Assert.Equal(ObjectCode.Record, outputs.ObjCode);
            // The record holds only sub indices 1 and 2; no sub index 0 is added.
            Assert.Equal(2, outputs.Entries.Count);
            Assert.Equal(EntryFlags.rP | EntryFlags.wP | EntryFlags.mapRxPDO, outputs.Entries[2].Flags);
            Assert.Equal("Level", outputs.Entries[2].Name);
            Assert.Equal("05", outputs.Entries[2].DefaultData);
            // A BOOLEAN entry is 1 bit long.
            Assert.Equal(1, outputs.Entries[1].Bitlength);

            ObjectInfo settings = od[(ushort)0x8000];
            Assert.Equal(ObjectCode.Array, settings.ObjCode);
            Assert.Equal(new ushort[] { 1, 2, 3 }, settings.Entries.Select(x => x.Subindex).ToArray());
            // 0x0A00 of a UINT16 becomes 000A in every expanded entry.
            Assert.All(settings.Entries, x => Assert.Equal("000A", x.DefaultData));

            Assert.True(app.ContainsModules);
            ObjectInfoCollection module = app.ModuleDictionaries[0x11];
            Assert.Equal("IO Module", module.Name);
            Assert.Equal(BaseDataTypeHandler.GetDataTypeID("UINT8"), module[(ushort)0x6000].Entries[0].DataTypeId);
            // n+1..n+3 expands to sub indices 1 to 3.
            Assert.Equal(new ushort[] { 1, 2, 3 }, module[(ushort)0x6010].Entries.Select(x => x.Subindex).ToArray());
            // a value in a column beyond the number of stored cells is read
            Assert.Equal("3412", app.ModuleDictionaries[0x12][(ushort)0x6000].Entries[0].DefaultData);

            // equal ranges hash alike
            ProfileRangeCollection ranges = ProfileRangeCollection.Parse(file);
            Assert.Equal(ranges[0].GetHashCode(), ProfileRangeCollection.Parse(file)[0].GetHashCode());
            // The n in an index range spans all hex digits, so 0x60n0 stops at 0x60F0.
            Assert.Equal(0x60F0, ObjectRange.Parse("0x60n0", "Inputs").Stop);
        }

        [Fact]
        public void UnknownDataTypeAndSecondDeviceSheetAreReported()
        {
            string dir = TestData.NewFolder();
            string file = WriteWorkbook(dir, "|2|UINT99|Level|rw|RX|0x05");

            var ex = Assert.ThrowsAny<Exception>(() => new SlaveApplication(new ListLogger(), new[] { file }));

            // The unknown type's name appears in the message.
            Assert.Contains("UINT99", ex.Message);

            file = TestData.WriteXlsx(Path.Combine(dir, "Two.xlsx"), TestData.Sheet("A", "Device Profile|5001|A", Header, "0x6000|0|UINT8|In|ro|TX|"),
                TestData.Sheet("B", "Device Profile|5001|B", Header, "0x6010|0|UINT8|In|ro|TX|"));
            // Two sheets without Module Ident each define a device, which the import rejects.
            ex = Assert.ThrowsAny<Exception>(() => new SlaveApplication(new ListLogger(), new[] { file }));
            Assert.Contains("without a module ID is already defined", ex.Message);
        }
    }
}
