using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace ET9300Utilities.ApplicationHandler
{
    /// <summary>
    /// This class handles Slave Application code generation
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SlaveApplication
    {
        private const ushort SmAssignationObj2 = 0x1C12;
        private const ushort SmAssignationObj3 = 0x1C13;

        /// <summary>
        /// The device (application) name
        /// </summary>
        public string Name
        {
            get => ObjectDictionary?.Name;
            set
            {
                if (ObjectDictionary != null)
                    ObjectDictionary.Name = value;
            }
        }

        /// <summary>
        /// The device name without white spaces
        /// </summary>
        public string NameWithoutWhitespace
        {
            get
            {
                if (string.IsNullOrEmpty(Name)) return Name;
                return (Name.Replace(" ", ""));
            }
        }

        /// <summary>
        /// The device name in upper case
        /// </summary>
        public string NameUpperCase
        {
            get
            {
                if (string.IsNullOrEmpty(Name)) return Name;
                string name = string.Empty;
                char[] c = Name.ToCharArray();
                byte prevChar = 0;
                foreach (char cc in c)
                {
                    // Convert.ToByte throws for characters above 255, so a name with such
                    // characters makes this getter throw.
                    byte b = Convert.ToByte(cc);
                    // An underscore goes before each upper case ASCII letter that comes after a
                    // character that is not upper case, except at the very start. "MyDevice"
                    // becomes "MY_DEVICE", and "ABC" stays "ABC".
                    if ((!string.IsNullOrEmpty(name)) && (b >= 65 && b <= 90))
                    {
                        if (prevChar < 65 || prevChar > 90)
                            name += "_";
                    }
                    name += cc.ToString();
                    prevChar = b;
                }
                name = ObjectInfo.GetSourceCodeFriendlyName(name);
                return (name.ToUpper());
            }
        }

        /// <summary>
        /// File name of ET9300 application (derived from device name)
        /// </summary>
        public string ApplicationFileName
        {
            get
            {
                if (string.IsNullOrEmpty(Name)) return Name;
                return SourceFileHandler.GetValidFileName(Name);
            }
        }

        /// <summary>
        /// File name with path of ET9300 application object file
        /// </summary>
        public string ApplicationOdFileName => ObjectDictionary?.OdFileName;

        /// <summary>
        /// Determines if the application contains separate modules dictionaries
        /// </summary>
        public bool ContainsModules => ((ModuleDictionaries != null) && (ModuleDictionaries.Count > 0));

        /// <summary>
        /// Returns the Device (master) Object Dictionary
        /// </summary>
        public ObjectInfoCollection ObjectDictionary { get; }

        /// <summary>
        /// Returns the Module Object Dictionaries
        /// </summary>
        public ObjectDictionaries ModuleDictionaries { get; set; }

        /// <summary>
        /// Returns true if the PDO assign objects 0x1C12/0x1C13 are required
        /// </summary>
        public bool PdoAssignRequired
        {
            get
            {
                // This is true when the device or any module needs the assignment.
                return (ObjectDictionary?.PdoAssignRequired == true ||
                    ModuleDictionaries?.FirstOrDefault(x => x.PdoAssignRequired) != null);
            }
        }

        /// <summary>
        /// Returns true if the PDO config objects 0x1600...1BFF are required
        /// </summary>
        public bool PdoConfigRequired
        {
            get
            {
                return (ObjectDictionary?.PdoConfigRequired == true ||
                    ModuleDictionaries?.FirstOrDefault(x => x.PdoConfigRequired) != null);
            }
        }

        /// <summary>
        /// A constructor with a given object info collection
        /// </summary>
        /// <param name="OD">An object dictionary</param>
        public SlaveApplication(ObjectInfoCollection OD)
        {
            if (OD == null)
                throw new ArgumentNullException("'OD' shall not be null");
            if (string.IsNullOrEmpty(OD.Name))
                throw new ArgumentNullException("'name' shall not be null or empty");
            this.ObjectDictionary = OD;
        }

        /// <summary>
        /// A constructor with a given XmlNode
        /// </summary>
        public SlaveApplication(XmlNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node shall not be null");
            if (node.Name != "Application")
                throw new ArgumentException(string.Format("the node '{0}' is not supported", node.Name));

            ObjectDictionary = new ObjectInfoCollection(node.SelectSingleNode("Dictionary"));
            XmlNodeList ns = node.SelectNodes("Module");
            if ((ns != null) && (ns.Count > 0))
            {
                ModuleDictionaries = new ObjectDictionaries();
                foreach (XmlNode n in ns)
                    ModuleDictionaries.Add(new ObjectInfoCollection(n.SelectSingleNode("Dictionary")));
            }
        }

        /// <summary>
        /// A constructor with a given file name
        /// </summary>
        /// <param name="file">An object definition file (csv, json, xml)</param>
        public SlaveApplication(ILogger logger, string file)
        {
            var Ods = ObjectDictionaries.Parse(file);
            if (Ods == null)
                throw new ArgumentException(string.Format("The file '{0}' does not contain an object definition", file));
            // The device dictionary is the first parsed dictionary that has no module ident.
            ObjectDictionary = Ods.FirstOrDefault(x => x.ModuleIdent == null);
            if (ObjectDictionary == null)
                throw new ArgumentException(string.Format("The file '{0}' does not contain a device object definition", file));
            CtorHelper(logger, Ods);
        }

        /// <summary>
        /// A constructor with a given file names
        /// </summary>
        /// <param name="files">A list of object definition files (csv, json, xml)</param>
        public SlaveApplication(ILogger logger, string[] files)
        {
            var Ods = ObjectDictionaries.Parse(files);
            if (Ods == null)
                throw new ArgumentException(string.Format("The files '{0}' does not contain an object definition", files));
            ObjectDictionary = Ods.FirstOrDefault(x => x.ModuleIdent == null);
            if (ObjectDictionary == null)
                throw new ArgumentException(string.Format("The files '{0}' does not contain a device object definition", files));
            CtorHelper(logger, Ods);
        }

        private void CtorHelper(ILogger logger, ObjectDictionaries Ods)
        {
            // Main description
            if (Ods == null) return;
            // The device dictionary is taken out, so everything left in Ods is treated as a module
            // dictionary.
            Ods.Remove(ObjectDictionary);

            // Module description
            if (Ods.Count > 0)
            {
                ModuleDictionaries = Ods;
                for (int i = 0; i < ModuleDictionaries.Count; i++)
                {
                    // When a module has an increment of 0, it takes the device's value instead, so
                    // module index offsets always follow the device setting.
                    if (ModuleDictionaries[i].ObjectIndexIncrement == 0)
                        ModuleDictionaries[i].ObjectIndexIncrement = ObjectDictionary.ObjectIndexIncrement;
                    if (ModuleDictionaries[i].PdoMappingObjectIndexIncrement == 0)
                        ModuleDictionaries[i].PdoMappingObjectIndexIncrement = ObjectDictionary.PdoMappingObjectIndexIncrement;
                }
            }
        }

        /// <summary>
        /// Creates PDO mapping objects
        /// </summary>
        /// <param name="logger">An event handler which may be used to output messages</param>
        /// <param name="OverwriteExisting">If true existing objects will be overwritten</param>
        public void AutoCreatePdoMappingObjects(ILogger logger, bool OverwriteExisting)
        {
            AutoCreatePdoMappingObjects(logger, OverwriteExisting, 1);
        }

        /// <summary>
        /// Creates PDO mapping objects
        /// </summary>
        /// <param name="logger">An event handler which may be used to output messages</param>
        /// <param name="OverwriteExisting">If true existing objects will be overwritten</param>
        /// <param name="AlignBytes">Sets an alignment margin in byte for any mapped object (1...8)</param>
        public void AutoCreatePdoMappingObjects(ILogger logger, bool OverwriteExisting, ushort AlignBytes)
        {
            logger?.NewMessage(MessageType.Info, "Create PDO mapping objects.");

            ObjectDictionary?.AutoCreatePdoMappingObjects(
                logger, OverwriteExisting, AlignBytes);

            if (ModuleDictionaries != null)
                for (int i = 0; i < ModuleDictionaries.Count; i++)
                    ModuleDictionaries[i].AutoCreatePdoMappingObjects(
                        logger, OverwriteExisting, AlignBytes);
        }

        /// <summary>
        /// Creates PDO SmAssign objects
        /// </summary>
        public void AutoCreateSmAssignObjects()
        {
            AutoCreateSmAssignObjects(null, true);
        }

        /// <summary>
        /// Creates PDO SmAssign objects
        /// </summary>
        /// <param name="logger">An event handler which may be used to output messages</param>
        /// <param name="OverwriteExisting">If true existing objects will be overwritten</param>
        public void AutoCreateSmAssignObjects(ILogger logger, bool OverwriteExisting)
        {
            // The value is read and thrown away, and nothing here depends on it.
            _ = PdoAssignRequired;
            // These flags are taken before the objects are created, so they show whether 0x1C12
            // and 0x1C13 were there at first. The module assignments are written only into objects
            // that were added now, or into any object when OverwriteExisting is set.
            bool AddSm2 = !ObjectDictionary.Contains(SmAssignationObj2) || OverwriteExisting;
            bool AddSm3 = !ObjectDictionary.Contains(SmAssignationObj3) || OverwriteExisting;

            ObjectDictionary?.AutoCreateSmAssignObjects(logger, OverwriteExisting);

            // if at least one is present in the Object module make sure all are
            if (AddSm3 && ObjectDictionary.Contains(SmAssignationObj2)
                && !ObjectDictionary.Contains(SmAssignationObj3))
            {
                ObjectInfo nObj = new ObjectInfo(SmAssignationObj3, "SyncManager 3 assignment", ObjectCode.Array);
                nObj.AddEntry(new EntryInfo(nObj, 0, "UINT8",
                    PdoAssignRequired ? EntryFlags.PreOP : EntryFlags.ReadOnly | EntryFlags.Mappable));
                ObjectDictionary.Add(nObj);
            }
            else if (AddSm2 && !ObjectDictionary.Contains(SmAssignationObj2)
                && ObjectDictionary.Contains(SmAssignationObj3))
            {
                ObjectInfo nObj = new ObjectInfo(SmAssignationObj2, "SyncManager 2 assignment", ObjectCode.Array);
                nObj.AddEntry(new EntryInfo(nObj, 0, "UINT8",
                    PdoAssignRequired ? EntryFlags.PreOP : EntryFlags.ReadOnly | EntryFlags.Mappable));
                ObjectDictionary.Add(nObj);
            }

            // Add PDO assignment contents
            if (ObjectDictionary.Contains(SmAssignationObj2) || ObjectDictionary.Contains(SmAssignationObj3))
            {
                bool bHasObj2 = ObjectDictionary.Contains(SmAssignationObj2);
                bool bHasObj3 = ObjectDictionary.Contains(SmAssignationObj3);

                // Add module assignments from 0xF030.*
                if (ContainsModules)
                {
                    ushort CurrentRxPdoAdress = 0xF030;
                    ushort CurrentRxPdoAdressCount = 0;
                    ushort CurrentTxPdoAdressCount = 0;
                    // Module slots are read from 0xF030 upward, and the scan stops at the first
                    // index that is missing or at 0xF03F.
                    for (; ObjectDictionary.Contains(CurrentRxPdoAdress) && CurrentRxPdoAdress <= 0xF03F; CurrentRxPdoAdress++)
                    {
                        ObjectInfo module = ObjectDictionary[CurrentRxPdoAdress];
                        for (int j = 0; j < module.Entries.Count; j++)
                        {
                            EntryInfo entry = module.Entries.ElementAt(j);
                            // Subindex 0 is the count and is skipped. Slots with no default data
                            // are also skipped, so the parse below never gets an empty string.
                            if ((entry.Subindex != 0) && !string.IsNullOrEmpty(entry.DefaultData))
                            {
                                //no default data (null or empty) avoid silent crashes in the following code (output of empty order)
                                // get module from F working counter
                                uint nModId = uint.Parse(
                                    BaseDataTypeHandler.GetDataSscSyntax(
                                        entry.DataTypeId, entry.DefaultData).Substring(2),
                                        System.Globalization.NumberStyles.AllowHexSpecifier);

                                ObjectInfoCollection ModOD = ModuleDictionaries.FirstOrDefault(x => x.ModuleIdent == nModId);
                                if (ModOD == null)
                                    throw new Exception(string.Format("The default referenced module in 0xF030.{0} (ident 0x{1:X} / {1}) not available",
                                        entry.Subindex, nModId));

                                // add rx pdos from this module
                                if (AddSm2 & bHasObj2)
                                    foreach (ObjectInfo obj in ModOD.RxPdos)
                                    {
                                        // assign the index to the right subindex (according to module position)
                                        ushort sortkey = (ushort)(obj.Index + (entry.Subindex - 1) * ObjectDictionary.PdoMappingObjectIndexIncrement);
                                        // The value is byte-swapped before it is written out as
                                        // four hex digits, so 0x1610 is stored as "1016".
                                        sortkey = BaseDataTypeHandler.ushortSwap(sortkey);
                                        string s = sortkey.ToString("X04");
                                        CurrentRxPdoAdressCount++;
                                        // Entries are filled in order from subindex 1 across all
                                        // modules, so the running counter carries on from one
                                        // module to the next. The assignment object must already
                                        // hold that many entries.
                                        ObjectDictionary[SmAssignationObj2].Entries[CurrentRxPdoAdressCount].DefaultData = s;
                                    }

                                // add tx pdos from this module
                                if (AddSm3 & bHasObj3)
                                    foreach (ObjectInfo obj in ModOD.TxPdos)
                                    {
                                        // assign the index to the right subindex (according to module position)
                                        ushort sortkey = (ushort)(obj.Index + (entry.Subindex - 1) * ObjectDictionary.PdoMappingObjectIndexIncrement);
                                        sortkey = BaseDataTypeHandler.ushortSwap(sortkey);
                                        string s = sortkey.ToString("X04");
                                        CurrentTxPdoAdressCount++;
                                        ObjectDictionary[SmAssignationObj3].Entries[CurrentTxPdoAdressCount].DefaultData = s;
                                    }
                            }
                        }
                    }
                }

                // Update Subindex 0 entries
                {
                    ushort size = 0;
                    if (bHasObj2)
                    {
                        for (ushort i = 1; i <= ObjectDictionary[SmAssignationObj2].Entries.NumEntries; i++)
                        {
                            // Subindex 0 is set to the number of entries whose value is non-zero.
                            // Entries that are null or zero are left out of the count.
                            if ((ushort?)ObjectDictionary[SmAssignationObj2].Entries[i]?.DefaultValue > 0)
                            {
                                size++;
                            }
                        }
                        // The count is written as hex with no prefix, so 12 entries becomes "C".
                        ObjectDictionary[SmAssignationObj2].Entries[0].DefaultData = $"{size:X}";
                    }
                    if (bHasObj3)
                    {
                        //reset the size
                        size = 0;
                        for (ushort i = 1; i <= ObjectDictionary[SmAssignationObj3].Entries.NumEntries; i++)
                        {
                            if ((ushort?)ObjectDictionary[SmAssignationObj3].Entries[i]?.DefaultValue > 0)
                            {
                                size++;
                            }
                        }
                        ObjectDictionary[SmAssignationObj3].Entries[0].DefaultData = $"{size:X}";
                    }
                }
            }
        }

        /// <summary>
        /// Returns a process data output or input length in BYTE 
        /// which is defined in the PDO assignment object
        /// </summary>
        /// <returns>The process data mapping length in byte</returns>
        public ushort GetProcessDataLength(ushort SmAssignObj)
        {
            // Only sync manager assignment indices 0x1C10 to 0x1C2F are accepted. Any other index
            // gives a length of 0.
            if (SmAssignObj < 0x1C10 || SmAssignObj > 0x1C2F) return 0;
            ushort usLength = 0;
            if (ObjectDictionary.Contains(SmAssignObj))
            {
                foreach (EntryInfo assignEntry in ObjectDictionary[SmAssignObj].Entries.Where(x => (x.Subindex > 0) && (!string.IsNullOrEmpty(x.DefaultData))).ToArray())
                {
                    ushort? usIdx = (ushort?)assignEntry.DefaultValue;
                    if (usIdx == null) continue;
                    if (usIdx == 0) continue;
                    // When the assigned index is in the device dictionary, it is a device PDO.
                    // When it is not, it is looked for through the module slots in 0xF030.
                    if (ObjectDictionary.Contains(usIdx.Value))
                    {
                        // normal PDO module - add up all mapped objects from that module
                        foreach (EntryInfo mapEntry in ObjectDictionary[usIdx.Value].Entries.Where(x => (x.Subindex > 0) && (!string.IsNullOrEmpty(x.DefaultData))).ToArray())
                        {
                            uint? ulMap = (uint?)mapEntry.DefaultValue;
                            ushort usT = 0;
                            if (ulMap > 0)
                                usT = (ushort?)(ulMap & 0xFF) ?? 0;
                            usLength += usT;
                        }
                    }
                    else if (ContainsModules && ObjectDictionary.Contains(0xF030))
                    {
                        foreach (EntryInfo slotEntry in ObjectDictionary[(ushort)0xF030].Entries)
                        {
                            if (slotEntry.Subindex != 0)
                            {
                                uint? nModId = (uint?)slotEntry.DefaultValue;
                                if ((nModId > 0) && ModuleDictionaries.Contains(nModId))
                                {
                                    // The index is undone back to the module's own PDO index by
                                    // removing the slot offset for this 0xF030 subindex. With an
                                    // increment of 0x10, index 0x1A20 in slot 3 becomes 0x1A20 - 2
                                    // * 0x10 = 0x1A00.
                                    int? usN = usIdx - ((slotEntry.Subindex - 1) * ObjectDictionary.PdoMappingObjectIndexIncrement);
                                    ushort usIndex = (ushort)usN;
                                    var mod = ModuleDictionaries[nModId];
                                    if (mod.Contains(usIndex))
                                    {
                                        foreach (EntryInfo moduleMapEntry in mod[usIndex].Entries.Where(x => (x.Subindex > 0) && (!string.IsNullOrEmpty(x.DefaultData))).ToArray())
                                        {
                                            uint? ulMap = (uint?)moduleMapEntry.DefaultValue;
                                            ushort usT = 0;
                                            if (ulMap > 0)
                                                usT = (ushort?)(ulMap & 0xFF) ?? 0;
                                            usLength += usT;
                                        }
                                        // Only the first module slot that holds the rebuilt index
                                        // adds to the length, so the same PDO is never counted
                                        // twice.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // return number of bytes
            if ((usLength % 8) > 0)
                usLength = (ushort)((usLength / 8) + 1);
            else usLength /= 8;
            return usLength;
        }

        /// <summary>
        /// Converts the application to an Xml document
        /// </summary>
        /// <returns></returns>
        public XmlNode CreateXmlElement()
        {
            if (ObjectDictionary == null) return null;
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode nApp = xmlDoc.CreateNode(XmlNodeType.Element, "Application", null);
            // Add device objects
            nApp.AppendChild(xmlDoc.ImportNode(ObjectDictionary.CreateOfflineDictionary(false, true), true));
            // Add module objects
            if (ModuleDictionaries != null && ModuleDictionaries.Count > 0)
            {
                foreach (ObjectInfoCollection OD in ModuleDictionaries)
                {
                    XmlNode nMod = xmlDoc.CreateNode(XmlNodeType.Element, "Module", null);
                    XmlNode xDict = OD.CreateOfflineDictionary(false, true);
                    if (xDict != null)
                        nMod.AppendChild(xmlDoc.ImportNode(xDict, true));
                    nApp.AppendChild(nMod);
                }
            }
            return nApp;
        }

        /// <summary>
        /// Returns a string with the application name
        /// </summary>
        /// <returns>the application name</returns>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Name)) return Name;
            return base.ToString();
        }

        /// <summary>
        /// Checks all objects for the ESI conformance.
        /// </summary>
        /// <returns></returns>
        public bool ValidateObjects(bool bCheckAlsoSscRules, ILogger logger)
        {
            if (ObjectDictionary != null
                && (!ObjectDictionary.ValidateObjects(bCheckAlsoSscRules, logger))) return false;
            if (ModuleDictionaries != null)
                for (int i = 0; i < ModuleDictionaries.Count; i++)
                    if (!ModuleDictionaries[i].ValidateObjects(bCheckAlsoSscRules, logger)) return false;
            return true;
        }

        /// <summary>
        /// Checks if the given file belongs to the application's header
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool IsObjectHeaderFile(string file)
        {
            if (string.IsNullOrEmpty(file)) return false;
            // A file matches when its name ends with an object dictionary file name followed by
            // ".h".
            if (file.EndsWith(string.Format("{0}.h", ObjectDictionary.OdFileName)))
                return true;
            if (ContainsModules)
            {
                foreach (ObjectInfoCollection m in ModuleDictionaries)
                {
                    if (file.EndsWith(string.Format("{0}.h", m.OdFileName)))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a copy of this class
        /// </summary>
        /// <returns></returns>
        public SlaveApplication Copy()
        {
            SlaveApplication cp = new SlaveApplication(ObjectDictionary?.Copy());
            // The copied module dictionaries go through CtorHelper, so zero increments are filled
            // in again from the copied device dictionary.
            cp.CtorHelper(null, ModuleDictionaries?.Copy());
            return cp;
        }

        public override bool Equals(object obj)
        {
            if (obj is SlaveApplication app)
            {
                // When both dictionaries are null, the next line calls Equals on null and throws.
                if ((ObjectDictionary == null) && (app.ObjectDictionary != null)) return false;
                if (!ObjectDictionary.Equals(app.ObjectDictionary)) return false;
                if (ModuleDictionaries == null)
                {
                    if (app.ModuleDictionaries != null) return false;
                }
                else if (!ModuleDictionaries.Equals(app.ModuleDictionaries)) return false;
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Equality compares contents, so this hash only stays consistent with Equals when
            // those types hash by content.
            return (ObjectDictionary, ModuleDictionaries).GetHashCode();
        }
    }

    /// <summary>
    /// A collection of Slave Application
    /// </summary>
    public class SlaveApplicationCollection : System.Collections.ObjectModel.KeyedCollection<string, SlaveApplication>
    {
        protected override string GetKeyForItem(SlaveApplication item)
        {
            // The name is the key, so two applications with the same name cannot both be in the
            // collection.
            return item.Name;
        }
    }
}
