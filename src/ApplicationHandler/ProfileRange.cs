/*
 * Builds one profile range from the key/value rows at the top of a table block, where column 0
 * holds a key, column 1 its value and column 2 an optional name. Reading stops at the first
 * headline row, whose column positions are handed to the table's header columns. Index increments
 * left undefined get profile-specific defaults, and each default is reported as a warning through
 * OdFileHandler.OnNewMessage. A range with no name takes the table's name. Equality compares the
 * parsed identification and layout values, and hashing uses a subset of them.
 */
using System;

namespace ET9300Utilities.ApplicationHandler
{
    public class ProfileRange
    {
        public string Name { get; protected set; }
        public UInt16 DeviceProfile { get; protected set; }
        public UInt16 ModuleProfile { get; protected set; }
        public UInt16 ModuleSubProfile { get; protected set; }
        public string Specification { get; }
        public UInt16 TestFileId { get; protected set; }
        public Version Version { get; }
        public string ReferenceOD { get; protected set; }
        public UInt16 PdoIndexIncrement { get; }
        public UInt16 IndexIncrement { get; }
        /// <summary>
        /// Null means no Module Ident row was found. A parsed value is kept separately, so 0 stays
        /// distinguishable from absent.
        /// </summary>
        public UInt32? ModuleIdent { get { return this.m_ModuleIdent; } }
        private readonly UInt32? m_ModuleIdent;

        /// <summary>
        /// Dot-joined profile numbers, e.g. device 5001, module 2, sub 0 gives "5001.2.0".
        /// </summary>
        public String ProfileIdString
        {
            get
            {
                return string.Format("{0}.{1}.{2}", DeviceProfile, ModuleProfile, ModuleSubProfile);
            }
        }

        public DataTable Table { get; }


        /// <summary>
        /// Inside the constructor's warnings this may print only the ID string, because the
        /// fallback to the table name runs after them.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.Name))
            {
                return string.Format("{0} {1}", this.ProfileIdString, this.Name);
            }
            return ProfileIdString;
        }

        /// <summary>
        /// Leaves every property at its type default: Name, Specification and ReferenceOD are null,
        /// Table is null and Version is null.
        /// </summary>
        public ProfileRange() { }
        public ProfileRange(DataTable dt)
        {
            this.Table = dt;
            // Defaults for keys the table does not contain, so a missing row leaves zero or empty
            // rather than null.
            DeviceProfile = 0;
            ModuleProfile = 0;
            ModuleSubProfile = 0;
            Name = string.Empty;
            TestFileId = 0;
            Version = new Version();
            ReferenceOD = string.Empty;
            PdoIndexIncrement = 0;
            IndexIncrement = 0;
            Specification = string.Empty;
            m_ModuleIdent = null;
            // These flags record that the key row was present, even with value 0, so the defaults
            // below apply only when the row is absent.
            bool m_AlreadyDefinedIndexIncrement = false;
            bool m_AlreadyDefinedPdoIndexIncrement = false;
            for (int i = 0; i < Table.RowCount; i++)
            {
                // A headline row ends the metadata block. Any rows after it are never read as keys
                // here.
                if (Table[i].IsHeadline)
                {
                    //Update the column index
                    Table.HeaderColumns.Update(Table[i]);
                    break;
                }

                // Keys are matched by prefix, so a key cell with trailing text still matches. An
                // unparsable value aborts construction with a FormatException.
                if (dt[i][0].StartsWith("Device Profile"))
                {
                    UInt16 val = 0;
                    if (DataTable.TryToConvertStringToUint16(dt[i][1], out val))
                    {
                        DeviceProfile = val;
                    }
                    else
                    {
                        throw new FormatException("Failed to parse the 'Device Profile' : " + dt[i][1]);
                    }

                    // The device row only names the range if nothing has named it yet. Later
                    // module or sub-module rows with a nonzero profile and a name overwrite it.
                    if (string.IsNullOrEmpty(this.Name))
                        Name = dt[i][2];
                    continue;
                }
                else if (dt[i][0].StartsWith("Module Profile") || dt[i][0].StartsWith("Modul Profile"))
                {
                    UInt16 val = 0;
                    if (DataTable.TryToConvertStringToUint16(dt[i][1], out val))
                    {
                        ModuleProfile = val;
                    }
                    else if (dt[i][1] == "xxx")
                    {
                        ModuleProfile = 0;
                    }
                    else
                    {
                        throw new FormatException("Failed to parse the 'Module Profile' : " + dt[i][1]);
                    }
                    // A zero module profile never renames the range, even when a name is given.
                    if (ModuleProfile != 0 && !string.IsNullOrEmpty(dt[i][2]))
                    {
                        Name = dt[i][2];
                    }
                    continue;
                }
                else if (dt[i][0].StartsWith("Sub Module Profile") ||
                         dt[i][0].StartsWith("Sub Modul Profile") ||
                         dt[i][0].StartsWith("Module SubProfile") ||
                         dt[i][0].StartsWith("Module Sub Profile"))
                {
                    UInt16 val = 0;
                    if (DataTable.TryToConvertStringToUint16(dt[i][1], out val))
                    {
                        ModuleSubProfile = val;
                    }
                    else
                    {
                        throw new FormatException("Failed to parse the 'Sub Module Profile' : " + dt[i][1]);
                    }
                    if (ModuleSubProfile != 0 && !string.IsNullOrEmpty(dt[i][2]))
                    {
                        Name = dt[i][2];
                    }
                    continue;
                }
                else if (dt[i][0].StartsWith("Specification"))
                {
                    Specification = dt[i][1];
                    continue;
                }
                else if (dt[i][0].StartsWith("OD_Reference"))
                {
                    ReferenceOD = dt[i][1];
                    continue;
                }
                else if (dt[i][0].StartsWith("Test File ID"))
                {
                    // A cell that is null, empty or made only of lowercase 'x' characters, such as
                    // "xxxx", is skipped and leaves TestFileId at 0.
                    if (!string.IsNullOrEmpty(dt[i][1]?.Replace("x", "")))
                    {
                        UInt16 val = 0;
                        if (DataTable.TryToConvertStringToUint16(dt[i][1], out val))
                        {
                            TestFileId = val;
                        }
                        else
                        {
                            throw new FormatException("Failed to parse the 'Test File ID' : " + dt[i][1]);
                        }
                    }
                    continue;
                }
                else if (dt[i][0].StartsWith("Version") || dt[i][0].StartsWith("File Version"))
                {
                    // An empty cell keeps the default Version, which is 0.0.
                    if (!string.IsNullOrEmpty(dt[i][1]))
                    {
                        Version val;
                        if (Version.TryParse(dt[i][1], out val))
                        {
                            Version = val;
                        }
                        else
                        {
                            throw new FormatException("Failed to parse the '(file) version' : " + dt[i][1]);
                        }
                    }
                    continue;
                }
                else if (dt[i][0].StartsWith("IndexIncrement"))
                {
                    m_AlreadyDefinedIndexIncrement = true;
                    UInt16 val = 0;
                    if (DataTable.TryToConvertStringToUint16(dt[i][1], out val))
                    {
                        IndexIncrement = val;
                    }
                    else
                    {
                        throw new FormatException("Failed to parse the 'Index Increment' : " + dt[i][1]);
                    }
                    continue;
                }
                else if (dt[i][0].StartsWith("PdoIndexIncrement"))
                {
                    m_AlreadyDefinedPdoIndexIncrement = true;
                    UInt16 val = 0;
                    if (DataTable.TryToConvertStringToUint16(dt[i][1], out val))
                    {
                        PdoIndexIncrement = val;
                    }
                    else
                    {
                        throw new FormatException("Failed to parse the 'Pdo Index Increment' : " + dt[i][1]);
                    }
                    continue;
                }
                else if (dt[i][0].StartsWith("Module Ident") || dt[i][0].StartsWith("ModuleIdent"))
                {
                    UInt32 val = 0;
                    if (DataTable.TryToConvertStringToUint32(dt[i][1], out val))
                    {
                        m_ModuleIdent = val;
                    }
                    else
                    {
                        throw new FormatException("Failed to parse the 'Module Ident' : " + dt[i][1]);
                    }
                    continue;
                }
            }
            // Defaults apply only for device profiles 5001 and 5003 (0x10) and 402 (0x800). Any
            // other profile keeps IndexIncrement at 0 without a warning.
            if (!m_AlreadyDefinedIndexIncrement)
            {
                if (this.DeviceProfile == 5003 || this.DeviceProfile == 5001)
                {
                    OdFileHandler.OnNewMessage(MessageType.Warning, "'{0}' The IndexIncrement is not defined it will be set to 0x10", this.ToString());
                    IndexIncrement = 0x10;
                }
                else if (this.DeviceProfile == 402)
                {
                    OdFileHandler.OnNewMessage(MessageType.Warning, "'{0}' The IndexIncrement is not defined it will be set to 0x800", this.ToString());
                    IndexIncrement = 0x800;
                }
            }
            // PDO defaults: 5003 gets 0x2, 5001 gets 0x1 and 402 gets 0x10. Other profiles stay 0.
            if (!m_AlreadyDefinedPdoIndexIncrement)
            {
                if (this.DeviceProfile == 5003)
                {
                    OdFileHandler.OnNewMessage(MessageType.Warning, "'{0}' The PdoIndexIncrement is not defined it will be set to 0x2", this.ToString());
                    this.PdoIndexIncrement = 0x2;
                }
                else if (this.DeviceProfile == 5001)
                {
                    OdFileHandler.OnNewMessage(MessageType.Warning, "'{0}' The PdoIndexIncrement is not defined it will be set to 0x1", this.ToString());
                    this.PdoIndexIncrement = 0x1;
                }
                else if (this.DeviceProfile == 402)
                {
                    OdFileHandler.OnNewMessage(MessageType.Warning, "'{0}' The PdoIndexIncrement is not defined it will be set to 0x10", this.ToString());
                    this.PdoIndexIncrement = 0x10;
                }
            }

            

            // Runs last so that every name row has had its chance. If none gave a name, the
            // table's name is used.
            if (string.IsNullOrEmpty(Name))
            {
                Name = dt.Name;
            }
        }



        /// <summary>
        /// Compares the trimmed names and nine further values. ModuleIdent and Table are not
        /// compared. Version uses the value-comparing != operator. A non-ProfileRange argument
        /// falls back to object.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as ProfileRange;

            if (item == null)
            {
                return base.Equals(obj);
            }
            if (this.Name.Trim() != item.Name.Trim()) return false;
            if (this.DeviceProfile != item.DeviceProfile) return false;
            if (this.ModuleProfile != item.ModuleProfile) return false;
            if (this.ModuleSubProfile != item.ModuleSubProfile) return false;
            if (this.Specification != item.Specification) return false;
            if (this.TestFileId != item.TestFileId) return false;
            if (this.Version != item.Version) return false;
            if (this.ReferenceOD != item.ReferenceOD) return false;
            if (this.PdoIndexIncrement != item.PdoIndexIncrement) return false;
            if (this.IndexIncrement != item.IndexIncrement) return false;
            
            return true;
        }

        /// <summary>
        /// Hashes the name and profiles that Equals compares, so equal ranges hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name?.Trim(), DeviceProfile, ModuleProfile, ModuleSubProfile).GetHashCode();
        }
    }
}
