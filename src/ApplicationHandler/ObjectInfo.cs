/*
 * Models one object of an EtherCAT CoE object dictionary, which is an index with its sorted
 * sub-index entries, and turns it into ESI XML data type, unit and object nodes, C definition code
 * and dictionary rows, and a profile XML element. Adding or removing entries, or changing entry
 * groups, reruns UpdateObjectCode, which derives the private object code from the index range and
 * the entries. The ObjCode property merges that derived code with ReqObjectCode, and every
 * generator branches on the result. AddEntry keeps entries ordered by sub-index, which the offset,
 * gap and initializer calculations depend on. ParentDictionary supplies the source code prefix and
 * the module increments.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ET9300Utilities.ApplicationHandler.Tests;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ET9300Utilities.ApplicationHandler
{
    /// <summary>
    /// Describes one object
    /// </summary>
    public class ObjectInfo
    {
        /// <summary>
        /// ObjectCode
        /// </summary>
        private ObjectCode _ObjCode;
        /// <summary>
        /// EntryGroups
        /// </summary>
        private EntryGroupDescriptionCollection _EntryGroups;
        /// <summary>
        /// Name of the object
        /// </summary>
        private string _Name = string.Empty;

        /// <summary>
        /// Get the entry with the given sub index
        /// </summary>
        /// <param name="subindex">sub index of the entry</param>
        /// <returns>null if the entry does not exist</returns>
        public EntryInfo this[ushort subindex]
        {
            // Linear search over the entries for the first one with a matching sub-index. It
            // returns null both when no collection exists and when no entry carries that
            // sub-index, so callers must check the result before using it.
            get
            {
                EntryInfoCollection entries = Entries;
                if (entries == null)
                    return null;
                return entries.FirstOrDefault(x => x.Subindex == subindex);
            }
        }
        /// <summary>
        /// Index of the object
        /// </summary>
        [TypeConverter(typeof(ObjIndexTypeConverter))]
        public ushort Index { get; set; }
        /// <summary>
        /// Name of the object
        /// </summary>
        public string Name
        {
            get
            {
                // A missing name is computed, not stored. A variable takes the name of its first
                // entry, and any other object gets its index in four hex digits, e.g. index 0x1A00
                // gives Obj0x1A00. Because the fallback is recomputed on every read, it follows
                // later changes to the entries and to the object code.
                if (string.IsNullOrEmpty(_Name))
                {
                    if (ObjCode == ObjectCode.Variable && Entries.Count > 0)
                    {
                        // return the name of the first entry
                        return Entries.First().Name;
                    }
                    else
                        return "Obj0x" + Index.ToString("X4");
                }
                else
                    return _Name;
            }
            set
            {
                // The value is stored as given. Setting null or empty switches the getter back to
                // the fallback name and makes IsNameDefined false.
                _Name = value;
            }
        }
        /// <summary>
        /// Alternative names of the object
        /// </summary>
        public List<string> AlternativeNames { get; set; }
        /// <summary>
        /// Indicates if the Name has been defined
        /// </summary>
        public bool IsNameDefined
        {
            get
            {
                // Reads the stored field, not the Name getter, so a computed fallback name never
                // counts as defined.
                return !string.IsNullOrEmpty(_Name);
            }
        }
        /// <summary>
        /// Object code
        /// </summary>
        public ObjectCode ObjCode
        {
            get
            {
                // Resolution order: a requested Record overrides everything, a derived NotSet
                // defers to the requested code, and otherwise the derived code wins even over a
                // requested Array or Variable. Example: ReqObjectCode Array, with entries that
                // UpdateObjectCode judged a Record, yields Record.
                if (ReqObjectCode == ObjectCode.Record)
                    return ObjectCode.Record;
                if (_ObjCode == ObjectCode.NotSet)
                    return ReqObjectCode;
                return _ObjCode;
            }
        }

        /// <summary>
        /// Get the object required flag (see EtherCAT specification 4.4.6.1.4)
        ///
        ///  (-): SI0: no entry required, should not be allowed in object dictionary, SYNC 0x1000 defines equivalent
        ///  (o): optional if it is contained in the object dictionary (typical for a device feature which is only used in some devices and not implemented in others)
        ///  (m): mandatory (each entry shall be created in the object dictionary, Note for mandatory indices: m limits the range of values in case a specific meaning of an index is defined)
        ///  (r): read only, SYNC 0x1001 defines read only in object dictionary, however the flag "ronly" (access right) is not mandatory
        ///  (rw): read and write
        ///  (rws): read, write and store
        /// </summary>
        public EntryRequired RequiredFlag
        {
            get
            {
                // Without a sub-index 0 entry the object is reported as mandatory (m). Otherwise
                // the required flag of sub-index 0 stands for the whole object, and Equals
                // compares it.
                if (Entries == null || !Entries.Contains(0))
                    return EntryRequired.m;
                return Entries[0].Required;
            }
        }
        /// <summary>
        /// Curernt flags of sub index 0
        /// </summary>
        public EntryFlags Si0Flags { get; private set; } = EntryFlags.ronly;
        /// <summary>
        /// Entries of the object
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public EntryInfoCollection Entries
        {
            // The collection is get-only, so it can be assigned only in a constructor. The main
            // constructor hooks its add and remove events to UpdateObjectCode, so the derived
            // object code follows the entries.
            get;
        }
        /// <summary>
        /// Description of the object
        /// </summary>
        public string Comment { get; set; }
        /// <summary>
        ///  Object comment for internal purpose (not added to the ESI)
        /// </summary>
        public string InternalComment { get; set; }
        /// <summary>
        /// This flag forces the creation of a specific type of object
        /// </summary>
        /// <remarks>This flag is usually set automatically based on the entries of an object</remarks>
        public ObjectCode ReqObjectCode { get; set; } = ObjectCode.NotSet;
        /// <summary>
        /// indicate that this object describe a RX PDO mapping
        /// </summary>
        public bool IsRxPdoMappingObject
        {
            get
            {
                // True for indices 0x1600 to 0x17FF; the range check lives in the static helper so
                // that code without an instance can use the same rule.
                return IsRxPdoMappingObjectIndex(Index);
            }
        }
        /// <summary>
        /// indicate that this object describe a TX PDO mapping
        /// </summary>
        public bool IsTxPdoMappingObject
        {
            get
            {
                // True for indices 0x1A00 to 0x1BFF, using the static helper.
                return IsTxPdoMappingObjectIndex(Index);
            }
        }
        /// <summary>
        /// Indicate that this object describe a PDO mapping
        /// </summary>
        public bool IsPdoMappingObject
        {
            get
            {
                // True for either mapping range. UpdateObjectCode forces such objects to Record,
                // and the C generators give them DEFTYPE_PDOMAPPING rows and SI<n> member names.
                return IsPdoMappingObjectIndex(Index);
            }
        }
        /// <summary>
        /// Indicate that this object describe a SM assign index entry
        /// </summary>
        private bool IsSmAssignObject
        {
            get
            {
                // SM assign objects are indices 0x1C10 to 0x1C2F. UpdateObjectCode forces them to
                // Array, GetSi0DefaultValue treats them specially, and the array and record code
                // generators leave them outside their own COE_SUPPORTED guard.
                return IsSmAssignObjectIndex(Index);
            }
        }
        /// <summary>
        /// Indicates that this object is an enum entry
        /// </summary>
        public bool IsEnumObject
        {
            get
            {
                // Enum objects are indices 0x0800 to 0x0FFF. Below 0x1000 UpdateObjectCode copies
                // the requested code, so an enum made by CreateEnum stays NotSet, and the
                // generators handle enums through their own branches.
                return IsEnumObjectIndex(Index);
            }
        }
        /// <summary>
        /// This indicates that a module based index increment is defined
        /// </summary>
        public bool IndexIncrementRequired
        {
            get
            {
                // An increment needs a parent dictionary with a module identity and a non-zero
                // increment. Mapping objects use PdoMappingObjectIndexIncrement; other objects use
                // ObjectIndexIncrement, and only from index 0x2000 up. Example: a module
                // dictionary with ObjectIndexIncrement 0x10 and PDO increment 0 gives true for
                // 0x6000, false for 0x1018 and false for 0x1A00.
                if (ParentDictionary == null)
                    return false;
                if (ParentDictionary.ModuleIdent == null)
                    return false;
                if (IsPdoMappingObject)
                {
                    if (ParentDictionary.PdoMappingObjectIndexIncrement == 0)
                        return false;
                }
                else
                {
                    if (this.Index < 0x2000)
                        return false;
                    if (ParentDictionary.ObjectIndexIncrement == 0)
                        return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Name of the callback function if the variable access shall be overloaded
        /// </summary>
        public string CoeReadCallback { get; set; }
        /// <summary>
        /// Name of the callback function if the variable access shall be overloaded
        /// </summary>
        public string CoeWriteCallback { get; set; }
        /// <summary>
        /// Test action specific flags
        /// </summary>
        /// <remarks>This mechanism is not yet defined. It shall described a custom specific test configuration</remarks>
        public TestFlags TestFlags { get; set; }
        /// <summary>
        /// Object dictionary to which the object belongs
        /// </summary>
        public ObjectInfoCollection ParentDictionary { get; set; }

        /// <summary>
        /// Source code name of the object entry description
        /// </summary>
        public string SourceCodeVariableName_EntryDescription
        {
            get
            {
                string sName;

                // Example: prefix Mod and index 0x6000 give sEntryDescModObj0x6000, and without a
                // prefix sEntryDesc0x6000; the index uses four hex digits here. Arrays, records
                // and objects with NumEntries above 1 get a leading a, e.g. asEntryDesc0x8000.
                // CreateObjectDictionaryEntry checks that a to decide whether the row needs an &
                // in front of the name.
                if (!string.IsNullOrEmpty(ParentDictionary?.SourceCodePrefix))
                    sName = string.Format("sEntryDesc{1}Obj0x{0:X4}", Index, ParentDictionary?.SourceCodePrefix);
                else
                    sName = string.Format("sEntryDesc0x{0:X4}", Index);

                // The variable with object entry descriptions for arrays and records shall be declared as an array
                if ((ObjCode == ObjectCode.Array || ObjCode == ObjectCode.Record || Entries.NumEntries > 1))
                    return string.Format("a{0}", sName);
                else
                    return sName;
            }
        }
        /// <summary>
        /// Source code name of the object name variable
        /// </summary>
        public string SourceCodeVariableName_Name
        {
            get
            {
                // The index is not padded here: 0x100 gives aName0x100, and with prefix Mod
                // aNameModObj0x100. The same property feeds both the declaration in the definition
                // code and the dictionary row, so the two names always agree.
                if (string.IsNullOrEmpty(ParentDictionary?.SourceCodePrefix))
                    return string.Format("aName0x{0:X}", Index);
                else
                    return string.Format("aName{1}Obj0x{0:X}", Index, ParentDictionary?.SourceCodePrefix);
            }
        }
        /// <summary>
        /// structure type of an oject
        /// </summary>
        public string SourceCodeVariableName_StructName
        {
            get
            {
                // Example: index 0x6000 gives TOBJ6000. With prefix mod the text TmodOBJ6000 is
                // upper-cased to TMODOBJ6000; only the prefixed form is upper-cased, and the hex
                // digits are upper case in both forms.
                if (string.IsNullOrEmpty(ParentDictionary?.SourceCodePrefix))
                    return string.Format("TOBJ{0:X}", Index);
                else
                    return string.Format("T{1}OBJ{0:X}", Index, ParentDictionary?.SourceCodePrefix).ToUpper();
            }
        }
        /// <summary>
        /// Source code variable name of the object variable
        /// </summary>
        public string SourceCodeVariableName_Variable
        {
            get
            {
                // The two SM assign objects 0x1C12 and 0x1C13 get fixed variable names that do not
                // depend on their names or on any prefix. CreateObjectDictionaryEntry maps the
                // same two indices to the same names.
                if (Index == 0x1C12)
                    return "sRxPDOassign";
                if (Index == 0x1C13)
                    return "sTxPDOassign";

                // Enums use a pointer array name built from the prefix and the index. Without a
                // prefix, index 0x0800 gives apEnum0800, because the format places a literal 0 in
                // front of the three-digit hex index.
                if (IsEnumObject)
                    return string.Format("ap{0}Enum0{1:X03}", ParentDictionary?.SourceCodePrefix, Index);

                // Do not translate user defined names into source code names
                string sName = string.IsNullOrEmpty(Name) ? "0x" + Index.ToString("X") : Name;
                // The hex index is appended unless the name already ends with it, which keeps the
                // names of objects with equal names distinct. Example: Digital In at 0x6000
                // becomes Digital In0x6000, and after GetSourceCodeFriendlyName splits on the
                // space and capitalises each part, DigitalIn0x6000. A name of Status0x6000 is left
                // unchanged.
                if (!sName.EndsWith(string.Format("0x{0:X}", Index)))
                    sName += string.Format("0x{0:X}", Index);

                // The prefix is joined before the cleanup, so separators inside the prefix are
                // removed too and its first character is upper-cased along with the rest.
                return GetSourceCodeFriendlyName(string.Format("{0}{1}", ParentDictionary?.SourceCodePrefix, sName));
            }
        }
        /// <summary>
        /// describe string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Uses the stored name only. An object without an explicit name shows just its index,
            // e.g. 0x6000, and a named one shows 0x6000 (Name).
            if (string.IsNullOrEmpty(_Name))
                return "0x" + Index.ToString("X");
            else
                return "0x" + Index.ToString("X") + " (" + _Name + ")";
        }
        /// <summary>
        /// Comare two OD objects
        /// </summary>
        /// <param name="obj">Compare object od</param>
        /// <returns>true if both areequal</returns>
        public override bool Equals(object obj)
        {
            // A boxed ushort compares by index alone, so an object equals its own index value.
            // Comparing from the ushort side does not call this method, so that direction is not
            // symmetric.
            if (obj is UInt16)
                return Index == (UInt16)obj;

            // Any other argument that is not an ObjectInfo falls back to the base comparison.
            ObjectInfo OtherOD = obj as ObjectInfo;
            if (OtherOD == null)
                return base.Equals(obj);

            // The comparison uses effective values: Name includes the fallback name and ObjCode is
            // the resolved code. Two objects whose stored fields differ can therefore still
            // compare equal.
            if (Index != OtherOD.Index)
                return false;
            if (Name != OtherOD.Name)
                return false;
            // Alternative name lists must both be null, or both present with the same names in the
            // same order; they are compared by position, so a reordered list counts as different.
            if ((AlternativeNames == null && OtherOD.AlternativeNames != null) ||
                (AlternativeNames != null && OtherOD.AlternativeNames == null))
                return false;
            if (AlternativeNames != null && OtherOD.AlternativeNames != null)
            {
                if (AlternativeNames.Count != OtherOD.AlternativeNames.Count)
                    return false;
                for (int i = 0; i < AlternativeNames.Count; i++)
                {
                    if (AlternativeNames[i] != OtherOD.AlternativeNames[i])
                        return false;
                }
            }
            if (ObjCode != OtherOD.ObjCode)
                return false;
            if (this.Si0Flags != OtherOD.Si0Flags)
                return false;
            if (RequiredFlag != OtherOD.RequiredFlag)
                return false;
            // Entries are compared pairwise by position. AddEntry keeps them sorted by sub-index,
            // so equal sets of entries added through it line up.
            if (Entries.Count != OtherOD.Entries.Count)
                return false;
            for (int i = 0; i < Entries.Count; i++)
            {
                if (!this.Entries.ElementAt(i).Equals(OtherOD.Entries.ElementAt(i)))
                    return false;
            }
            // InternalComment, ParentDictionary and EntryGroups take no part in the comparison.
            if (Comment != OtherOD.Comment)
                return false;
            if (this.ReqObjectCode != OtherOD.ReqObjectCode)
                return false;
            if (IsPdoMappingObject != OtherOD.IsPdoMappingObject)
                return false;
            if (CoeReadCallback != OtherOD.CoeReadCallback)
                return false;
            if (CoeWriteCallback != OtherOD.CoeWriteCallback)
                return false;
            if (TestFlags != OtherOD.TestFlags)
                return false;

            return true;
        }
        /// <summary>
        /// Entry groups (ranges with common properties) of the object
        /// </summary>
        public EntryGroupDescriptionCollection EntryGroups
        {
            get { return _EntryGroups; }
            set
            {
                // The handler is detached from the previous collection first, so a replaced
                // collection can no longer change this object's code. A null value just clears the
                // subscription.
                if(_EntryGroups != null)
                    _EntryGroups.OnEntryGroupChanged -= EntryGroups_OnEntryGroupChanged;
                _EntryGroups = value;
                if (_EntryGroups != null)
                    _EntryGroups.OnEntryGroupChanged += EntryGroups_OnEntryGroupChanged;
            }
        }
        /// <summary>
        /// Entry group modified
        /// </summary>
        private void EntryGroups_OnEntryGroupChanged()
        {
            // A group change can alter the derived code; for example, a single group starting at
            // sub-index 1 makes an object without elements an Array.
            UpdateObjectCode();
        }
        /// <summary>
        /// Get the hashcode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash is the index. That fits Equals: objects that compare equal share an index,
            // and a boxed ushort index that compares equal has the same hash as well.
            return Index;
        }
        /// <summary>
        /// Create an object
        /// </summary>
        public ObjectInfo()
                : this(0xFFFF, null, ObjectCode.NotSet)
        {
        }
        /// <summary>
        /// Create an object
        /// </summary>
        /// <param name="idx">Index of the object</param>
        /// <param name="name">Name of the object</param>
        public ObjectInfo(UInt16 idx, string name)
             : this(idx, name, ObjectCode.NotSet)
        {
        }
        /// <summary>
        /// Create an object
        /// </summary>
        /// <param name="idx">Index of the object</param>
        /// <param name="name">Name of the object</param>
        /// <param name="code">Object code</param>
        public ObjectInfo(UInt16 idx, string name, ObjectCode code)
        {
            // The index and name are set before the entry events are hooked, so every
            // UpdateObjectCode run already sees the final index. The parameterless constructor
            // passes 0xFFFF and no name, which Copy then overwrites through its initializer.
            this.Index = idx;
            this.Name = name;
            this.ReqObjectCode = code;

            // The auto-property is still null at this point, so an empty collection is assigned.
            // The handlers attached afterwards fire for the entries that AddEntry adds later.
            if (this.Entries == null)
                this.Entries = new EntryInfoCollection();

            this.Entries.OnEntryAdded += _Entries_OnEntryAdded;
            this.Entries.OnEntryRemoved += _Entries_OnEntryRemoved;
        }
        /// <summary>
        /// Create a variable object
        /// </summary>
        /// <param name="idx">Index of the object</param>
        /// <param name="name">Name of the object</param>
        /// <param name="datatype">Data type of the entry</param>
        /// <param name="flags">flags of the entry</param>
        /// <param name="defaultdata">default variable value</param>
        public ObjectInfo(UInt16 idx, string name, string datatype, EntryFlags flags, string defaultdata)
            : this(idx, name, ObjectCode.Variable)
        {
            // The single entry becomes sub-index 0 and carries the object name. Adding it runs
            // UpdateObjectCode and copies its flags into Si0Flags.
            this.AddEntry(new EntryInfo(this, 0, name, datatype, flags, defaultdata));
        }
        /// <summary>
        /// Create an array or record object
        /// </summary>
        /// <param name="idx">Index of the object</param>
        /// <param name="name">Name of the object</param>
        /// <param name="datatype">Data type of the entry</param>
        /// <param name="numentries">number of entries</param>
        /// <param name="flags">Access flags of the entries (should be the same for all)</param>
        /// <param name="defaultdata">default data value of all entries</param>
        public ObjectInfo(UInt16 idx, string name, string datatype, byte numentries, EntryFlags flags, string defaultdata)
            : this(idx, name, ObjectCode.Array)
        {
            for (int i = 1; i <= numentries; i++)
            {
                // Elements are numbered from 1 to numentries and have no name. A count of 0 leaves
                // the object empty, and a count of 3 creates sub-indices 1, 2 and 3 with the same
                // type, flags and default. No sub-index 0 entry is made, so Si0Flags keeps its
                // read-only default.
                this.AddEntry(new EntryInfo(this, Convert.ToByte(i), null, datatype, flags, defaultdata));
            }
        }
        /// <summary>
        /// Create an enum 
        /// </summary>
        /// <param name="idx"></param>
        /// <param name="bitlength"></param>
        /// <returns></returns>
        public static ObjectInfo CreateEnum(UInt16 idx, int bitlength)
        {
            // Both ranges are checked before anything is created. CreateEnum(0x0800, 8) passes and
            // names the object DT0800EN08, while an index of 0x1000 or a bit length of 0 or 33
            // throws ArgumentException.
            if (idx < 0x0800 || idx > 0x0FFF)
                throw new ArgumentException(string.Format("The index 0x{0:X} is invalid, it shall be between 0x800 and 0xFFF", idx));
            if (bitlength < 1 || bitlength > 32)
                throw new ArgumentException(string.Format("The bit length {0} is invalid, it shall be between 1 and 32", bitlength));

            // create enum object
            ObjectInfo ei = new ObjectInfo(idx, string.Format("DT{0:X04}EN{1:D2}", idx, bitlength));

            // create subindex 0
            EntryInfo subindex = new EntryInfo(ei, 0, null)
            {
                Bitlength = bitlength
            };
            // Only sub-index 0 is created, and it carries the bit length. Value entries added
            // later go through AddEntry, which compares their data type with this entry's.
            ei.AddEntry(subindex);
            return ei;
        }
        /// <summary>
        /// Removals and additions both rerun the derivation, so the derived code follows the
        /// current entries.
        /// </summary>
        private void _Entries_OnEntryRemoved(EntryInfo ei)
        {
            this.UpdateObjectCode();
        }
        private void _Entries_OnEntryAdded(EntryInfo ei)
        {
            this.UpdateObjectCode();
        }
        /// <summary>
        /// Update the object code based on the added entries
        /// </summary>
        private void UpdateObjectCode()
        {
            // Fixed index ranges take priority over any inspection of the entries: SM assign
            // objects become Arrays and mapping objects become Records whatever their entries
            // contain.
            if (IsSmAssignObject)
            {
                this._ObjCode = ObjectCode.Array;
                return;
            }
            if (IsPdoMappingObject)
            {
                this._ObjCode = ObjectCode.Record;
                return;
            }

            // Below 0x1000 (enums, units and other low indices) nothing is derived and the
            // requested code is copied. An enum built with NotSet therefore stays NotSet, which is
            // the branch CreateDataTypeNodes uses for enums.
            if (Index >= 0x1000)
            {
                if (Entries.NumEntries > 0)
                {
                    // Array is the starting assumption. Any one of three findings in the loop
                    // switches to Record: a real element name, a sub-index out of sequence, or a
                    // data type that differs from the previous element.
                    this._ObjCode = ObjectCode.Array;

                    //check if array or record
                    if (Entries.Count > 1)
                    {
                        //in case the first entry is not 0 a different NAME is not possible
                        int subindexOffset = 0;
                        // The offset aligns positions with sub-indices. With a sub-index 0 entry,
                        // position i must hold sub-index i; without one, position i must hold i+1.
                        if (Entries.First().Subindex != 0)
                            subindexOffset++;

                        // Trace: entries 0, 1 and 2, unnamed or named SubIndex 00x and both of one
                        // type, stay an Array. Naming sub-index 2 Speed gives a Record. Entries 1
                        // and 3 without sub-index 0 also give a Record, because position 1 holds 3
                        // where 2 is expected.
                        for (int i = 0; i < Entries.Count; i++)
                        {
                            if (Entries.ElementAt(i).Subindex != 0)
                            {
                                // first check if a real name had been assigned
                                if (!string.IsNullOrEmpty(Entries.ElementAt(i).Name) && !Entries.ElementAt(i).Name.StartsWith("SubIndex "))
                                {
                                    this._ObjCode = ObjectCode.Record;
                                    break;
                                }

                                if (Entries.ElementAt(i).Subindex != i + subindexOffset)
                                {
                                    this._ObjCode = ObjectCode.Record;
                                    break;
                                }

                                if (i != 0)
                                {
                                    // Sub-index 0 is never the reference for the type comparison,
                                    // so its type may differ from the element type without turning
                                    // the object into a Record.
                                    if (Entries.ElementAt(i - 1).Subindex != 0 && Entries.ElementAt(i - 1).DataTypeId != Entries.ElementAt(i).DataTypeId)
                                    {
                                        this._ObjCode = ObjectCode.Record;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else  // only one entry
                    {
                        // A single entry with a module based sub-index increment (ModuleInc above
                        // 0) becomes a Record when no code, or Variable, was requested. A
                        // requested Array keeps the Array here.
                        if (Entries.First().ModuleInc > 0)
                        {
                            //in case there is only one entry which defines a module based sub-index increment (e.g.PDO Mapping) an array is not possible
                            if (ReqObjectCode == ObjectCode.NotSet || ReqObjectCode == ObjectCode.Variable)
                                _ObjCode = ObjectCode.Record;
                        }
                    }

                    // a required record overrules the array detected from the entries
                    if(_ObjCode == ObjectCode.Array && ReqObjectCode == ObjectCode.Record)
                    {
                        // Inside this method, a requested Record replaces a derived Array only at
                        // this point. The ObjCode getter applies the same preference again when it
                        // reads the code.
                        _ObjCode = ReqObjectCode;
                        return;
                    }
                }
                else
                {
                    // not entries has been defined, however, the entry group range may describe entries
                    // which are not specified yet (e.g. for large array objects this reduces the definition effort)
                    if (EntryGroups != null && EntryGroups.Count == 1 && EntryGroups[0].FirstSi == 1)
                    {
                        // A single group that starts at sub-index 1 describes elements that are
                        // not listed, so the object counts as an Array even without entries, e.g.
                        // a group from 1 to 100 on an empty object at 0x8000.
                        _ObjCode = ObjectCode.Array;
                        return;
                    }

                    // Otherwise the first entry decides. No entries, or a first entry with data
                    // type id 0, leaves the code NotSet, which makes CreateObjectNode skip the
                    // object; a typed first entry makes a Variable.
                    if (Entries.Count == 0 || Entries.First().DataTypeId == 0)
                        this._ObjCode = ObjectCode.NotSet;
                    else
                        this._ObjCode = ObjectCode.Variable;
                    return;
                }
            }
            else
            {
                // Index below 0x1000: the requested code is copied unchanged.
                this._ObjCode = ReqObjectCode;
            }
        }
        /// <summary>
        /// Create a copy of this object
        /// </summary>
        /// <returns></returns>
        public ObjectInfo Copy()
        {
            // The initializer writes the private fields directly, so the stored name and derived
            // code are taken over as they are. The parameterless constructor has already hooked
            // fresh handlers to the copy's own entry collection.
            ObjectInfo oi = new ObjectInfo()
            {
                Index = this.Index,
                _Name = this._Name,
                _ObjCode = this._ObjCode,
                Si0Flags = this.Si0Flags,
                Comment = this.Comment,
                CoeReadCallback = this.CoeReadCallback,
                CoeWriteCallback = this.CoeWriteCallback,
                ReqObjectCode = this.ReqObjectCode,
            };
            // A new list is built, so adding names to the copy leaves this object's list
            // unchanged.
            if (AlternativeNames != null)
            {
                oi.AlternativeNames = new List<string>();
                oi.AlternativeNames.AddRange(AlternativeNames.ToArray());
            }

            // Each entry is copied and added through AddEntry, which reruns UpdateObjectCode on
            // the copy and takes Si0Flags again from a sub-index 0 entry. EntryGroups,
            // ParentDictionary, TestFlags and InternalComment are not carried over, so the copy
            // derives its code without groups and names its variables without a prefix.
            foreach (var ei in this.Entries)
            {
                oi.AddEntry(ei.Copy());
            }
            return oi;

        }
        /// <summary>
        /// Adding an entry
        /// </summary>
        /// <param name="ei">Entry to be added</param>
        /// <exception cref="ArgumentNullException">If the entry is null</exception>
        /// <exception cref="ArgumentException">
        ///     The entry exists already<br/>
        ///     A name for the new entry exists already
        ///     </exception>
        /// <exception cref="System.FormatException">
        ///     for enums: if data type is missmatching
        /// </exception>
        public void AddEntry(EntryInfo ei)
        {
            // Checks run in order: null, duplicate sub-index, duplicate explicit name, then the
            // enum type rule. Nothing is inserted unless all of them pass.
            if (ei == null)
                throw new ArgumentNullException("'ei' shall not be null");

            if (Entries.Contains(ei.Subindex))
                throw new ArgumentException(string.Format("The entry {0} already exists in Object 0x{1:X}", ei.Subindex, Index));

            if (ei.IsNameDefined)
            {
                // Only entries whose IsNameDefined is true are compared, so entries without an
                // explicit name never collide here.
                EntryInfo oEntry = this.Entries.FirstOrDefault(x => x.IsNameDefined && x.Name == ei.Name);
                if (oEntry != null)
                    throw new ArgumentException(string.Format("An entry with the same name '{0}' already exists 0x{1:X}:{2:X}", ei.Name, Index, oEntry.Subindex));
            }

            // check if enum data type is valid
            if (IsEnumObject && Entries.Contains(0))
            {
                // For enums, sub-index 0 fixes the type. An entry with type 0 takes that type
                // before it is inserted, and an entry with another type throws FormatException. If
                // sub-index 0 has not been added yet, no type check is done.
                ushort dt = Entries[0].DataTypeId;
                if (ei.DataTypeId == 0)
                    ei.DataTypeId = dt;
                else if (ei.DataTypeId != dt)
                    throw new System.FormatException(string.Format("0x{0:X} the data type shall be equal for all entries", this.Index));
            }

            int iIdx = -1;
            // A sub-index 0 entry copies its access flags into Si0Flags. Only this line and Copy
            // change Si0Flags, so an object that never receives a sub-index 0 entry keeps the
            // read-only default.
            if (ei.Subindex == 0)
                this.Si0Flags = ei.Flags;

            // Sorted insertion: the new entry goes in front of the first entry with a higher
            // sub-index, otherwise at the end. Example: entries 0, 1 and 4 plus a new 2 give
            // position 2, so the list becomes 0, 1, 2, 4; a new 7 is appended.
            for (int i = 0; i < Entries.Count; i++)
            {
                if (Entries.ElementAt(i).Subindex > ei.Subindex)
                {
                    iIdx = i;
                    break;
                }
            }
            if (iIdx >= 0 && Entries.Count > iIdx)
                this.Entries.Insert(iIdx, ei);
            else
                this.Entries.Add(ei);
        }
        /// <summary>
        /// Get the defined value of sub index 0 (highest defined sub index)
        /// </summary>
        /// <returns></returns>
        private int GetSi0DefaultValue()
        {
            // The result becomes the default value of sub-index 0 in the ESI and in the C
            // initializers. It starts from Entries.NumEntries. SM assign objects keep that count
            // unless the default of their first element is made only of zeros, which gives 0; for
            // example, a default of 0000 yields 0.
            int iHighestSubindex = Entries.NumEntries;
            if (Index >= 0x1C10 && Index <= 0x1C2F)
            {
                // in case it is 0 only the if shall be set but no PDO assigned
                if (Entries.NumEntries > 0)
                {
                    int SiOffset = 0;
                    // The offset skips a sub-index 0 entry so the test looks at the first element.
                    // Replace strips every 0 digit, so a string made only of zeros ends up empty.
                    if (Entries.ElementAt(0).Subindex == 0)
                        SiOffset++;
                    if (string.IsNullOrEmpty(Entries.ElementAt(SiOffset).DefaultData.Replace("0", "")))
                        iHighestSubindex = 0;
                }
            }
            else
            {
                // Other objects report the highest sub-index whose entry has a non-zero data type,
                // scanning back from the end of the sorted list. Example: entries 0, 1, 2 and 3,
                // where 3 has type 0, give 2. If every entry has type 0, the NumEntries start
                // value is kept.
                if (Entries.Count > 0)
                {
                    for (int i = Entries.Count - 1; i >= 0; i--)
                    {
                        if (Entries.ElementAt(i).DataTypeId != 0)
                        {
                            iHighestSubindex = Entries.ElementAt(i).Subindex;
                            break;
                        }
                    }
                }
            }
            return iHighestSubindex;
        }
        /// <summary>
        /// Create the list of datatype nodes for this object
        /// </summary>
        /// <param name="xParentDoc">XML document of the element</param>
        /// <returns></returns>
        public List<XmlElement> CreateDataTypeNodes(XmlDocument xParentDoc)
        {
            // Uses no enhanced information, which means record gap entries produce no SubItem and
            // entry comments are written into record sub-items.
            return this.CreateDataTypeNodes(xParentDoc, false);
        }
        /// <summary>
        /// Create the list of datatype nodes for this object
        /// </summary>
        /// <param name="bEnhancedInformation">Insert EtherCATInfo which can be decoded by Privalix tools like TwinCAT</param>
        /// <param name="xParentDoc">XML document of the element</param>
        /// <returns></returns>
        public List<XmlElement> CreateDataTypeNodes(XmlDocument xParentDoc, bool bEnhancedInformation)
        {
            // Returns the declarations in dependency order: helper and base types first, and the
            // object's own DataType last, appended at the end when it is not null. Variables
            // replace xObjectDef with their base type node, and a NotSet object that is not an
            // enum returns null instead of a list.
            XmlElement xNode;
            XmlElement xObjectDef = xParentDoc.CreateElement("DataType");
            List<XmlElement> oDecl = new List<XmlElement>();
            XmlElement xSubNode;

            if (ObjCode == ObjectCode.Variable)
            {
                var entry = Entries.First();

                xObjectDef = CreateBaseDataTypeNode(xParentDoc, entry);
                // add array information
                if (BaseDataTypeHandler.IsArrayType(entry.DataTypeId))
                {
                    XmlElement arrayDesc = xParentDoc.CreateElement("DataType");

                    // Array-typed variables get an extra element type declaration. Its name is the
                    // text after the last space of the ESI syntax, and its bit size comes from the
                    // type id: 8 for 0x0A and 0x0261, 16 for 0x0B and 0x0260, 32 for 0x0262 and
                    // 0x0263. For other ids the BitSize element stays empty.
                    string esiDecl = BaseDataTypeHandler.CreateESISyntax(entry);
                    int s = esiDecl.LastIndexOf(' ');
                    if (s > 0)
                    {
                        // add BaseDataType
                        arrayDesc.AppendChild(xParentDoc.CreateElement("Name"));
                        arrayDesc.LastChild.InnerText = esiDecl.Substring(s + 1);

                        // add bit size
                        arrayDesc.AppendChild(xParentDoc.CreateElement("BitSize"));
                        if (entry.DataTypeId == 0x0A || entry.DataTypeId == 0x0261)
                            arrayDesc.LastChild.InnerText = "8";
                        else if (entry.DataTypeId == 0x0B || entry.DataTypeId == 0x0260)
                            arrayDesc.LastChild.InnerText = "16";
                        else if (entry.DataTypeId == 0x0262 || entry.DataTypeId == 0x0263)
                            arrayDesc.LastChild.InnerText = "32";
                        oDecl.Add(arrayDesc);
                    }
                }
            }
            else if (ObjCode == ObjectCode.Array)
            {
                XmlElement DataType = xParentDoc.CreateElement("DataType");

                EntryInfo oSubIdx;
                // With no elements, a temporary sub-index 0 entry supplies the element type so
                // that the array type can still be written: UINT16 for SM assign objects and UINT8
                // otherwise. With elements, the last entry defines the element type.
                if (Entries == null || Entries.NumEntries == 0)
                {
                    if (this.IsSmAssignObject)
                        oSubIdx = new EntryInfo(this, 0, null, "UINT16", EntryFlags.ronly, null);
                    else
                        oSubIdx = new EntryInfo(this, 0, null, "UINT8", EntryFlags.ronly, null);
                }
                else
                {
                    oSubIdx = Entries.Last();
                }
                // An element of type 0 is accepted only when there are no elements. A listed
                // element of type 0 stops generation with an exception that names the index.
                if (oSubIdx == null || (oSubIdx.DataTypeId == 0 && this.Entries.NumEntries > 0))
                    throw new Exception("0x" + Index.ToString("X") + " (ARRAY) has no defined DataType.");

                xNode = xParentDoc.CreateElement("Name");
                xNode.InnerText = string.Format("DT{0:X}ARR", Index);
                DataType.AppendChild(xNode);
                xNode = xParentDoc.CreateElement("BaseType");
                try
                {
                    xNode.InnerText = BaseDataTypeHandler.CreateESISyntax(oSubIdx);
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to create ESI Syntax for 0x" + Index.ToString("X4") + "." + Entries.Last().Subindex.ToString() + " | " + ex.Message);
                }
                DataType.AppendChild(xNode);
                xNode = xParentDoc.CreateElement("BitSize");
                // The element block size is NumEntries times the element bit length. Example: 3
                // elements of 12 bits give 36 bits, written both as the size of the ARR type and
                // as the size of the Elements sub-item.
                int iNumElements = 0;
                if (Entries != null)
                    iNumElements = Entries.NumEntries;
                xNode.InnerText = (iNumElements * oSubIdx.Bitlength).ToString();
                DataType.AppendChild(xNode);
                // The element array starts at lower bound 1, so array position 1 is sub-index 1.
                XmlElement ArrayInfo = xParentDoc.CreateElement("ArrayInfo");
                XmlElement Lb = xParentDoc.CreateElement("LBound");
                Lb.InnerText = "1";
                ArrayInfo.AppendChild(Lb);
                XmlElement El = xParentDoc.CreateElement("Elements");
                El.InnerText = (iNumElements).ToString();
                ArrayInfo.AppendChild(El);
                DataType.AppendChild(ArrayInfo);

                // The list is ordered element base type, ARR type, then the USINT type used for
                // sub-index 0, and the object's own type is appended last, so each type is
                // declared before the type that refers to it.
                XmlElement arrayBaseDeclNode = CreateBaseDataTypeNode(xParentDoc, oSubIdx);
                if (arrayBaseDeclNode != null)
                    oDecl.Add(arrayBaseDeclNode);
                oDecl.Add(DataType);

                DataType = xParentDoc.CreateElement("DataType");
                DataType.AppendChild(xParentDoc.CreateElement("Name"));
                DataType.LastChild.InnerText = "USINT";
                DataType.AppendChild(xParentDoc.CreateElement("BitSize"));
                DataType.LastChild.InnerText = "8";
                oDecl.Add(DataType);

                //finalize current Entry
                xNode = xParentDoc.CreateElement("Name");
                xNode.InnerText = string.Format("DT{0:X}", this.Index);
                xObjectDef.AppendChild(xNode);

                // Enhanced output names a base type only when sub-index 0 exists and its type id
                // is neither 0x0005 nor 0.
                if (bEnhancedInformation && Entries.Contains(0) && Entries[0].DataTypeId != 0x0005 && Entries[0].DataTypeId != 0x0000)
                {
                    xNode = xParentDoc.CreateElement("BaseType");
                    xNode.InnerText = BaseDataTypeHandler.GetCoeName(Entries[0].DataTypeId);
                    xObjectDef.AppendChild(xNode);
                }

                xNode = xParentDoc.CreateElement("BitSize");
                // The object size is the element block plus the 16 bits in front of it, rounded up
                // to whole bytes. Those 16 bits hold the 8-bit sub-index 0 at offset 0, and the
                // elements start at offset 16. Example: 36 + 16 = 52, 52 % 8 = 4, so 4 bits are
                // added for 56.
                int iBitSize = (iNumElements * oSubIdx.Bitlength) + 16;
                if (iBitSize % 8 > 0)
                    iBitSize += 8 - (iBitSize % 8);
                xNode.InnerText = string.Format("{0}", iBitSize);
                xObjectDef.AppendChild(xNode);

                xObjectDef.AppendChild(CreateSi0DataTypeElement(xParentDoc, bEnhancedInformation));

                // All elements share one SubItem named Elements. It points at the ARR type at bit
                // offset 16 and takes its access flags and markers from the element entry.
                xSubNode = xParentDoc.CreateElement("SubItem");
                xNode = xParentDoc.CreateElement("Name");
                xNode.InnerText = "Elements";
                xSubNode.AppendChild(xNode);
                xNode = xParentDoc.CreateElement("Type");
                xNode.InnerText = string.Format("DT{0:X}ARR", Index);
                xSubNode.AppendChild(xNode);
                xNode = xParentDoc.CreateElement("BitSize");
                xNode.InnerText = (iNumElements * oSubIdx.Bitlength).ToString();
                xSubNode.AppendChild(xNode);
                xNode = xParentDoc.CreateElement("BitOffs");
                xNode.InnerText = "16";
                xSubNode.AppendChild(xNode);
                xNode = xParentDoc.CreateElement("Flags");
                XmlNode xFlags = CreateAccessElement(xParentDoc, oSubIdx.Flags);
                if (xFlags != null)
                    xNode.AppendChild(xFlags);
                if (bEnhancedInformation)
                {
                    // A Category is written only in enhanced mode and only for required flags
                    // other than None and r. The text is the enum member name, e.g. m or o.
                    if (oSubIdx.Required != EntryRequired.None && oSubIdx.Required != EntryRequired.r)
                    {
                        xNode.AppendChild(xParentDoc.CreateElement("Category"));
                        xNode.LastChild.InnerText = string.Format("{0}", oSubIdx.Required);
                    }
                }

                // The PdoMapping text is r, t or rt: the rx flag writes r, and the tx flag appends
                // t to whatever is already there.
                if (oSubIdx.Flags.HasFlag(EntryFlags.mapRxPDO) || oSubIdx.Flags.HasFlag(EntryFlags.mapTxPDO))
                {
                    xNode.AppendChild(xParentDoc.CreateElement("PdoMapping"));
                    if (oSubIdx.Flags.HasFlag(EntryFlags.mapRxPDO))
                        xNode.LastChild.InnerText = "r";
                    if (oSubIdx.Flags.HasFlag(EntryFlags.mapTxPDO))
                        xNode.LastChild.InnerText = string.Format("{0}t", xNode.LastChild.InnerText);
                }
                if (oSubIdx.Flags.HasFlag(EntryFlags.backup))
                {
                    xNode.AppendChild(xParentDoc.CreateElement("Backup"));
                    xNode.LastChild.InnerText = "1";
                }
                if (oSubIdx.Flags.HasFlag(EntryFlags.setting))
                {
                    xNode.AppendChild(xParentDoc.CreateElement("Setting"));
                    xNode.LastChild.InnerText = "1";
                }
                xSubNode.AppendChild(xNode);
                xObjectDef.AppendChild(xSubNode);
            }
            else if (ObjCode == ObjectCode.Record)
            {
                // Records declare the 8-bit USINT used by sub-index 0 first, then the type of each
                // entry as it is visited, and the record type last.
                XmlElement xRecordSi0 = xParentDoc.CreateElement("DataType");
                xRecordSi0.AppendChild(xParentDoc.CreateElement("Name"));
                xRecordSi0.LastChild.InnerText = "USINT";
                xRecordSi0.AppendChild(xParentDoc.CreateElement("BitSize"));
                xRecordSi0.LastChild.InnerText = "8";
                oDecl.Add(xRecordSi0);

                xNode = xParentDoc.CreateElement("Name");
                xNode.InnerText = string.Format("DT{0:X}", Index);
                xObjectDef.AppendChild(xNode);

                if (bEnhancedInformation && Entries.Contains(0) && Entries[0].DataTypeId != 0x0005)
                {
                    xNode = xParentDoc.CreateElement("BaseType");
                    xNode.InnerText = BaseDataTypeHandler.GetCoeName(Entries[0].DataTypeId);
                    xObjectDef.AppendChild(xNode);
                }

                xNode = xParentDoc.CreateElement("BitSize");
                // The record size starts at 16 bits for sub-index 0 and its padding, adds every
                // non-zero sub-index including untyped gaps, and is rounded up to whole bytes.
                // Example: entries of 1, 7 and 16 bits give 16 + 24 = 40, which is already byte
                // aligned.
                int iBitSize = 16;
                foreach (var item in Entries)
                {
                    if (item.Subindex != 0)
                        iBitSize += item.Bitlength;
                }
                if (iBitSize % 8 > 0)
                    iBitSize += 8 - (iBitSize % 8);
                xNode.InnerText = iBitSize.ToString();
                xObjectDef.AppendChild(xNode);

                xObjectDef.AppendChild(CreateSi0DataTypeElement(xParentDoc, bEnhancedInformation));
                //add entries
                int iBitPos = 16;
                // The running offset starts at 16. With the 1, 7 and 16 bit example, the entries
                // land at offsets 16, 17 and 24.
                for (int i = 0; i < Entries.Count; i++)
                {
                    var subIdx = Entries.ElementAt(i);
                    if (subIdx.Subindex != 0)
                    {
                        // in case this is the beginning of a gap and no description is available nothing is added 
                        if (!bEnhancedInformation && (subIdx.DataTypeId == 0 || string.IsNullOrEmpty(subIdx.Name)))
                        {
                            // In this mode, a gap (type 0 or no name) writes no SubItem but still
                            // advances the offset, so the entries after it keep their true
                            // positions.
                            iBitPos += Entries.ElementAt(i).Bitlength;
                            continue;
                        }

                        xSubNode = xParentDoc.CreateElement("SubItem");
                        xNode = xParentDoc.CreateElement("SubIdx");
                        xNode.InnerText = subIdx.Subindex.ToString();
                        xSubNode.AppendChild(xNode);
                        if (!string.IsNullOrEmpty(subIdx.Name))
                        {
                            xNode = xParentDoc.CreateElement("Name");
                            xNode.InnerText = subIdx.Name;
                            xSubNode.AppendChild(xNode);
                        }
                        if (subIdx.DataTypeId != 0)
                        {
                            xNode = xParentDoc.CreateElement("Type");
                            try
                            {
                                xNode.InnerText = BaseDataTypeHandler.CreateESISyntax(subIdx);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Failed to create ESI Syntax for 0x" + Index.ToString("X4") + "." + subIdx.Subindex.ToString() + " | " + ex.Message);
                            }
                            xSubNode.AppendChild(xNode);
                        }
                        if (!bEnhancedInformation && !string.IsNullOrEmpty(subIdx.Comment))
                        {
                            xNode = xParentDoc.CreateElement("Comment");
                            xNode.InnerText = subIdx.Comment.Replace("-->", "&gt;").Replace("<!--", "&lt;");
                            xSubNode.AppendChild(xNode);
                        }
                        xNode = xParentDoc.CreateElement("BitSize");
                        xNode.InnerText = subIdx.Bitlength.ToString();
                        xSubNode.AppendChild(xNode);
                        //force bit pos for capmaign object
                        if (Index == 0x10EB && Entries.ElementAt(i).Subindex == 5)
                            iBitPos = 48;
                        // For object 0x10EB, the offset of sub-index 5 is reset to 48 before it is
                        // written, and later entries continue from 48 plus that entry's length.
                        xNode = xParentDoc.CreateElement("BitOffs");
                        xNode.InnerText = iBitPos.ToString();
                        iBitPos += subIdx.Bitlength;
                        xSubNode.AppendChild(xNode);
                        xNode = xParentDoc.CreateElement("Flags");
                        XmlNode xFlags = CreateAccessElement(xParentDoc, subIdx.Flags);
                        if (xFlags != null)
                            xNode.AppendChild(xFlags);
                        if (bEnhancedInformation)
                        {
                            if (subIdx.Required != EntryRequired.None && subIdx.Required != EntryRequired.r)
                            {
                                xNode.AppendChild(xParentDoc.CreateElement("Category"));
                                xNode.LastChild.InnerText = string.Format("{0}", subIdx.Required);
                            }
                        }
                        if ((subIdx.Flags.HasFlag(EntryFlags.mapRxPDO)) || (subIdx.Flags.HasFlag(EntryFlags.mapTxPDO)))
                        {
                            xNode.AppendChild(xParentDoc.CreateElement("PdoMapping"));
                            if (subIdx.Flags.HasFlag(EntryFlags.mapRxPDO))
                                xNode.LastChild.InnerText = "r";
                            if (subIdx.Flags.HasFlag(EntryFlags.mapTxPDO))
                                xNode.LastChild.InnerText = string.Format("{0}t", xNode.LastChild.InnerText);
                        }
                        if (subIdx.Flags.HasFlag(EntryFlags.backup))
                        {
                            xNode.AppendChild(xParentDoc.CreateElement("Backup"));
                            xNode.LastChild.InnerText = "1";
                        }
                        if (subIdx.Flags.HasFlag(EntryFlags.setting))
                        {
                            xNode.AppendChild(xParentDoc.CreateElement("Setting"));
                            xNode.LastChild.InnerText = "1";
                        }
                        xSubNode.AppendChild(xNode);
                        xObjectDef.AppendChild(xSubNode);

                        // Each typed entry adds its base type declaration. Array-typed entries
                        // also add an element type declaration that uses the same size table as
                        // array-typed variables.
                        if (subIdx.DataTypeId > 0)
                        {
                            oDecl.Add(CreateBaseDataTypeNode(xParentDoc, subIdx));

                            // add array information
                            if (BaseDataTypeHandler.IsArrayType(subIdx.DataTypeId))
                            {
                                XmlElement arrayDesc = xParentDoc.CreateElement("DataType");

                                string esiDecl = BaseDataTypeHandler.CreateESISyntax(subIdx);
                                int s = esiDecl.LastIndexOf(' ');
                                if (s > 0)
                                {
                                    // add BaseDataType
                                    arrayDesc.AppendChild(xParentDoc.CreateElement("Name"));
                                    arrayDesc.LastChild.InnerText = esiDecl.Substring(s + 1);

                                    // add bit size
                                    arrayDesc.AppendChild(xParentDoc.CreateElement("BitSize"));
                                    if (subIdx.DataTypeId == 0x0A || subIdx.DataTypeId == 0x0261)
                                        arrayDesc.LastChild.InnerText = "8";
                                    else if (subIdx.DataTypeId == 0x0B || subIdx.DataTypeId == 0x0260)
                                        arrayDesc.LastChild.InnerText = "16";
                                    else if (subIdx.DataTypeId == 0x0262 || subIdx.DataTypeId == 0x0263)
                                        arrayDesc.LastChild.InnerText = "32";
                                    oDecl.Add(arrayDesc);
                                }
                            }
                        }
                    }
                }
            }
            else if (ObjCode == ObjectCode.NotSet)
            {
                // Enums reach this branch because their code stays NotSet. Any other NotSet object
                // produces no data types and returns null, not an empty list.
                if (IsEnumObject)
                {
                    // The enum width is the largest bit length of any entry. A result of 0 means
                    // no width is known and throws.
                    int iMaxBit = 0;

                    foreach (var entry in Entries)
                    {
                        if (iMaxBit < entry.Bitlength)
                            iMaxBit = entry.Bitlength;
                    }
                    if (iMaxBit == 0)
                        throw new Exception(string.Format("failed to get bitlength of enum 0x{0:X}", Index));

                    // add enum info
                    {
                        XmlElement defDeclNodeName = xParentDoc.CreateElement("Name");
                        // Example: index 0x800 with width 8 gives DT0800EN08, the same pattern
                        // CreateEnum uses for its name.
                        defDeclNodeName.InnerText = string.Format("DT{0}EN{1}", Index.ToString("X").PadLeft(4, '0'), iMaxBit.ToString().PadLeft(2, '0'));
                        xObjectDef.AppendChild(defDeclNodeName);
                        XmlElement defDeclNodeBaseType = xParentDoc.CreateElement("BaseType");
                        // The base type follows the width: up to 8 bits USINT, up to 16 UINT,
                        // otherwise UDINT. The matching base declaration is added to the list
                        // further down.
                        try
                        {
                            // USINT is an unsigned 8 bit variable, wider enums require a wider base type
                            if (iMaxBit <= 8)
                                defDeclNodeBaseType.InnerText = "USINT";
                            else if (iMaxBit <= 16)
                                defDeclNodeBaseType.InnerText = "UINT";
                            else
                                defDeclNodeBaseType.InnerText = "UDINT";
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Failed to create ESI Syntax for 0x" + Index.ToString("X4") + "." + Entries.First().Subindex.ToString() + " | " + ex.Message);
                        }
                        xObjectDef.AppendChild(defDeclNodeBaseType);
                        XmlElement defDeclNodeBitSize = xParentDoc.CreateElement("BitSize");
                        defDeclNodeBitSize.InnerText = iMaxBit.ToString();
                        xObjectDef.AppendChild(defDeclNodeBitSize);

                        foreach (var entry in Entries)
                        {
                            if (entry.Subindex != 0)
                            {
                                XmlElement defDeclNodeEntry = xParentDoc.CreateElement("EnumInfo");
                                XmlElement defDeclNodeText = xParentDoc.CreateElement("Text");
                                defDeclNodeText.InnerText = entry.Name;
                                defDeclNodeEntry.AppendChild(defDeclNodeText);
                                XmlElement defDeclNodeValue = xParentDoc.CreateElement("Enum");
                                // A value comes from the entry's DefaultData. It is left padded to
                                // at least two hex digits, right padded to eight, parsed as
                                // hexadecimal and passed through uintSwap. Example: 1 becomes 01
                                // and then 01000000 before parsing. Sub-index 0 produces no
                                // EnumInfo.
                                string sValue = entry.DefaultData.PadLeft(2, '0');
                                sValue = sValue.PadRight(8, '0');
                                defDeclNodeValue.InnerText = BaseDataTypeHandler.uintSwap(Convert.ToUInt32(sValue, 16)).ToString();
                                defDeclNodeEntry.AppendChild(defDeclNodeValue);
                                xObjectDef.AppendChild(defDeclNodeEntry);
                            }
                        }
                        if (iMaxBit <= 8)
                        {
                            xSubNode = xParentDoc.CreateElement("DataType");
                            xSubNode.AppendChild(xParentDoc.CreateElement("Name"));
                            xSubNode.LastChild.InnerText = "USINT";
                            xSubNode.AppendChild(xParentDoc.CreateElement("BitSize"));
                            xSubNode.LastChild.InnerText = "8";
                            oDecl.Add(xSubNode);
                        }
                        else if (iMaxBit <= 16)
                        {
                            xSubNode = xParentDoc.CreateElement("DataType");
                            xSubNode.AppendChild(xParentDoc.CreateElement("Name"));
                            xSubNode.LastChild.InnerText = "UINT";
                            xSubNode.AppendChild(xParentDoc.CreateElement("BitSize"));
                            xSubNode.LastChild.InnerText = "16";
                            oDecl.Add(xSubNode);
                        }
                        else
                        {
                            xSubNode = xParentDoc.CreateElement("DataType");
                            xSubNode.AppendChild(xParentDoc.CreateElement("Name"));
                            xSubNode.LastChild.InnerText = "UDINT";
                            xSubNode.AppendChild(xParentDoc.CreateElement("BitSize"));
                            xSubNode.LastChild.InnerText = "32";
                            oDecl.Add(xSubNode);
                        }

                        if (oDecl.Last() == null)
                            throw new Exception("Failed to create base data type element for 0x" + this.Index.ToString("X4"));
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                throw new Exception("Not supported Object Code " + this.ObjCode.ToString());
            }

            // For a variable with data type 0, CreateBaseDataTypeNode returns null, and the object
            // type is then left out of the list.
            if (xObjectDef != null)
                oDecl.Add(xObjectDef);
            return oDecl;
        }
        /// <summary>
        /// Create SubIndex 0 element
        /// </summary>
        /// <param name="xParentDoc">owner document</param>
        /// <param name="enhancedInformation"></param>
        /// <returns></returns>
        private XmlNode CreateSi0DataTypeElement(XmlDocument xParentDoc, bool enhancedInformation)
        {
            // Sub-index 0 is described the same way for arrays and records: an 8-bit USINT at
            // offset 0 named SubIndex 000. Its access comes from Si0Flags rather than from an
            // entry, so an object without a sub-index 0 entry still gets the read-only default.
            XmlElement xSubNode;
            XmlElement xRecSi0Node;
            xSubNode = xParentDoc.CreateElement("SubItem");
            xRecSi0Node = xParentDoc.CreateElement("SubIdx");
            xRecSi0Node.InnerText = "0";
            xSubNode.AppendChild(xRecSi0Node);
            xRecSi0Node = xParentDoc.CreateElement("Name");
            xRecSi0Node.InnerText = "SubIndex 000";
            xSubNode.AppendChild(xRecSi0Node);
            xRecSi0Node = xParentDoc.CreateElement("Type");
            xRecSi0Node.InnerText = "USINT";
            xSubNode.AppendChild(xRecSi0Node);
            xRecSi0Node = xParentDoc.CreateElement("BitSize");
            xRecSi0Node.InnerText = "8";
            xSubNode.AppendChild(xRecSi0Node);
            xRecSi0Node = xParentDoc.CreateElement("BitOffs");
            xRecSi0Node.InnerText = "0";
            xSubNode.AppendChild(xRecSi0Node);
            xRecSi0Node = xParentDoc.CreateElement("Flags");

            // CreateAccessElement returns null when no access bit is set; the Flags element is
            // then written without Access.
            XmlNode xFlags = CreateAccessElement(xParentDoc, Si0Flags);
            if (xFlags != null)
                xRecSi0Node.AppendChild(xFlags);
            if (enhancedInformation)
            {
                // Only a real sub index 0 entry can add a Category; an array without elements
                // has none.
                var entry = Entries.FirstOrDefault();
                if (entry != null && entry.Subindex == 0)
                {
                    if (entry.Required != EntryRequired.None && entry.Required != EntryRequired.r)
                    {
                        xRecSi0Node.AppendChild(xParentDoc.CreateElement("Category"));
                        xRecSi0Node.LastChild.InnerText = string.Format("{0}", entry.Required);
                    }
                }
            }

            // Mapping, backup and setting markers follow the same rules as for array elements and
            // record entries.
            if ((Si0Flags.HasFlag(EntryFlags.mapRxPDO)) || (Si0Flags.HasFlag(EntryFlags.mapTxPDO)))
            {
                xRecSi0Node.AppendChild(xParentDoc.CreateElement("PdoMapping"));
                if (Si0Flags.HasFlag(EntryFlags.mapRxPDO))
                    xRecSi0Node.LastChild.InnerText = "r";
                if (Si0Flags.HasFlag(EntryFlags.mapTxPDO))
                    xRecSi0Node.LastChild.InnerText = string.Format("{0}t", xRecSi0Node.LastChild.InnerText);
            }
            if (Si0Flags.HasFlag(EntryFlags.backup))
            {
                xRecSi0Node.AppendChild(xParentDoc.CreateElement("Backup"));
                xRecSi0Node.LastChild.InnerText = "1";
            }
            if (Si0Flags.HasFlag(EntryFlags.setting))
            {
                xRecSi0Node.AppendChild(xParentDoc.CreateElement("Setting"));
                xRecSi0Node.LastChild.InnerText = "1";
            }

            xSubNode.AppendChild(xRecSi0Node);
            return xSubNode;
        }
        /// <summary>
        /// Create ESI data type node for a base data type
        /// </summary>
        /// <param name="xParentDoc">parent xml document</param>
        /// <param name="ei">base entry information</param>
        /// <returns></returns>
        private XmlElement CreateBaseDataTypeNode(XmlDocument xParentDoc, EntryInfo ei)
        {
            //if no base data type is defined no base type can be created
            if (ei.DataTypeId == 0)
                return null;

            // create the defintion
            string esiDecl;
            // The ESI syntax text becomes the type name. Any failure is rethrown with the index
            // and sub-index, e.g. 0x6000.1, in front of the original message.
            try
            {
                esiDecl = BaseDataTypeHandler.CreateESISyntax(ei);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create ESI Syntax for 0x" + this.Index.ToString("X4") + "." + ei.Subindex.ToString() + " | " + ex.Message);
            }

            // create ESI element
            XmlElement defDecl = xParentDoc.CreateElement("DataType");
            defDecl.AppendChild(xParentDoc.CreateElement("Name"));
            defDecl.LastChild.InnerText = esiDecl;

            // if it is an array add base type
            if (BaseDataTypeHandler.IsArrayType(ei.DataTypeId))
            {
                // For array types, the element type is the part after the last space. A syntax
                // with no space yields no BaseType element.
                int s = esiDecl.LastIndexOf(' ');
                if (s > 0)
                {
                    defDecl.AppendChild(xParentDoc.CreateElement("BaseType"));
                    defDecl.LastChild.InnerText = esiDecl.Substring(s + 1);
                }
            }

            defDecl.AppendChild(xParentDoc.CreateElement("BitSize"));
            // The declared size is the entry's full bit length, not the element size.
            defDecl.LastChild.InnerText = ei.Bitlength.ToString();

            // add array information
            if (BaseDataTypeHandler.IsArrayType(ei.DataTypeId) && ei.DataTypeId != 0x0009)
            {
                // The array info here starts at lower bound 0, and the element count is the entry
                // bit length divided by the element size from the type id. Example: type 0x0A with
                // 64 bits gives 8 elements, and type 0x0260 with 64 bits gives 4. Type 0x0009 gets
                // no ArrayInfo, and other array ids leave Elements empty.
                defDecl.AppendChild(xParentDoc.CreateElement("ArrayInfo"));
                defDecl.LastChild.AppendChild(xParentDoc.CreateElement("LBound"));
                defDecl.LastChild.LastChild.InnerText = "0";
                defDecl.LastChild.AppendChild(xParentDoc.CreateElement("Elements"));

                // NOTE: the number of elements is related to the bit size of the declared base type
                if (ei.DataTypeId == 0x0A || ei.DataTypeId == 0x0261)
                {
                    defDecl.LastChild.LastChild.InnerText = (ei.Bitlength / 8).ToString();
                }
                else if (ei.DataTypeId == 0xB || ei.DataTypeId == 0x0260)
                {
                    defDecl.LastChild.LastChild.InnerText = (ei.Bitlength / 16).ToString();
                }
                else if (ei.DataTypeId == 0x0262 || ei.DataTypeId == 0x0263)
                {
                    defDecl.LastChild.LastChild.InnerText = (ei.Bitlength / 32).ToString();
                }
            }
            return defDecl;
        }
        /// <summary>
        /// Create an unit element
        /// </summary>
        /// <param name="xParentDoc">XML document of the element</param>
        /// <returns></returns>
        public XmlElement CreateUnitTypeNode(XmlDocument xParentDoc)
        {
            // A unit is written only with code NotSet and an index from 0x0400 to 0x04FF; anything
            // else throws.
            XmlElement xObjectDef = xParentDoc.CreateElement("UnitType");

            if (ObjCode == ObjectCode.NotSet)
            {
                if (Index < 0x0400 || Index > 0x04FF)
                    throw new Exception("invalid Unit index : " + Index.ToString());

                XmlElement xName = xParentDoc.CreateElement("NotationIndex");
                // The notation index is the index with bit 0x0400 cleared, written without
                // padding: 0x0401 gives #x1 and 0x04FF gives #xFF.
                xName.InnerText = "#x" + Convert.ToUInt16((Index & ~0x0400)).ToString("X");
                xObjectDef.AppendChild(xName);
                xName = xParentDoc.CreateElement("Index");
                xName.InnerText = "#x" + Index.ToString("X");
                xObjectDef.AppendChild(xName);

                // When sub-indices 1 and 2 are both present, their default values supply the unit
                // name and symbol.
                if (Entries.Contains(0x01) && Entries.Contains(0x02))
                {
                    xName = xParentDoc.CreateElement("Name");
                    xName.InnerText = Entries[0x01].DefaultData;
                    xObjectDef.AppendChild(xName);
                    xName = xParentDoc.CreateElement("Symbol");
                    xName.InnerText = Entries[0x02].DefaultData;
                    xObjectDef.AppendChild(xName);
                }
                else
                {
                    // Otherwise the first element after sub-index 0 is used: its name, or the
                    // object name when it has none, and its default value as the symbol.
                    var item = this.Entries.First();
                    if (((item.Subindex == 0) && (Entries.NumEntries >= 1)))
                        item = Entries.ElementAt(1);


                    xName = xParentDoc.CreateElement("Name");
                    xName.InnerText = (string.IsNullOrEmpty(item.Name)) ? Name : item.Name.ToString();
                    xObjectDef.AppendChild(xName);
                    xName = xParentDoc.CreateElement("Symbol");
                    xName.InnerText = (string.IsNullOrEmpty(item.DefaultData)) ? string.Empty : item.DefaultData.ToString();
                    xObjectDef.AppendChild(xName);
                }

            }
            else
            {
                throw new Exception("Not supported Object Code " + this.ObjCode.ToString());
            }
            return xObjectDef;
        }
        /// <summary>
        /// Create the ESI object node
        /// </summary>
        /// <param name="xParentDoc">Owner document</param>
        /// <param name="bSkipSi0DefVal">
        ///     Backward compatibility to skip the definition for default values of sub index 0
        ///     it is not part of the ETG spec. 
        ///        Compiant SubItems on TwinCAT are less strict as CoE dictionary from an ET9300 Module)
        ///        </param>
        /// <param name="enhancedInformation">Added additional information (e.g. ReadRestrictions) can be decoded by Privalix tools like TwinCAT which 100 percent compliant software stack with FMMU limitations</param>
        /// <returns></returns>
        public XmlElement CreateObjectNode(XmlDocument xParentDoc, bool bSkipSi0DefVal, bool enhancedInformation)
        {
            // Indices below 0x1000 and objects whose code resolves to NotSet produce no Object
            // node, and callers receive null.
            if (Index < 0x1000 || ObjCode == ObjectCode.NotSet)
                return null;
            XmlElement xObjectDef = xParentDoc.CreateElement("Object");

            XmlElement xNode;
            XmlElement xSubNode;

            xNode = xParentDoc.CreateElement("Index");
            xNode.InnerText = "#x" + Index.ToString("X");
            // Module dependent objects mark their index with DependOnSlot=true, following the rule
            // in IndexIncrementRequired.
            if (IndexIncrementRequired)
            {
                XmlAttribute xIndexAttr = xParentDoc.CreateAttribute("DependOnSlot");
                xIndexAttr.Value = "true";
                xNode.Attributes.Append(xIndexAttr);
            }
            xObjectDef.AppendChild(xNode);


            xNode = xParentDoc.CreateElement("Name");
            // In the backward compatible mode, an object without an explicit name gets an empty
            // Name element instead of the fallback; the same switch also leaves out the sub-index
            // 0 default further down.
            if (bSkipSi0DefVal && string.IsNullOrEmpty(this._Name))
                xNode.InnerText = string.Empty;
            else
                xNode.InnerText = Name;
            xObjectDef.AppendChild(xNode);


            // The description joins the object comment and, for variables, the comment of the
            // first entry, with a line break when both are present.
            string ObjDescription = string.Empty;
            if (!string.IsNullOrEmpty(this.Comment))
                ObjDescription = this.Comment;

            if (ObjCode == ObjectCode.Variable)
            {
                if (!string.IsNullOrEmpty(this.Entries.First().Comment))
                {
                    if (!string.IsNullOrEmpty(ObjDescription))
                        ObjDescription += Environment.NewLine;
                    ObjDescription += this.Entries.First().Comment;
                }
            }
            if (!string.IsNullOrEmpty(ObjDescription))
            {
                xNode = xParentDoc.CreateElement("Comment");
                xNode.InnerText = ObjDescription.Replace("-->", "&gt;").Replace("<!--", "&lt;");
                xObjectDef.AppendChild(xNode);
            }

            // add type
            xNode = xParentDoc.CreateElement("Type");
            // Arrays and records refer to the DT<index> type made by CreateDataTypeNodes, e.g.
            // DT6000. Variables use the ESI syntax of their entry directly.
            if (ObjCode == ObjectCode.Record || ObjCode == ObjectCode.Array)
            {
                xNode.InnerText = "DT" + Index.ToString("X");
            }
            else
            {
                try
                {
                    xNode.InnerText = BaseDataTypeHandler.CreateESISyntax(Entries.First());
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to create ESI Syntax for 0x" + Index.ToString("X4") + "." + Entries.First().Subindex.ToString() + " | " + ex.Message);
                }
            }
            xObjectDef.AppendChild(xNode);

            // add bitsize
            xNode = xParentDoc.CreateElement("BitSize");
            // in case of array or record the bit length is calculated by summing all entries
            if (ObjCode == ObjectCode.Record || ObjCode == ObjectCode.Array)
            {
                // Uses the same size rule as the data type: 16 bits plus all non-zero sub-indices,
                // rounded up to whole bytes, so the object size and the type size agree.
                int iBitSize = 16;
                foreach (var item in Entries)
                {
                    if (item.Subindex != 0)
                        iBitSize += item.Bitlength;
                }

                if (ObjCode == ObjectCode.Record || ObjCode == ObjectCode.Array)
                {
                    if (iBitSize % 8 > 0)
                        iBitSize += 8 - (iBitSize % 8);
                }
                xNode.InnerText = iBitSize.ToString();
            }
            else
                xNode.InnerText = Entries.First().Bitlength.ToString();
            xObjectDef.AppendChild(xNode);

            // Create a list of device specific parameter values
            xNode = xParentDoc.CreateElement("Info");
            if (ObjCode == ObjectCode.Variable)
            {
                // Variable minimum, maximum and default values are hex strings. Above 8 bits they
                // are right padded to bitlength/4 digits, and then an odd length gets a leading 0.
                // Example: 32 bits with default 1 becomes 10000000, and 8 bits with default A
                // becomes 0A.
                if (!string.IsNullOrEmpty(Entries.First().MinData))
                {
                    XmlNode xInfoNode = xNode.AppendChild(xParentDoc.CreateElement("MinData"));
                    string sData = Entries.First().MinData.ToString();
                    if (Entries.First().Bitlength > 8)
                        sData = sData.PadRight(Entries.First().Bitlength / 4, '0');

                    if (sData.Length % 2 > 0)
                        xInfoNode.InnerText = "0" + sData.ToString();
                    else
                        xInfoNode.InnerText = sData.ToString();
                }

                if (!string.IsNullOrEmpty(Entries.First().MaxData))
                {
                    XmlNode xInfoNode = xNode.AppendChild(xParentDoc.CreateElement("MaxData"));
                    string sData = Entries.First().MaxData.ToString();
                    if (Entries.First().Bitlength > 8)
                        sData = sData.PadRight(Entries.First().Bitlength / 4, '0');

                    if (sData.Length % 2 > 0)
                        xInfoNode.InnerText = "0" + sData.ToString();
                    else
                        xInfoNode.InnerText = sData.ToString();
                }

                if (!string.IsNullOrEmpty(Entries.First().DefaultData))
                {
                    XmlNode xInfoNode = xNode.AppendChild(xParentDoc.CreateElement("DefaultData"));

                    string sData = Entries.First().DefaultData.ToString();

                    // ensure byte alignment
                    if (Entries.First().Bitlength > 8)
                        sData = sData.PadRight(Entries.First().Bitlength / 4, '0');

                    // ensure byte size
                    if (sData.Length % 2 > 0)
                        xInfoNode.InnerText = "0" + sData.ToString();
                    else
                        xInfoNode.InnerText = sData.ToString();
                }
            }
            else
            {
                // Arrays and records get a sub-index 0 default from GetSi0DefaultValue unless the
                // backward compatible switch is set. The value is written as hex with an even
                // number of digits, e.g. 3 becomes 03 and 31 becomes 1F.
                if (!bSkipSi0DefVal)
                {
                    // add default value of sub index 0
                    xNode.AppendChild(xParentDoc.CreateElement("SubItem"));
                    xNode.LastChild.AppendChild(xParentDoc.CreateElement("Name"));
                    xNode.LastChild.LastChild.InnerText = "SubIndex 000";
                    xNode.LastChild.AppendChild(xParentDoc.CreateElement("Info"));
                    xNode.LastChild.LastChild.AppendChild(xParentDoc.CreateElement("DefaultData"));
                    // The SubItem is addressed by the name SubIndex 000, the same name that
                    // CreateSi0DataTypeElement gives sub-index 0 in the data type.
                    xNode.LastChild.LastChild.LastChild.InnerText = this.GetSi0DefaultValue().ToString("X");

                    // ensure that is byte aligned
                    if (xNode.LastChild.LastChild.LastChild.InnerText.Length % 2 > 0)
                        xNode.LastChild.LastChild.LastChild.InnerText = "0" + xNode.LastChild.LastChild.LastChild.InnerText;
                }

                foreach (var subIdx in Entries)
                {
                    if (subIdx.Subindex != 0)
                    {
                        // Unnamed elements are skipped. A SubItem is attached only when it
                        // received at least one value or, in enhanced mode, a comment.
                        if (string.IsNullOrEmpty(subIdx.Name))
                            continue;

                        xSubNode = xParentDoc.CreateElement("SubItem");
                        bool bValueAdded = false;
                        xSubNode.AppendChild(xParentDoc.CreateElement("Name"));
                        xSubNode.LastChild.InnerText = subIdx.Name;

                        XmlElement xInfo = xParentDoc.CreateElement("Info");
                        if (!string.IsNullOrEmpty(subIdx.MinData))
                        {
                            XmlNode xInfoNode = xInfo.AppendChild(xParentDoc.CreateElement("MinData"));
                            string sData = subIdx.MinData.ToString();
                            if (subIdx.Bitlength > 8)
                                sData = sData.PadRight(subIdx.Bitlength / 4, '0');

                            // Element values are padded the same way as variable values and are
                            // also upper-cased.
                            if (sData.Length % 2 > 0)
                                xInfoNode.InnerText = "0" + sData.ToUpper();
                            else
                                xInfoNode.InnerText = sData.ToUpper();
                            bValueAdded = true;
                        }

                        if (!string.IsNullOrEmpty(subIdx.MaxData))
                        {
                            XmlNode xInfoNode = xInfo.AppendChild(xParentDoc.CreateElement("MaxData"));
                            string sData = subIdx.MaxData.ToString();
                            if (subIdx.Bitlength > 8)
                                sData = sData.PadRight(subIdx.Bitlength / 4, '0');

                            if (sData.Length % 2 > 0)
                                xInfoNode.InnerText = "0" + sData.ToUpper();
                            else
                                xInfoNode.InnerText = sData.ToUpper();
                            bValueAdded = true;
                        }

                        if (!string.IsNullOrEmpty(subIdx.DefaultData))
                        {
                            XmlNode xInfoNode = xInfo.AppendChild(xParentDoc.CreateElement("DefaultData"));
                            string sData = subIdx.DefaultData.ToString();
                            // The default pads on the right, as the minimum and maximum above, since
                            // its lowest byte comes first.
                            if (subIdx.Bitlength > 8)
                                sData = sData.PadRight(subIdx.Bitlength / 4, '0');

                            if (sData.Length % 2 > 0)
                                xInfoNode.InnerText = "0" + sData.ToUpper();
                            else
                                xInfoNode.InnerText = sData.ToUpper();
                            bValueAdded = true;
                        }

                        if (bValueAdded)
                        {
                            xSubNode.AppendChild(xInfo);
                            xNode.AppendChild(xSubNode);
                        }

                        // In enhanced mode the comment is attached as an XML comment node. If no
                        // value was added, the SubItem is attached here; otherwise it was already
                        // attached above.
                        if (enhancedInformation && !string.IsNullOrEmpty(subIdx.Comment))
                        {
                            xSubNode.AppendChild(xParentDoc.CreateComment(subIdx.Comment.Replace("-->", "&gt;").Replace("<!--", "&lt;")));
                            if (!bValueAdded)
                                xNode.AppendChild(xSubNode);
                        }
                    }
                }
            }
            // Info is kept for variables only when it has text, but for arrays and records it is
            // written even when empty.
            if (!string.IsNullOrEmpty(xNode.InnerText) || ObjCode != ObjectCode.Variable)
                xObjectDef.AppendChild(xNode);

            // Object level Flags and callbacks are written only when the derived code field is
            // Variable, and they are taken from the single entry.
            if (this._ObjCode == ObjectCode.Variable)
            {
                // set flags
                xNode = xParentDoc.CreateElement("Flags");
                EntryFlags flags = Entries.First().Flags;
                XmlNode xFlags = CreateAccessElement(xParentDoc, Entries.First().Flags);
                if (xFlags != null)
                    xNode.AppendChild(xFlags);

                if (flags.HasFlag(EntryFlags.mapRxPDO) || flags.HasFlag(EntryFlags.mapTxPDO))
                {
                    xNode.AppendChild(xParentDoc.CreateElement("PdoMapping"));
                    if (flags.HasFlag(EntryFlags.mapRxPDO))
                        xNode.LastChild.InnerText = "r";
                    if (flags.HasFlag(EntryFlags.mapTxPDO))
                        xNode.LastChild.InnerText += "t";
                }
                if (flags.HasFlag(EntryFlags.backup))
                {
                    xNode.AppendChild(xParentDoc.CreateElement("Backup"));
                    xNode.LastChild.InnerText = "1";
                }
                if (flags.HasFlag(EntryFlags.setting))
                {
                    xNode.AppendChild(xParentDoc.CreateElement("Setting"));
                    xNode.LastChild.InnerText = "1";
                }
                xObjectDef.AppendChild(xNode);

                // Callback names appear only in enhanced mode, as CoeRead and CoeWrite elements.
                if (enhancedInformation)
                {
                    if (!string.IsNullOrEmpty(this.CoeReadCallback))
                    {
                        xNode = xParentDoc.CreateElement("CoeRead");
                        xNode.InnerText = this.CoeReadCallback;
                        xObjectDef.AppendChild(xNode);
                    }
                    if (!string.IsNullOrEmpty(this.CoeWriteCallback))
                    {
                        xNode = xParentDoc.CreateElement("CoeWrite");
                        xNode.InnerText = this.CoeWriteCallback;
                        xObjectDef.AppendChild(xNode);
                    }
                }
            }
            return xObjectDef;
        }

        /// <summary>
        /// create the access element from ET9300 entry flags
        /// </summary>
        /// <param name="doc">xml document</param>
        /// <param name="flags">entry flags</param>
        /// <returns></returns>
        private static XmlNode CreateAccessElement(XmlDocument doc, EntryFlags flags)
        {
            // Bits 0x01, 0x02 and 0x04 grant read in PreOP, SafeOP and OP, and 0x08, 0x10 and 0x20
            // grant write in the same states; higher bits are masked off. The text is r, w or rw.
            // A restriction attribute lists the states only when not all three are set, and a
            // single-letter text gets o appended.
            XmlNode xFlags = doc.CreateElement("Access");
            string sValue = string.Empty;
            string sRestr = string.Empty;
            // The numeric flag value is read through GetHashCode. If no access bit is set, the
            // method returns null so that callers can leave Access out.
            int iFlags = flags.GetHashCode();
            if ((iFlags & 0x3F) > 0)
            {
                //mask other flags
                iFlags &= 0x3F;

                //check if any atribute is set to readable
                if ((iFlags & 0x07) > 0)
                {
                    // Example: flags 0x0B give read bits 0x03 and write bit 0x08, so the text is
                    // rw with ReadRestrictions PreOP_SafeOP and WriteRestrictions PreOP. Flags
                    // 0x07 give r with no restriction, which ends as ro.
                    sValue = "r";

                    //if all states allow read-only no restriction shall be added
                    if ((iFlags & 0x07) != 0x07)
                    {
                        sRestr = string.Empty;
                        if ((iFlags & 0x01) > 0)
                            sRestr = "PreOP";
                        if ((iFlags & 0x02) > 0)
                        {
                            if (sRestr.Length > 0)
                                sRestr = string.Format("{0}_", sRestr);
                            sRestr = string.Format("{0}SafeOP", sRestr);
                        }
                        if ((iFlags & 0x04) > 0)
                        {
                            if (sRestr.Length > 0)
                                sRestr = string.Format("{0}_", sRestr);
                            sRestr = string.Format("{0}OP", sRestr);
                        }
                    }

                    if (!string.IsNullOrEmpty(sRestr))
                    {
                        XmlAttribute sAttr = doc.CreateAttribute("ReadRestrictions");
                        sAttr.Value = sRestr;
                        xFlags.Attributes.Append(sAttr);
                    }
                }
                // The write part resets the restriction text, so the write attribute never carries
                // states from the read part.
                if ((iFlags & 0x38) > 0)
                {
                    sValue = string.Format("{0}w", sValue);
                    sRestr = string.Empty;

                    //if all states allow write-only no restriction shall be added
                    if ((iFlags & 0x38) != 0x38)
                    {
                        sRestr = string.Empty;
                        if ((iFlags & 0x08) > 0)
                            sRestr = "PreOP";
                        if ((iFlags & 0x10) > 0)
                        {
                            if (sRestr.Length > 0)
                                sRestr = string.Format("{0}_", sRestr);
                            sRestr = string.Format("{0}SafeOP", sRestr);
                        }
                        if ((iFlags & 0x20) > 0)
                        {
                            if (sRestr.Length > 0)
                                sRestr = string.Format("{0}_", sRestr);
                            sRestr = string.Format("{0}OP", sRestr);
                        }
                    }

                    if (!string.IsNullOrEmpty(sRestr))
                    {
                        XmlAttribute sAttr = doc.CreateAttribute("WriteRestrictions");
                        sAttr.Value = sRestr;
                        xFlags.Attributes.Append(sAttr);
                    }
                }

                // a "o" should be added to uniquely identify if the _ET9300_UPDATE_OBJ_ATTRIB funtion 
                // shall "allow wirte" or "allow read-only"
                if (sValue.Length == 1)
                    sValue = string.Format("{0}o", sValue);
            }
            else
                return null;
            xFlags.InnerText = sValue;

            return xFlags;
        }
        /// <summary>
        /// Create description code for entries
        /// </summary>
        /// <param name="ei"></param>
        /// <returns></returns>
        private static string CreateEntryDescrCode(EntryInfo ei)
        {
            // A null entry stands for a missing sub-index. CreateRecordDefCode uses it to fill
            // record gaps so that array positions match sub-indices.
            if (ei == null)
                return "{ DEFTYPE_NULL , 0x00 , 0x0000 }";

            // The bit length is capped at 65535 and printed as hex, e.g. 40 bits give 0x28. An
            // untyped entry gets access 0x0000 instead of its flags.
            if (ei.DataTypeId == 0x0)
                return string.Format("{0} {1} , 0x{2:X02} , 0x0000 {3}", "{", BaseDataTypeHandler.GetSscEntryInfoSyntax(ei.DataTypeId), ei.Bitlength < 65535 ? ei.Bitlength : 65535, "}");
            else
                return string.Format("{0} {1} , 0x{2:X02} , {3} {4}", "{", BaseDataTypeHandler.GetSscEntryInfoSyntax(ei.DataTypeId), ei.Bitlength < 65535 ? ei.Bitlength : 65535, EntryFlagsHandler.GetEntryFlagsCodeSyntax(ei.Flags), "}");
        }
        /// <summary>
        /// Create source code lines for an enum
        /// </summary>
        /// <returns></returns>
        private string[] CreateEnumDefCode()
        {
            // Returns nothing for non-enum objects. Each value entry becomes a C string holding
            // its value bytes as octal escapes followed by its name. The strings are gathered in a
            // pointer array named by SourceCodeVariableName_Variable.
            List<string> lines = new List<string>();
            if (!this.IsEnumObject)
                return lines.ToArray();

            string sValues = string.Format("CHAR *{0}[] = {{ ", SourceCodeVariableName_Variable);
            lines.Add("/**");
            lines.Add("* \\addtogroup 0x" + Index.ToString("X4") + " 0x" + Index.ToString("X4") + " | " + Name);
            lines.Add("* @{");
            lines.Add("* \\brief Enum 0x" + Index.ToString("X4") + " : " + Name);
            lines.Add("*/");
            lines.Add("#ifdef _OBJD_");
            int iEntryOffset = 0;
            // The offset skips sub-index 0. The value string number is the list position, so it
            // equals the sub-index only when sub-indices are contiguous from 0.
            if (this.Entries.ElementAt(0).Subindex == 0)
                iEntryOffset = 1;
            for (int i = iEntryOffset; i < Entries.Count; i++)
            {
                string src = string.Format("CHAR s{0}Enum{1:X4}_Value{2:d2}[] = \"", ParentDictionary?.SourceCodePrefix, Index, i);
                string defValueBytes = this.Entries.ElementAt(i).DefaultData;
                // Two value forms exist. With a 0x prefix, the hex number is left padded to eight
                // digits; otherwise an odd digit count gets a leading 0 and the result is right
                // padded to eight. Example: 0x1 becomes 00000001, written as \000\000\000\001,
                // while 1 becomes 01000000, written as \001\000\000\000.
                if (defValueBytes.StartsWith("0x"))
                    defValueBytes = defValueBytes.Substring(2).PadLeft(8, '0');
                else
                {
                    if (defValueBytes.Length % 2 > 0)
                        defValueBytes = string.Format("0{0}", defValueBytes);
                    defValueBytes = defValueBytes.PadRight(8, '0');
                }
                while (!string.IsNullOrEmpty(defValueBytes))
                {
                    // Each byte becomes a backslash and three octal digits, made from its top two
                    // bits and two groups of three, appended after the text so far; for example,
                    // 0xFF gives \377.
                    int iVal = System.Convert.ToByte(defValueBytes.Substring(0, 2), 16);
                    defValueBytes = defValueBytes.Substring(2);
                    src = string.Format("{3}\\{0}{1}{2}", (iVal >> 6) & 0x07, (iVal >> 3) & 0x07, iVal & 0x07, src);
                }
                // The name follows the value bytes in the same string. The doc comment repeats the
                // entry's DefaultValue and name.
                src = string.Format("{0}{1}\"; /**< \\brief Value = 0x{2:X}, Text = {1} */", src, Entries.ElementAt(i).Name, this.Entries.ElementAt(i).DefaultValue);
                if (i == iEntryOffset)
                    sValues = string.Format("{3}s{0}Enum{1:X4}_Value{2:d2}", ParentDictionary?.SourceCodePrefix, Index, i, sValues);
                else
                    sValues = string.Format("{3}, s{0}Enum{1:X4}_Value{2:d2}", ParentDictionary?.SourceCodePrefix, Index, i, sValues);
                lines.Add(src);
            }
            sValues += "};";
            lines.Add(sValues + "/**< \\brief List of Enum (0x" + Index.ToString("X4") + ") values*/" + Environment.NewLine);
            lines.Add("/**");
            lines.Add("* \\brief Entry descriptions");
            lines.Add("*/");
            lines.Add(string.Format("OBJCONST TSDOINFOENTRYDESC    OBJMEM {0}[] ={{", SourceCodeVariableName_EntryDescription));
            lines.Add("#if MEMORY_UNIT_16BIT");
            // Entry descriptions come in two variants. With 16-bit memory units the octet string
            // length is 8 times the SIZEOF value halved; otherwise it is 8 times the SIZEOF value.
            // Sub-index 0 is an 8-bit read-only entry, and the last line closes the array.
            for (int i = 0; i < Entries.Count; i++)
            {
                if (Entries.ElementAt(i).Subindex == 0)
                    lines.Add("{DEFTYPE_UNSIGNED8, 8, ACCESS_READ | OBJACCESS_NOPDOMAPPING},");
                else if (i == (Entries.Count - 1))
                    lines.Add(string.Format("{{DEFTYPE_OCTETSTRING, (8*SIZEOF(s{0}Enum{1:X4}_Value{2:d2}) / 2), ACCESS_READ | OBJACCESS_NOPDOMAPPING}}}};", ParentDictionary?.SourceCodePrefix, Index, i));
                else
                    lines.Add(string.Format("{{DEFTYPE_OCTETSTRING, (8*SIZEOF(s{0}Enum{1:X4}_Value{2:d2}) / 2), ACCESS_READ | OBJACCESS_NOPDOMAPPING}},", ParentDictionary?.SourceCodePrefix, Index, i));
            }
            lines.Add("#else");
            for (int i = 0; i < Entries.Count; i++)
            {
                if (Entries.ElementAt(i).Subindex == 0)
                    lines.Add("{DEFTYPE_UNSIGNED8, 8, ACCESS_READ | OBJACCESS_NOPDOMAPPING},");
                else if (i == (Entries.Count - 1))
                    lines.Add(string.Format("{{DEFTYPE_OCTETSTRING, 8*SIZEOF(s{0}Enum{1:X4}_Value{2:d2}), ACCESS_READ | OBJACCESS_NOPDOMAPPING}}}};", ParentDictionary?.SourceCodePrefix, Index, i));
                else
                    lines.Add(string.Format("{{DEFTYPE_OCTETSTRING, 8*SIZEOF(s{0}Enum{1:X4}_Value{2:d2}), ACCESS_READ | OBJACCESS_NOPDOMAPPING}},", ParentDictionary?.SourceCodePrefix, Index, i));
            }
            lines.Add("#endif //#if MEMORY_UNIT_16BIT");
            lines.Add("#endif //#ifdef _OBJD_");

            lines.Add("/** @}*/" + Environment.NewLine);

            return lines.ToArray();
        }
        private string[] CreateVariableDefCode()
        {
            List<string> lines = new List<string>();
            if (Index < 0x1000 && this.ObjCode != ObjectCode.Variable)
                return lines.ToArray();

            // The first entry supplies the type, flags and default of the whole variable.
            EntryInfo firstEntry = this.Entries.ElementAt(0);

            string sObjName;
            if (string.IsNullOrEmpty(Name))
                sObjName = "0x" + Index.ToString("X");
            else
                sObjName = Name;

            lines.Add("/**");
            lines.Add("* \\addtogroup 0x" + Index.ToString("X") + " 0x" + Index.ToString("X") + " | " + Name);
            lines.Add("* @{");
            lines.Add("* \\brief Object 0x" + Index.ToString("X") + " (" + Name + ") definition");
            lines.Add("*/");

            lines.Add("#if COE_SUPPORTED");
            lines.Add("#ifdef _OBJD_");
            lines.Add("/**");
            lines.Add("* \\brief Entry description");
            lines.Add("*/");
            lines.Add(string.Format("OBJCONST TSDOINFOENTRYDESC    OBJMEM {0} = {1};", SourceCodeVariableName_EntryDescription, CreateEntryDescrCode(firstEntry)));
            lines.Add("/**");
            lines.Add("* \\brief Object name");
            lines.Add("*/");
            // The name is a C string followed by \000 and \377; the array and record generators
            // end their name texts with \377 as well.
            lines.Add(string.Format("OBJCONST UCHAR OBJMEM {0}[] = \"{1}\\000\\377\";", SourceCodeVariableName_Name, sObjName));
            lines.Add("#endif //#ifdef _OBJD_" + Environment.NewLine);
            lines.Add("#endif //#if COE_SUPPORTED");

            string variableName = SourceCodeVariableName_Variable;
            lines.Add("/**");
            lines.Add("* \\brief Object variable");
            lines.Add("*/");

            if (string.IsNullOrEmpty(firstEntry.DefaultData))
            {
                // Bit lengths from 1 to 7 are declared as BOOL for type 0x0001 and through the
                // type 0x0005 handler otherwise. Other widths use the entry's own type.
                if (firstEntry.Bitlength > 0 && firstEntry.Bitlength < 8)
                {
                    if (firstEntry.DataTypeId == 0x0001)
                        lines.Add(string.Format("PROTO BOOL {0};", variableName));
                    else
                    {
                        BaseDataTypeInfo dataType = BaseDataTypeHandler.GetDataType(0x0005);
                        lines.Add(string.Format("PROTO {0};", dataType.GetSscDataTypeVariable(firstEntry, variableName, 0, null)));
                    }
                }
                else
                    lines.Add(string.Format("PROTO {0};", BaseDataTypeHandler.GetSscDataTypeVariable(firstEntry, variableName, 0)));
            }
            else
            {
                if (firstEntry.Bitlength > 0 && firstEntry.Bitlength < 8)
                {
                    if (firstEntry.DataTypeId == 0x0001)
                        lines.Add(string.Format("PROTO BOOL {0}", variableName));
                    else
                    {
                        BaseDataTypeInfo dataType = BaseDataTypeHandler.GetDataType(0x0005);
                        lines.Add(string.Format("PROTO {0}", dataType.GetSscDataTypeVariable(firstEntry, variableName, 0, null)));
                    }
                }
                else
                    lines.Add("PROTO " + BaseDataTypeHandler.GetSscDataTypeVariable(firstEntry, variableName, 0));
                // With a default, the declaration is left open, and the initializer is emitted
                // only inside the _[APPL_NAME]_ == 1 block. The semicolon after #endif ends both
                // forms.
                lines.Add("#if defined(_[APPL_NAME]_) && (_[APPL_NAME]_ == 1)");
                lines.Add("= " + BaseDataTypeHandler.GetDataSscSyntax(firstEntry.DataTypeId, firstEntry.DefaultData));
                lines.Add("#endif" + Environment.NewLine + ";");
            }

            lines.Add("/** @}*/" + Environment.NewLine);

            return lines.ToArray();
        }
        private string[] CreateArrayDefCode()
        {
            List<string> lines = new List<string>();
            EntryInfo firstEntry = null;

            if (Index < 0x1000 && this.ObjCode != ObjectCode.Array)
                return lines.ToArray();
            string sObjName;
            if (string.IsNullOrEmpty(Name))
                sObjName = "0x" + Index.ToString("X");
            else
                sObjName = Name;

            lines.Add("/**");
            lines.Add(string.Format("* \\addtogroup 0x{0:X} 0x{0:X} | {1}", Index, Name));
            lines.Add("* @{");
            lines.Add("* \\brief Object 0x" + Index.ToString("X") + " (" + Name + ") definition");
            lines.Add("*/");

            // PDO mapping and SM assign objects skip the COE_SUPPORTED guard here, because
            // CreateObjectDefCode wraps them as a whole.
            if (!IsPdoMappingObject && !IsSmAssignObject)
                lines.Add("#if COE_SUPPORTED");

            lines.Add("#ifdef _OBJD_");
            lines.Add("/**");
            lines.Add("* \\brief Entry descriptions<br>");
            lines.Add("* ");
            lines.Add("* Subindex 0<br>");
            {
                if (this.Entries.NumEntries > 0)
                    lines.Add("* Subindex 1 - n (the same entry description is used)<br>");
            }
            lines.Add("*/");
            lines.Add(string.Format("OBJCONST TSDOINFOENTRYDESC    OBJMEM {0}[] = {{", SourceCodeVariableName_EntryDescription));
            // The sub-index 0 description is 8 bits with Si0Flags. The closing }; is written right
            // away when there are no elements; otherwise it follows one shared element
            // description.
            lines.Add(string.Format("{{ {0} , 0x8 , {1} }}{2}", BaseDataTypeHandler.GetSscEntryInfoSyntax(5), EntryFlagsHandler.GetEntryFlagsCodeSyntax(Si0Flags), (this.Entries.NumEntries > 0) ? "," : "};"));
            if (this.Entries.NumEntries > 0)
            {
                // The shared description comes from the first element: the first entry, or the
                // second entry when the first one is sub-index 0.
                firstEntry = this.Entries.ElementAt(0);
                if (firstEntry.Subindex == 0)
                    firstEntry = this.Entries.ElementAt(1);
                lines.Add(CreateEntryDescrCode(firstEntry) + "};");
            }
            lines.Add(Environment.NewLine + "/**");
            lines.Add("* \\brief Object name definition<br>");
            lines.Add("* For Subindex 1 to n the syntax 'Subindex XXX' is used");
            lines.Add("*/");
            lines.Add(string.Format("OBJCONST UCHAR OBJMEM {0}[] = \"{1}\\000\\377\";", SourceCodeVariableName_Name, sObjName));
            lines.Add("#endif //#ifdef _OBJD_" + Environment.NewLine);

            if (!IsPdoMappingObject && !IsSmAssignObject)
                lines.Add("#endif //#if COE_SUPPORTED");

            lines.Add("#ifndef _[APPL_NAME]_OBJECTS_H_");
            lines.Add("/**");
            lines.Add("* \\brief Object structure");
            lines.Add("*/");
            lines.Add("typedef struct OBJ_STRUCT_PACKED_START {");
            lines.Add("UINT16   u16SubIndex0;  /**< \\brief Subindex 0 */");
            if (firstEntry != null)
            {
                // Array-typed elements each get a member named after their sub-index, e.g. entry1
                // and entry2. Other elements share one aEntries array member that is sized by
                // NumEntries and typed from the last entry.
                if (BaseDataTypeHandler.IsArrayType(firstEntry.DataTypeId))
                {
                    // Entry 0 is skipped, each array typed entry gets its own variable
                    for (int i = 0; i < this.Entries.Count; i++)
                    {
                        firstEntry = this.Entries.ElementAt(i);
                        if (firstEntry.Subindex != 0)
                            lines.Add(BaseDataTypeHandler.GetSscDataTypeVariable(firstEntry, string.Format("entry{0}", firstEntry.Subindex), 0) + ";  /**< \\brief Subindex " + firstEntry.Subindex.ToString() + " */");
                    }
                }
                else
                {
                    lines.Add(BaseDataTypeHandler.GetSscDataTypeVariable(this.Entries.Last(), "aEntries", this.Entries.NumEntries) + ";  /**< \\brief Subindex 1 - " + this.Entries.NumEntries.ToString() + " */");
                }
            }
            lines.Add("} OBJ_STRUCT_PACKED_END");
            lines.Add(string.Format("{0};", SourceCodeVariableName_StructName));
            lines.Add("#endif //#ifndef _[APPL_NAME]_OBJECTS_H_");

            // Module dictionaries may not define 0x1C12 or 0x1C13. The exception is raised after
            // the text so far has been built, so no lines are returned for those objects.
            if (ParentDictionary?.ModuleIdent != null)
            {
                if (Index == 0x1C12 || Index == 0x1C13)
                    throw new NotSupportedException(string.Format("The object 0x{0:X} shall not be defined in the module object dictionary", Index));
            }

            string variableName = SourceCodeVariableName_Variable;
            lines.Add(string.Empty);
            lines.Add("/**");
            lines.Add("* \\brief Object variable");
            lines.Add("*/");
            lines.Add(string.Format("PROTO {0} {1}", SourceCodeVariableName_StructName, variableName));
            lines.Add("#if defined(_[APPL_NAME]_) && (_[APPL_NAME]_ == 1)");

            // Define variable datatype
            StringBuilder defValue = new StringBuilder();
            // Initializer example with three unset 8-bit elements and a sub-index 0 default of 3:
            // ={3,{0,0,0}}. With array-typed elements each unset value is {0}, giving
            // ={3,{0},{0},{0}}.
            defValue.AppendFormat("={{{0}", GetSi0DefaultValue());
            if (this.Entries.NumEntries > 0)
            {
                if (BaseDataTypeHandler.IsArrayType(firstEntry.DataTypeId))
                    defValue.Append(",");
                else
                    defValue.Append(",{");
            }

            int iCount = 0;
            // Entries with bit length 0 and sub-index 0 add nothing, so the values match the
            // struct members declared above.
            foreach (var entry in Entries)
            {
                if (entry.Subindex != 0 && entry.Bitlength != 0)
                {
                    if (iCount > 0)
                        defValue.Append(",");

                    if (string.IsNullOrEmpty(entry.DefaultData))
                    {
                        if (BaseDataTypeHandler.IsArrayType(firstEntry.DataTypeId))
                            defValue.Append("{0}");
                        else
                            defValue.Append("0");
                    }
                    else
                        defValue.Append(BaseDataTypeHandler.GetDataSscSyntax(entry.DataTypeId, entry.DefaultData));
                    iCount++;
                }
            }

            // The inner brace opened for the aEntries member is closed only when that member
            // exists, i.e. when there are elements and they are not array-typed.
            if ((this.Entries.NumEntries > 0) && !BaseDataTypeHandler.IsArrayType(firstEntry.DataTypeId))
                defValue.Append("}");
            defValue.Append("}");
            lines.Add(defValue.ToString());
            lines.Add("#endif" + Environment.NewLine + ";");

            lines.Add("/** @}*/" + Environment.NewLine);

            return lines.ToArray();
        }
        /// <summary>
        /// Create definition code for records
        /// </summary>
        /// <returns></returns>
        private string[] CreateRecordDefCode()
        {
            List<string> lines = new List<string>();
            if (Index < 0x1000 && this.ObjCode != ObjectCode.Array)
                return lines.ToArray();

            string objName;
            // The name text starts with the object name, or 0x<index> when empty, followed by
            // \000. Each entry then appends its own quoted part further down.
            if (string.IsNullOrEmpty(Name))
                objName = string.Format("0x{0:X}\\000", Index);
            else
                objName = string.Format("{0}\\000", Name);


            lines.Add("/**");
            lines.Add(string.Format("* \\addtogroup 0x{0:X} 0x{0:X} | {1}", Index, Name));
            lines.Add("* @{");
            lines.Add(string.Format("* \\brief Object 0x{0:X} ({1}) definition", Index, Name));
            lines.Add("*/");

            if (!IsPdoMappingObject && !IsSmAssignObject)
                lines.Add("#if COE_SUPPORTED");

            lines.Add("#ifdef _OBJD_");
            lines.Add("/**");
            lines.Add("* \\brief Object entry descriptions<br>");
            lines.Add("* <br>");
            lines.Add("* SubIndex 0<br>");
            int iSubIdx = 0;
            // The doc comment lists every sub-index up to the last one and marks gaps as not
            // existing. Names matching SubIndex plus three digits count as generic and are
            // replaced by a single-line entry comment if there is one.
            for (int i = 0; i < Entries.Count; i++)
            {
                if (this.Entries.ElementAt(i).Subindex != 0)
                {
                    iSubIdx++;
                    for (; iSubIdx < this.Entries.ElementAt(i).Subindex; iSubIdx++)
                    {
                        lines.Add(string.Format("* SubIndex {0} does not exists<br>", iSubIdx));
                    }
                    if (this.Entries.ElementAt(i).IsNameDefined && !System.Text.RegularExpressions.Regex.IsMatch(this.Entries.ElementAt(i).Name, "SubIndex [0-9]{3}"))
                    {
                        lines.Add(string.Format("* SubIndex {0} - {1}<br>", this.Entries.ElementAt(i).Subindex, this.Entries.ElementAt(i).Name));
                    }
                    else if (!string.IsNullOrEmpty(this.Entries.ElementAt(i).Comment) && !this.Entries.ElementAt(i).Comment.Contains(Environment.NewLine))
                    {
                        lines.Add(string.Format("* SubIndex {0} - {1}<br>", this.Entries.ElementAt(i).Subindex, this.Entries.ElementAt(i).Comment));
                    }
                    else
                        lines.Add(string.Format("* SubIndex {0}<br>", this.Entries.ElementAt(i).Subindex));
                    iSubIdx = this.Entries.ElementAt(i).Subindex;
                }
            }
            lines.Add("*/");
            lines.Add(string.Format("OBJCONST TSDOINFOENTRYDESC    OBJMEM {0}[] = {{", SourceCodeVariableName_EntryDescription));

            // iSI0Flags is because the first element (subindex 0 may store "wrong" access informaiton like ronly (e.g. for 0x1601, 0x1A01)
            EntryFlags iSI0Flags = Si0Flags;
            // Sub-index 0 access uses whichever is numerically larger, Si0Flags or the first
            // entry's flags; the first entry need not be sub-index 0.
            if ((Entries.Count > 0) && (Entries.First().Flags > iSI0Flags))
                iSI0Flags = this.Entries.ElementAt(0).Flags;

            // Without elements, the array holds only the sub-index 0 description and is closed on
            // the same line.
            if (Entries.NumEntries == 0)
            {

                lines.Add(string.Format("{2} {0} , 0x8 , {1} {3}{3};", BaseDataTypeHandler.GetSscEntryInfoSyntax(0x5), EntryFlagsHandler.GetEntryFlagsCodeSyntax(iSI0Flags), "{", "}"));
            }
            else
            {
                lines.Add(string.Format("{2} {0} , 0x8 , {1} {3},", BaseDataTypeHandler.GetSscEntryInfoSyntax(0x5), EntryFlagsHandler.GetEntryFlagsCodeSyntax(iSI0Flags), "{", "}"));
                iSubIdx = 0;
                for (int i = 0; i < this.Entries.Count; i++)
                {
                    if (Entries.ElementAt(i).Subindex != 0)
                    {
                        iSubIdx++;
                        // Gaps are filled so that array position equals sub-index: each missing
                        // sub-index gets a null description and an empty name part. Trace for
                        // object Rec with entries 1 named A and 3 named B: the parts are Rec\000,
                        // A\000, \000 and B\000 as consecutive string literals, closed by \377.
                        for (; iSubIdx < this.Entries.ElementAt(i).Subindex; iSubIdx++)
                        {
                            //found gap
                            // dummy entries are required to create a proper entry access
                            lines.Add(string.Format("{0}, /* Subindex{1} does not exists */", CreateEntryDescrCode(null), iSubIdx));
                            objName = string.Format("{0}\"{1}\"\\000", objName, Environment.NewLine);
                        }

                        string line = CreateEntryDescrCode(this.Entries.ElementAt(i));
                        // The last entry closes the array with };, and the others end with a
                        // comma.
                        if (i < (this.Entries.Count - 1))
                            line = string.Format("{0},", line);
                        else
                            line = string.Format("{0}{1};", line, "}");

                        string comment = string.Format(" /* Subindex{0}", Entries.ElementAt(i).Subindex);
                        if (Entries.ElementAt(i).IsNameDefined && !System.Text.RegularExpressions.Regex.IsMatch(this.Entries.ElementAt(i).Name, "SubIndex [0-9]{3}"))
                        {
                            comment = string.Format("{0} - {1}", comment, this.Entries.ElementAt(i).Name);
                        }
                        else if (!string.IsNullOrEmpty(this.Entries.ElementAt(i).Comment) && !this.Entries.ElementAt(i).Comment.Contains(Environment.NewLine))
                        {
                            comment = string.Format("{0} - {1}", comment, this.Entries.ElementAt(i).Comment);
                        }
                        comment = string.Format("{0} */", comment);
                        line = string.Format("{0}{1}", line, comment);
                        lines.Add(line);

                        // Each entry adds its name as a new quoted literal on its own line; C
                        // joins adjacent literals into one string.
                        objName = string.Format("{0}\"{1}\"{2}\\000", objName, Environment.NewLine, Entries.ElementAt(i).Name);
                        iSubIdx = this.Entries.ElementAt(i).Subindex;
                    }
                }
            }
            lines.Add(string.Format("{0}/**", Environment.NewLine));
            lines.Add("* \\brief Object/Entry names");
            lines.Add("*/");
            // The name list ends with \377 after the last \000.
            lines.Add(string.Format("OBJCONST UCHAR OBJMEM {0}[] = \"{1}\\377\";", SourceCodeVariableName_Name, objName));


            lines.Add(string.Format("#endif //#ifdef _OBJD_{0}", Environment.NewLine));

            if (!IsPdoMappingObject && !IsSmAssignObject)
                lines.Add("#endif //#if COE_SUPPORTED");

            lines.Add("#ifndef _[APPL_NAME]_OBJECTS_H_");
            lines.Add("/**");
            lines.Add("* \\brief Object structure");
            lines.Add("*/");
            lines.Add("typedef struct OBJ_STRUCT_PACKED_START {");
            lines.Add("UINT16 u16SubIndex0;");
            foreach (var entry in Entries)
            {
                if (entry.Subindex != 0)
                {
                    if (entry.Bitlength == 0)
                    {
                        lines.Add(string.Format("/* Subindex {0:d3} has no bitlength therefore no variable is created */", entry.Subindex.ToString("d3")));
                    }
                    else
                    {
                        string entryName = string.Empty;
                        string comment = string.Format(" /* Subindex{0}", entry.Subindex);
                        // Ordinary records name members after the cleaned-up entry name. Mapping
                        // records use SI<n> and put the entry comment into the member comment.
                        if (!IsPdoMappingObject)
                            entryName = GetSourceCodeFriendlyName(entry.Name);
                        else
                        {
                            //for RxPDO and TxPDO records this is the mapped object
                            comment = string.Format("{0} - {1}", comment, entry.Comment);
                        }
                        if (string.IsNullOrEmpty(entryName))
                            entryName = string.Format("SI{0}", entry.Subindex);
                        else
                            comment = string.Format("{0} - {1}", comment, entry.Name);
                        comment = string.Format("{0} */", comment);

                        // Untyped gaps become plain members: 64, 32 and 16 bit chunks while they
                        // fit, and the rest as one ALIGNn member, with _1, _2 suffixes on later
                        // chunks. Example: a 40-bit unnamed gap at sub-index 5 gives UINT32 SI5
                        // and then ALIGN8(SI5_1).
                        if (entry.DataTypeId == 0x0)
                        {
                            string strEntryName = entryName;
                            if (string.IsNullOrEmpty(strEntryName))
                                strEntryName = string.Format("SI{0}", entry.Subindex);

                            int iRemBits = entry.Bitlength;
                            int ivarcnt = 0;
                            while (iRemBits > 0)
                            {
                                if (iRemBits >= 64)
                                {
                                    if (ivarcnt > 0)
                                        lines.Add(string.Format("UINT64 {0}_{1};{2}", strEntryName, ivarcnt, comment));
                                    else
                                        lines.Add(string.Format("UINT64 {0};{1}", strEntryName, comment));
                                    iRemBits -= 64;
                                }
                                else if (iRemBits >= 32)
                                {
                                    if (ivarcnt > 0)
                                        lines.Add(string.Format("UINT32 {0}_{1};{2}", strEntryName, ivarcnt, comment));
                                    else
                                        lines.Add(string.Format("UINT32 {0};{1}", strEntryName, comment));
                                    iRemBits -= 32;
                                }
                                else if (iRemBits >= 16)
                                {
                                    if (ivarcnt > 0)
                                        lines.Add(string.Format("UINT16 {0}_{1};{2}", strEntryName, ivarcnt, comment));
                                    else
                                        lines.Add(string.Format("UINT16 {0};{1}", strEntryName, comment));
                                    iRemBits -= 16;
                                }
                                else if (iRemBits > 15)
                                {
                                    lines.Add(string.Format("ALIGN15({0}_{1}){2}", strEntryName, ivarcnt, comment));
                                    iRemBits -= 15;
                                }
                                else
                                {
                                    if (ivarcnt > 0)
                                        lines.Add(string.Format("ALIGN{0}({1}_{2}){3}", iRemBits, strEntryName, ivarcnt, comment));
                                    else
                                        lines.Add(string.Format("ALIGN{0}({1}){2}", iRemBits, strEntryName, comment));
                                    iRemBits = 0;
                                }
                                ivarcnt++;
                            }
                        }
                        else
                        {
                            // Typed entries declare one member through the type handler.
                            lines.Add(BaseDataTypeHandler.GetSscDataTypeVariable(entry, entryName, 0) + ";" + comment);
                        }
                    }
                }
            }
            lines.Add("} OBJ_STRUCT_PACKED_END");
            lines.Add(string.Format("{0};", SourceCodeVariableName_StructName));
            lines.Add(string.Format("#endif //#ifndef _[APPL_NAME]_OBJECTS_H_{0}", Environment.NewLine));

            if (ParentDictionary?.ModuleIdent != null)
            {
                if (Index == 0x1C12 || Index == 0x1C13)
                    throw new NotSupportedException(string.Format("The object 0x{0:X} shall not be defined in the module object dictionary", Index));
            }

            lines.Add("/**");
            lines.Add("* \\brief Object variable");
            lines.Add("*/");
            lines.Add(string.Format("PROTO {0} {1}", SourceCodeVariableName_StructName, SourceCodeVariableName_Variable));
            lines.Add("#if defined(_[APPL_NAME]_) && (_[APPL_NAME]_ == 1)");

            // The initializer begins with the sub-index 0 default. Each untyped gap adds one 0 per
            // chunk using the same split as the struct, so values and members stay in step; for
            // example, the 40-bit gap adds ,0,0.
            objName = string.Format("={1}{0}", GetSi0DefaultValue(), "{");
            foreach (var entry in Entries)
            {
                if (entry.Subindex != 0 && entry.Bitlength != 0)
                {
                    // special case: gap without description
                    if (entry.DataTypeId == 0)
                    {
                        int iRemBits = entry.Bitlength;
                        while (iRemBits > 0)
                        {

                            objName = string.Format("{0},0", objName);

                            if (iRemBits >= 64)
                                iRemBits -= 64;
                            else if (iRemBits >= 32)
                                iRemBits -= 32;
                            else if (iRemBits >= 16)
                                iRemBits -= 16;
                            else if (iRemBits > 15)
                                iRemBits -= 15;
                            else
                                iRemBits = 0;
                        }
                    }
                    else
                    {
                        // An unset array-typed entry is initialized from a string of bitlength/4
                        // zero digits, e.g. 32 zeros for 128 bits. Other unset entries get 0.
                        if (string.IsNullOrEmpty(entry.DefaultData))
                        {
                            if (BaseDataTypeHandler.IsArrayType(entry.DataTypeId))
                                objName = string.Format("{0},{1}", objName, BaseDataTypeHandler.GetDataSscSyntax(entry.DataTypeId, "".PadLeft(entry.Bitlength / 4, '0')));
                            else
                                objName = string.Format("{0},0", objName);
                        }
                        else
                            objName = string.Format("{0},{1}", objName, BaseDataTypeHandler.GetDataSscSyntax(entry.DataTypeId, entry.DefaultData));
                    }
                }
            }
            objName = string.Format("{0}{1}", objName, "}");
            lines.Add(objName);
            lines.Add(string.Format("#endif{0};", Environment.NewLine));
            lines.Add(string.Format("/** @{1}*/{0}", Environment.NewLine, "}"));

            return lines.ToArray();
        }
        /// <summary>
        /// Create source code lines
        /// </summary>
        /// <returns></returns>
        public string[] CreateObjectDefCode()
        {
            return (CreateObjectDefCode(null));
        }
        /// <summary>
        /// Create source code lines
        /// </summary>
        /// <param name="od">
        /// Object dictionary<br>
        /// The dictionary is used to check the default values in the mapping objects</param>
        /// <returns></returns>
        public string[] CreateObjectDefCode(ObjectInfoCollection od)
        {
            // Unit objects have no code form and throw. The COE_SUPPORTED guard wraps PDO mapping,
            // SM assign and 0xF000 objects as a whole.
            if (Index >= 0x0400 && Index <= 0x04FF)
                throw new Exception("No Source Code definition for UNIT types");

            List<string> lines = new List<string>();

            if (IsPdoMappingObject || IsSmAssignObject || Index == 0xF000)
                lines.Add("#if COE_SUPPORTED");

            if (this.Entries.Count == 0)
                return new string[] { "/*TODO: Object 0x" + Index.ToString("X4") + " has no entries (check definition)*/" };
            lines.Add("/******************************************************************************");
            lines.Add("*                    Object 0x" + Index.ToString("X4") + " : " + Name);
            lines.Add("******************************************************************************/");

            // The enum test comes first because enums are recognised by index, not by code. Other
            // objects must resolve to Variable, Array or Record, or an exception is thrown.
            if (IsEnumObject)
                lines.AddRange(CreateEnumDefCode());
            else if (this.ObjCode == ObjectCode.Variable)
                lines.AddRange(CreateVariableDefCode());
            else if (ObjCode == ObjectCode.Array)
                lines.AddRange(CreateArrayDefCode());
            else if (ObjCode == ObjectCode.Record)
                lines.AddRange(CreateRecordDefCode());
            else
                throw new Exception("Object 0x" + Index.ToString("X") + " | unsupported object code " + this.ObjCode.ToString());

            lines.Add(Environment.NewLine);

            if (this.IsPdoMappingObject || this.IsSmAssignObject || Index == 0xF000)
                lines.Add("#endif //#if COE_SUPPORTED");

            return lines.ToArray();
        }

        /// <summary>
        /// Create object dictionary entry
        /// </summary>
        /// <returns></returns>
        public string[] CreateObjectDictionaryEntry()
        {
            List<string> lines = new List<string>();
            if (Index >= 0x0400 && Index <= 0x04FF)
            {
                //Note: ET9300 does not support units within the CoE dictionary
                lines.Add("/*Units are not added to the online dictionary (0x" + Index.ToString("X4") + " skipped)*/");
                return lines.ToArray();
            }

            if (this.Entries.Count == 0)
            {
                lines.Add("/*TODO: Object 0x" + Index.ToString("X4") + " has no entries (check definition)*/");
                return lines.ToArray();
            }

            lines.Add("/* Object 0x" + Index.ToString("X4") + " */");
            StringBuilder sb = new StringBuilder();
            // Row layout: two NULL pointers, the index, a type and code pair, the entry
            // descriptions, the name, the variable, the read and write callbacks, and 0x0000.
            sb.AppendFormat("{{NULL , NULL ,  0x{0:X4} , ", Index);

            // Enums combine DEFTYPE_ENUM with the record code and NumEntries, and they have no
            // callbacks.
            if (IsEnumObject)
                sb.AppendFormat("{{DEFTYPE_ENUM , {0} | (OBJCODE_REC << 8)}}, {1} , 0 , {2} }},", this.Entries.NumEntries, SourceCodeVariableName_EntryDescription, SourceCodeVariableName_Variable);
            else
            {

                if (ObjCode == ObjectCode.Record)
                {
                    string iBaseDT = "DEFTYPE_RECORD";
                    // Record rows take the type of a typed sub-index 0 entry and fall back to
                    // DEFTYPE_RECORD; mapping objects always use DEFTYPE_PDOMAPPING. The count is
                    // the last sub-index, so gaps are included.
                    if (this.Entries.First().Subindex == 0 && this.Entries.First().DataTypeId != 0)
                        iBaseDT = BaseDataTypeHandler.GetSscEntryInfoSyntax(this.Entries.First().DataTypeId);

                    // check if this is a PDO mapping object!! In this case the BaseDT shall be an uint32 (even if RECORD is defined)
                    if (IsPdoMappingObject)
                        iBaseDT = "DEFTYPE_PDOMAPPING";

                    sb.AppendFormat("{{{0} , {1} | (OBJCODE_REC << 8)}} , ", iBaseDT, this.Entries.Last().Subindex);
                }
                else
                {
                    var entry = this.Entries.Last();
                    // For an empty array in the SM assign range, a newly built entry for sub-index
                    // 1 supplies the type column instead of the last entry.
                    if (ObjCode == ObjectCode.Array && Entries.NumEntries == 0)
                    {
                        if (Index >= 0x1C10 && Index <= 0x1C2F)
                        {
                            entry = new EntryInfo(this, 1, "UINT16", EntryFlags.ronly);
                        }
                    }
                    // The code pair puts the count in the low bits next to the object code shifted
                    // by 8: 0 for variables and NumEntries for arrays.
                    sb.AppendFormat("{{{0} , ", BaseDataTypeHandler.GetSscEntryInfoSyntax(entry.DataTypeId));

                    // depending on basetype we close the parethesis
                    if (ObjCode == ObjectCode.Variable)
                        sb.Append("0 | (OBJCODE_VAR << 8)} , ");
                    else
                        sb.AppendFormat("{0} | (OBJCODE_ARR << 8)}} , ", this.Entries.NumEntries);
                }


                string name;
                if (Index == 0x1C12)
                    name = "sRxPDOassign";
                else if (Index == 0x1C13)
                    name = "sTxPDOassign";
                else
                {
                    name = GetSourceCodeFriendlyName(this.Name);
                    if (string.IsNullOrEmpty(name))
                        name = "Obj";
                    if (!name.EndsWith("0x" + Index.ToString("X")))
                        name += "0x" + Index.ToString("X");
                }

                // Callbacks get the dictionary prefix and an underscore, e.g. Mod_ReadCb, and
                // appear as NULL when not set.
                var prefix = !string.IsNullOrEmpty(this.ParentDictionary?.SourceCodePrefix) ? string.Format("{0}_", this.ParentDictionary?.SourceCodePrefix) : null;
                string readCb = string.IsNullOrEmpty(CoeReadCallback) ? "NULL" : string.Format("{0}{1}", prefix, CoeReadCallback);
                string writeCb = string.IsNullOrEmpty(CoeWriteCallback) ? "NULL" : string.Format("{0}{1}", prefix, CoeWriteCallback);


                // Entry descriptions whose name starts with a are arrays and are passed as is;
                // others get &. The variable gets & unless the first entry has an array type.
                // Example for a variable at 0x6000 without prefix: &sEntryDesc0x6000 , aName0x6000
                // , followed by & and the variable name.
                string strPrefix = BaseDataTypeHandler.IsArrayType(Entries.First().DataTypeId) ? string.Empty : "&";
                sb.AppendFormat("{0} , {1} , {2}{3} , {4} , {5} , 0x0000 }},",
                   SourceCodeVariableName_EntryDescription.StartsWith("a") ? SourceCodeVariableName_EntryDescription : string.Format("&{0}", SourceCodeVariableName_EntryDescription),
                   SourceCodeVariableName_Name,
                   strPrefix,
                   SourceCodeVariableName_Variable,
                   readCb,
                   writeCb
                   );
            }
            lines.Add(sb.ToString());

            return lines.ToArray();
        }
        /// <summary>
        /// Convert a name into source code friendly format
        /// </summary>
        /// <param name="name">string to be converted</param>
        /// <returns></returns>
        public static string GetSourceCodeFriendlyName(string name)
        {
            string sResult = string.Empty;
            if (!string.IsNullOrEmpty(name))
            {
                // Splits on whitespace, including the non-breaking space 160, and on common
                // punctuation, drops empty parts and upper-cases the first letter of each part.
                // Example: rx (PDO) 1 gives RxPDO1; 3 phase gives 3Phase, which then becomes
                // _3Phase because the result starts with a digit.
                foreach (var str in name.Split(new char[] { Convert.ToChar(160), '\n', '\r', '\t', ' ', '(', ')', '-', ':', '.', ',', ';', '[', ']', '+', '-', '/', '%' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    char[] chArray = str.ToCharArray();
                    chArray[0] = char.ToUpper(chArray[0]);
                    sResult = string.Format("{0}{1}", sResult, new string(chArray));
                }
            }
            if (System.Text.RegularExpressions.Regex.IsMatch(sResult, "^[0-9]+"))
                return string.Format("_{0}", sResult);
            else
                return sResult;
        }
        /// <summary>
        /// Insert profile xml element
        /// </summary>
        /// <param name="xwriter">Xml writer</param>
        /// <exception cref="System.ArgumentNullException">if xwriter is null</exception>
        public void CreateProfileElement(XmlWriter xwriter)
        {
            if (xwriter == null)
                throw new ArgumentNullException("xwriter");

            // Writes the Object element with its index and, when one is set, the requested code,
            // followed by names, test flags, entries or groups, and comments.
            xwriter.WriteStartElement("Object");
            xwriter.WriteAttributeString("Index", string.Format("#x{0:X}", Index));
            if (this.ReqObjectCode != ObjectCode.NotSet)
                xwriter.WriteAttributeString("ObjectCode", this.ReqObjectCode.ToString());

            xwriter.WriteElementString("Name", Name);

            if (AlternativeNames != null)
            {
                foreach (var name in AlternativeNames)
                    xwriter.WriteElementString("AlternativeName", name);
            }

            if(TestFlags != TestFlags.none)
            {
                xwriter.WriteStartElement("TestFlags");
                // Each non-zero flag member set in TestFlags becomes an attribute with the value
                // true on a single TestFlags element.
                foreach (Enum value in Enum.GetValues(TestFlags.GetType()))
                {
                    //we don't need a flag None
                    if (Convert.ToUInt64(value) == 0)
                        continue;
                    if(TestFlags.HasFlag(value))
                    {
                        xwriter.WriteAttributeString(value.ToString(), "true");
                    }
                }
                xwriter.WriteEndElement();
            }

            EntryInfo si0 = Entries.FirstOrDefault(x => x.Subindex == 0);
            bool bIdenticalEntriesFound = false;

            // Arrays with NumEntries above 1 whose elements are all copies of the first are
            // written as one entry group, running from the first non-zero sub-index to the last
            // one, instead of one element per entry.
            if (ObjCode == ObjectCode.Array)
            {
                EntryInfo firstEntry = null;
                foreach (var item in Entries)
                {
                    if (item.Subindex != 0)
                    {
                        if (firstEntry == null)
                        {
                            firstEntry = item;
                            bIdenticalEntriesFound = true;
                        }
                        else if (!firstEntry.IsCopy(item))
                        {
                            bIdenticalEntriesFound = false;
                            break;
                        }
                    }
                }
                if (Entries.NumEntries <= 1)
                    bIdenticalEntriesFound = false;
            }

            if (bIdenticalEntriesFound)
            {
                EntryInfo firstEntry = Entries.FirstOrDefault(x => x.Subindex > 0);
                EntryGroupDescription groupEntry = new EntryGroupDescription(firstEntry, (byte)firstEntry.Subindex, (byte)Entries.Last().Subindex);
                groupEntry.CreateProfileElement(xwriter);
            }
            else
            {
                // entry ranges
                ushort iLastSi = 0;
                // Otherwise entries and stored groups are merged in sub-index order. A group is
                // written when its first sub-index is met or once an entry lies beyond it, and
                // entries inside a group are not written individually.
                int iGroupIdx = -1;
                if (EntryGroups != null)
                {
                    if (EntryGroups.Count > 0)
                        iGroupIdx = 0;
                }
                foreach (var item in Entries)
                {
                    // check all entry ranges if a new range shall be inserted
                    if (iGroupIdx >= 0 && iGroupIdx < EntryGroups.Count)
                    {
                        // check if a new entry group shall be inserted before this entry
                        if(EntryGroups[iGroupIdx].LastSi < item.Subindex)
                        {
                            EntryGroups[iGroupIdx].CreateProfileElement(xwriter);
                            iGroupIdx++;
                            // do not insert element entry yet (maybe next group defines same index
                        }
                        else if (EntryGroups[iGroupIdx].FirstSi <= item.Subindex && EntryGroups[iGroupIdx].LastSi >= item.Subindex)
                        {
                            // When a group begins at this entry, a module based increment on the
                            // entry is rejected with NotImplementedException before the group is
                            // written.
                            if (EntryGroups[iGroupIdx].FirstSi == item.Subindex)
                            {
                                // in case a module based sub-index increment and a entry range is defined together this is a problem due to the "manual" 
                                // decription of a entry range which does not match with the module based definition:
                                //   |-> this should not happen because it makes no sense to define this
                                if (item.ModuleInc > 0)
                                    throw new NotImplementedException(string.Format("0x{0:X} entry range ({1} to {2}) with Module based increment ({3}) defined which is (currently) not supported", Index, EntryGroups[iGroupIdx].FirstSi, EntryGroups[iGroupIdx].LastSi, item.ModuleInc));

                                EntryGroups[iGroupIdx].CreateProfileElement(xwriter);
                            }
                            // in case this is the last element of the range compare next element
                            if (EntryGroups[iGroupIdx].LastSi == item.Subindex)
                                iGroupIdx++;

                            iLastSi = item.Subindex;
                            continue;
                        }
                    }
                    item.CreateProfileElement(xwriter);
                    iLastSi = item.Subindex;
                }

                // in case an entry range did not match exactly (because there was no "break" condition) and it is in a different subindex range
                for (; (iGroupIdx >= 0) && (iGroupIdx < EntryGroups.Count); iGroupIdx++)
                {
                    // Groups left over after the last entry are written when they start above the
                    // last handled sub-index. Example: groups 1 to 2 and 10 to 20 with entries up
                    // to 5 write the second group here.
                    if (iLastSi < EntryGroups[iGroupIdx].FirstSi)
                        EntryGroups[iGroupIdx].CreateProfileElement(xwriter);
                    iLastSi = EntryGroups[iGroupIdx].LastSi;
                }
            }

            // add comments
            if (!string.IsNullOrEmpty(Comment))
                xwriter.WriteElementString("Comment", Comment);

            if (!string.IsNullOrEmpty(InternalComment))
                xwriter.WriteElementString("InternalComment", InternalComment);

            // finalize object
            xwriter.WriteEndElement();
        }
        /// <summary>
        /// Check if given index defines a PDO mapping
        /// </summary>
        /// <param name="idx"></param>
        /// <returns>true if given index describes a PDO mapping</returns>
        public static bool IsPdoMappingObjectIndex(ushort idx)
        {
            // The mapping ranges are 0x1600 to 0x17FF for RxPDO and 0x1A00 to 0x1BFF for TxPDO;
            // 0x1800 to 0x19FF belongs to neither.
            return IsRxPdoMappingObjectIndex(idx) || IsTxPdoMappingObjectIndex(idx);
        }
        /// <summary>
        /// Check if given index defines a RxPdo mapping
        /// </summary>
        /// <param name="idx"></param>
        /// <returns>true if given index describes a RxPDO mapping</returns>
        public static bool IsRxPdoMappingObjectIndex(ushort idx)
        {
            return (idx >= (ushort)0x1600) && (idx <= (ushort)0x17FF);
        }
        /// <summary>
        /// Check if given index defines a TxPdo mapping
        /// </summary>
        /// <param name="idx"></param>
        /// <returns>true if given index describes a TxPDO mapping</returns>
        public static bool IsTxPdoMappingObjectIndex(ushort idx)
        {
            // For an int, GetHashCode returns the value itself, so the bounds are 0x1A00 and
            // 0x1BFF.
            return (idx >= (ushort)0x1A00.GetHashCode()) && (idx <= (ushort)0x1BFF.GetHashCode());
        }
        /// <summary>
        /// Check if the given index describes a SM assign entry
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public static bool IsSmAssignObjectIndex(ushort idx)
        {
            if ((idx >= 0x1C10) && (idx <= 0x1C2F))
                return true;
            return false;
        }
        /// <summary>
        /// Check if the given index describes an enum
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public static bool IsEnumObjectIndex(ushort idx)
        {
            if ((idx >= 0x0800) && (idx <= 0x0FFF))
                return true;
            return false;
        }
        /// <summary>
        /// Inherit the object description from a other object description
        /// </summary>
        /// <param name="oi"></param>
        /// <returns></returns>
        public bool InheritFrom(ObjectInfo oi, ILogger logger)
        {
            // Merges a description with the same index into this one. Alternative names and
            // missing entries are added, existing entries inherit through their own InheritFrom,
            // and the method returns true only if both objects then hold equal entries.
            if (oi == null)
                throw new ArgumentNullException("oi");

            if (this.Index != oi.Index)
            {
                if (logger != null)
                    logger.NewMessage(MessageType.Error, "0x{0:X}, the object index can't be inherited", Index);
                return false;
            }

            // Only names not yet present are added, and each addition is logged as info when a
            // logger is given.
            if(oi.AlternativeNames != null)
            {
                if (AlternativeNames == null)
                    AlternativeNames = new List<string>();
                foreach (var item in oi.AlternativeNames)
                {
                    if (!AlternativeNames.Contains(item))
                    {
                        if (logger != null)
                            logger.NewMessage(MessageType.Info, "0x{0:X}, add alternative name '{1}'", Index, item);
                        AlternativeNames.Add(item);
                    }
                }
            }

            foreach (var item in oi.Entries)
            {
                if(!Entries.Contains(item.Subindex))
                {
                    // Missing sub-indices are added as copies through AddEntry, which keeps the
                    // list sorted and reruns the code derivation. A failed entry merge returns
                    // false at once, and the changes made so far remain in place.
                    AddEntry(item.Copy());
                }
                else
                {
                    if (!Entries[item.Subindex].InheritFrom(item,logger))
                        return false;
                }
            }

            // Final check on the entry count and pairwise entry equality. Any difference, such as
            // an entry here that the source lacks, returns false.
            if (this.Entries.Count != oi.Entries.Count)
                return false;
            for (int i = 0; i < Entries.Count; i++)
            {
                if (!this.Entries.ElementAt(i).Equals(oi.Entries.ElementAt(i)))
                    return false;
            }

            return true;
        }
    }
}
