/*
 * Models one entry (subindex) of an object: its data type, bit length, hex-encoded default, min
 * and max data, access and mapping flags, category and test flags. Entries are built from table
 * rows by Parse, which decodes each column and then runs the constructor chain. In that chain the
 * data type fixes the bit length, enum objects' subindex 0 takes its type from the object name,
 * and the hex data is checked against the length. Property setters keep derived state in step:
 * Bitlength toggles IgnoreBitLength, and Comment extracts mandatory and recommend conditions.
 * Entries are written back through CreateProfileElement and compared with IsCopy and Equals.
 * EntryInfoCollection keeps an object's entries keyed by subindex, raises add and remove events,
 * and exposes each entry as a property for designers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Text.RegularExpressions;
using System.Linq;
using System.ComponentModel;
using ET9300Utilities.ApplicationHandler.Tests;

namespace ET9300Utilities.ApplicationHandler
{

    /// <summary>
    /// ExpandableObjectConverter lets a property grid open an entry and show its own properties.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class EntryInfo
    {
        /// <summary>
        /// The Subindex setter limits this to 0–255. Copy writes the field directly, bypassing that
        /// check.
        /// </summary>
        private ushort _Subindex;
        /// <summary>
        /// Empty means no name was given; Name may then return a generated one. IsNameDefined,
        /// ToString and CreateProfileElement test this field rather than the getter.
        /// </summary>
        private string _Name = string.Empty;
        /// <summary>
        /// Default data as defined in the ESI
        /// </summary>
        public string DefaultData { get; set; } = string.Empty;
        public string Unit { get; set; } = string.Empty;
        /// <summary>
        /// MinData and MaxData hold hex text in the same form as DefaultData; MinValue and MaxValue
        /// decode them through the data type.
        /// </summary>
        public string MinData { get; set; } = string.Empty;
        public string MaxData { get; set; } = string.Empty;
        private string _Comment = string.Empty;
        /// <summary>
        /// A negative value means the length follows from DefaultData (see the Bitlength getter).
        /// IsCopy compares this raw value as well as the derived length.
        /// </summary>
        private int _Bitlength;

        /// <summary>
        /// MandatoryCondition and RecommendCondition are set only by the Comment setter and by
        /// Copy, from a '[Mandatory if ...]' or '[Recommend if ...]' tag in the comment.
        /// </summary>
        public string MandatoryCondition { get; private set; } = string.Empty;
        public string RecommendCondition { get; private set; } = string.Empty;

        /// <summary>
        /// The owning object; it is null only after the parameterless constructor. HandleEnumSi0
        /// reads its enum information, and CheckDataLength and InheritFrom use its Index in
        /// messages.
        /// </summary>
        public ObjectInfo Object { get; set; }
        public ushort Subindex
        {
            get { return _Subindex; }
            set
            {
                // Values above 255 throw ArgumentOutOfRangeException. As a result, the byte range
                // holds for every entry whose subindex passes through this setter.
                if (value > 255)
                {
                    throw new ArgumentOutOfRangeException(string.Format("{0} is not supported, the subindex shall be between 0 and 255", value));
                }
                _Subindex = value;
            }
        }
        public string Name
        {
            get
            {
                // An entry with a data type but no name gets a name built from the subindex padded
                // to three digits; for example, subindex 5 gives 'SubIndex 005'. Entries without a
                // data type return the stored name, which may be empty.
                if (DataTypeId > 0 && string.IsNullOrEmpty(_Name))
                {
                    return "SubIndex " + _Subindex.ToString().PadLeft(3, '0');
                }
                return _Name;
            }
            set { _Name = value; }
        }

        /// <summary>
        /// Null until a name is added. ParseRow fills it from '{_SI_...}' names and from Alt_Name
        /// or Regex_Name test flags; regex names carry a 'REGEX:' prefix.
        /// </summary>
        public List<string> AlternativeNames { get; set; }

        public bool IsNameDefined => !string.IsNullOrEmpty(_Name);

        public int Bitlength
        {
            get
            {
                // A negative stored length means the length comes from DefaultData at 4 bits per
                // hex character; for example, '0A1B' gives 16. With no default data the length
                // reads 0.
                if (_Bitlength < 0)
                {
                    if (!string.IsNullOrEmpty(DefaultData))
                    {
                        return DefaultData.Length * 4;
                    }
                    return 0;
                }

                return _Bitlength;
            }

            set
            {
                _Bitlength = value;
                // Keeps TestFlags.IgnoreBitLength in step with the value. The flag is set for
                // negative lengths and for zero with one of the listed data type IDs, and cleared
                // otherwise. DataTypeId must therefore be assigned before Bitlength for the zero
                // case to be seen.
                if (value < 0)
                {
                    TestFlags |= TestFlags.IgnoreBitLength;
                }
                else if (value == 0 && (DataTypeId == 0x260 || DataTypeId == 0x261 || DataTypeId == 0x262 || DataTypeId == 0x263 || DataTypeId == 0x09 || DataTypeId == 0x0A || DataTypeId == 0x0B))
                {
                    TestFlags |= TestFlags.IgnoreBitLength;
                }
                else
                {
                    TestFlags &= ~TestFlags.IgnoreBitLength;
                }
            }
        }

        public ushort DataTypeId { get; set; }

        public EntryFlags Flags { get; set; }

        public object DefaultValue
        {
            // Decoded on every read from DefaultData through the current DataTypeId, so changing
            // either field changes the result.
            get { return BaseDataTypeHandler.ConvertHexDataStringToObject(DataTypeId, DefaultData); }
        }

        public object MaxValue
        {
            get { return BaseDataTypeHandler.ConvertHexDataStringToObject(DataTypeId, MaxData); }
        }

        public object MinValue
        {
            get { return BaseDataTypeHandler.ConvertHexDataStringToObject(DataTypeId, MinData); }
        }

        public EntryRequired Required { get; set; }

        public string Comment
        {
            get
            {
                return _Comment;
            }

            set
            {
                // Only a changed comment is parsed again. Both conditions are cleared first, so
                // removing a tag from the comment also removes its condition.
                if (_Comment != value)
                {
                    _Comment = value;
                    this.MandatoryCondition = string.Empty;
                    this.RecommendCondition = string.Empty;

                    if (!string.IsNullOrEmpty(value))
                    {
                        try
                        {
                            // For example, 'speed [Mandatory if A > 1]' sets MandatoryCondition to
                            // 'A > 1'. A regex exception is swallowed, which leaves that condition
                            // empty.
                            if (Regex.IsMatch(value, @"\[Mandatory if (?<Syntax>.+)\]"))
                            { this.MandatoryCondition = Regex.Match(value, @"\[Mandatory if (?<Syntax>.+)\]").Groups["Syntax"].Value; }
                        }
                        catch { }

                        try
                        {
                            if (Regex.IsMatch(value, @"\[Recommend if (?<Syntax>.+)\]"))
                            { this.RecommendCondition = Regex.Match(value, @"\[Recommend if (?<Syntax>.+)\]").Groups["Syntax"].Value; }
                        }
                        catch { }
                    }
                }
            }
        }
        public string InternalComment { get; set; }
        public ushort ModuleInc { get; set; }
        public TestFlags TestFlags { get; set; }

        public override string ToString()
        {
            // Shows the three-digit subindex, followed by the stored name in brackets when one is
            // set, e.g. '002 (Gain)'. Generated names are not shown.
            if (string.IsNullOrEmpty(_Name))
            {
                return _Subindex.ToString().PadLeft(3, '0');
            }
            else
            {
                return _Subindex.ToString().PadLeft(3, '0') + " (" + _Name + ")";
            }
        }

        /// <summary>
        /// Regards only the general informations, name and subindex are excluded.
        /// </summary>
        /// <param name="CmpEi"></param>
        /// <returns></returns>
        public bool IsCopy(EntryInfo CmpEi)
        {
            // AlternativeNames must be null on both sides, or both lists must hold the same names
            // in the same order.
            if ((AlternativeNames == null && CmpEi.AlternativeNames != null) ||
                (AlternativeNames != null && CmpEi.AlternativeNames == null))
            { return false; }

            if (AlternativeNames != null && CmpEi.AlternativeNames != null)
            {
                if (AlternativeNames.Count != CmpEi.AlternativeNames.Count)
                { return false; }
                for (int i = 0; i < AlternativeNames.Count; i++)
                {
                    if (AlternativeNames[i] != CmpEi.AlternativeNames[i])
                    { return false; }
                }
            }

            // The name text is not compared, only whether each side has one set, so copies can
            // differ in name and subindex.
            if (CmpEi.IsNameDefined != this.IsNameDefined)
            { return false; }

            // Both the raw and the derived length are compared. For example, a stored -1 with
            // default '00' reads 8, yet it differs from a stored 8.
            if (CmpEi._Bitlength != this._Bitlength)
            { return false; }
            if (CmpEi.Bitlength != this.Bitlength)
            { return false; }
            if (CmpEi.DataTypeId != this.DataTypeId)
            { return false; }
            if (CmpEi.Flags != this.Flags)
            { return false; }
            if (CmpEi.DefaultData != this.DefaultData)
            { return false; }
            if (CmpEi.Unit != this.Unit)
            { return false; }
            if (CmpEi.MinData != this.MinData)
            { return false; }
            if (CmpEi.MaxData != this.MaxData)
            { return false; }
            if (CmpEi.Required != this.Required)
            { return false; }
            if (CmpEi.Comment != this.Comment)
            { return false; }

            if (CmpEi.MandatoryCondition != this.MandatoryCondition)
            { return false; }
            if (CmpEi.RecommendCondition != this.RecommendCondition)
            { return false; }

            if (CmpEi.ModuleInc != this.ModuleInc)
            { return false; }
            if (CmpEi.TestFlags != this.TestFlags)
            { return false; }

            return true;
        }

        public override bool Equals(object obj)
        {
            // A ushort or byte argument is compared with the subindex only, so an entry can be
            // found by its subindex value.
            if (obj is ushort)
            {
                ushort cmpSi = (ushort)obj;
                return Subindex == cmpSi;
            }

            if (obj is byte)
            {
                byte cmpSi = (byte)obj;
                return Subindex == cmpSi;
            }

            EntryInfo CmpEi = obj as EntryInfo;

            if (CmpEi == null)
            {
                // Any other argument that is not an entry falls back to reference equality.
                return base.Equals(obj);
            }

            // Uses the Name getter, so two unnamed entries that have a data type and the same
            // subindex match on their generated names. The subindex is checked next, then every
            // field in IsCopy.
            if (CmpEi.Name != this.Name)
            { return false; }
            if (CmpEi.Subindex != this.Subindex)
            { return false; }

            return IsCopy(CmpEi);
        }

        public override int GetHashCode()
        {
            // Hashes the name and subindex that Equals compares, whatever the object.
            return (this.Name, this._Subindex).GetHashCode();
        }

        /// <summary>
        /// Assigns the backing fields directly, so no setter side effects run. Object stays null,
        /// strings are empty and TestFlags is none.
        /// </summary>
        public EntryInfo()
        {
            Object = null;
            _Subindex = 0;
            _Name = string.Empty;
            _Comment = string.Empty;
            DataTypeId = 0;
            _Bitlength = 0;
            Flags = EntryFlags.none;
            Unit = string.Empty;
            DefaultData = string.Empty;
            MinData = string.Empty;
            MaxData = string.Empty;
            TestFlags = TestFlags.none;
            Required = EntryRequired.nd;
        }

        /// <summary>
        /// Subindex 0 with no data type, followed by the enum handling of the main constructor.
        /// </summary>
        public EntryInfo(ObjectInfo obj) : this(obj, 0, null) { }

        /// <summary>
        /// The data type is resolved before Bitlength so the Bitlength setter sees it.
        /// HandleEnumSi0 runs last, so an enum object's subindex 0 can override both. Without a
        /// data type string, both stay 0.
        /// </summary>
        public EntryInfo(ObjectInfo obj, byte si, string datatype) : this()
        {
            if (obj == null) { throw new ArgumentNullException("obj"); }

            Object = obj;
            Subindex = si;

            if (!string.IsNullOrEmpty(datatype))
            {
                DataTypeId = BaseDataTypeHandler.GetDataTypeID(datatype);
                Bitlength = BaseDataTypeHandler.GetBitLength(datatype);
            }
            else
            {
                DataTypeId = 0;
                Bitlength = 0;
            }
            HandleEnumSi0();
        }

        public EntryInfo(ObjectInfo obj, byte si, string datatype, int bitlength) : this(obj, si, datatype)
        {
            // Set after the chained constructor, so it overrides both the data type length and the
            // length from enum handling.
            Bitlength = bitlength;
        }

        public EntryInfo(ObjectInfo obj, byte si, string datatype, EntryFlags flags) : this(obj, si, datatype)
        {
            Flags = flags;
        }

        public EntryInfo(ObjectInfo obj, byte si, string datatype, EntryFlags flags, string defaultdata) : this(obj, si, datatype, defaultdata, null, null)
        {
            // Builds through the data constructor with no min or max, then replaces, rather than
            // merges, the flags.
            Flags = flags;
        }

        public EntryInfo(ObjectInfo obj, byte si, string datatype, string defaultdata, string mindata, string maxdata) : this(obj, si, datatype)
        {
            // Non-null strings are converted to hex text with DataTable.GetHexString; null keeps
            // the empty default.
            if (defaultdata != null)
            {
                DefaultData = DataTable.GetHexString(defaultdata);
            }

            if (mindata != null)
            {
                MinData = DataTable.GetHexString(mindata);
            }

            if (maxdata != null)
            {
                MaxData = DataTable.GetHexString(maxdata);
            }
            // Runs after all three data strings and the bit length are known.
            CheckDataLength();
        }

        public EntryInfo(ObjectInfo obj, byte si, string name, string datatype, EntryFlags flags, string defaultdata) : this(obj, si, datatype, defaultdata, null, null)
        {
            // The name is assigned after the data checks, and the flags replace whatever the chain
            // set.
            Name = name;
            Flags = flags;
        }

        public EntryInfo(ObjectInfo obj, byte si, string name, string datatype, EntryFlags flags) : this(obj, si, name, datatype, flags, null)  {}

        public static EntryInfo CreatePadding(ObjectInfo oi, byte si, ushort length)
        {
            // The data type name is 'pad_' followed by the length, e.g. length 5 gives 'pad_5'. It
            // goes through the same data type lookup as any other type name.
            return new EntryInfo(oi, si, string.Format("pad_{0}", length));
        }

        /// <summary>
        /// A negative si means the subindex is read from the row; otherwise si is used as given.
        /// Malformed cells throw, and a RESERVED row whose type has no positive bit length returns
        /// null.
        /// </summary>
        private static EntryInfo ParseRow(ObjectInfo obj, DataRow row, short si)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row shall not be null");
            }

            string str;

            // Module Inc
            ushort moduleInc = 0;


            //Subindex
            if (si < 0)
            {
                str = row[ColumnType.Subindex];
                // Module-relative subindexes start with 'n' or '0xnn', and the number after that
                // prefix becomes ModuleInc. For example, 'n+2' gives 2, and a bare 'n' gives 0.
                if (str.StartsWith("0xnn") || str.StartsWith("n"))
                {
                    str = str.Replace("0xnn+", "").Replace("n+", "").Replace("0xnn", "").Replace("n", "");
                    ushort ushortval = 0;
                    if (!string.IsNullOrEmpty(str) && !ushort.TryParse(str, out ushortval))
                    {
                        throw new Exception(string.Format("Failed to get module increment from '{0}'", row[ColumnType.Subindex]));
                    }
                    moduleInc = ushortval;
                }
                // The subindex is the text after '+', with n replaced by 0. For example, 'n+2'
                // becomes '0+2', then '2'. 'partial' markers are removed before parsing.
                str = row[ColumnType.Subindex].Replace("n", "0");

                if (str.Contains("+"))
                {
                    str = str.Substring(str.IndexOf("+") + 1);
                }
                str = str.Replace("partial", "");
                ushort val;
                if (!EsiFileHandler.TryGetUint16(str, out val))
                {
                    throw new Exception(string.Format("Failed to parse \"{0}\" to UINT16.", str));
                }

                // Values above 255 throw, the same range the Subindex setter enforces.
                if (val > 255)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Invalid Subindex value \"{0}\" (shall be less 255).", str));
                }

                si = (short)val;
            }

            //Datatype
            string datatype = row[ColumnType.DataType];
            // The bit length from the data type name decides the RESERVED case below and sets the
            // padding width of the hex data.
            int bitlength = BaseDataTypeHandler.GetBitLength(datatype);

            // Name
            str = row[ColumnType.Name].ToUpper().Trim();
            string Name;
            // A RESERVED row becomes an unnamed gap entry when its type has a length; otherwise it
            // yields no entry, so callers must handle null.
            if (str == "RESERVED")
            {
                if (bitlength > 0)
                { Name = string.Empty; }
                else { return null; }
            }
            else { Name = row[ColumnType.Name]; }

            List<string> AlternativeNames = null;
            // A name containing a '{_SI_...}' placeholder is also stored as the first alternative
            // name.
            if (System.Text.RegularExpressions.Regex.IsMatch(Name, "{_SI_.*}"))
            {
                if (AlternativeNames == null) { AlternativeNames = new List<string>(); }
                AlternativeNames.Add(Name);
            }

            // Comment
            string Comment = row[ColumnType.Comment];
            TestFlags testFlags = TestFlags.none;
            if (!string.IsNullOrEmpty(row[ColumnType.TestFlags]))
            {
                // Tokens are separated by '|' or line breaks and matched case-insensitively
                // against the keywords. Any other token must start with 'Alt_Name : ' or
                // 'Regex_Name : ' (matched case-sensitively), or the row is rejected.
                string[] splitstr = row[ColumnType.TestFlags].Split(new string[] { "|", "\n", "\r\n", "\r", Environment.NewLine }, StringSplitOptions.None);
                foreach (string entry in splitstr)
                {
                    switch (entry.ToUpper())
                    {
                        // CA_SUPPORT and IGNORE_BITOFFSET are accepted without setting any flag,
                        // so they do not reach the throwing default.
                        case "CA_SUPPORT":
                            {
                                break;
                            }
                        case "IGNORE_BITOFFSET":
                            {
                                break;
                            }

                        case "OPTIONAL_PADDING":
                            {
                                testFlags |= TestFlags.PaddingOrDefined;
                                break;
                            }
                        default:
                            {
                                if (entry.StartsWith("Alt_Name : "))
                                {
                                    if (AlternativeNames == null) { AlternativeNames = new List<string>(); }
                                    AlternativeNames.Add(entry.Substring("Alt_Name : ".Length));
                                }
                                else if (entry.StartsWith("Regex_Name : "))
                                {
                                    if (AlternativeNames == null) { AlternativeNames = new List<string>(); }
                                    AlternativeNames.Add(String.Format("REGEX:{0}", entry.Substring("Regex_Name : ".Length)));
                                }
                                else
                                {
                                    throw new Exception(string.Format("Unsupported test flag '" + entry + "'", new object[0]));
                                }
                                break;
                            }
                    }
                }
            }

            // Default Data
            string DefaultData = null;
            str = row[ColumnType.DefaultData];
            if (!string.IsNullOrEmpty(str))
            {

                // A default in brackets, e.g. '[1F]', sets DefaultShallBeOnline and is then parsed
                // without the brackets.
                if (str.StartsWith("[") && str.EndsWith("]"))
                {
                    testFlags |= TestFlags.DefaultShallBeOnline;
                    str = str.Substring(1, str.Length - 2);
                }
                DefaultData = DataTable.GetHexString(str);
                // After conversion, only hex digits and x may remain.
                if (System.Text.RegularExpressions.Regex.IsMatch(DefaultData, "([^0-9a-fA-FxX])"))
                {
                    throw new Exception(string.Format("The string \"{0}\" is not a valid hex string.", str));
                }
                // Short hex text is padded on the right with '0' to bitlength/4 characters; for
                // example, '12' for a 16-bit type becomes '1200'.
                if (bitlength / 4 > DefaultData.Length)
                {
                    DefaultData = DefaultData.PadRight(bitlength / 4, '0');
                }
            }

            // DefaultValue holds a value in the type's own notation and is converted to hex data.
            // Filling both this cell and DefaultData throws.
            str = row[ColumnType.DefaultValue];
            if (!string.IsNullOrEmpty(str))
            {
                if (!string.IsNullOrEmpty(DefaultData))
                {
                    throw new ArgumentException("DefaultData and DefaultValue are defined, use only one");
                }
                ushort dtid = BaseDataTypeHandler.GetDataTypeID(datatype);
                DefaultData = BaseDataTypeHandler.ConvertObjectToHexDataString(dtid, BaseDataTypeHandler.ConvertStringValueToObject(dtid, str));
            }


            // Min Data
            string MinData = null;
            // MinData/MinValue and MaxData/MaxValue follow the same hex check, padding and
            // either-or rule as the default.
            str = row[ColumnType.MinData];
            if (!string.IsNullOrEmpty(str))
            {
                MinData = DataTable.GetHexString(str);
                if (System.Text.RegularExpressions.Regex.IsMatch(MinData, "([^0-9a-fA-FxX])"))
                {
                    throw new Exception(string.Format("The string \"{0}\" is not a valid hex string.", str));
                }
                if (bitlength / 4 > MinData.Length)
                {
                    MinData = MinData.PadRight(bitlength / 4, '0');
                }
            }

            str = row[ColumnType.MinValue];
            if (!string.IsNullOrEmpty(str))
            {
                if (!string.IsNullOrEmpty(MinData))
                {
                    throw new ArgumentException("MinData and MinValue are defined, use only one");
                }
                ushort dtid = BaseDataTypeHandler.GetDataTypeID(datatype);
                MinData = BaseDataTypeHandler.ConvertObjectToHexDataString(dtid, BaseDataTypeHandler.ConvertStringValueToObject(dtid, str));
            }

            // Max Data
            string MaxData = null;
            str = row[ColumnType.MaxData];
            if (!string.IsNullOrEmpty(str))
            {
                MaxData = DataTable.GetHexString(str);
                if (System.Text.RegularExpressions.Regex.IsMatch(MaxData, "([^0-9a-fA-FxX])"))
                {
                    throw new Exception(string.Format("The string \"{0}\" is not a valid hex string.", str));
                }
                if (bitlength / 4 > MaxData.Length)
                {
                    MaxData = MaxData.PadRight(bitlength / 4, '0');
                }
            }

            str = row[ColumnType.MaxValue];
            if (!string.IsNullOrEmpty(str))
            {
                if (!string.IsNullOrEmpty(MaxData))
                {
                    throw new ArgumentException("MaxData and MaxValue are defined, use only one");
                }
                ushort dtid = BaseDataTypeHandler.GetDataTypeID(datatype);
                MaxData = BaseDataTypeHandler.ConvertObjectToHexDataString(dtid, BaseDataTypeHandler.ConvertStringValueToObject(dtid, str));
            }

            // Access defaults to read-only when the Access cell is empty.
            EntryFlags Flags = EntryFlags.ronly;

            // Access
            str = row[ColumnType.Access];
            if (!string.IsNullOrEmpty(str))
            {
                TestFlags preDefFlags;
                // Access parsing can also return test flags, which are merged into the row's
                // flags.
                Flags = EntryFlagsHandler.GetAccessFlags(str, out preDefFlags);
                testFlags |= preDefFlags;
            }

            // PDO Mapping
            str = row[ColumnType.RxTxMappable];
            if (!string.IsNullOrEmpty(str))
            {
                bool match = false;

                // Parenthesised tokens also mark that direction's mapping as optional. '(RX)'
                // gives mapRxPDO with RxPdoMappingFlagOptional, and 'RX/TX' gives both directions.
                // '(RXTX)' gives both directions plus PdoMappingFlagOptional, because the whole
                // cell is in brackets. Text with neither RX nor TX throws.
                string mapstr = str.ToUpper().Trim();
                if (mapstr.Contains("(RX)"))
                {
                    Flags |= EntryFlags.mapRxPDO;
                    testFlags |= TestFlags.RxPdoMappingFlagOptional;
                    match = true;
                    mapstr = mapstr.Replace("(RX)", "");
                }
                if (mapstr.Contains("RX"))
                {
                    Flags |= EntryFlags.mapRxPDO;
                    match = true;
                }

                if (mapstr.Contains("(TX)"))
                {
                    Flags |= EntryFlags.mapTxPDO;
                    testFlags |= TestFlags.TxPdoMappingFlagOptional;
                    match = true;
                    mapstr = mapstr.Replace("(TX)", "");
                }
                if (mapstr.Contains("TX"))
                {
                    Flags |= EntryFlags.mapTxPDO;
                    match = true;
                }
                if (mapstr.StartsWith("(") && mapstr.EndsWith(")"))
                {
                    testFlags |= TestFlags.PdoMappingFlagOptional;
                }
                
                if (!match)
                {
                    throw new Exception(string.Format("Unsupported Mapping Syntax \"{0}\".", str));
                }
            }

            // Backup
            str = row[ColumnType.Backup];
            // Any b, B, x or X anywhere in the cell sets the backup flag.
            if (str.Contains("b") || str.Contains("B") || str.Contains("X") || str.Contains("x"))
            {
                Flags |= EntryFlags.backup;
            }

            // Setting
            str = row[ColumnType.Backup];
            if (str.Contains("s") || str.Contains("S"))
            {
                Flags |= EntryFlags.setting;
            }

            EntryRequired Requirement = EntryRequired.nd;
            str = row[ColumnType.Category];
            if (!string.IsNullOrEmpty(str))
            {
                // Category letters are case-insensitive; any other letter throws, and an empty
                // cell keeps nd.
                switch (str.ToLower())
                {
                    case "o": Requirement = EntryRequired.o; break;
                    case "m": Requirement = EntryRequired.m; break;
                    case "c": Requirement = EntryRequired.c; break;
                    case "r": Requirement = EntryRequired.r; break;
                    default:
                        throw new Exception(string.Format("The entry category '{0}' is not supported", str));
                }
            }

            // Read and write callback cells may be filled only on subindex 0 rows.
            if (si > 0 && !string.IsNullOrEmpty(row[ColumnType.CoEReadCallback]))
            {
                throw new Exception("A CoE callback shall be defined for an object (not an individual entry).");
            }

            if (si > 0 && !string.IsNullOrEmpty(row[ColumnType.CoEWriteCallback]))
            {
                throw new Exception("A CoE callback shall be defined for an object (not an individual entry).");
            }

            // The initializer runs after the constructor, so CheckDataLength and enum handling
            // happen first, and the Comment setter then extracts the conditions.
            EntryInfo ei = new EntryInfo(obj, (byte)si, datatype, DefaultData, MinData, MaxData)
            {
                ModuleInc = moduleInc,
                Name = Name,
                AlternativeNames = AlternativeNames,
                Comment = Comment,
                Required = Requirement,
            };

            // These flags are ORed rather than assigned, so IgnoreBitLength, set by the Bitlength
            // setter during construction, survives.
            ei.TestFlags |= testFlags;
            ei.Flags |= Flags;
            return ei;
        }

        /// <summary>
        /// Parses a DataRow with subindex defined in the datarow.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public static EntryInfo Parse(ObjectInfo obj, DataRow row)
        {
            // Passing -1 makes ParseRow read the subindex column.
            return ParseRow(obj, row, -1);
        }

        /// <summary>
        /// Parses a DataRow with subindex from argument
        /// </summary>
        /// <param name="row"></param>
        /// <param name="subindex"></param>
        /// <returns></returns>
        public static EntryInfo Parse(ObjectInfo obj, DataRow row, byte subindex)
        {
            // The byte widens to a non-negative short, so the row's subindex column is ignored and
            // ModuleInc stays 0.
            return ParseRow(obj, row, subindex);
        }

        private void HandleEnumSi0()
        {
            if (Object == null) { return; }
            if (Object.IsEnumObject && Subindex == 0)
            {
                BaseDataTypeInfo bt = BaseDataTypeHandler.GetDataType(Object.Index);
                // The object name must match the ESI expression of the data type registered under
                // the object's index. Its 'num' group gives the enum bit count; a name that
                // doesn't match throws.
                Match match = System.Text.RegularExpressions.Regex.Match(Object.Name, bt._ESIExpression);

                if (match.Success)
                {
                    int num;
                    int.TryParse(match.Groups["num"].Value, out num);
                    // With no type yet, the type is chosen by size: below 8 becomes BITn, 8
                    // becomes UINT8, up to 16 becomes UINT16, and anything larger becomes UINT32.
                    // For example, num 12 gives UINT16.
                    if (DataTypeId == 0)
                    {
                        if (num < 8)
                        {
                            DataTypeId = BaseDataTypeHandler.GetDataTypeID(string.Format("BIT{0}", num));
                        }
                        else if (num == 8)
                        {
                            DataTypeId = BaseDataTypeHandler.GetDataTypeID("UINT8");
                        }
                        else if (num <= 16)
                        {
                            DataTypeId = BaseDataTypeHandler.GetDataTypeID("UINT16");
                        }
                        else
                        {
                            DataTypeId = BaseDataTypeHandler.GetDataTypeID("UINT32");
                        }
                    }
                    else
                    {
                        // When a type is already set, num may not exceed its bit length; for
                        // example, num 12 with an 8-bit type throws.
                        if (num > this.Bitlength)
                        {
                            throw new FormatException(string.Format("The enum name '{0}' specifies more bits than available in the defined datatype '{1}'", Object.Name, BaseDataTypeHandler.GetCoeName(DataTypeId)));
                        }
                    }
                    // In both branches the length becomes num, so a 12-bit enum stored as UINT16
                    // keeps length 12.
                    this.Bitlength = num;
                }
                else
                {
                    throw new Exception("The Enum name shall be in the format \"DT[0-9a-fA-F]{4}EN[0-9]{2}\".");
                }
            }
        }

        private void CheckDataLength()
        {
            // Not Defined
            if (Bitlength <= 0) { return; }
            // A length of 0 or below skips the check. Lengths under 8 count as 8, so a BIT3 entry
            // may hold two hex characters. Otherwise each string's characters times 4 must not
            // exceed the length; for example, '12345' (20 bits) on a 16-bit entry throws.
            int bitlength = (Bitlength < 8) ? 8 : Bitlength;

            if (!string.IsNullOrEmpty(DefaultData) && bitlength < DefaultData.Length * 4)
            {
                throw new ArgumentOutOfRangeException(string.Format("0x{0:X}.{1} default data '{2}' exceeds the bit length {3}", Object.Index, Subindex, DefaultData, bitlength));
            }
            if (!string.IsNullOrEmpty(MinData) && bitlength < MinData.Length * 4)
            {
                throw new ArgumentOutOfRangeException(string.Format("0x{0:X}.{1} min data '{2}' exceeds the bit length {3}", Object.Index, Subindex, MinData, bitlength));
            }
            if (!string.IsNullOrEmpty(MaxData) && bitlength < MaxData.Length * 4)
            {
                throw new ArgumentOutOfRangeException(string.Format("0x{0:X}.{1} max data '{2}' exceeds the bit length {3}", Object.Index, Subindex, MaxData, bitlength));
            }

        }

        public EntryInfo Copy()
        {
            // Copies the backing fields directly, so setters don't run again: the subindex is not
            // revalidated, and TestFlags and the conditions are copied rather than recomputed.
            EntryInfo ei = new EntryInfo()
            {
                Object = this.Object,
                _Subindex = this._Subindex,
                _Name = this._Name,
                _Bitlength = this._Bitlength,
                DataTypeId = this.DataTypeId,
                Flags = this.Flags,
                DefaultData = this.DefaultData,
                Unit = this.Unit,
                MinData = this.MinData,
                MaxData = this.MaxData,
                Required = this.Required,
                _Comment = this._Comment,
                ModuleInc = this.ModuleInc,
                MandatoryCondition = this.MandatoryCondition,
                RecommendCondition = this.RecommendCondition,
                TestFlags = this.TestFlags,
                InternalComment = this.InternalComment
            };
            // The copy gets its own list, so adding names to one entry doesn't change the other.
            if (this.AlternativeNames != null)
            {
                ei.AlternativeNames = new List<string>();
                ei.AlternativeNames.AddRange(this.AlternativeNames.ToArray());
            }
            return ei;
        }

        public void CreateProfileElement(XmlWriter xwriter)
        {
            if (xwriter == null)
            { throw new ArgumentNullException("xwriter"); }

            // Writes one Entry element at the writer's current position; the caller owns the
            // enclosing element.
            xwriter.WriteStartElement("Entry");

            // Written as '#x' followed by uppercase hex; for example, subindex 26 gives '#x1A'.
            xwriter.WriteAttributeString("Subindex", string.Format("#x{0:X}", Subindex));

            if (IsNameDefined)
            {
                xwriter.WriteElementString("Name", Name);
            }

            if (AlternativeNames != null)
            {
                foreach (string altName in AlternativeNames)
                {
                    xwriter.WriteElementString("AlternativeName", altName);
                }
            }

            if (DataTypeId != 0)
            {
                xwriter.WriteElementString("DataType", BaseDataTypeHandler.GetCoeName(DataTypeId));
            }

            // BitLength is written only when no data type is set or the type is an array type.
            if (DataTypeId == 0 || BaseDataTypeHandler.IsArrayType(DataTypeId))
            {
                xwriter.WriteElementString("BitLength", this.Bitlength.ToString());
            }

            if (this.Flags != EntryFlags.none)
            {
                // Only the low six access bits count. All six give 'rw', bits 1, 2 and 4 give
                // 'ro', and bits 8, 16 and 32 give 'wo'. Any other mix lists each bit, e.g. 5
                // gives 'rP,rO'. PdoMapping, Backup and Setting are also written only inside this
                // block.
                uint f = (uint)Flags & 63;
                string accessStr = null;
                if (f == 63)
                { accessStr = "rw"; }
                else if (f == 7)
                { accessStr = "ro"; }
                else if (f == 56)
                { accessStr = "wo"; }
                else
                {
                    List<string> accessStrings = new List<string>();
                    if ((f & 1) > 0) { accessStrings.Add("rP"); }
                    if ((f & 2) > 0) { accessStrings.Add("rS"); }
                    if ((f & 4) > 0) { accessStrings.Add("rO"); }
                    if ((f & 8) > 0) { accessStrings.Add("wP"); }
                    if ((f & 16) > 0) { accessStrings.Add("wS"); }
                    if ((f & 32) > 0) { accessStrings.Add("wO"); }
                    accessStr = string.Join(",", accessStrings.ToArray());
                }
                xwriter.WriteElementString("Access", accessStr);

                string pdostr = string.Empty;
                if (this.Flags.HasFlag(EntryFlags.mapRxPDO)) { pdostr = "r"; }
                // The result is 'r', 't' or 'rt'.
                if (this.Flags.HasFlag(EntryFlags.mapTxPDO)) { pdostr = string.Format("{0}t", pdostr); }

                if (!string.IsNullOrEmpty(pdostr))
                {
                    xwriter.WriteElementString("PdoMapping", pdostr);
                }

                if (this.Flags.HasFlag(EntryFlags.backup))
                {
                    xwriter.WriteElementString("Backup", "true");
                }

                if (this.Flags.HasFlag(EntryFlags.setting))
                {
                    xwriter.WriteElementString("Setting", "true");
                }

            }
            if (this.TestFlags != TestFlags.none)
            {
                xwriter.WriteStartElement("TestFlags");

                // Writes one attribute set to true for each non-zero enum member whose bits are
                // all set in TestFlags.
                Array enums = Enum.GetValues(TestFlags.GetType());
                foreach (Enum value in enums)
                {
                    UInt64 v = Convert.ToUInt64(value);
                    if (v == 0)
                    {
                        continue;
                    }

                    if (TestFlags.HasFlag(value))
                    {
                        xwriter.WriteAttributeString(value.ToString(), "true");
                    }
                }
                xwriter.WriteEndElement();
            }

            if (DataTypeId != 0 && !string.IsNullOrEmpty(Unit))
            {
                xwriter.WriteElementString("Unit", Unit);
            }

            if (Required != EntryRequired.nd)
            {
                xwriter.WriteStartElement("Category");
                xwriter.WriteAttributeString("Value", Required.ToString());
                if (!string.IsNullOrEmpty(this.MandatoryCondition))
                {
                    xwriter.WriteAttributeString("MandatoryCondition", MandatoryCondition);
                }
                if (!string.IsNullOrEmpty(this.RecommendCondition))
                {
                    xwriter.WriteAttributeString("RecommendCondition", RecommendCondition);
                }
                xwriter.WriteEndElement();
            }

            if (!string.IsNullOrEmpty(this.DefaultData))
            {
                // Written as the decoded value rather than hex text.
                xwriter.WriteElementString("DefaultValue", DefaultValue?.ToString());
            }
            if (!string.IsNullOrEmpty(MinData))
            {
                xwriter.WriteElementString("MinValue", MinValue?.ToString());
            }
            if (!string.IsNullOrEmpty(MaxData))
            {
                xwriter.WriteElementString("MaxValue", MaxValue?.ToString());
            }

            if (!string.IsNullOrEmpty(Comment))
            {
                xwriter.WriteElementString("Comment", Comment);
            }

            if (!string.IsNullOrEmpty(InternalComment))
            {
                xwriter.WriteElementString("InternalComment", InternalComment);
            }

            xwriter.WriteEndElement();
        }

        internal bool InheritFrom(EntryInfo ei, ILogger logger)
        {
            // Adds the other entry's alternative names that this entry lacks, logging each one
            // when a logger is given; it returns true in every case.
            if (ei.AlternativeNames != null)
            {
                if (this.AlternativeNames == null) { this.AlternativeNames = new List<string>(); }
                foreach (string name in ei.AlternativeNames)
                {
                    if (!this.AlternativeNames.Contains(name))
                    {
                        if (logger != null) { logger.NewMessage(MessageType.Info, "0x{0:X}:{1:X}, add alternative name '{2}'", this.Object.Index, this.Subindex, name); }
                        this.AlternativeNames.Add(name);
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Keyed by subindex, so adding a second entry with the same subindex throws ArgumentException.
    /// The key is taken when an item is added; changing an item's Subindex afterwards doesn't move
    /// its key.
    /// </summary>
    public class EntryInfoCollection : KeyedCollection<ushort, EntryInfo>, ICustomTypeDescriptor
    {
        public event EntryAddedHandler OnEntryAdded;
        public event EntryRemovedHandler OnEntryRemoved;

        public EntryInfo this[ushort si]
        {
            get
            {
                // Hides the keyed indexer with a linear search, returning null for a missing
                // subindex instead of throwing.
                return this.FirstOrDefault(x => x.Subindex == si);
            }
        }

        public int NumEntries
        {
            get
            {
                // Counts the entries other than subindex 0; for example, subindexes 0, 1 and 2
                // give 2.
                if (this.Count > 0)
                {
                    if (this.FirstOrDefault(x => x.Subindex == 0) != null)
                    {
                        return this.Count - 1;
                    }
                    else
                    {
                        return this.Count;
                    }
                }
                return 0;
            }
        }

        protected override ushort GetKeyForItem(EntryInfo item)
        {
            return item.Subindex;
        }

        protected override void InsertItem(int index, EntryInfo item)
        {
            // Add and Insert pass through here; replacing an item by index does not, so it raises
            // no event.
            base.InsertItem(index, item);
            if (OnEntryAdded != null)
            {
                OnEntryAdded(item);
            }
        }

        protected override void RemoveItem(int index)
        {
            // The item is taken before removal so the event receives it. Clear doesn't go through
            // RemoveItem and raises no event.
            var ei = this.Items[index];
            base.RemoveItem(index);

            if (OnEntryRemoved != null)
            {
                OnEntryRemoved(ei);
            }
        }

        public EntryInfoCollection Copy()
        {
            EntryInfoCollection eic = new EntryInfoCollection();
            for (int i = 0; i < this.Count; i++)
            {
                // The int argument binds to the positional indexer, not to the subindex indexer.
                eic.Add(this[i].Copy());
            }

            return eic;
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            // Exposes each entry, by position, as one property so a property grid lists the
            // entries.
            PropertyDescriptorCollection pds = new PropertyDescriptorCollection(null);

            for (int i = 0; i < this.Count; i++)
            {
                EntryInfoCollectionPropertyDescriptor pd = new EntryInfoCollectionPropertyDescriptor(this, i);
                pds.Add(pd);
            }
            return pds;
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored; every entry is returned.
            return this.GetProperties();
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
    }
}
