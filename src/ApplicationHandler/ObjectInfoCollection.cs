/*
 * Holds an object dictionary as ObjectInfo items keyed by their 16-bit index. Each insert or
 * replace sets the item's ParentDictionary back to this collection. It is filled from an ESI
 * Device/Module, a TcModuleClass or an offline Dictionary XML node, from the rows of a table
 * profile range, or from a file through a handler picked by extension. It can write the offline
 * dictionary XML back out and validate PDO mapping and SM assign objects against the entries they
 * reference. It can also inherit objects from an included dictionary and generate PDO mapping and
 * SM assign objects. AutoCreateSmAssignObjects reads RxPdos and TxPdos, so mapping objects must
 * exist, or be generated by AutoCreatePdoMappingObjects, before it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace ET9300Utilities.ApplicationHandler
{
    /// <summary>
    /// Object dictionary: the objects of a device or a module, keyed by their index.
    /// </summary>
    public class ObjectInfoCollection : KeyedCollection<ushort, ObjectInfo>
    {
        /// <summary>
        /// Name of the dictionary (device or module name)
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Module ident, null for a device dictionary
        /// </summary>
        public uint? ModuleIdent { get; private set; }
        /// <summary>
        /// Both ESI devices and ESI modules fill DeviceProfile from Profile/ProfileNo.
        /// ModuleProfile is set only from a dictionary attribute, a ProfileRange or Copy.
        /// </summary>
        public ushort DeviceProfile { get; set; }
        public ushort ModuleProfile { get; set; }
        /// <summary>
        /// Index offset of the objects from one module slot to the next
        /// </summary>
        public ushort ObjectIndexIncrement { get; set; }
        /// <summary>
        /// Index offset of the PDO mapping objects from one module slot to the next
        /// </summary>
        public ushort PdoMappingObjectIndexIncrement { get; set; }

        /// <summary>
        /// Name of the object dictionary header file (without extension)
        /// </summary>
        public string OdFileName => SourceFileHandler.GetValidFileName(Name ?? string.Empty) + "Objects";

        /// <summary>
        /// Prefix of the source code variables; modules get one so that their names differ from the device's
        /// </summary>
        public string SourceCodePrefix => ModuleIdent.HasValue ? string.Format("M{0:X}", ModuleIdent.Value) : null;

        /// <summary>
        /// The object with the given index, null if it is not defined (as EntryInfoCollection does for sub indexes)
        /// </summary>
        public new ObjectInfo this[ushort index] => Contains(index) ? base[index] : null;

        /// <summary>
        /// The index order sets the order of the sub indexes that AutoCreateSmAssignObjects writes
        /// into 0x1C12; TxPdos does the same for 0x1C13.
        /// </summary>
        public IEnumerable<ObjectInfo> RxPdos => this.Where(x => x.IsRxPdoMappingObject).OrderBy(x => x.Index);

        public IEnumerable<ObjectInfo> TxPdos => this.Where(x => x.IsTxPdoMappingObject).OrderBy(x => x.Index);

        /// <summary>
        /// The master shall download the PDO assignment: the device is modular, the module maps process data
        /// or an assignment entry is writable.
        /// </summary>
        public bool PdoAssignRequired
        {
            get
            {
                // Either condition is enough: the 0xF030 object marks a modular device, or a
                // module dictionary holds at least one mapping object. Otherwise the result
                // depends only on the writable flags of the existing SM assign objects.
                // CreateSmAssignObject reads this before it adds its new object. So when 0x1C13 is
                // created, the answer can depend on the 0x1C12 object created just before it.
                if (Contains((ushort)0xF030) || (ModuleIdent.HasValue && this.Any(x => x.IsPdoMappingObject)))
                    return true;
                return this.Any(x => ObjectInfo.IsSmAssignObjectIndex(x.Index) && x.Entries.Any(e => IsWritable(e.Flags)));
            }
        }

        /// <summary>
        /// The master shall download the PDO mapping: all mapping objects are writable.
        /// </summary>
        public bool PdoConfigRequired
        {
            get
            {
                var mappings = this.Where(x => x.IsPdoMappingObject).ToList();
                // The Count guard is needed because All is true on an empty sequence; without it,
                // a dictionary with no mapping objects would report that a mapping download is
                // required. A mapping object with no entries counts as writable.
                return mappings.Count > 0 && mappings.All(x => x.Entries.All(e => IsWritable(e.Flags)));
            }
        }

        public ObjectInfoCollection()
        {
        }

        /// <summary>
        /// Create the dictionary of an offline dictionary ("Dictionary"), an ESI "Device" or "Module"
        /// (Profile/Dictionary) or a "TcModuleClass" (DataTypes)
        /// </summary>
        /// <param name="node">dictionary node, null gives an empty dictionary</param>
        public ObjectInfoCollection(XmlNode node)
        {
            // A null node yields an empty, unnamed dictionary without an exception.
            if (node == null)
                return;

            XmlNode dict = node;
            // For ESI nodes, Name, profile and (for a Module only) ident come from the node
            // itself. If Profile/Dictionary is missing, the method returns before the attributes
            // are read, and the result has these values but no objects.
            if (node.Name == "Device" || node.Name == "Module")
            {
                Name = node.SelectSingleNode("Name")?.InnerText;
                ushort profile;
                if (EsiFileHandler.TryGetUint16(node.SelectSingleNode("Profile/ProfileNo")?.InnerText, out profile))
                    DeviceProfile = profile;
                uint ident;
                if (node.Name == "Module" && EsiFileHandler.TryGetUint32(node.SelectSingleNode("Type/@ModuleIdent")?.Value, out ident))
                    ModuleIdent = ident;
                dict = node.SelectSingleNode("Profile/Dictionary");
                if (dict == null)
                    return;
            }
            else if (node.Name == "TcModuleClass")
            {
                Name = node.SelectSingleNode("Modules/Module/Name")?.InnerText;
                // The first Dictionary element at any depth is used; if there is none, the
                // TcModuleClass node itself is treated as the dictionary.
                dict = node.SelectSingleNode(".//Dictionary") ?? node;
            }
            // This runs after the values read above, so a Name or ModuleIdent attribute on the
            // dictionary element overrides the value taken from the ESI node.
            ReadDictionaryAttributes(dict);

            var dataTypes = new Dictionary<string, XmlNode>();
            foreach (XmlNode dt in dict.SelectNodes("DataTypes/DataType"))
            {
                string dtName = dt.SelectSingleNode("Name")?.InnerText;
                // When several data types share a name, the first one wins. Unnamed data types are
                // dropped, so objects can't refer to them.
                if (!string.IsNullOrEmpty(dtName) && !dataTypes.ContainsKey(dtName))
                    dataTypes.Add(dtName, dt);
            }
            foreach (var dt in dataTypes)
            {
                // Only enum types named like "DT8000EN03" (DT, four hex digits, EN, two decimal
                // digits) with EnumInfo children become objects. They are added before the Objects
                // list, so an Object with the same index makes Add throw the KeyedCollection
                // duplicate-key ArgumentException.
                if (System.Text.RegularExpressions.Regex.IsMatch(dt.Key, "^DT[0-9A-Fa-f]{4}EN[0-9]{2}$") && dt.Value.SelectSingleNode("EnumInfo") != null)
                    Add(ParseEnum(dt.Value));
            }
            // Objects keep the order of the XML. A repeated index throws in Add, as above.
            foreach (XmlNode obj in dict.SelectNodes("Objects/Object"))
                Add(ParseObject(obj, dataTypes));
        }

        /// <summary>
        /// Create the dictionary out of the rows of a table profile range: an object row holds the index,
        /// the entry rows below it the sub indexes (a variable holds its entry on the object row).
        /// </summary>
        public ObjectInfoCollection(ProfileRange range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            Name = range.Name;
            ModuleIdent = range.ModuleIdent;
            DeviceProfile = range.DeviceProfile;
            ModuleProfile = range.ModuleProfile;
            ObjectIndexIncrement = range.IndexIncrement;
            PdoMappingObjectIndexIncrement = range.PdoIndexIncrement;

            DataTable dt = range.Table;
            // The search moves forward to the headline row. If there is no headline, row ends at
            // RowCount, the loop below starts past the end and no objects are created.
            int row = 0;
            while (row < dt.RowCount && !dt[row].IsHeadline)
                row++;

            ObjectInfo obj = null;
            // The first row++ steps past the headline itself, so parsing starts on the first row
            // beneath it.
            for (row++; row < dt.RowCount; row++)
            {
                DataRow dr = dt[row];
                // Skipped rows keep obj unchanged, so entry rows after a blank or disabled row
                // still belong to the last object.
                if (dr.IsDisabledOrEmpty)
                    continue;
                try
                {
                    string index = dr[ColumnType.Index];
                    if (!string.IsNullOrEmpty(index))
                    {
                        ushort idx;
                        if (!EsiFileHandler.TryGetUint16(index, out idx))
                            throw new FormatException(string.Format("Failed to parse the index '{0}'", index));
                        // A non-empty Index cell starts a new object, and it becomes the target of
                        // all following entry rows. Callback cells that are empty are stored as
                        // null.
                        obj = new ObjectInfo(idx, dr[ColumnType.Name])
                        {
                            CoeReadCallback = NullIfEmpty(dr[ColumnType.CoEReadCallback]),
                            CoeWriteCallback = NullIfEmpty(dr[ColumnType.CoEWriteCallback]),
                            ReqObjectCode = GetObjectCode(dr[ColumnType.ObjectCode])
                        };
                        // The object is added before its entries, so a duplicate index fails here
                        // and is reported with this row's number.
                        Add(obj);
                        // a variable defines its value on the object row
                        if (string.IsNullOrEmpty(dr[ColumnType.DataType]))
                        {
                            // If the DataType cell is empty, the row only describes the object and
                            // its comment. If a data type is present, control falls through, and
                            // the same row is also parsed below as an entry.
                            obj.Comment = NullIfEmpty(dr[ColumnType.Comment]);
                            continue;
                        }
                    }
                    else if (obj == null)
                        throw new FormatException("An entry is defined before its object");

                    // The text "partial" is removed before the range test. "1..8", "1…8" and "1-8"
                    // are ranges; a hyphen at position 0, as in "-1", is not.
                    string si = dr[ColumnType.Subindex].Replace("partial", "");
                    if (si.Contains("..") || si.Contains("…") || si.Trim().IndexOf('-') > 0)
                    {
                        // A null group skips the row. Otherwise the group description is kept on
                        // the object and each of its expanded entries is also added on its own.
                        var group = EntryGroupDescription.Parse(obj, dr);
                        if (group == null)
                            continue;
                        if (obj.EntryGroups == null)
                            obj.EntryGroups = new EntryGroupDescriptionCollection();
                        obj.EntryGroups.Add(group);
                        foreach (var ei in group.GetEntries())
                            obj.AddEntry(ei);
                    }
                    else
                    {
                        // An empty sub index, which is the case for a variable defined on its
                        // object row, is parsed as sub index 0. Otherwise EntryInfo.Parse takes
                        // the sub index from the row. A null result drops the row.
                        var ei = string.IsNullOrEmpty(si) ? EntryInfo.Parse(obj, dr, 0) : EntryInfo.Parse(obj, dr);
                        if (ei != null)
                            obj.AddEntry(ei);
                    }
                }
                catch (Exception ex)
                {
                    // Every row fault is rethrown with the range name, a 1-based row number and
                    // the row text, and the original exception is kept as the inner exception.
                    // Example: row index 4 is reported as "row 5".
                    throw new Exception(string.Format("'{0}' row {1} ({2}): {3}", range.Name, row + 1, dr, ex.Message), ex);
                }
            }
        }

        /// <summary>
        /// Parse an object dictionary file, the handler is chosen by the extension
        /// (.csv, .eds, .tmc, .profile)
        /// </summary>
        public static ObjectInfoCollection Parse(string file)
        {
            OdFileHandler handler;
            // The extension is matched case-insensitively, so ".EDS" also selects the EDS handler.
            // Any other extension throws NotSupportedException before anything is read.
            switch (Path.GetExtension(file).ToLower())
            {
                case ".csv": handler = new RawTableParser(); break;
                case ".eds": handler = new EdsFileHandler(); break;
                case ".tmc": handler = new TmcFileHandler(); break;
                case ".profile": handler = new ProfileFileParser(); break;
                default:
                    throw new NotSupportedException(string.Format("The file type '{0}' is not supported", Path.GetExtension(file)));
            }
            // OdFile is set before ParseFile, so the handler knows the file during parsing.
            handler.OdFile = file;
            ObjectInfoCollection retVal = handler.ParseFile(file);
            // If the file gives no name, the file name is used instead; for example,
            // "MyDevice.eds" becomes "MyDevice".
            if (string.IsNullOrEmpty(retVal.Name))
                retVal.Name = Path.GetFileNameWithoutExtension(file);
            return retVal;
        }

        /// <summary>
        /// Parse a dictionary node (see ObjectInfoCollection(XmlNode))
        /// </summary>
        public static ObjectInfoCollection Parse(XmlNode node)
        {
            return new ObjectInfoCollection(node);
        }

        protected override ushort GetKeyForItem(ObjectInfo item)
        {
            return item.Index;
        }

        protected override void InsertItem(int index, ObjectInfo item)
        {
            base.InsertItem(index, item);
            // The back-reference is set only after base.InsertItem succeeds, so an item rejected
            // for a duplicate index keeps its previous parent.
            item.ParentDictionary = this;
        }

        protected override void SetItem(int index, ObjectInfo item)
        {
            base.SetItem(index, item);
            item.ParentDictionary = this;
        }

        /// <summary>
        /// Create a copy of the dictionary and its objects
        /// </summary>
        public ObjectInfoCollection Copy()
        {
            // Objects are added as copies, and InsertItem re-parents each copy to the new
            // collection. The source objects stay attached to this one.
            ObjectInfoCollection retVal = new ObjectInfoCollection()
            {
                Name = Name,
                ModuleIdent = ModuleIdent,
                DeviceProfile = DeviceProfile,
                ModuleProfile = ModuleProfile,
                ObjectIndexIncrement = ObjectIndexIncrement,
                PdoMappingObjectIndexIncrement = PdoMappingObjectIndexIncrement
            };
            foreach (ObjectInfo oi in this)
                retVal.Add(oi.Copy());
            return retVal;
        }

        /// <summary>
        /// Two dictionaries are equal if their description and all objects are equal
        /// </summary>
        public override bool Equals(object obj)
        {
            ObjectInfoCollection other = obj as ObjectInfoCollection;
            if (other == null)
                return false;
            // The cheap property and count checks run first. Objects are then matched by index
            // rather than position, so two dictionaries built in a different order can still be
            // equal.
            if (Name != other.Name || ModuleIdent != other.ModuleIdent || DeviceProfile != other.DeviceProfile
                || ModuleProfile != other.ModuleProfile || ObjectIndexIncrement != other.ObjectIndexIncrement
                || PdoMappingObjectIndexIncrement != other.PdoMappingObjectIndexIncrement || Count != other.Count)
                return false;
            foreach (ObjectInfo oi in this)
            {
                if (!other.Contains(oi.Index) || !oi.Equals(other[oi.Index]))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Only ModuleIdent and Count are used. Both are compared in Equals, so equal
            // dictionaries always get the same hash; a null ModuleIdent contributes 0.
            return ModuleIdent.GetHashCode() ^ Count;
        }

        /// <summary>
        /// Create the offline dictionary element ("Dictionary" with "DataTypes" and "Objects")
        /// </summary>
        /// <param name="reduced">skip the default values of sub index 0</param>
        /// <param name="enhanced">add the tool information (dictionary description, categories, callbacks)</param>
        public XmlNode CreateOfflineDictionary(bool reduced, bool enhanced)
        {
            // Each call builds its own XmlDocument. The returned element is that document's root.
            XmlDocument doc = new XmlDocument();
            XmlElement dict = doc.CreateElement("Dictionary");
            doc.AppendChild(dict);
            if (enhanced)
            {
                if (!string.IsNullOrEmpty(Name))
                    dict.SetAttribute("Name", Name);
                if (ModuleIdent.HasValue)
                    dict.SetAttribute("ModuleIdent", string.Format("#x{0:X8}", ModuleIdent.Value));
                dict.SetAttribute("DeviceProfile", DeviceProfile.ToString());
                dict.SetAttribute("ModuleProfile", ModuleProfile.ToString());
                dict.SetAttribute("IndexIncrement", string.Format("#x{0:X}", ObjectIndexIncrement));
                dict.SetAttribute("PdoIndexIncrement", string.Format("#x{0:X}", PdoMappingObjectIndexIncrement));
            }
            XmlElement dataTypes = doc.CreateElement("DataTypes");
            XmlElement objects = doc.CreateElement("Objects");
            List<string> dataTypeNames = new List<string>();
            // Sorting by index fixes the output order, so the first object that creates a data
            // type name is the one whose definition is kept.
            foreach (ObjectInfo oi in this.OrderBy(x => x.Index))
            {
                List<XmlElement> types = oi.CreateDataTypeNodes(doc, enhanced);
                if (types != null)
                {
                    foreach (XmlElement dt in types.Where(x => x != null))
                    {
                        string dtName = dt.SelectSingleNode("Name")?.InnerText;
                        // A data type name that has already been written is skipped. Later objects
                        // that share the name reuse the first definition.
                        if (dataTypeNames.Contains(dtName))
                            continue;
                        dataTypeNames.Add(dtName);
                        // a kept dictionary holds sub index 0 only where the object defines it
                        XmlNode si0 = dt.SelectSingleNode("SubItem[SubIdx='0']");
                        // The check applies only to the object's own type, formatted without
                        // padding (index 0x1C12 gives "DT1C12"). It runs after the name has been
                        // recorded, so the removal affects only this one written copy.
                        if (enhanced && si0 != null && dtName == string.Format("DT{0:X}", oi.Index) && !oi.Entries.Contains(0))
                            dt.RemoveChild(si0);
                        dataTypes.AppendChild(dt);
                    }
                }
                XmlElement xObj = oi.CreateObjectNode(doc, reduced, enhanced);
                if (xObj != null)
                    objects.AppendChild(xObj);
            }
            // DataTypes and Objects are always appended, even when they are empty.
            dict.AppendChild(dataTypes);
            dict.AppendChild(objects);
            return dict;
        }

        /// <summary>
        /// Length in bytes of the process data assigned by the given SM assign object
        /// </summary>
        public ushort GetProcessDataLength(ushort smAssignIdx)
        {
            // Zero is returned both for an index that is not an SM assign index and for one that
            // is absent, so callers can't tell these apart from an empty assignment.
            if (!ObjectInfo.IsSmAssignObjectIndex(smAssignIdx) || !Contains(smAssignIdx))
                return 0;
            int bits = 0;
            foreach (EntryInfo assign in this[smAssignIdx].Entries.Where(x => x.Subindex > 0 && !string.IsNullOrEmpty(x.DefaultData)))
            {
                // An assign entry is skipped if its default value is not a ushort, is 0 or names a
                // PDO that is missing here.
                ushort? pdo = assign.DefaultValue as ushort?;
                if (pdo == null || pdo == 0 || !Contains(pdo.Value))
                    continue;
                foreach (EntryInfo map in this[pdo.Value].Entries.Where(x => x.Subindex > 0 && !string.IsNullOrEmpty(x.DefaultData)))
                    bits += (int)(((map.DefaultValue as uint?) ?? 0) & 0xFF);
            }
            // Bits are rounded up to whole bytes. Example: mappings of 8 and 16 bits give (24+7)/8
            // = 3 bytes; 20 bits also give 3.
            return (ushort)((bits + 7) / 8);
        }

        /// <summary>
        /// Check the objects, each fault is reported through the logger
        /// </summary>
        /// <param name="sscRules">check also that the source code of the objects can be created</param>
        /// <returns>true if no fault was found</returns>
        public bool ValidateObjects(bool sscRules, ILogger logger)
        {
            bool result = true;
            // The document is only scratch space. The nodes built for each object are thrown away;
            // what matters is whether creating them throws.
            XmlDocument doc = new XmlDocument();
            foreach (ObjectInfo oi in this)
            {
                try
                {
                    // An object below 0x1000 may have no object code; any object at or above
                    // 0x1000 must have one.
                    if (oi.ObjCode == ObjectCode.NotSet && oi.Index >= 0x1000)
                        throw new Exception("the object has no object code (no entries or data types defined)");
                    oi.CreateDataTypeNodes(doc, false);
                    oi.CreateObjectNode(doc, false, false);
                    if (sscRules && oi.Index >= 0x1000)
                    {
                        // Source-code creation is tried only with sscRules set, and only for
                        // objects at or above 0x1000. This dictionary is passed to
                        // CreateObjectDefCode.
                        oi.CreateObjectDefCode(this);
                        oi.CreateObjectDictionaryEntry();
                    }
                }
                catch (Exception ex)
                {
                    // Once an object has failed here, the mapping and assign checks below are
                    // skipped for it, so one broken object yields one message.
                    result = Fault(logger, "0x{0:X4} {1}", oi.Index, ex.Message);
                    continue;
                }

                if (oi.IsPdoMappingObject)
                {
                    foreach (EntryInfo ei in oi.Entries.Where(x => x.Subindex > 0 && !string.IsNullOrEmpty(x.DefaultData)))
                    {
                        // A mapping value packs index, sub index and bit length. Example:
                        // 0x60000110 gives index 0x6000, sub index 1 and 16 bits.
                        uint map = (ei.DefaultValue as uint?) ?? 0;
                        ushort idx = (ushort)(map >> 16);
                        ushort si = (ushort)((map >> 8) & 0xFF);
                        int bitlength = (int)(map & 0xFF);
                        // index 0 maps padding bits
                        if (idx == 0)
                            continue;
                        // Contains guards the nullable indexer. The sub index lookup of the
                        // entries returns null for an undefined sub index, which reports a missing
                        // entry rather than throwing.
                        EntryInfo mapped = Contains(idx) ? this[idx][si] : null;
                        if (mapped == null)
                            result = Fault(logger, "0x{0:X4}:{1} maps the entry 0x{2:X4}:{3} which does not exist", oi.Index, ei.Subindex, idx, si);
                        else if (mapped.Bitlength != bitlength)
                            result = Fault(logger, "0x{0:X4}:{1} maps 0x{2:X4}:{3} with {4} bits, the entry has {5} bits", oi.Index, ei.Subindex, idx, si, bitlength, mapped.Bitlength);
                        else if (!mapped.Flags.HasFlag(oi.IsRxPdoMappingObject ? EntryFlags.mapRxPDO : EntryFlags.mapTxPDO))
                            result = Fault(logger, "0x{0:X4}:{1} maps 0x{2:X4}:{3} which is not mappable in this direction", oi.Index, ei.Subindex, idx, si);
                    }
                }
                else if (ObjectInfo.IsSmAssignObjectIndex(oi.Index))
                {
                    foreach (EntryInfo ei in oi.Entries.Where(x => x.Subindex > 0 && !string.IsNullOrEmpty(x.DefaultData)))
                    {
                        ushort pdo = (ei.DefaultValue as ushort?) ?? 0;
                        // If the 0xF030 object is present, assigned PDOs missing from this
                        // dictionary are accepted, since they may belong to modules.
                        if (pdo != 0 && !Contains(pdo) && !Contains((ushort)0xF030))
                            result = Fault(logger, "0x{0:X4}:{1} assigns the PDO 0x{2:X4} which does not exist", oi.Index, ei.Subindex, pdo);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Add the objects of the given (included) dictionary; objects already defined here are
        /// completed by the included ones.
        /// </summary>
        public void InheritObjects(ObjectInfoCollection od, ILogger logger)
        {
            if (od == null)
                return;
            foreach (ObjectInfo oi in od)
            {
                // New indexes are added as copies, so the included dictionary stays unchanged and
                // keeps its objects' parent. An existing object is merged through InheritFrom. A
                // false result from it is logged as a warning only if a logger is given.
                if (!Contains(oi.Index))
                    Add(oi.Copy());
                else if (!this[oi.Index].InheritFrom(oi, logger))
                    logger?.NewMessage(MessageType.Warning, "0x{0:X}, the included object is overwritten", oi.Index);
            }
        }

        /// <summary>
        /// Create the PDO mapping objects (0x1600-0x17FF, 0x1A00-0x1BFF) of the mappable entries
        /// </summary>
        /// <param name="overwrite">replace existing mapping objects, otherwise existing mappings are kept</param>
        /// <param name="alignBytes">alignment of the mapped process data</param>
        public void AutoCreatePdoMappingObjects(ILogger logger, bool overwrite, ushort alignBytes)
        {
            // The list is taken before any removal. Removing from the collection while enumerating
            // it directly would throw InvalidOperationException.
            var existing = this.Where(x => x.IsPdoMappingObject).ToList();
            if (existing.Count > 0 && !overwrite)
            {
                // Without overwrite, existing mappings are left untouched and only an info message
                // is logged.
                logger?.NewMessage(MessageType.Info, "'{0}' the PDO mapping objects are already defined", Name);
                return;
            }
            // The old mapping objects are removed before generation, so the generator sees only
            // the remaining objects and can reuse the mapping indexes without a duplicate-key
            // failure.
            foreach (ObjectInfo oi in existing)
                Remove(oi.Index);
            foreach (ObjectInfo oi in PdoMappingObjectHandler.CreatePdoMappingObjects(this, logger, DeviceProfile, ObjectIndexIncrement, alignBytes))
                Add(oi);
        }

        /// <summary>
        /// Create the SM assign objects 0x1C12 (RxPDOs) and 0x1C13 (TxPDOs). A modular device (0xF030)
        /// gets PdoMappingObjectIndexIncrement entries per slot for the module PDOs in front of its own PDOs.
        /// </summary>
        /// <param name="overwrite">replace existing SM assign objects</param>
        public void AutoCreateSmAssignObjects(ILogger logger, bool overwrite)
        {
            // Example: an 0xF030 object with Entries.NumEntries 5 and a
            // PdoMappingObjectIndexIncrement of 2 reserves 10 zero entries in front of the
            // device's own PDOs. Without 0xF030, nothing is reserved.
            int moduleEntries = Contains((ushort)0xF030) ? this[(ushort)0xF030].Entries.NumEntries * PdoMappingObjectIndexIncrement : 0;
            // ToList fixes the PDO list before CreateSmAssignObject changes the collection.
            CreateSmAssignObject(logger, overwrite, 0x1C12, "SyncManager 2 assignment", RxPdos.ToList(), moduleEntries);
            CreateSmAssignObject(logger, overwrite, 0x1C13, "SyncManager 3 assignment", TxPdos.ToList(), moduleEntries);
        }

        private void CreateSmAssignObject(ILogger logger, bool overwrite, ushort index, string name, List<ObjectInfo> pdos, int moduleEntries)
        {
            // Nothing is created when there are neither PDOs nor module slots. An existing object
            // is kept unless overwrite is set.
            if (pdos.Count == 0 && moduleEntries == 0)
                return;
            if (Contains(index))
            {
                if (!overwrite)
                    return;
                Remove(index);
            }
            logger?.NewMessage(MessageType.Info, "Create SM assign object 0x{0:X}", index);
            ObjectInfo obj = new ObjectInfo(index, name, ObjectCode.Array);
            // Every entry, sub index 0 included, gets the same access flags: read-only, plus
            // writable in PreOP when the master must download the assignment.
            EntryFlags flags = PdoAssignRequired ? EntryFlags.ronly | EntryFlags.wP : EntryFlags.ronly;
            obj.AddEntry(new EntryInfo(obj, 0, "UINT8", flags));
            byte si = 1;
            for (int i = 0; i < moduleEntries; i++)
                obj.AddEntry(new EntryInfo(obj, si++, "UINT16", flags, "0000"));
            foreach (ObjectInfo pdo in pdos)
                obj.AddEntry(new EntryInfo(obj, si++, "UINT16", flags, BaseDataTypeHandler.ushortSwap(pdo.Index).ToString("X04")));
            Add(obj);
        }

        #region Helper

        private static bool IsWritable(EntryFlags flags)
        {
            // Any bit of the EntryFlags.wonly mask counts as writable.
            return (flags & EntryFlags.wonly) != 0;
        }

        private static bool Fault(ILogger logger, string format, params object[] args)
        {
            // Fault always returns false, so callers assign it to their result, and one fault
            // keeps the result false.
            logger?.NewMessage(MessageType.Error, format, args);
            return false;
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static ObjectCode GetObjectCode(string code)
        {
            // Matching ignores case and surrounding blanks. For example, " var " gives Variable,
            // while blank or null gives NotSet. Unknown text throws, and the row loop wraps the
            // exception with the row number.
            switch ((code ?? string.Empty).Trim().ToUpper())
            {
                case "": return ObjectCode.NotSet;
                case "VAR": case "VARIABLE": return ObjectCode.Variable;
                case "ARRAY": return ObjectCode.Array;
                case "RECORD": return ObjectCode.Record;
                default: throw new FormatException(string.Format("Unsupported object code '{0}'", code));
            }
        }

        private void ReadDictionaryAttributes(XmlNode dict)
        {
            // Attributes is null for nodes that are not elements; in that case nothing changes.
            if (dict.Attributes == null)
                return;
            ushort val;
            uint ident;
            // Each attribute is optional. An attribute that is missing or can't be parsed leaves
            // the value already set.
            if (dict.Attributes["Name"] != null)
                Name = dict.Attributes["Name"].Value;
            if (EsiFileHandler.TryGetUint32(dict.Attributes["ModuleIdent"]?.Value, out ident))
                ModuleIdent = ident;
            if (EsiFileHandler.TryGetUint16(dict.Attributes["DeviceProfile"]?.Value, out val))
                DeviceProfile = val;
            if (EsiFileHandler.TryGetUint16(dict.Attributes["ModuleProfile"]?.Value, out val))
                ModuleProfile = val;
            if (EsiFileHandler.TryGetUint16(dict.Attributes["IndexIncrement"]?.Value, out val))
                ObjectIndexIncrement = val;
            if (EsiFileHandler.TryGetUint16(dict.Attributes["PdoIndexIncrement"]?.Value, out val))
                PdoMappingObjectIndexIncrement = val;
        }

        /// <summary>
        /// Read the access, mapping and storage flags of an ESI "Flags" element
        /// </summary>
        private static EntryFlags ParseFlags(XmlNode flags)
        {
            EntryFlags retVal = EntryFlags.none;
            if (flags == null)
                return retVal;
            XmlNode access = flags.SelectSingleNode("Access");
            if (access != null)
            {
                // The access text is searched for letters: "ro" gives only read flags, and "rw"
                // gives both read and write flags. Missing Access leaves all access flags clear.
                if (access.InnerText.Contains("r"))
                    retVal |= ParseStates(access.Attributes["ReadRestrictions"]?.Value, EntryFlags.rP, EntryFlags.rS, EntryFlags.rO);
                if (access.InnerText.Contains("w"))
                    retVal |= ParseStates(access.Attributes["WriteRestrictions"]?.Value, EntryFlags.wP, EntryFlags.wS, EntryFlags.wO);
            }
            // Lower-casing makes "R", "T" and "RT" work the same as lower-case text: "r" sets Rx
            // and "t" sets Tx mapping.
            string mapping = (flags.SelectSingleNode("PdoMapping")?.InnerText ?? string.Empty).ToLower();
            if (mapping.Contains("r"))
                retVal |= EntryFlags.mapRxPDO;
            if (mapping.Contains("t"))
                retVal |= EntryFlags.mapTxPDO;
            if (EsiFileHandler.GetBool(flags.SelectSingleNode("Backup")?.InnerText))
                retVal |= EntryFlags.backup;
            if (EsiFileHandler.GetBool(flags.SelectSingleNode("Setting")?.InnerText))
                retVal |= EntryFlags.setting;
            return retVal;
        }

        private static EntryFlags ParseStates(string restrictions, EntryFlags preop, EntryFlags safeop, EntryFlags op)
        {
            // With no restriction, access is granted in all three states.
            if (string.IsNullOrEmpty(restrictions))
                return preop | safeop | op;
            EntryFlags retVal = EntryFlags.none;
            // States are separated by '_' and matched ignoring case. For example, "PreOP_SafeOP"
            // gives the PreOP and SafeOP flags. Unknown tokens are ignored, so text that contains
            // only unknown tokens gives no access.
            foreach (string state in restrictions.Split('_'))
            {
                switch (state.ToUpper())
                {
                    case "PREOP": retVal |= preop; break;
                    case "SAFEOP": retVal |= safeop; break;
                    case "OP": retVal |= op; break;
                }
            }
            return retVal;
        }

        private static EntryRequired ParseCategory(XmlNode flags)
        {
            EntryRequired retVal;
            string category = flags?.SelectSingleNode("Category")?.InnerText;
            // Enum.TryParse is case-sensitive here, and it also accepts numeric text. Missing or
            // unknown text falls back to nd.
            if (!string.IsNullOrEmpty(category) && Enum.TryParse(category, out retVal))
                return retVal;
            return EntryRequired.nd;
        }

        /// <summary>
        /// Create an entry with the given ESI data type and bit size
        /// </summary>
        private static EntryInfo CreateEntry(ObjectInfo obj, byte si, string name, string type, string bitsize, XmlNode flags)
        {
            EntryInfo ei = new EntryInfo(obj, si, type);
            int bits;
            // The bit length that the data type gives is overridden only when BitSize parses and
            // differs. A missing BitSize keeps the type's length.
            if (int.TryParse(bitsize, out bits) && bits != ei.Bitlength)
                ei.Bitlength = bits;
            ei.Name = name;
            ei.Flags = ParseFlags(flags);
            ei.Required = ParseCategory(flags);
            return ei;
        }

        /// <summary>
        /// Set the default, minimum and maximum data of an ESI "Info" element
        /// </summary>
        private static void SetInfo(EntryInfo ei, XmlNode info)
        {
            if (info == null)
                return;
            // Each missing child becomes an empty string, so an Info element replaces all three
            // values, not just the ones it holds.
            ei.DefaultData = info.SelectSingleNode("DefaultData")?.InnerText ?? string.Empty;
            ei.MinData = info.SelectSingleNode("MinData")?.InnerText ?? string.Empty;
            ei.MaxData = info.SelectSingleNode("MaxData")?.InnerText ?? string.Empty;
        }

        private static ObjectInfo ParseObject(XmlNode node, Dictionary<string, XmlNode> dataTypes)
        {
            ushort index;
            string sIndex = node.SelectSingleNode("Index")?.InnerText;
            // An object without a parsable index aborts the whole dictionary through the
            // constructor.
            if (!EsiFileHandler.TryGetUint16(sIndex, out index))
                throw new FormatException(string.Format("Invalid object index '{0}'", sIndex));
            string type = node.SelectSingleNode("Type")?.InnerText;
            ObjectInfo obj = new ObjectInfo(index, node.SelectSingleNode("Name")?.InnerText)
            {
                Comment = node.SelectSingleNode("Comment")?.InnerText,
                CoeReadCallback = node.SelectSingleNode("CoeRead")?.InnerText,
                CoeWriteCallback = node.SelectSingleNode("CoeWrite")?.InnerText
            };

            XmlNode dt;
            // A referenced data type with SubItem children makes the object an array or record.
            // Any other case, including a type that isn't found, is handled as a variable in the
            // else branch.
            if (type != null && dataTypes.TryGetValue(type, out dt) && dt.SelectSingleNode("SubItem") != null)
            {
                foreach (XmlNode sub in dt.SelectNodes("SubItem"))
                {
                    string subName = sub.SelectSingleNode("Name")?.InnerText;
                    string subType = sub.SelectSingleNode("Type")?.InnerText;
                    XmlNode arrayType;
                    // A SubItem without SubIdx whose type is itself a known data type stands for
                    // array elements.
                    if (sub.SelectSingleNode("SubIdx") == null && subType != null && dataTypes.TryGetValue(subType, out arrayType))
                    {
                        // array elements: one entry per element of the array type
                        int elements;
                        int.TryParse(arrayType.SelectSingleNode("ArrayInfo/Elements")?.InnerText, out elements);
                        int lBound;
                        if (!int.TryParse(arrayType.SelectSingleNode("ArrayInfo/LBound")?.InnerText, out lBound))
                            lBound = 1;
                        string baseType = arrayType.SelectSingleNode("BaseType")?.InnerText;
                        int bits = 0;
                        int.TryParse(arrayType.SelectSingleNode("BitSize")?.InnerText, out bits);
                        // Example: Elements 4, LBound 1 and BitSize 64 give unnamed entries 1 to 4
                        // of 16 bits each. Elements that are missing or can't be parsed give no
                        // entries.
                        for (int i = 0; i < elements; i++)
                            obj.AddEntry(CreateEntry(obj, (byte)(lBound + i), null, baseType, elements > 0 ? (bits / elements).ToString() : null, sub.SelectSingleNode("Flags")));
                        continue;
                    }
                    byte si;
                    // Apart from array elements, a SubItem needs a SubIdx that parses as a byte;
                    // otherwise it is silently skipped.
                    if (!byte.TryParse(sub.SelectSingleNode("SubIdx")?.InnerText, out si))
                        continue;
                    // the generated name of sub index 0 is not a defined name
                    if (si == 0 && subName == "SubIndex 000")
                        subName = null;
                    obj.AddEntry(CreateEntry(obj, si, subName, subType, sub.SelectSingleNode("BitSize")?.InnerText, sub.SelectSingleNode("Flags")));
                }

                // an info without a matching name belongs to the next array element without a name
                int lastSi = 0;
                foreach (XmlNode info in node.SelectNodes("Info/SubItem"))
                {
                    string subName = info.SelectSingleNode("Name")?.InnerText;
                    // A name match wins first. Generated names starting with "SubIndex " are never
                    // assigned to unnamed entries.
                    EntryInfo ei = obj.Entries.FirstOrDefault(x => x.Name == subName);
                    if (ei == null && subName != null && !subName.StartsWith("SubIndex "))
                    {
                        // Example: unnamed array entries 1 to 4 with Infos "A" and "B" assign "A"
                        // to sub index 1, then "B" to sub index 2, because lastSi moves forward
                        // after each match.
                        ei = obj.Entries.FirstOrDefault(x => x.Subindex > lastSi && !x.IsNameDefined);
                        if (ei != null)
                            ei.Name = subName;
                    }
                    if (ei == null)
                        continue;
                    lastSi = ei.Subindex;
                    SetInfo(ei, info.SelectSingleNode("Info"));
                }
            }
            else
            {
                // the value of a variable carries the object's name
                EntryInfo ei = CreateEntry(obj, 0, obj.IsNameDefined ? obj.Name : null, type, node.SelectSingleNode("BitSize")?.InnerText, node.SelectSingleNode("Flags"));
                SetInfo(ei, node.SelectSingleNode("Info"));
                obj.AddEntry(ei);
            }
            return obj;
        }

        /// <summary>
        /// Create the enum object of an enum data type ("DTxxxxENnn" with "EnumInfo" elements)
        /// </summary>
        private static ObjectInfo ParseEnum(XmlNode dt)
        {
            string name = dt.SelectSingleNode("Name").InnerText;
            // The regex check in the constructor makes these substrings safe. For example,
            // "DT8000EN03" gives 0x8000 and 3.
            ObjectInfo obj = ObjectInfo.CreateEnum(Convert.ToUInt16(name.Substring(2, 4), 16), int.Parse(name.Substring(8, 2)));
            byte si = 1;
            foreach (XmlNode info in dt.SelectNodes("EnumInfo"))
            {
                // The Enum text is parsed as an unsigned decimal; hex or negative text throws
                // here.
                uint value = BaseDataTypeHandler.uintSwap(uint.Parse(info.SelectSingleNode("Enum").InnerText));
                string data = value.ToString("X8");
                // Trailing "00" pairs are cut but at least two digits are kept. For example,
                // "05000000" becomes "05", and "00000000" becomes "00".
                while (data.Length > 2 && data.EndsWith("00"))
                    data = data.Substring(0, data.Length - 2);
                // Sub indexes start at 1 and follow the EnumInfo order.
                obj.AddEntry(new EntryInfo(obj, si++, null) { Name = info.SelectSingleNode("Text")?.InnerText, DefaultData = data });
            }
            return obj;
        }

        #endregion
    }
}
