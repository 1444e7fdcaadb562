/*
 * Tests for creating new application files: an empty application table as CSV or XLSX, or Excel's
 * template, that imports once a row is added, and the C source, header and object dictionary
 * header generated from an imported table. Writing a table is followed by opening it in a viewer,
 * so each such call goes through WriteAndOpen, which accepts the code's own open error in place of
 * success.
 */
using System;
using System.IO;
using System.Linq;
using ET9300Utilities.ApplicationHandler;
using Xunit;

namespace ET9300Utilities.Tests.ApplicationHandler
{
    public class ApplicationFilesTests
    {
        // opening the written file needs a viewer, whose absence is the code's own error
        private static void WriteAndOpen(Action call, string openError)
        {
            // Only the opening may fail: any other exception, or one with another message, fails
            // the assertion, while no exception at all passes.
            try
            {
                call();
            }
            catch (Exception ex)
            {
                Assert.Equal(openError, ex.Message);
            }
        }

        [Fact]
        public void NewApplicationTablesImportOnceAnObjectIsAdded()
        {
            string dir = TestData.NewFolder();
            WriteAndOpen(() => OdFileHandler.CreateAndOpenApplicationTableFile(Path.Combine(dir, "New"), ".csv"), "Failed to open the table file.");
            string csv = Path.Combine(dir, "New.csv");
            // The new CSV holds only the template, so an object row is appended before parsing;
            // the dictionary name MyApplication is then read from the written file, not from this
            // row.
            File.AppendAllLines(csv, new[] { "0x7000;0;UINT8;Output;rw;RX;;;0x01;;;" });
            ObjectInfoCollection od = ObjectInfoCollection.Parse(csv);
            Assert.Equal("MyApplication", od.Name);
            Assert.Equal(EntryFlags.rw | EntryFlags.mapRxPDO, od[(ushort)0x7000].Entries[0].Flags);

            WriteAndOpen(() => OdFileHandler.CreateAndOpenApplicationTableFile(Path.Combine(dir, "New"), ".xlsx"), "Failed to open the table file.");
            var parser = new XlsxParser(Path.Combine(dir, "New.xlsx"));
            od = parser.GetObjectDictionary(0);
            Assert.Equal(0x10, od.ObjectIndexIncrement);
            Assert.Empty(od);

            // A folder that doesn't exist makes creation throw instead of writing the file.
            Assert.Throws<Exception>(() => OdFileHandler.CreateAndOpenApplicationTableFile(Path.Combine(dir, "missing", "New"), ".csv"));
            string name = Guid.NewGuid().ToString("N");
            WriteAndOpen(() => ExcelParser.OpenNewExcelTemplate(name), "Failed to open Excel template file.");
            // The template is written to the temp folder under the given name with the .xltx
            // extension; moved to an .xlsx name, XlsxParser reads it like an application table.
            File.Move(Path.Combine(Path.GetTempPath(), name + ".xltx"), Path.Combine(dir, "T.xlsx"));
            Assert.Equal(0x10, new XlsxParser(Path.Combine(dir, "T.xlsx")).GetObjectDictionary(0).ObjectIndexIncrement);
        }

        [Fact]
        public void CreatesTheApplicationSourceFiles()
        {
            string file = Path.Combine(TestData.NewFolder(), "My App.csv");
            File.WriteAllLines(file, new[] { "Device Profile;5001;My App", "Index;SI;DataType;Name;Access;RX/TX;Default",
                "0x6000;0;UINT16;Status;ro;TX;0x0000", "0x7000;;;Outputs", ";1;UINT8;Level;rw;RX;0x00", ";2;UINT8;Mode;rw;;0x00" });
            var app = new SlaveApplication(new ListLogger(), file);

            string[] odHeader = SourceFileHandler.CreateApplication_OdHeader(app);
            string[] source = SourceFileHandler.CreateApplication_SourceFile(app);
            string[] header = SourceFileHandler.CreateApplication_HeaderFile(app.Name);

            // The file name My App loses its space in the generated names: MyAppObjects for the
            // object dictionary file and _MY_APP_ for the switch macro.
            Assert.Equal("MyAppObjects", app.ApplicationOdFileName);
            Assert.Contains(odHeader, x => x.StartsWith("PROTO UINT16 Status0x6000"));
            Assert.Contains(odHeader, x => x.StartsWith("PROTO TOBJ7000 Outputs0x7000"));
            Assert.Contains(odHeader, x => x.StartsWith("{NULL , NULL ,  0x6000"));
            Assert.Contains(odHeader, x => x.StartsWith("{NULL , NULL ,  0x7000"));
            Assert.Contains("#if defined(_MY_APP_) && (_MY_APP_ == 1)", odHeader);
            Assert.DoesNotContain(odHeader, x => x.Contains("[APPL_NAME]"));
            Assert.Contains("#define _MY_APP_ 1", source);
            Assert.Contains("#include \"MyApp.h\"", source);
            Assert.Contains("#include \"MyAppObjects.h\"", header);
        }
    }
}
