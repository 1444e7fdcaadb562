/*
 * Checks the OD_Reference of a profile sheet: the referenced dictionary merges the profiles a
 * reference names, in the same workbook or in another file, with later ones overwriting earlier
 * objects and a warning. Profile builds a sheet with device profile 5001, the given module profile
 * and an optional reference of the form 5001.module, with an optional FILE part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ET9300Utilities.ApplicationHandler;
using Xunit;

namespace ET9300Utilities.Tests.ApplicationHandler
{
    public class ProfileIncludeTests
    {
        private const string Header = "Index|SI|DataType|Name|Access";

        private static KeyValuePair<string, string[]> Profile(string name, string module, string reference, params string[] rows)
        {
            var lines = new List<string> { "Device Profile|5001|" + name, "Module Profile|" + module + "|" + name };
            if (reference != null)
                lines.Add("OD_Reference|" + reference);
            lines.Add(Header);
            lines.AddRange(rows);
            return TestData.Sheet(name, lines.ToArray());
        }

        [Fact]
        public void MergesIncludedProfilesFromTheWorkbookAndOtherFiles()
        {
            string dir = TestData.NewFolder();
            TestData.WriteXlsx(Path.Combine(dir, "other.xlsx"),
                Profile("Other", "3", null, "0x6020|0|UINT8|Other value|ro"));
            string file = TestData.WriteXlsx(Path.Combine(dir, "app.xlsx"),
                Profile("Base", "1", null, "0x6000|0|UINT8|Base value|ro", "0x6010|0|UINT8|Base setting|ro"),
                Profile("Mid", "2", "5001.1", "0x6010|0|UINT16|Mid setting|rw", "0x6030|0|UINT8|Mid value|ro"),
                Profile("Top", "4", "5001.2", "0x7000|0|UINT8|Top value|rw"),
                Profile("Remote", "5", "5001.3 (FILE:other.xlsx)", "0x7010|0|UINT8|Remote value|rw"),
                Profile("Self", "6", "5001.6", "0x7020|0|UINT8|Self value|rw"));
            var warnings = new List<string>();
            NewParsingMessageHandler handler = (type, text) => { if (type == MessageType.Warning) warnings.Add(text); };
            // The message event is static, so the handler is removed in finally to keep it from
            // collecting messages of other tests.
            OdFileHandler.NewMessageEvent += handler;
            try
            {
                var parser = new XlsxParser(file);
                // GetProfileRanges(2) picks Top here, whose reference 5001.2 names Mid, which
                // references Base: the result holds Base's and Mid's objects, Mid's 0x6010
                // replacing Base's, but not Top's own 0x7000.
                ObjectInfoCollection included = parser.GetReferencedObjectDictionary(parser.GetProfileRanges(2)[0]);
                Assert.Equal(new ushort[] { 0x6000, 0x6010, 0x6030 }, included.Select(x => x.Index).OrderBy(x => x).ToArray());
                Assert.Equal("Mid setting", included[(ushort)0x6010].Name);
                Assert.Contains(warnings, x => x.Contains("0x6010 is overwritten"));

                // Remote's reference reads module profile 3 from other.xlsx, found next to the
                // workbook.
                included = parser.GetReferencedObjectDictionary(parser.GetProfileRanges(3)[0]);
                Assert.Equal("Other value", included.Single().Name);

                // Self references its own module profile 6, which fails.
                Assert.Contains("reference itself", Assert.ThrowsAny<Exception>(() => parser.GetReferencedObjectDictionary(parser.GetProfileRanges(4)[0])).Message);

                // the file based copy merges through ObjectInfoCollection.InheritObjects
                included = OdFileHandler.GetReferencedObjectDictionary(parser.GetProfileRanges(2)[0], file);
                Assert.Equal(new ushort[] { 0x6000, 0x6010, 0x6030 }, included.Select(x => x.Index).OrderBy(x => x).ToArray());
                // Mid's UINT16 definition of 0x6010 wins over Base's UINT8 here too.
                Assert.Equal(16, included[(ushort)0x6010].Entries[0].Bitlength);
            }
            finally
            {
                OdFileHandler.NewMessageEvent -= handler;
            }
        }
    }
}
