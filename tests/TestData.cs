/*
 * Gives each test a unique temporary folder, writes small xlsx workbooks from '|'-separated row
 * strings with the Open XML SDK, and supplies a logger that records messages in lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ET9300Utilities.ApplicationHandler;

namespace ET9300Utilities.Tests
{
    /// <summary>
    /// Writes the input files the tests read (in a fresh temporary folder) and collects logger messages.
    /// </summary>
    public static class TestData
    {
        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits without dashes. Folders are created under a
            // shared slavetooltests parent and are not removed here.
            string dir = Path.Combine(Path.GetTempPath(), "slavetooltests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Writes an xlsx workbook: one sheet per entry, each row a '|' separated line (cells start at column A, empty cells are not stored).
        /// </summary>
        public static string WriteXlsx(string file, params KeyValuePair<string, string[]>[] sheets)
        {
            using (var doc = SpreadsheetDocument.Create(file, SpreadsheetDocumentType.Workbook))
            {
                var wbPart = doc.AddWorkbookPart();
                wbPart.Workbook = new Workbook(new Sheets());
                // SheetId counts 1, 2, … across sheets, while row index r restarts at 1 for each
                // sheet.
                uint id = 1;
                foreach (var sheet in sheets)
                {
                    var wsPart = wbPart.AddNewPart<WorksheetPart>();
                    var data = new SheetData();
                    uint r = 1;
                    foreach (string line in sheet.Value)
                    {
                        var row = new Row() { RowIndex = r };
                        string[] cells = line.Split('|');
                        for (int c = 0; c < cells.Length; c++)
                        {
                            // Blank or whitespace-only cells are skipped, but c still advances, so
                            // "a||b" puts a in A1 and b in C1.
                            if (cells[c].Trim().Length == 0)
                                continue;
                            // The column letter is 'A' + c, which covers only A to Z, so rows are
                            // limited to 26 cells. Inline strings avoid a shared string table, and
                            // stored text is trimmed.
                            row.Append(new Cell() { CellReference = ((char)('A' + c)).ToString() + r, DataType = CellValues.InlineString, InlineString = new InlineString(new Text(cells[c].Trim())) });
                        }
                        data.Append(row);
                        r++;
                    }
                    wsPart.Worksheet = new Worksheet(data);
                    // The relationship id ties the workbook's sheet entry to its worksheet part,
                    // and the name comes from the pair's key.
                    wbPart.Workbook.Sheets.Append(new Sheet() { Id = wbPart.GetIdOfPart(wsPart), SheetId = id++, Name = sheet.Key });
                }
                wbPart.Workbook.Save();
            }
            return file;
        }

        /// <summary>
        /// Pairs a sheet name with its row strings for the params argument of WriteXlsx.
        /// </summary>
        public static KeyValuePair<string, string[]> Sheet(string name, params string[] rows)
        {
            return new KeyValuePair<string, string[]>(name, rows);
        }
    }

    /// <summary>
    /// Every message text goes to Messages, and only Error-type messages also go to Errors.
    /// NumErrors counts those. The one-argument NewMessage never adds to Errors.
    /// </summary>
    public class ListLogger : ILogger
    {
        public List<string> Errors { get; } = new List<string>();
        public List<string> Messages { get; } = new List<string>();
        public int NumErrors => Errors.Count;
        public void NewMessage(string text) { Messages.Add(text); }
        public void NewMessage(MessageType type, string text)
        {
            Messages.Add(text);
            if (type == MessageType.Error)
                Errors.Add(text);
        }
        /// <summary>
        /// The format and args are combined with string.Format before delegating, so both lists
        /// hold the finished text.
        /// </summary>
        public void NewMessage(MessageType type, string format, params object[] args) { NewMessage(type, string.Format(format, args)); }
    }
}
