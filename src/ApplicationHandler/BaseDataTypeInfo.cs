/*
 * Describes one entry data type by its numeric Id, CoE name, ESI regular-expression pattern and C
 * source type, and converts between these forms. GetBitLength turns an ESI type string, or an
 * entry's default data, into a size in bits. CreateESISyntax goes the other way: it divides an
 * entry's bit length by the element width to rebuild the ESI string. GetSscDataTypeVariable writes
 * a C declaration, TypeMatch decides whether a type string names this type, and GetEnumID reads a
 * hex enum Id out of an enum type string. Ids 0x0800 to 0x0FFF form a range of enum types with
 * generated names.
 */
namespace ET9300Utilities.ApplicationHandler
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// base data type info...
    /// </summary>
    class BaseDataTypeInfo
    {
        /// <summary>
        /// A regular-expression pattern, not a literal. It is matched against type strings in
        /// GetBitLength, TypeMatch and GetEnumID and tested for escaped prefixes in IsArrayType.
        /// CreateESISyntax returns it unchanged for Ids that have no format of their own.
        /// </summary>
        internal string _ESIExpression;
        readonly string _SSCEntryInfoSyntax;
        /// <summary>
        /// Fixed size in bits. A negative value means the size depends on the data, and the
        /// GetBitLength overloads work it out.
        /// </summary>
        readonly int _BitLength;

        /// <summary>
        /// gets the id of the base data type
        /// </summary>
        internal ushort Id { get; }

        /// <summary>
        /// gets the CoE name of the base data type
        /// </summary>
        internal string CoEName { get; }

        /// <summary>
        /// gets a syntax to select type in EntryInfo ,and the EnumHandler
        /// </summary>
        internal string SSCEntryInfoSyntax
        {
            get
            {
                return _SSCEntryInfoSyntax;
            }
        }

        /// <summary>
        /// gets the data type used in the source code
        /// </summary>
        internal string SscSourceCodeType { get; }

        internal bool IsArrayType
        {
            get
            {
                // Compares against the escaped pattern text itself, so the backslashes are part of
                // the prefix being tested.
                return _ESIExpression.StartsWith("ARRAY \\[0..") || _ESIExpression.StartsWith("STRING\\((");
            }

        }

        /// <summary>
        /// Constructor
        /// </summary>
        internal BaseDataTypeInfo(ushort id, string coename, string esiexpression, string sscinfosyntax, string sscVarDt, int bitlength)
        {
            Id = id;
            _ESIExpression = esiexpression;
            _SSCEntryInfoSyntax = sscinfosyntax;
            CoEName = coename;
            SscSourceCodeType = sscVarDt;
            _BitLength = bitlength;
        }

        public override string ToString()
        {
            // Id is printed as four upper-case hex digits, e.g. Id 0x260 gives "0x0260 - "
            // followed by the entry-info syntax.
            return "0x" + Id.ToString("X4") + " - " + _SSCEntryInfoSyntax;
        }

        /// <summary>
        /// Returns the fixed size when there is one. Otherwise it sizes the type from the entry's
        /// default data at four bits per character, so 8 characters give 32 bits and a missing or
        /// empty default gives 0.
        /// </summary>
        internal int GetBitLength(EntryInfo entryInfo)
        {
            if (_BitLength >= 0)
            {
                return _BitLength;
            }

            if (string.IsNullOrEmpty(entryInfo.DefaultData))
            {
                return 0;
            }

            return entryInfo.DefaultData.Length * 4;
        }

        /// <summary>
        /// For a variable-size type, takes the named group "num" from the pattern match and scales
        /// it by this Id's element width. Returns -1 when the group is "N" in either case, or
        /// empty, which marks an open length. Throws when the group is not an integer.
        /// </summary>
        internal int GetBitLength(string datatype)
        {
            if (_BitLength >= 0)
            {
                return _BitLength;
            }

            // Stays 0 when the type string is empty or does not match, so the array formulas below
            // still count one element, e.g. 16 bits for Id 0x260.
            var num = 0;
            if (!string.IsNullOrEmpty(datatype))
            {
                var match = Regex.Match(datatype, _ESIExpression);

                if (match.Success)
                {
                    var numstring = match.Groups["num"].Value.ToUpper();

                    if (numstring == "N" || string.IsNullOrEmpty(numstring))
                    {
                        return -1;
                    }
                    if (!int.TryParse(numstring, out num))
                    {
                        throw new Exception("Failed to get bit length from '" + datatype + "' (num value : " + numstring + ").");
                    }
                }
            }
            // For the array Ids num is the highest index, hence num + 1 elements: num 3 with Id
            // 0x260 gives (3 + 1) * 2 * 8 = 64 bits. For 0x09 it is a character count, so 10 gives
            // 80 bits. For 0x28 it is already the bit count.
            switch (Id)
            {
                case 0x260: // ARRAY of INTEGER16
                    return (num + 1) * 2 * 8;

                case 0x261: // ARRAY of INTEGER8
                    return (num + 1) * 1 * 8;

                case 0x262: // ARRAY of INTEGER32
                    return (num + 1) * 4 * 8;

                case 0x263: // ARRAY of UNIT32
                    return (num + 1) * 4 * 8;

                case 0x28: // ENUM
                    return num;

                case 0x09: // VARIABLE_STRING
                    return num * 8;

                case 0x0A: // OCTET_STRING
                    return (num + 1) * 1 * 8;

                case 0x0B: // UNICODE_STRING
                    return (num + 1) * 2 * 8;

                // Reached only when the fixed size is negative, so any other variable-size Id
                // returns that negative value.
                default:
                    return _BitLength;
            }
        }

        /// <summary>
        /// Builds the ESI type string for an element count num. Array forms use num - 1 as the
        /// upper bound, so num 4 gives "ARRAY [0..3] OF INT". The string form uses num directly, so
        /// 10 gives "STRING(10)".
        /// </summary>
        internal string CreateESISyntax(int num)
        {
            // Enum-range Ids get a generated name, e.g. Id 0x0801 with num 8 gives "DT0801EN08".
            if (Id >= 0x0800 && Id <= 0x0FFF)
            {
                return string.Format("DT{0:X4}EN{1:d2}", Id, num);
            }

            // The plain enum Id always throws here. Enum entries get their names from the range
            // branch above or from CreateESISyntax(EntryInfo).
            if (Id == 0x28)
            {
                throw new Exception("No ESI Syntax for Enums shall be defined manually.");
            }

            switch (Id)
            {
                case 0x260: // ARRAY of INTEGER16
                    return string.Format("ARRAY [0..{0}] OF INT", num - 1);

                case 0x261: // ARRAY of INTEGER8
                    return string.Format("ARRAY [0..{0}] OF SINT", num - 1);

                case 0x262: // ARRAY of INTEGER32
                    return string.Format("ARRAY [0..{0}] OF DINT", num - 1);

                case 0x263: // ARRAY of UNIT32
                    return string.Format("ARRAY [0..{0}] OF UDINT", num - 1);

                case 0x28: // ENUM
                    return string.Format("DT{0:X4}EN{1:d2}", Id, num);

                case 0x09: // VARIABLE_STRING
                    return string.Format("STRING({0})", num);

                case 0x0A: // OCTET_STRING
                    return string.Format("ARRAY [0..{0}] OF BYTE", num - 1);

                case 0x0B: // UNICODE_STRING
                    return string.Format("ARRAY [0..{0}] OF UINT", num - 1);



                default:
                    return _ESIExpression;
            }

        }

        /// <summary>
        /// Inverse of GetBitLength for an entry: it divides the entry's bit length by this Id's
        /// element width to get a count, then formats that count. For example, 64 bits with Id
        /// 0x260 gives 4 elements and "ARRAY [0..3] OF INT". Id 0 yields an empty string.
        /// </summary>
        internal string CreateESISyntax(EntryInfo ei)
        {
            if (Id == 0)
            {
                return string.Empty;
            }
            var num = 0;
            switch (Id)
            {
                case 0x260:
                case 0x0B:
                    num = ei.Bitlength / 16;
                    break;

                case 0x09:
                case 0x0A:
                case 0x261:
                    num = ei.Bitlength / 8;
                    break;

                case 0x263:
                case 0x262:
                    num = ei.Bitlength / 32;
                    break;

                case 0x28: // ENUM
                    num = ei.Bitlength;
                    break;
            }

            // A negative bit length, such as the -1 for an open length, is rejected for the
            // types that count elements.
            if (num < 0 || (num == 0 && ei.Bitlength < 0))
            {
                // Integer division truncates toward zero, so a bit length of -1 divided by 16
                // gives 0, not a negative number. The num == 0 test catches that case, and it also
                // rejects a negative bit length for Ids that leave num at 0.
                throw new Exception("Array length not specified.");
            }

            // The entry's own DataTypeId, not this type's Id, selects the enum form, and the
            // entry's bit length goes into the name: DataTypeId 0x0801 with 8 bits gives
            // "DT0801EN08". This is how enum entries avoid the throw in CreateESISyntax(int).
            if (ei.DataTypeId >= 0x0800 && ei.DataTypeId <= 0x0FFF)
            {
                return string.Format("DT{0:X4}EN{1:d2}", ei.DataTypeId, ei.Bitlength);
            }

            return CreateESISyntax(num);
        }

        /// <summary>
        /// Builds a C declaration for a variable called name. elements is the variable's array
        /// length, with 0 meaning a single value. The string, octet, unicode and ARRAY Ids instead
        /// take their size from the entry's bit length and throw when elements is above 0.
        /// Enum-range Ids are mapped to 0x28, which throws NotImplementedException.
        /// </summary>
        internal string GetSscDataTypeVariable(EntryInfo ei, string name, int elements, ILogger logger = null)
        {

            var dt = Id;

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name shall not be null or empty");
            }

            if (dt >= 0x0800 && dt <= 0x0FFF)
            {
                dt = 0x28;
            }


            string ret;
            if (dt == 0x1)
            {
                // A single bit uses the source type as a macro around the name. Bit arrays are
                // packed into bytes and must fill whole bytes: 16 elements give "UINT8 name[2]",
                // while 12 throw.
                if (elements == 0)
                {
                    ret = string.Format("{0}({1})", SscSourceCodeType, name);
                }
                else if ((elements % 8) == 0)
                {
                    ret = "UINT8 " + name + "[" + (elements / 8).ToString() + "] /*Boolean arrays handled in 8Bit Blocks*/";

                }
                else
                {
                    throw new Exception("Boolean array with an uneven Byte length not supported");
                }

            }
            else if (dt == 0x2 || dt == 0x3 || dt == 0x4 || dt == 0x5 || dt == 0x6 || dt == 0x7 || dt == 0x8 || dt == 0x11 || dt == 0x15 || dt == 0x1B)
            {
                if (elements > 0)
                {
                    ret = string.Format("{0} {1}[{2}]", SscSourceCodeType, name, elements);
                }
                else
                {
                    ret = string.Format("{0} {1}", SscSourceCodeType, name);
                }
            }
            else if (dt == 0x9)
            {
                // The character count is the bit length / 8, so 80 bits give CHAR name[10]. A zero
                // bit length still reserves one character.
                if (ei.Bitlength == 0)
                {
                    ret = string.Format("CHAR {0}[1]", name);
                }
                else
                {
                    ret = string.Format("CHAR {0}[{1}]", name, ei.Bitlength / 8);
                }
                if (elements > 0)
                {
                    throw new Exception("VISIBLE_STRING arrays not supported");
                }
            }
            else if (dt == 0x0A)
            {
                ret = string.Format("UINT8 {0}[{1}]", name, ei.Bitlength / 8);
                if (elements > 0)
                {
                    throw new Exception("OCTET_STRING arrays not supported");
                }
            }
            else if (dt == 0x0B)
            {
                ret = string.Format("UINT16 {0}[{1}]", name, ei.Bitlength / 16);
                if (elements > 0)
                {
                    throw new Exception("UNICODE_STRING arrays not supported");
                }
            }
            else if (dt == 0x1E)
            {
                // The BYTE, WORD and DWORD Ids map to fixed-width unsigned C types and keep
                // elements as the array length.
                ret = string.Format("UINT8 {0}", name);
                if (elements > 0)
                {
                    ret = string.Format("{0}[{1}] /*UINT8 type is used for BYTE entries*/", ret, elements);
                }
            }
            else if (dt == 0x1F)
            {
                ret = string.Format("UINT16 {0}", name);
                if (elements > 0)
                {
                    ret = string.Format("{0}[{1}] /*UINT16 type is used for WORD entries*/", ret, elements);
                }
            }
            else if (dt == 0x20)
            {
                ret = string.Format("UINT32 {0}", name);
                if (elements > 0)
                {
                    ret = string.Format("{0}[{1}] /*UINT32 type is used for DWORD entries*/", ret, elements);
                }
            }
            else if (dt == 0x28)
            {
                throw new NotImplementedException("ENUM not variables not supported");
            }
            else if (dt == 0x2D)
            {
                ret = string.Format("UINT8 {0}", name);
                if (elements > 0)
                {
                    ret = string.Format("{0}[{1}] /*UINT8 type is used for BITARR8 entries*/", ret, elements);
                }
            }
            else if (dt == 0x2E)
            {
                ret = string.Format("UINT16 {0}", name);
                if (elements > 0)
                {
                    ret = string.Format("{0}[{1}] /*UINT16 type is used for BITARR16 entries*/", ret, elements);
                }
            }
            else if (dt == 0x2F)
            {
                ret = string.Format("UINT32 {0}", name);
                if (elements > 0)
                {
                    ret = string.Format("{0}[{1}] /*UINT32 type is used for BITARR32 entries*/", ret, elements);
                }
            }
            else if (dt == 0x30)
            {
                // Sub-byte bit types are packed several to a UINT8. BIT1 fits 8 per byte, so 10
                // elements give (10 + 7) / 8 = 2 bytes. BIT2 fits 4, so 10 give (10 + 3) / 4 = 3.
                // BIT4 fits 2. BIT3, BIT5, BIT6 and BIT7 are accepted only as single values.
                if (elements == 0)
                {
                    ret = string.Format("{0}({1})", SscSourceCodeType, name);
                }
                else
                {
                    ret = string.Format("UINT8 {0}[{1}] /*BIT1 arrays handled in full 8Bit Blocks*/", name, (elements + 7) / 8);
                }
            }
            else if (dt == 0x31)
            {
                if (elements == 0)
                {
                    ret = string.Format("{0}({1})", SscSourceCodeType, name);
                }
                else
                {
                    ret = string.Format("UINT8 {0}[{1}] /*BIT2 arrays handled in full 8Bit Blocks*/", name, (elements + 3) / 4);
                }
            }
            else if (dt == 0x32)
            {
                if (elements == 0)
                {
                    ret = string.Format("{0}({1})", SscSourceCodeType, name);
                }
                else
                {
                    throw new Exception("BIT3 arrays not supported.");
                }
            }
            else if (dt == 0x33)
            {
                if (elements == 0)
                {
                    ret = string.Format("{0}({1})", SscSourceCodeType, name);
                }
                else
                {
                    ret = string.Format("UINT8 {0}[{1}] /*BIT4 arrays handled in full 8Bit Blocks*/", name, (elements + 1) / 2);
                }
            }
            else if (dt == 0x34)
            {
                if (elements == 0)
                {
                    ret = string.Format("{0}({1})", SscSourceCodeType, name);
                }
                else
                {
                    throw new Exception("BIT5 arrays not supported.");
                }
            }
            else if (dt == 0x35)
            {
                if (elements == 0)
                {
                    ret = string.Format("{0}({1})", SscSourceCodeType, name);
                }
                else
                {
                    throw new Exception("BIT6 arrays not supported.");
                }
            }
            else if (dt == 0x36)
            {
                if (elements == 0)
                {
                    ret = string.Format("{0}({1})", SscSourceCodeType, name);
                }
                else
                {
                    throw new Exception("BIT7 arrays not supported.");
                }
            }
            else if (dt == 0x37)
            {
                if (elements == 0)
                {
                    ret = string.Format("{0}({1})", SscSourceCodeType, name);
                }
                else
                {
                    ret = string.Format("UINT8 {0}[{1}] /*BIT8 arrays handled in 8Bit Blocks*/", name, elements);
                }
            }
            else if (dt == 0x260)
            {

                // The fixed ARRAY types size the C array from the bit length divided by the
                // element width, e.g. 64 bits give INT16 name[4]. This matches the count that
                // CreateESISyntax(EntryInfo) uses.
                ret = string.Format("INT16 {0}[{1}]", name, ei.Bitlength / 16);
                if (elements > 0)
                {

                    throw new Exception("ARRAY_OF_INT arrays not supported");
                }
            }
            else if (dt == 0x261)
            {

                ret = string.Format("INT8 {0}[{1}]", name, ei.Bitlength / 8);
                if (elements > 0)
                {

                    throw new Exception("ARRAY_OF_SINT arrays not supported");
                }
            }
            else if (dt == 0x262)
            {

                ret = string.Format("INT32 {0}[{1}]", name, ei.Bitlength / 32);
                if (elements > 0)
                {

                    throw new Exception("ARRAY_OF_DINT arrays not supported");
                }
            }
            else if (dt == 0x263)
            {

                ret = string.Format("UINT32 {0}[{1}]", name, ei.Bitlength / 32);
                if (elements > 0)
                {

                    throw new Exception("ARRAY_OF_UDINT arrays not supported");
                }
            }
            else
            {
                throw new NotImplementedException("Source code variable for \"" + CoEName + "\" not supported.");
            }

            if (string.IsNullOrEmpty(ret))
            {
                throw new Exception("Failed to create a syntax for the data type (ID : " + Id.ToString() + " ; name : " + name + " ; elements : " + elements.ToString() + ")");
            }

            return ret;
        }

        /// <summary>
        /// Checks run in this order: the "BIT" alias for Id 1, an exact match on the C type, a
        /// whole-string match of the anchored pattern, then an exact match on the CoE name. The
        /// first hit returns true.
        /// </summary>
        internal bool TypeMatch(string dtstring)
        {
            if (Id == 1)
            {
                if (dtstring == "BIT")
                {
                    return true;
                }
            }
            if (!string.IsNullOrEmpty(SscSourceCodeType))
            {
                if (SscSourceCodeType.Equals(dtstring))
                {
                    return true;
                }
            }
            if (!string.IsNullOrEmpty(_ESIExpression))
            {
                if (Regex.IsMatch(dtstring, string.Format("^{0}$", _ESIExpression)))
                {
                    return true;
                }
            }

            return CoEName.Equals(dtstring);
        }

        /// <summary>
        /// Returns 0 unless this is an enum Id and the anchored pattern matches. In that case the
        /// group "ID" is read as hex, so a captured "0801" gives 0x0801. A capture that fails to
        /// parse also leaves 0.
        /// </summary>
        internal ushort GetEnumID(string dtSting)
        {
            ushort ret = 0;

            if (Id == 0x28 || (Id >= 0x0800 && Id <= 0x0FFF))
            {

                var match = Regex.Match(dtSting, string.Format("^{0}$", _ESIExpression));
                if (match.Success)
                {
                    ushort.TryParse(match.Groups["ID"].Value, System.Globalization.NumberStyles.AllowHexSpecifier, null, out ret);
                }
            }

            return ret;
        }
    }
}
