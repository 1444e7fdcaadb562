/*
 * Reads an XML profile file and lays out each Profile element as a table in the shape of a
 * spreadsheet object dictionary: key rows for the profile attributes, a headline row, then one row
 * per Object followed by one row per Entry. Each table becomes a ProfileRange. ParseFile builds an
 * ObjectInfoCollection from the first range and then applies test flags and units straight from
 * the XML. GetObjectDictionary also accepts a raw DataTable or a ProfileRange, so table input goes
 * through the same conversion.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ET9300Utilities.ApplicationHandler
{
    public class ProfileFileParser : OdFileHandler
    {
        /// <summary>
        /// Table columns a profile file is converted to (the headline of the table layout)
        /// </summary>
        private static readonly string[] Columns = { "Index", "SI", "DataType", "Name", "Access", "RX/TX", "B/S", "M/O/C", "Default Value", "Min Value", "Max Value", "ObjectCode", "Description", "TestFlags" };

        /// <summary>
        /// Parses the first profile of a profile file.
        /// </summary>
        public override ObjectInfoCollection ParseFile(string odFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(odFile);
            ProfileRangeCollection profileranges = GetProfileRanges(doc);
            if (profileranges.Count == 0)
            {
                throw new ProfileNotFoundException("No Profile/Object dictionary defined");
            }
            // Only the first profile is converted. The loop below selects entries of the first
            // Profile element only, so both steps work on the same profile.
            ObjectInfoCollection retVal = GetObjectDictionary(profileranges[0]);

            // the test flags and the unit of an entry have no table column: they are taken from the file
            foreach (XmlNode entry in doc.SelectNodes("(//Profile)[1]/Object/Entry"))
            {
                ushort index, si;
                EntryInfo ei = null;
                // Entries whose Index or Subindex cannot be read, or that have no matching entry
                // in the dictionary, are skipped.
                if (EsiFileHandler.TryGetUint16(entry.ParentNode.Attributes["Index"]?.Value, out index) && EsiFileHandler.TryGetUint16(entry.Attributes["Subindex"]?.Value, out si))
                    ei = retVal[index]?[si];
                if (ei == null)
                    continue;
                foreach (XmlAttribute flag in entry.SelectNodes("TestFlags/@*"))
                {
                    // Each attribute of the TestFlags element whose value reads as true adds the
                    // enum member with the same name. Enum.Parse throws on a name that is not a
                    // member.
                    if (EsiFileHandler.GetBool(flag.Value))
                        ei.TestFlags |= (Tests.TestFlags)System.Enum.Parse(typeof(Tests.TestFlags), flag.Name);
                }
                // The unit is replaced only when the entry has a Unit element.
                ei.Unit = entry.SelectSingleNode("Unit")?.InnerText ?? ei.Unit;
            }
            return retVal;
        }

        /// <summary>
        /// Reads the "Profile" elements of a profile file. Their attributes (DeviceProfile, ModuleProfile,
        /// ModuleSubProfile, Name, ModuleIdent, IndexIncrement, PdoIndexIncrement, Reference, Version) are
        /// the key rows and their "Object" elements (as written by ObjectInfo.CreateProfileElement) the
        /// rows of a table profile range.
        /// </summary>
        public static ProfileRangeCollection GetProfileRanges(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return GetProfileRanges(doc);
        }

        private static ProfileRangeCollection GetProfileRanges(XmlDocument doc)
        {
            ProfileRangeCollection retVal = new ProfileRangeCollection();
            foreach (XmlNode profile in doc.SelectNodes("//Profile"))
            {
                // Key rows are added only for attributes present in the file. The profile's Name
                // goes into the third column of each key row and becomes the table name.
                List<string[]> rows = new List<string[]>();
                AddKeyRow(rows, profile, "DeviceProfile", "Device Profile");
                AddKeyRow(rows, profile, "ModuleProfile", "Module Profile");
                AddKeyRow(rows, profile, "ModuleSubProfile", "Sub Module Profile");
                AddKeyRow(rows, profile, "ModuleIdent", "Module Ident");
                AddKeyRow(rows, profile, "IndexIncrement", "IndexIncrement");
                AddKeyRow(rows, profile, "PdoIndexIncrement", "PdoIndexIncrement");
                AddKeyRow(rows, profile, "Reference", "OD_Reference");
                AddKeyRow(rows, profile, "Version", "Version");
                rows.Add(Columns);
                foreach (XmlNode obj in profile.SelectNodes("Object"))
                {
                    // Values are placed by position in Columns, so this array and GetEntryRow must
                    // follow its order. Object rows fill Index, Name, ObjectCode and Description
                    // and leave SI and DataType empty, while entry rows leave Index empty.
                    rows.Add(new[] { obj.Attributes["Index"]?.Value, null, null, obj.SelectSingleNode("Name")?.InnerText, null, null, null, null, null, null, null,
                        obj.Attributes["ObjectCode"]?.Value, obj.SelectSingleNode("Comment")?.InnerText, null });
                    foreach (XmlNode entry in obj.SelectNodes("Entry"))
                    {
                        rows.Add(GetEntryRow(entry));
                    }
                }

                // Every row has Columns.Length cells, and the DataTable constructor turns the
                // remaining nulls into empty strings.
                string[,] data = new string[rows.Count, Columns.Length];
                for (int i = 0; i < rows.Count; i++)
                {
                    for (int j = 0; j < rows[i].Length; j++)
                    {
                        data[i, j] = rows[i][j];
                    }
                }
                retVal.Add(new ProfileRange(new DataTable(data) { Name = profile.Attributes["Name"]?.Value }));
            }
            return retVal;
        }

        private static void AddKeyRow(List<string[]> rows, XmlNode profile, string attribute, string key)
        {
            if (profile.Attributes[attribute] != null)
            {
                string[] row = new string[Columns.Length];
                row[0] = key;
                // Turns the "#x" prefix into "0x", the form that the DataTable hex helpers
                // recognise.
                row[1] = profile.Attributes[attribute].Value.Replace("#x", "0x");
                row[2] = profile.Attributes["Name"]?.Value;
                rows.Add(row);
            }
        }

        private static string[] GetEntryRow(XmlNode entry)
        {
            string text(string name) => entry.SelectSingleNode(name)?.InnerText;

            string datatype = text("DataType");
            if (string.IsNullOrEmpty(datatype))
            {
                // An entry without a DataType becomes a padding entry named after its bit length,
                // e.g. BitLength 8 gives "pad_8".
                datatype = "pad_" + text("BitLength");
            }

            // access lists such as "rP,rS,wO" become "RDPREOPSAFEOP,WROP"
            string access = text("Access");
            // Access text without a comma is kept unchanged. With a comma, each letter pair is
            // checked case-sensitively, so "rP,wP" gives "RDPREOP,WRPREOP".
            if (access != null && access.Contains(","))
            {
                string read = (access.Contains("rP") ? "PREOP" : "") + (access.Contains("rS") ? "SAFEOP" : "") + (access.Contains("rO") ? "OP" : "");
                string write = (access.Contains("wP") ? "PREOP" : "") + (access.Contains("wS") ? "SAFEOP" : "") + (access.Contains("wO") ? "OP" : "");
                access = string.Join(",", new[] { read.Length > 0 ? "RD" + read : null, write.Length > 0 ? "WR" + write : null }.Where(x => x != null));
            }

            string mapping = text("PdoMapping") ?? string.Empty;
            // Any "r" gives RX and any "t" gives TX, always in that order. Backup and Setting
            // values of exactly "true" give "b" and "s".
            mapping = (mapping.Contains("r") ? "RX" : "") + (mapping.Contains("t") ? "TX" : "");
            string storage = (text("Backup") == "true" ? "b" : "") + (text("Setting") == "true" ? "s" : "");

            List<string> testflags = new List<string>();
            foreach (XmlNode alt in entry.SelectNodes("AlternativeName"))
            {
                // The TestFlags column carries alternative names joined by "|". A "REGEX:" prefix
                // is stripped and the name is tagged as a regex name; other names are tagged as
                // plain alternative names.
                testflags.Add(alt.InnerText.StartsWith("REGEX:") ? "Regex_Name : " + alt.InnerText.Substring(6) : "Alt_Name : " + alt.InnerText);
            }

            // Entry values follow the positions in Columns, from SI at position 1 to TestFlags at
            // position 13.
            return new[] { null, entry.Attributes["Subindex"]?.Value, datatype, text("Name"), access, mapping, storage,
                entry.SelectSingleNode("Category/@Value")?.Value, text("DefaultValue"), text("MinValue"), text("MaxValue"), null, text("Comment"), string.Join("|", testflags) };
        }

        public static ObjectInfoCollection GetObjectDictionary(DataTable rawData)
        {
            var profileranges = new ProfileRangeCollection(rawData, true);
            if (profileranges == null || profileranges.Count == 0)
            {
                throw new ProfileNotFoundException("No Profile/Object dictionary defined");
            }
            return GetObjectDictionary(profileranges[0]);
        }

        public static ObjectInfoCollection GetObjectDictionary(ProfileRange profilerange)
        {
            if (profilerange == null)
            {
                throw new System.ArgumentNullException("'profilerange' shall not be null");
            }

            if (!string.IsNullOrEmpty(profilerange.Name))
            {
                // Reports progress through OnNewMessage only when the range has a name.
                OnNewMessage("Table parser | Parse the object dictionary '" + profilerange.Name + "'");
            }

            return new ObjectInfoCollection(profilerange);
        }

    }
}
