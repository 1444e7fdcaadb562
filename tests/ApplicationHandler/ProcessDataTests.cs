/*
 * Generates PDO mapping objects and sync manager assignments for a modular device and checks
 * lengths and validation. ImportModularDevice gives a device whose 0xF030 lists module 0x11 in
 * slot 1 and 0x12 in slot 2, an input module with a UINT16 TxPDO entry and an output module with a
 * UINT8 RxPDO entry. The tests create the mapping objects first and the assignment objects after
 * them.
 */
using System.IO;
using System.Linq;
using ET9300Utilities.ApplicationHandler;
using Xunit;

namespace ET9300Utilities.Tests.ApplicationHandler
{
    public class ProcessDataTests
    {
        private static SlaveApplication ImportModularDevice()
        {
            string file = TestData.WriteXlsx(Path.Combine(TestData.NewFolder(), "Modular.xlsx"),
                TestData.Sheet("Device",
                    "Device Profile|5001|Modular",
                    "Index|SI|DataType|Name|Access|RX/TX|Default",
                    "0xF030|||Module list",
                    "|1|UINT32|Slot 1|ro||0x00000011",
                    "|2|UINT32|Slot 2|ro||0x00000012"),
                TestData.Sheet("In",
                    "Device Profile|5001|Input module",
                    "Module Ident|0x11",
                    "Index|SI|DataType|Name|Access|RX/TX|Default",
                    "0x6000|0|UINT16|In|ro|TX|"),
                TestData.Sheet("Out",
                    "Device Profile|5001|Output module",
                    "Module Ident|0x12",
                    "Index|SI|DataType|Name|Access|RX/TX|Default",
                    "0x7000|0|UINT8|Out|rw|RX|"));
            return new SlaveApplication(new ListLogger(), new[] { file });
        }

        [Fact]
        public void CreatesMappingAndAssignmentObjectsForModuleSlots()
        {
            SlaveApplication app = ImportModularDevice();
            var logger = new ListLogger();

            app.AutoCreatePdoMappingObjects(logger, false);
            app.AutoCreateSmAssignObjects(logger, false);

            ObjectInfoCollection input = app.ModuleDictionaries[0x11];
            // A mapping entry holds index, sub index and bit length lowest byte first: 10000060
            // reads as 0x60000010, that is 0x6000, sub index 0, 16 bits.
            Assert.Equal("10000060", input[(ushort)0x1A00].Entries[1].DefaultData);
            ObjectInfo txAssign = app.ObjectDictionary[(ushort)0x1C13];
            // TxPDO assignment 0x1C13 has one entry, naming 0x1A00 as 001A.
            Assert.Equal("1", txAssign.Entries[0].DefaultData);
            Assert.Equal("001A", txAssign.Entries[1].DefaultData);
            // slot 2 holds the output module: its RxPDO 0x1600 is assigned at 0x1600 + 1 * PdoIndexIncrement
            Assert.Equal("0116", app.ObjectDictionary[(ushort)0x1C12].Entries[1].DefaultData);
            Assert.True(app.PdoAssignRequired);

            // Lengths are in bytes: 2 for the UINT16 input, 1 for the UINT8 output.
            Assert.Equal(2, app.GetProcessDataLength(0x1C13));
            Assert.Equal(1, app.GetProcessDataLength(0x1C12));
            Assert.True(app.ValidateObjects(true, logger), string.Join("\n", logger.Errors));

            // a mapping that names a missing entry is reported
            input[(ushort)0x1A00].Entries[1].DefaultData = "10000560";
            // 10000560 reads as 0x60050010, sub index 0 of 0x6005, which the input module doesn't
            // define.
            Assert.False(app.ValidateObjects(true, logger));
            Assert.Contains(logger.Errors, x => x.Contains("0x6005"));
        }

        [Fact]
        public void AnEntryThatDoesNotFitKeepsTheMappingBeforeIt()
        {
            string csv = Path.Combine(TestData.NewFolder(), "Full.csv");
            // Sub indices 1 to 252 are UINT8, 253 is a STRING(90) and 254 another UINT8.
            File.WriteAllLines(csv, new[] { "Device Profile;5001;Full", "Index;SI;DataType;Name;Access;RX/TX;Default", "0x6000;;;Inputs", ";1..252;UINT8;;ro;TX;",
                ";253;STRING(90);Text;ro;TX;", ";254;UINT8;Last;ro;TX;" });
            var app = new SlaveApplication(new ListLogger(), csv);
            var logger = new ListLogger();

            app.AutoCreatePdoMappingObjects(logger, false);

            Assert.Contains(logger.Errors, x => x.Contains("0x6000.253"));
            ObjectInfo mapping = app.ObjectDictionary[(ushort)0x1A00];
            // 08FC0060 maps 0x6000 sub index 252 and 08FE0060 sub index 254, both 8 bits: the
            // entry that doesn't fit is skipped and logged, and mapping goes on with the one after
            // it.
            Assert.Equal(new[] { "08FC0060", "08FE0060" }, mapping.Entries.Where(x => x.Subindex >= 252).Select(x => x.DefaultData).ToArray());
        }

        [Fact]
        public void KeepsMappingObjectsThatAreAlreadyDefined()
        {
            SlaveApplication app = ImportModularDevice();
            ObjectInfoCollection input = app.ModuleDictionaries[0x11];
            // A null logger is accepted.
            app.AutoCreatePdoMappingObjects(null, false);
            input[(ushort)0x1A00].Name = "Own mapping";

            // With false an existing mapping object is kept, so the renamed 0x1A00 stays; with
            // true it is created again.
            app.AutoCreatePdoMappingObjects(null, false);
            Assert.Equal("Own mapping", input[(ushort)0x1A00].Name);

            app.AutoCreatePdoMappingObjects(null, true);
            Assert.NotEqual("Own mapping", input[(ushort)0x1A00].Name);
        }
    }
}
