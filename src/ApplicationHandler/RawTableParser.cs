/*
 * Reads a delimited text file into a rectangular DataTable, then either builds every profile range
 * from it or builds the object dictionary of the first range only. The separator defaults to ';',
 * and a leading "sep=" line replaces it. The table has one row per line and one more column than
 * the largest separator count on any line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ET9300Utilities.ApplicationHandler
{
    public class RawTableParser : OdFileHandler
    {
        /// <summary>
        /// Instance state: a "sep=" line changes the separator for later reads by the same parser.
        /// </summary>
        char _Sep = ';';

        private DataTable ConvertTextFileContent(string file)
        {
            List<string> lineContent = new List<string>();
            // ReadWrite sharing lets the file be read while another process holds it open for
            // writing.
            using (System.IO.FileStream fs = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            using (System.IO.StreamReader sr = new System.IO.StreamReader(fs, Encoding.Default))
            {                
                var text = sr.ReadLine();
                while (text != null)
                {
                    lineContent.Add(text);
                    text = sr.ReadLine();
                }
            }

            // An empty file returns null. Both callers pass that to the ProfileRangeCollection
            // constructor, which then throws ArgumentNullException.
            if (lineContent == null || lineContent.Count == 0)
                return null;

            int startIndex = 0;
            // The last character of the first line becomes the separator, e.g. "sep=," gives ','.
            // That line is left out of the column count but is still copied in as row 0.
            if (lineContent[0].StartsWith("sep="))
            {
                _Sep = lineContent[0].ToCharArray()[lineContent[0].Length - 1];
                startIndex++;
            }

            // Example: "a;b;;c" has 3 separators and so needs 4 columns. Shorter lines leave their
            // trailing cells null.
            int maxColCount = 0;
            for (; startIndex < lineContent.Count; startIndex++)
            {
                var n = lineContent[startIndex].Count(f => f == _Sep);
                if (n > maxColCount)
                    maxColCount = n;
            }
            var rawData = new string[lineContent.Count, maxColCount + 1];
            for (int i = 0; i < lineContent.Count; i++)
            {
                var vals = lineContent[i].Split(_Sep);
                for (int j = 0; j < vals.Length; j++)
                {
                    rawData[i, j] = vals[j];
                }
            }

            return new DataTable(rawData);
        }

        public override ObjectInfoCollection ParseFile(string odFile)
        {
            return GetObjectDictionary(ConvertTextFileContent(odFile));
        }

        /// <summary>
        /// Returns every range of every headline row.
        /// </summary>
        public static ProfileRangeCollection GetProfileRanges(string file)
        {
            RawTableParser parser = new RawTableParser();
            return new ProfileRangeCollection(parser.ConvertTextFileContent(file), false);
        }

        /// <summary>
        /// Only the first range of the first headline row is used. Further blocks are never parsed.
        /// </summary>
        public static ObjectInfoCollection GetObjectDictionary(DataTable rawData)
        {
            ProfileRangeCollection ranges = new ProfileRangeCollection(rawData, true);
            if (ranges == null || ranges.Count == 0)
                throw new ProfileNotFoundException("No Profile/Object dictionary defined");

            return GetObjectDictionary(ranges[0]);
        }

        /// <summary>
        /// The progress message is sent only for named ranges. The object dictionary itself is
        /// built from the range's values.
        /// </summary>
        public static ObjectInfoCollection GetObjectDictionary(ProfileRange profilerange)
        {
            if (profilerange == null)
                throw new ArgumentNullException("'profilerange' shall not be null");
            
            if (!string.IsNullOrEmpty(profilerange.Name))
            {
                OnNewMessage("Table parser | Parse the object dictionary '" + profilerange.Name + "'");
            }

            return new ObjectInfoCollection(profilerange);
        }
    }
}
