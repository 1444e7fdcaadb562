/*
 * Translates between type names, numeric type ids and bit lengths, and converts values between
 * decimal text, hex digit strings, .NET objects and source-code literals. Name lookups scan the
 * static DataTypes table in order and take the first entry whose TypeMatch accepts the name. Id
 * lookups go through GetDataType, which folds the whole enum id range onto the one ENUM entry. The
 * converters switch on the id constants: GetData and ConvertObjectToHexDataString emit hex digits,
 * ConvertHexDataStringToObject and ConvertStringValueToObject build objects, and GetDataSscSyntax
 * builds literals. DataTypes is the only shared state and nothing here writes it, so no call order
 * is needed.
 */
namespace ET9300Utilities.ApplicationHandler
{
    using System;
    using System.Linq;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Some table entries have no named constant below, such as BIT9 to BIT16, PDO_MAPPING or
    /// RECORD. They can still be looked up by name or id, but GetData,
    /// ConvertHexDataStringToObject, ConvertObjectToHexDataString and ConvertStringValueToObject
    /// all send them to their default branch, which throws.
    /// </summary>
    public static class BaseDataTypeHandler
    {
        #region Data type ids

        /// <summary>
        /// These ids drive the switch statements below. Each named id must equal the Id of its
        /// entry in DataTypes, otherwise lookups by id and the value conversions would treat the
        /// same number as different types.
        /// </summary>
        private const ushort DataTypeNotDefined = 0x0000;
        private const ushort DataTypeBoolean = 0x0001;
        private const ushort DataTypeInteger8 = 0x0002;
        private const ushort DataTypeInteger16 = 0x0003;
        private const ushort DataTypeInteger32 = 0x0004;
        private const ushort DataTypeUnsigned8 = 0x0005;
        private const ushort DataTypeUnsigned16 = 0x0006;
        private const ushort DataTypeUnsigned32 = 0x0007;
        private const ushort DataTypeReal32 = 0x0008;
        private const ushort DataTypeVisibleString = 0x0009;
        private const ushort DataTypeOctetString = 0x000A;
        private const ushort DataTypeUnicodeString = 0x000B;
        private const ushort DataTypeInteger24 = 0x0010;
        private const ushort DataTypeReal64 = 0x0011;
        private const ushort DataTypeInteger40 = 0x0012;
        private const ushort DataTypeInteger48 = 0x0013;
        private const ushort DataTypeInteger56 = 0x0014;
        private const ushort DataTypeInteger64 = 0x0015;
        private const ushort DataTypeUnsigned24 = 0x0016;
        private const ushort DataTypeUnsigned40 = 0x0018;
        private const ushort DataTypeUnsigned48 = 0x0019;
        private const ushort DataTypeUnsigned56 = 0x001A;
        private const ushort DataTypeUnsigned64 = 0x001B;
        private const ushort DataTypeByte = 0x001E;
        private const ushort DataTypeWord = 0x001F;
        private const ushort DataTypeDWord = 0x0020;
        private const ushort DataTypeEnum = 0x0028;
        private const ushort DataTypeBitArr8 = 0x002D;
        private const ushort DataTypeBitArr16 = 0x002E;
        private const ushort DataTypeBitArr32 = 0x002F;
        /// <summary>
        /// BIT1 through BIT8 have consecutive ids, which lets IsBitType test them as one inclusive
        /// range from DataTypeBit1 to DataTypeBit8; BIT9 and above lie outside that range.
        /// </summary>
        private const ushort DataTypeBit1 = 0x0030;
        private const ushort DataTypeBit2 = 0x0031;
        private const ushort DataTypeBit3 = 0x0032;
        private const ushort DataTypeBit4 = 0x0033;
        private const ushort DataTypeBit5 = 0x0034;
        private const ushort DataTypeBit6 = 0x0035;
        private const ushort DataTypeBit7 = 0x0036;
        private const ushort DataTypeBit8 = 0x0037;
        /// <summary>
        /// The four array ids share one digit layout in the conversions: a run of hex digits cut
        /// into fixed-width elements, two digits each for SINT, four for INT, and eight for DINT
        /// and UDINT.
        /// </summary>
        private const ushort DataTypeArrayOfInt = 0x0260;
        private const ushort DataTypeArrayOfSint = 0x0261;
        private const ushort DataTypeArrayOfDint = 0x0262;
        private const ushort DataTypeArrayOfUdint = 0x0263;
        /// <summary>
        /// These are the inclusive bounds of the enum id range. GetDataType maps any id in it to
        /// the single ENUM entry, GetSscEntryInfoSyntax prints such ids as they are, and
        /// GetSscDataTypeVariable resolves them through the entry's bit length.
        /// </summary>
        private const ushort DataTypeEnumFirst = 0x0800;
        private const ushort DataTypeEnumLast = 0x0FFF;
        /// <summary>
        /// This id matches the last table entry. ConvertHexDataStringToObject returns null for it,
        /// while the other three value converters have no case for it and reject it in their
        /// default branch.
        /// </summary>
        private const ushort DataTypeAny = 0xFFFF;

        #endregion Data type ids

        /// <summary>
        /// Returns the id for a type name as written in a description. Empty and padding names are
        /// settled before the table is consulted. An ENUM match yields an id taken from the name
        /// itself, and any other match yields the entry's fixed Id. A name that no entry accepts
        /// throws ArgumentException.
        /// </summary>
        public static ushort GetDataTypeID(string datatypename)
        {
            // special handling for padding entries
            if (string.IsNullOrEmpty(datatypename))
            {
                // An empty name yields 0, the same value as DataTypeNotDefined, so callers see a
                // missing name and a padding entry alike.
                return 0;
            }

            // Any name starting with pad_, in any letter case, counts as padding. Unlike
            // GetBitLength(string), the rest of the name is not read here, so "pad_x" still
            // returns DataTypeNotDefined.
            if (datatypename.StartsWith("pad_", StringComparison.CurrentCultureIgnoreCase))
            {
                return DataTypeNotDefined;
            }


            // The first entry in table order whose TypeMatch accepts the name wins. Moving an
            // entry ahead of another with an overlapping pattern therefore changes the id
            // returned.
            var dt = DataTypes.FirstOrDefault(x => x.TypeMatch(datatypename));
            if (dt != null)
            {
                // The ENUM entry's pattern captures a four-hex-digit ID group, and its own Id
                // would be the shared DataTypeEnum value for every enum. For that reason GetEnumID
                // is asked for the id that belongs to this particular name.
                if (dt.Id == DataTypeEnum)
                {
                    return dt.GetEnumID(datatypename);
                }
                else
                {
                    return dt.Id;
                }
            }

            // Reached only when no entry accepts the name; the message quotes the name.
            throw new ArgumentException($"Data type \"{datatypename}\" not supported");
        }

        #region Platform specific type definitions

        /// <summary>
        /// Search order matters here. Name lookups and GetDataTypeID(int) return the first entry
        /// that fits, while GetCoeName and GetDataType compare Id exactly. The trailing numbers
        /// follow each fixed type's width in bits, for example 16 for INTEGER16 and 64 for REAL64,
        /// and are -1 for strings, arrays and structured types. The ENUM entry is built with the
        /// DataTypeEnum constant so the two stay equal.
        /// </summary>
        private static readonly BaseDataTypeInfo[] DataTypes = new[]
        {
            new BaseDataTypeInfo(0x0000, "NOT_DEFINED", string.Empty, "DEFTYPE_NULL", string.Empty, 0),
            new BaseDataTypeInfo(0x0001, "BOOLEAN", "BOOL", "DEFTYPE_BOOLEAN", "BOOLEAN", 1),
            new BaseDataTypeInfo(0x0002, "INTEGER8", "SINT", "DEFTYPE_INTEGER8", "INT8", 8),
            new BaseDataTypeInfo(0x0003, "INTEGER16", "INT", "DEFTYPE_INTEGER16", "INT16", 16),
            new BaseDataTypeInfo(0x0004, "INTEGER32", "DINT", "DEFTYPE_INTEGER32", "INT32", 32),
            new BaseDataTypeInfo(0x0005, "UNSIGNED8", "USINT", "DEFTYPE_UNSIGNED8", "UINT8", 8),
            new BaseDataTypeInfo(0x0006, "UNSIGNED16", "UINT", "DEFTYPE_UNSIGNED16", "UINT16", 16),
            new BaseDataTypeInfo(0x0007, "UNSIGNED32", "UDINT", "DEFTYPE_UNSIGNED32", "UINT32", 32),
            new BaseDataTypeInfo(0x0008, "REAL32", "REAL", "DEFTYPE_REAL32", "REAL32", 32),
            new BaseDataTypeInfo(0x0009, "VISIBLE_STRING", @"STRING\((?<num>[-Nn0-9]+)\)", "DEFTYPE_VISIBLESTRING", string.Empty, -1),
            new BaseDataTypeInfo(0x000A, "OCTET_STRING", @"ARRAY \[0..(?<num>[-Nn0-9]+)\] OF BYTE", "DEFTYPE_OCTETSTRING", string.Empty, -1),
            new BaseDataTypeInfo(0x000B, "UNICODE_STRING", @"ARRAY \[0..(?<num>[-Nn0-9]+)\] OF UINT", "DEFTYPE_UNICODE_STRING", string.Empty, -1),
            new BaseDataTypeInfo(0x0010, "INTEGER24", "INT24", "DEFTYPE_INTEGER24", string.Empty, 24),
            new BaseDataTypeInfo(0x0011, "REAL64", "LREAL", "DEFTYPE_REAL64", "REAL64", 64),
            new BaseDataTypeInfo(0x0012, "INTEGER40", "INT40", "DEFTYPE_INTEGER40", string.Empty, 40),
            new BaseDataTypeInfo(0x0013, "INTEGER48", "INT48", "DEFTYPE_INTEGER48", string.Empty, 48),
            new BaseDataTypeInfo(0x0014, "INTEGER56", "INT56", "DEFTYPE_INTEGER56", string.Empty, 56),
            new BaseDataTypeInfo(0x0015, "INTEGER64", "LINT", "DEFTYPE_INTEGER64", "INT64", 64),
            new BaseDataTypeInfo(0x0016, "UNSIGNED24", "UINT24", "DEFTYPE_UNSIGNED24", string.Empty, 24),
            new BaseDataTypeInfo(0x0018, "UNSIGNED40", "UINT40", "DEFTYPE_UNSIGNED40", string.Empty, 40),
            new BaseDataTypeInfo(0x0019, "UNSIGNED48", "UINT48", "DEFTYPE_UNSIGNED48", string.Empty, 48),
            new BaseDataTypeInfo(0x001A, "UNSIGNED56", "UINT56", "DEFTYPE_UNSIGNED56", string.Empty, 56),
            new BaseDataTypeInfo(0x001B, "UNSIGNED64", "ULINT", "DEFTYPE_UNSIGNED64", "UINT64", 64),
            new BaseDataTypeInfo(0x001E, "BYTE", "BYTE", "DEFTYPE_BYTE", string.Empty, 8),
            new BaseDataTypeInfo(0x001F, "WORD", "WORD", "DEFTYPE_WORD", string.Empty, 16),
            new BaseDataTypeInfo(0x0020, "DWORD", "DWORD", "DEFTYPE_DWORD", string.Empty, 32),
            new BaseDataTypeInfo(0x0021, "PDO_MAPPING", string.Empty, "DEFTYPE_PDOMAPPING", string.Empty, -1),
            new BaseDataTypeInfo(0x0023, "IDENTITY", string.Empty, "DEFTYPE_IDENTITY", string.Empty, -1),
            new BaseDataTypeInfo(0x0025, "COMMAND_PAR", string.Empty, "DEFTYPE_COMMAND", string.Empty, -1),
            new BaseDataTypeInfo(0x0027, "PDO_PARAMETER", string.Empty, "DEFTYPE_PDOCOMPAR", string.Empty, -1),
            new BaseDataTypeInfo(DataTypeEnum, "ENUM", @"DT(?<ID>[0-9a-fA-F]{4})EN(?<num>[0-9]{2})", "DEFTYPE_ENUM", string.Empty, -1),
            new BaseDataTypeInfo(0x0029, "SM_SYNCHRONISATION", string.Empty, "DEFTYPE_SMPAR", string.Empty, -1),
            new BaseDataTypeInfo(0x002A, "RECORD", string.Empty, "DEFTYPE_RECORD", string.Empty, -1),
            new BaseDataTypeInfo(0x002B, "BACKUP_PARAMETER", string.Empty, "DEFTYPE_BACKUP", string.Empty, -1),
            new BaseDataTypeInfo(0x002C, "MODULAR_DEVICE_PROFILE", string.Empty, "DEFTYPE_MDP", string.Empty, -1),
            new BaseDataTypeInfo(0x002D, "BITARR8", "BITARR8", "DEFTYPE_BITARR8", string.Empty, 8),
            new BaseDataTypeInfo(0x002E, "BITARR16", "BITARR16", "DEFTYPE_BITARR16", string.Empty, 16),
            new BaseDataTypeInfo(0x002F, "BITARR32", "BITARR32", "DEFTYPE_BITARR32", string.Empty, 32),
            new BaseDataTypeInfo(0x0030, "BIT1", "BIT1", "DEFTYPE_BIT1", "BIT1", 1),
            new BaseDataTypeInfo(0x0031, "BIT2", "BIT2", "DEFTYPE_BIT2", "BIT2", 2),
            new BaseDataTypeInfo(0x0032, "BIT3", "BIT3", "DEFTYPE_BIT3", "BIT3", 3),
            new BaseDataTypeInfo(0x0033, "BIT4", "BIT4", "DEFTYPE_BIT4", "BIT4", 4),
            new BaseDataTypeInfo(0x0034, "BIT5", "BIT5", "DEFTYPE_BIT5", "BIT5", 5),
            new BaseDataTypeInfo(0x0035, "BIT6", "BIT6", "DEFTYPE_BIT6", "BIT6", 6),
            new BaseDataTypeInfo(0x0036, "BIT7", "BIT7", "DEFTYPE_BIT7", "BIT7", 7),
            new BaseDataTypeInfo(0x0037, "BIT8", "BIT8", "DEFTYPE_BIT8", "BIT8", 8),
            new BaseDataTypeInfo(0x0038, "BIT9", "BIT9", "0x0038", string.Empty, 9),
            new BaseDataTypeInfo(0x0039, "BIT10", "BIT10", "0x0039", string.Empty, 10),
            new BaseDataTypeInfo(0x003A, "BIT11", "BIT11", "0x003A", string.Empty, 11),
            new BaseDataTypeInfo(0x003B, "BIT12", "BIT12", "0x003B", string.Empty, 12),
            new BaseDataTypeInfo(0x003C, "BIT13", "BIT13", "0x003C", string.Empty, 13),
            new BaseDataTypeInfo(0x003D, "BIT14", "BIT14", "0x003D", string.Empty, 14),
            new BaseDataTypeInfo(0x003E, "BIT15", "BIT15", "0x003E", string.Empty, 15),
            new BaseDataTypeInfo(0x003F, "BIT16", "BIT16", "0x003F", string.Empty, 16),

            new BaseDataTypeInfo(0x0260, "ARRAY_OF_INT", @"ARRAY \[0..(?<num>[-Nn0-9]+)\] OF INT", "DEFTYPE_ARRAY_OF_INT", string.Empty, -1),
            new BaseDataTypeInfo(0x0261, "ARRAY_OF_SINT", @"ARRAY \[0..(?<num>[-Nn0-9]+)\] OF SINT", "DEFTYPE_ARRAY_OF_SINT", string.Empty, -1),
            new BaseDataTypeInfo(0x0262, "ARRAY_OF_DINT", @"ARRAY \[0..(?<num>[-Nn0-9]+)\] OF DINT", "DEFTYPE_ARRAY_OF_DINT", string.Empty, -1),
            new BaseDataTypeInfo(0x0263, "ARRAY_OF_UDINT", @"ARRAY \[0..(?<num>[-Nn0-9]+)\] OF UDINT", "DEFTYPE_ARRAY_OF_UDINT", string.Empty, -1),

            new BaseDataTypeInfo(0x0281, "ERROR_SETTING", string.Empty, "DEFTYPE_ERRORHANDLING", string.Empty, -1),
            new BaseDataTypeInfo(0x0282, "DIAGNOSIS_HISTORY", string.Empty,  "DEFTYPE_DIAGHISTORY", string.Empty, -1),

            new BaseDataTypeInfo(0xFFFF, "ANY_DATA_TYPE", string.Empty, string.Empty, string.Empty, -1)

        };

        #endregion Platform specific type definitions

        /// <summary>
        /// Finds a type id for a raw bit width, for use when only the size is known, as for enums
        /// in GetSscDataTypeVariable. Each entry is asked for its length with an empty name. The
        /// first entry in table order that reports exactly bitlen wins, so the result depends on
        /// which entries of that width come first.
        /// </summary>
        internal static ushort GetDataTypeID(int bitlen)
        {
            // A width of zero is answered without scanning the table.
            if (bitlen == 0)
            {
                return DataTypeNotDefined;
            }
            for (int i = 0; i < DataTypes.Length; i++)
            {
                // If an entry throws when asked for a length without a name, that counts as no
                // match and the scan goes on. Only the final ArgumentException reports failure.
                try
                {
                    if (DataTypes[i].GetBitLength(string.Empty) == bitlen)
                    {
                        return DataTypes[i].Id;
                    }
                }
                catch (Exception) { }
            }
            // Reached when every entry either threw or reported a different width.
            throw new ArgumentException($"No data type for bitsize {bitlen} defined");
        }

        /// <summary>
        /// Returns the bit length of a described entry. A null entry counts as zero bits. Otherwise
        /// the entry's type is found by id and asked for the length with the whole EntryInfo rather
        /// than a name.
        /// </summary>
        internal static int GetBitLength(EntryInfo entryInfo)
        {
            if (entryInfo == null)
            {
                return 0;
            }
            // GetDataType folds enum-range ids onto the ENUM entry, so every enum id shares that
            // entry's length rule.
            var dt = GetDataType(entryInfo.DataTypeId);
            if (dt != null)
            {
                return dt.GetBitLength(entryInfo);
            }
            // The id is printed in hex without zero padding, so id 0x0021 appears as 0x21.
            throw new ArgumentException($"Data type id \"0x{entryInfo.DataTypeId.ToString("X")}\" not supported");
        }

        /// <summary>
        /// Returns the bit length for a type name. Empty names give 0, and padding names carry
        /// their width after the pad_ prefix. Any other name is matched against the table in order,
        /// and the first entry that accepts it computes the length from the name.
        /// </summary>
        public static int GetBitLength(string datatypename)
        {
            if (string.IsNullOrEmpty(datatypename))
            {
                return 0;
            }

            // special handling for padding entries
            if (datatypename.StartsWith("pad_", StringComparison.CurrentCultureIgnoreCase))
            {
                int numbits;
                // Substring(4) drops the prefix, so "pad_12" gives 12. A suffix that is not an
                // integer, such as "pad_x", falls past this block to the exception below, because
                // the table is searched only in the else branch.
                if (int.TryParse(datatypename.Substring(4), out numbits))
                {
                    return numbits;
                }
            }
            else
            {
                // The full name goes to the entry because the string and array patterns in the
                // table capture a num group from it.
                var dt = DataTypes.FirstOrDefault(x => x.TypeMatch(datatypename));
                if (dt != null)
                {
                    return dt.GetBitLength(datatypename);
                }
            }
            throw new ArgumentException($"Data type \"{datatypename}\" not supported");
        }

        /// <summary>
        /// Returns the CoEName of the first entry whose Id equals the argument, or an empty string
        /// for an unknown id. Enum-range ids are not folded here, so they also give an empty
        /// string. GetData and ConvertObjectToHexDataString pass the result to
        /// GetBitLength(string), where an empty name gives 0 bits.
        /// </summary>
        public static string GetCoeName(int DataTypeID)
        {
            for (int i = 0; i < DataTypes.Length; i++)
            {
                if (DataTypes[i].Id == DataTypeID)
                {
                    return DataTypes[i].CoEName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the ESI text for a type id and a count by delegating to the table entry;
        /// enum-range ids use the ENUM entry.
        /// </summary>
        public static string CreateESISyntax(ushort id, int num)
        {
            var dt = GetDataType(id);
            if (dt != null)
            {
                return dt.CreateESISyntax(num);
            }
            // An unknown id surfaces as a plain Exception rather than an ArgumentException, with
            // the id in four hex digits such as 0x0021. IsArrayType reports unknown ids the same
            // way.
            throw new Exception($"Data type with the index \"0x{id.ToString("X4")}\" not supported.");
        }

        /// <summary>
        /// Works like the id overload but hands the whole entry to the table entry. A null ei fails
        /// with NullReferenceException on ei.DataTypeId before any lookup.
        /// </summary>
        public static string CreateESISyntax(EntryInfo ei)
        {
            var dt = GetDataType(ei.DataTypeId);
            if (dt != null)
            {
                return dt.CreateESISyntax(ei);
            }
            throw new Exception($"Data type with the index \"0x{ei.DataTypeId.ToString("X4")}\" not supported.");
        }

        /// <summary>
        /// Returns the text that names a type in SSC entry-info output. Enum-range ids are printed
        /// as their own hex value, and every other id as the entry's SSCEntryInfoSyntax.
        /// </summary>
        internal static string GetSscEntryInfoSyntax(ushort id)
        {
            // This test must run before GetDataType, which would map the id onto the shared ENUM
            // entry and lose the specific value; 0x0801 is returned as "0x0801". DataTypeEnum
            // itself lies below this range and takes the table path.
            if (id >= DataTypeEnumFirst && id <= DataTypeEnumLast)
            {
                return $"0x{id.ToString("X4")}";
            }
            var dt = GetDataType(id);
            if (dt != null)
            {
                return dt.SSCEntryInfoSyntax;
            }
            // The id here is printed in decimal, so 0x0021 appears as 33.
            throw new ArgumentException($"Data type with index \"{id}\" not supported");
        }

        /// <summary>
        /// Builds an SSC variable declaration for an entry. Enums are declared through the plain
        /// type of their width, and every other type through its own entry. The name and element
        /// count are passed on unchanged.
        /// </summary>
        internal static string GetSscDataTypeVariable(EntryInfo ei, string name, int elements)
        {
            BaseDataTypeInfo dt;
            if (ei.DataTypeId == DataTypeEnum || (ei.DataTypeId >= DataTypeEnumFirst && ei.DataTypeId <= DataTypeEnumLast))
            {
                // For Enum's we need to use the bitlen as CoE datatype and construct a temporary entryinfo otherwise it is retrieved 
                // from entryinfo object itself.
                var helper = ei.Copy();
                // The enum's Bitlength picks the type. GetDataTypeID(int) returns the first table
                // entry of that width, returns DataTypeNotDefined for 0, and throws
                // ArgumentException for a width that no entry reports.
                helper.DataTypeId = GetDataTypeID(ei.Bitlength);
                dt = GetDataType(helper.DataTypeId);
            }
            else
            {
                dt = GetDataType(ei.DataTypeId);
            }
            if (dt != null)
            {
                // For enums, only dt is taken from the helper; the ei handed to the entry is still
                // the caller's, carrying its enum id.
                return dt.GetSscDataTypeVariable(ei, name, elements);
            }
            throw new ArgumentException($"Data type with index \"{ei.DataTypeId}\" not supported");
        }

        /// <summary>
        /// Turns hex digits into a literal for SSC source. VISIBLE_STRING becomes a quoted string,
        /// REAL32 and REAL64 become decimal numbers read lowest byte first, string and array types
        /// become a braced element list, and any other id becomes a single 0x number.
        /// </summary>
        public static string GetDataSscSyntax(ushort id, string data)
        {
            string sscdata = string.Empty;

            // Padding to an even length keeps every later two-digit slice on a byte boundary:
            // "123" becomes "0123" and is read as bytes 01 and 23. A null data fails here with
            // NullReferenceException.
            if (data.Length % 2 > 0)
            {
                data = $"0{data}"; // Add a leading zero if size me mod 2 else array length is shifted by one twice par byte
            }

            switch (id)
            {
                // Bytes are taken in the order written, two digits each, and decoded with
                // Encoding.Default, whose code page depends on the runtime and system settings.
                case DataTypeVisibleString:
                    {
                        if (string.IsNullOrEmpty(data))
                        {
                            return string.Empty;
                        }

                        // After the padding above the length is even, so each byte takes exactly
                        // two digits.
                        var dataArray = new byte[data.Length / 2];
                        if (data.Length == 2)
                        {
                            dataArray[0] = Convert.ToByte(data, 16);
                        }
                        else
                        {
                            for (int i = 0; i < data.Length; i += 2)
                            {
                                dataArray[i / 2] = Convert.ToByte(data.Substring(i, 2), 16);
                            }
                        }
                        sscdata = $"\"{Encoding.Default.GetString(dataArray)}\"";
                    }
                    break;

                // The digits are parsed as one uint, its bytes from BitConverter are reversed, and
                // the result is read as a float, so the text is expected lowest byte first. On a
                // little-endian machine, "0000803F" gives bytes 3F 80 00 00, reversed to 00 00 80
                // 3F. These read as 0x3F800000, which prints as 1.
                case DataTypeReal32:
                    {
                        sscdata = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(data, NumberStyles.AllowHexSpecifier)).Reverse().ToArray(), 0).ToString(CultureInfo.InvariantCulture);

                    }
                    break;

                // The same byte reversal is applied over eight bytes: "000000000000F03F" becomes
                // the bit pattern 0x3FF0000000000000 and prints as 1. InvariantCulture keeps a dot
                // as the decimal separator.
                case DataTypeReal64:
                    {
                        sscdata = BitConverter.ToDouble(BitConverter.GetBytes(ulong.Parse(data, NumberStyles.AllowHexSpecifier)).Reverse().ToArray(), 0).ToString(CultureInfo.InvariantCulture);

                    }
                    break;

                default:
                    // Prepending each two-digit pair reverses the byte order, turning
                    // lowest-byte-first input into most-significant-first: "3412" becomes "1234".
                    for (int i = 0; i < data.Length; i += 2)
                    {
                        sscdata = $"{data.Substring(i, 2)}{sscdata}";
                    }

                    // col is the element width in hex digits: 2 for OCTET_STRING and
                    // ARRAY_OF_SINT, 4 for UNICODE_STRING and ARRAY_OF_INT, and 8 for
                    // ARRAY_OF_DINT and ARRAY_OF_UDINT. It stays 0 for scalar types.
                    int col = 0;
                    if (id == DataTypeOctetString || id == DataTypeArrayOfSint)
                    {
                        col = 2;
                    }
                    else if (id == DataTypeUnicodeString || id == DataTypeArrayOfInt)
                    {
                        col = 4;
                    }
                    else if (id == DataTypeArrayOfDint || id == DataTypeArrayOfUdint)
                    {
                        col = 8;
                    }
                    // A scalar becomes one hex number; for example, "3412" gives "0x1234".
                    if (col == 0)
                    {
                        sscdata = $"0x{sscdata}";
                    }
                    else
                    {
                        // Elements are cut from the front of the already reversed digits, so
                        // element order is reversed too: ARRAY_OF_INT "01000200" becomes
                        // "00020001" and then "{0x0002,0x0001}". The brace opens before the first
                        // element, and a comma precedes each further one.
                        var helperData = sscdata;
                        sscdata = string.Empty;
                        while (!string.IsNullOrEmpty(helperData))
                        {
                            if (string.IsNullOrEmpty(sscdata))
                            {
                                sscdata = "{";
                            }
                            else
                            {
                                sscdata = $"{sscdata},";
                            }

                            // A tail shorter than col becomes a last, narrower element; six digits
                            // with col 4 give one element of four digits and one of two.
                            if (helperData.Length >= col)
                            {
                                sscdata = $"{sscdata}0x{helperData.Substring(0, col)}";
                                helperData = helperData.Substring(col);
                            }
                            else
                            {
                                sscdata = $"{sscdata}0x{helperData}";
                                helperData = string.Empty;
                            }

                        }
                        // The closing brace is inserted as a char expression because a bare } in
                        // an interpolated string would have to be escaped as }}.
                        sscdata = $"{sscdata}{'}'}";
                    }
                    break;
            }
            return sscdata;
        }

        /// <summary>
        /// Checks if a data type is an array of types.
        /// </summary>
        /// <param name="id">The id of the data type to check.</param>
        /// <returns>true if the type is an array; otherwise false.</returns>
        public static bool IsArrayType(ushort id)
        {
            // Enum-range ids resolve to the ENUM entry. An id with no entry throws instead of
            // returning false.
            var dt = GetDataType(id);
            if (dt != null)
            {
                return dt.IsArrayType;
            }
            throw new Exception($"Data type with the index \"0x{id.ToString("X4")}\" not supported.");
        }

        /// <summary>
        /// DataTypeNotDefined, the id that GetDataTypeID gives padding names, counts as padding;
        /// every other id is decided by IsBitType.
        /// </summary>
        public static bool IsBitOrPaddingType(ushort id)
        {
            if (id == DataTypeNotDefined)
            {
                return true;
            }
            return IsBitType(id);
        }

        /// <summary>
        /// Only DataTypeId is read, so a null ei throws NullReferenceException.
        /// </summary>
        public static bool IsBitOrPaddingType(EntryInfo ei)
        {
            return IsBitOrPaddingType(ei.DataTypeId);
        }

        /// <summary>
        /// Only DataTypeId is read, so a null ei throws NullReferenceException.
        /// </summary>
        public static bool IsBitType(EntryInfo ei)
        {
            return IsBitType(ei.DataTypeId);
        }

        /// <summary>
        /// Returns true for DataTypeNotDefined, for BIT1 to BIT8 and for the five scalar ids listed
        /// below. These are exactly the table entries whose trailing width is 0 to 8. BIT9 to
        /// BIT16, BITARR16 and anything wider give false.
        /// </summary>
        public static bool IsBitType(ushort id)
        {
            if (id == DataTypeNotDefined)
            {
                return true;
            }
            // The inclusive range covers BIT1 to BIT8 and relies on those ids being consecutive.
            if (id >= DataTypeBit1 && id <= DataTypeBit8)
            {
                return true;
            }
            switch (id)
            {
                case DataTypeBoolean:
                case DataTypeBitArr8:
                case DataTypeInteger8:
                case DataTypeUnsigned8:
                case DataTypeByte:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Converts a description value to hex digits without prefix. A value prefixed with 0x is
        /// taken without its prefix; decimal input is parsed per type. A leading "$" is
        /// rejected up front.
        /// </summary>
        internal static string GetData(ushort id, string value)
        {
            string data = string.Empty;
            // A null value fails here with NullReferenceException. The "$" check sits outside the
            // try, so it reaches the caller as a NotImplementedException rather than the wrapped
            // Exception thrown below.
            if (value.StartsWith("$"))
            {
                throw (new NotImplementedException($"Value syntax '$' ({value}) not supported"));
            }
            // The uppercase copy lets the prefix test accept both 0x and 0X, and it makes the
            // pass-through cases return uppercase digits. ToUpper uses the current culture.
            string valueuppercase = value.ToUpper();
            try
            {
                if (!valueuppercase.StartsWith("0X"))
                {
                    switch (id)
                    {
                        case DataTypeNotDefined:
                            break;
                        // TRUE and FALSE in any letter case become "1" and "0"; any other text,
                        // such as "1", passes through uppercased.
                        case DataTypeBoolean:
                            if (valueuppercase == "TRUE")
                            {
                                data = "1";
                            }
                            else if (valueuppercase == "FALSE")
                            {
                                data = "0";
                            }
                            else
                            {
                                data = valueuppercase;
                            }
                            break;
                        // Negative values come out in two's complement of the parsed type's width:
                        // sbyte -1 gives "FF", short -1 gives "FFFF" and int -1 gives "FFFFFFFF".
                        case DataTypeInteger8:
                            data = sbyte.Parse(valueuppercase).ToString("X");
                            break;
                        case DataTypeInteger16:
                            data = short.Parse(valueuppercase).ToString("X");
                            break;
                        case DataTypeInteger32:
                            data = int.Parse(valueuppercase).ToString("X");
                            break;
                        case DataTypeUnsigned8:
                            data = ushort.Parse(valueuppercase).ToString("X");
                            break;
                        case DataTypeUnsigned16:
                            data = ushort.Parse(valueuppercase).ToString("X");
                            break;
                        case DataTypeUnsigned32:
                            data = uint.Parse(valueuppercase).ToString("X");
                            break;
                        // InvariantCulture means "1.5" needs a dot whatever the system settings.
                        // The value "1" becomes "3F800000", the float's bit pattern in eight
                        // digits.
                        case DataTypeReal32:
                            // the bits of the value, as hex text like an integer of 32 bits
                            data = BitConverter.ToUInt32(BitConverter.GetBytes(float.Parse(value, CultureInfo.InvariantCulture)), 0).ToString("X8");
                            break;
                        // Each character's code is cast to a byte and written in hex, in the order
                        // of the text.
                        case DataTypeVisibleString:
                            var chars = value.ToCharArray();
                            for (int i = 0; i < chars.Length; i++)
                            {
                                data += ((byte)chars[i]).ToString("X");
                            }
                            break;
                        // OCTET_STRING and UNICODE_STRING keep the value exactly as given, letter
                        // case included.
                        case DataTypeOctetString:
                            data = value;
                            break;
                        case DataTypeUnicodeString:
                            data = value;
                            break;
                        case DataTypeInteger24:
                            data = int.Parse(valueuppercase).ToString("X");
                            break;
                        // The double's bit pattern is written in sixteen digits: "1" becomes
                        // "3FF0000000000000".
                        case DataTypeReal64:
                            data = BitConverter.ToUInt64(BitConverter.GetBytes(double.Parse(value, CultureInfo.InvariantCulture)), 0).ToString("X16");
                            break;
                        case DataTypeInteger40:
                            data = long.Parse(valueuppercase).ToString("X");
                            break;
                        case DataTypeInteger48:
                            data = long.Parse(valueuppercase).ToString("X");
                            break;
                        case DataTypeInteger56:
                            data = long.Parse(valueuppercase).ToString("X");
                            break;
                        case DataTypeInteger64:
                            data = long.Parse(valueuppercase).ToString("X");
                            break;
                        case DataTypeUnsigned24:
                            data = uint.Parse(valueuppercase).ToString("X");
                            break;
                        case DataTypeUnsigned40:
                            data = ulong.Parse(valueuppercase).ToString("X");
                            break;
                        case DataTypeUnsigned48:
                            data = ulong.Parse(valueuppercase).ToString("X");
                            break;
                        case DataTypeUnsigned56:
                            data = ulong.Parse(valueuppercase).ToString("X");
                            break;
                        case DataTypeUnsigned64:
                            data = ulong.Parse(valueuppercase).ToString("X");
                            break;
                        // These types take the text as hex digits without a prefix: "ff" for BYTE
                        // becomes "FF".
                        case DataTypeByte:
                            data = valueuppercase;
                            break;
                        case DataTypeWord:
                            data = valueuppercase;
                            break;
                        case DataTypeDWord:
                            data = valueuppercase;
                            break;
                        case DataTypeBitArr8:
                            data = valueuppercase;
                            break;
                        case DataTypeBitArr16:
                            data = valueuppercase;
                            break;
                        case DataTypeBitArr32:
                            data = valueuppercase;
                            break;
                        case DataTypeBit1:
                            data = valueuppercase;
                            break;
                        case DataTypeBit2:
                            data = valueuppercase;
                            break;
                        case DataTypeBit3:
                            data = valueuppercase;
                            break;
                        case DataTypeBit4:
                            data = valueuppercase;
                            break;
                        case DataTypeBit5:
                            data = valueuppercase;
                            break;
                        case DataTypeBit6:
                            data = valueuppercase;
                            break;
                        case DataTypeBit7:
                            data = valueuppercase;
                            break;
                        case DataTypeBit8:
                            data = valueuppercase;
                            break;
                        case DataTypeArrayOfInt:
                            data = valueuppercase;
                            break;
                        case DataTypeArrayOfSint:
                            data = valueuppercase;
                            break;
                        case DataTypeArrayOfDint:
                            data = valueuppercase;
                            break;
                        case DataTypeArrayOfUdint:
                            data = valueuppercase;
                            break;
                        // Ids without a case land here, including DataTypeEnum, enum-range ids and
                        // table entries without a constant, unless the value has a 0x prefix,
                        // which skips the switch entirely. The catch below rewraps this exception
                        // as a plain Exception.
                        default:
                            throw (new NotImplementedException($"GetData : data type id 0x{id.ToString("X")} not supported."));
                    }
                }
                else
                {
                    // A prefixed value is accepted for any id, known or not. Only the prefix is
                    // cut off, and the digits keep their original letter case.
                    data = value.Substring(2);
                }
            }
            catch (Exception ex)
            {
                // Every failure inside, from a parse overflow to the default branch, becomes a
                // plain Exception. Its message includes the value, the id in decimal and the inner
                // message, but the inner exception object itself is not attached.
                throw (new Exception($"Failed to convert '{value}' to DataType '{id}' : {ex.Message}"));
            }

            // Add a leading zero if size me mod 2 else array is shifted by one and contains twice as many entries as needed 
            if (data.Length % 2 > 0)
            {
                data = $"0{data}";
            }

            // A number is stored with its lowest byte first over the type's full length, as the
            // other readers do; "0x1234" of an UNSIGNED16 gives "3412". Strings and arrays keep their order.
            int bits = GetBitLength(GetCoeName(id));
            // These lookups run outside the try, so a name that GetBitLength rejects reaches the
            // caller unwrapped. An unknown id gives an empty CoE name and 0 bits, which skips this
            // step and also keeps IsArrayType from being called for it.
            if (bits > 0 && !IsArrayType(id))
            {
                // Padding goes to whole bytes of (bits + 7) / 8 * 2 digits. For 16 bits that is 4
                // digits, so "12" becomes "0012"; for 3 bits it is (3 + 7) / 8 * 2 = 2 digits. A
                // longer value is not shortened.
                data = DataTable.GetHexString("0x" + data.PadLeft((bits + 7) / 8 * 2, '0'));
            }

            return data;
        }

        /// <summary>
        /// Converts a hex digit string to a boxed .NET value of the type given by id. With a 0x
        /// prefix the digits are written most significant first. Without it they are read lowest
        /// byte first and reversed pairwise, so "0x1234" and "3412" give the same number. Scalars
        /// then parse the digits as one hex number, while strings and arrays slice them into bytes
        /// or fixed-width elements.
        /// </summary>
        public static object ConvertHexDataStringToObject(ushort id, string hexdata)
        {
            // Remove the 0x prefix, if present
            if (!string.IsNullOrEmpty(hexdata))
            {
                // Only the prefix is removed; prefixed digits are not padded to an even length
                // here.
                if (hexdata.StartsWith("0x") || hexdata.StartsWith("0X"))
                {
                    hexdata = hexdata.Substring(2);
                }
                else
                {
                    // Without a prefix, the digits are padded to an even length and the byte pairs
                    // reversed, so "123" becomes "0123" and then "2301". Null or empty input skips
                    // both branches and is handled by each case below.
                    string helperdata = string.Empty;
                    if (hexdata.Length % 2 > 0)
                    {
                        hexdata = $"0{hexdata}"; // Add a leading zero if size me mod 2 else array length is shifted by one twice
                    }
                    for (int i = 0; i < hexdata.Length; i += 2)
                    {
                        helperdata = $"{hexdata.Substring(i, 2)}{helperdata}";
                    }

                    hexdata = helperdata;
                }
            }

            // Any exception in the switch, including the one from the default branch, is rewrapped
            // below as a plain Exception.
            try
            {
                switch (id)
                {
                    case DataTypeNotDefined:
                        return null;

                    // An empty string gives false. After the preprocessing above, "1", "01", "0"
                    // and "00" are accepted, so both "0x1" and "1" give true; anything else
                    // throws.
                    case DataTypeBoolean:
                        if (string.IsNullOrEmpty(hexdata))
                        {
                            return false;
                        }
                        else if (hexdata.Equals("true", StringComparison.OrdinalIgnoreCase)
                            || hexdata.Equals("1")
                            || hexdata.Equals("01"))
                        {
                            return true;
                        }
                        else if (hexdata.Equals("false", StringComparison.OrdinalIgnoreCase)
                            || hexdata.Equals("0")
                            || hexdata.Equals("00"))
                        {
                            return false;
                        }
                        else
                        {
                            throw new Exception(string.Format("Failed to convert '{0}' to bool", hexdata));
                        }

                    // The digits are parsed as a short and narrowed to byte, so INTEGER8 comes
                    // back as a boxed byte: "0xFF" gives 255.
                    case DataTypeInteger8:
                        return string.IsNullOrEmpty(hexdata) ? (byte)0 : (byte)short.Parse(hexdata, NumberStyles.HexNumber);

                    // Hex parsing of a signed type reads the digits as two's complement: "0xFFFF"
                    // gives -1.
                    case DataTypeInteger16:
                        return string.IsNullOrEmpty(hexdata) ? (short)0 : short.Parse(hexdata, NumberStyles.HexNumber);

                    // INTEGER24 shares INTEGER32's parse and its result type, int; an empty string
                    // gives 0.
                    case DataTypeInteger32:
                    case DataTypeInteger24:
                        return string.IsNullOrEmpty(hexdata) ? 0 : int.Parse(hexdata, NumberStyles.HexNumber);

                    // All these types come back as a boxed byte, parsed through ushort first; an
                    // empty string gives 0.
                    case DataTypeUnsigned8:
                    case DataTypeByte:
                    case DataTypeBitArr8:
                    case DataTypeBit1:
                    case DataTypeBit2:
                    case DataTypeBit3:
                    case DataTypeBit4:
                    case DataTypeBit5:
                    case DataTypeBit6:
                    case DataTypeBit7:
                    case DataTypeBit8:
                        return string.IsNullOrEmpty(hexdata) ? (byte)0 : (byte)ushort.Parse(hexdata, NumberStyles.HexNumber);

                    case DataTypeUnsigned16:
                    case DataTypeWord:
                    case DataTypeBitArr16:
                        return string.IsNullOrEmpty(hexdata) ? (ushort)0 : ushort.Parse(hexdata, NumberStyles.HexNumber);

                    // UNSIGNED24, DWORD and BITARR32 come back as uint, like UNSIGNED32.
                    case DataTypeUnsigned32:
                    case DataTypeUnsigned24:
                    case DataTypeDWord:
                    case DataTypeBitArr32:
                        return string.IsNullOrEmpty(hexdata) ? (uint)0 : uint.Parse(hexdata, NumberStyles.HexNumber);

                    // The digits are the float's bit pattern, so "0x3F800000", or "0000803F"
                    // without a prefix, gives 1.0. The uint and the float share one byte order in
                    // BitConverter, so no reversal is needed at this step.
                    case DataTypeReal32:
                        return string.IsNullOrEmpty(hexdata) ? (float)0 : BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(hexdata, NumberStyles.HexNumber)), 0);

                    // Null and empty are kept apart here: null stays null and an empty string
                    // stays empty, whereas the scalar cases turn both into zero.
                    case DataTypeVisibleString:
                        {
                            if (hexdata == null)
                            {
                                return null;
                            }

                            if (hexdata == string.Empty)
                            {
                                return string.Empty;
                            }

                            // Bytes are decoded in the order of the digits with Encoding.Default,
                            // whose code page depends on the runtime and system.
                            var data = new byte[hexdata.Length / 2];
                            if (hexdata.Length == 2)
                            {
                                data[0] = Convert.ToByte(hexdata, 16);
                            }
                            else
                            {
                                for (int i = 0; i < hexdata.Length; i += 2)
                                {
                                    data[i / 2] = Convert.ToByte(hexdata.Substring(i, 2), 16);
                                }
                            }
                            return Encoding.Default.GetString(data);
                        }

                    // Returns a byte[]; null or empty input gives null rather than an empty array.
                    case DataTypeOctetString:
                    case DataTypeArrayOfSint:
                        {
                            if (string.IsNullOrEmpty(hexdata))
                            {
                                return null;
                            }

                            byte[] data = null;
                            // A '-' or ',' marks a list of separate hex bytes, each optionally
                            // prefixed with 0x: "0x01-02-FF" becomes 01, 02, FF. A single digit,
                            // which only a prefixed input can leave, is parsed the same way, so
                            // "0xA" gives 0x0A.
                            if (hexdata.Contains("-") || hexdata.Contains(",") || hexdata.Length < 2)
                            {
                                var entries = hexdata.Split('-', ',');
                                data = new byte[entries.Length];
                                for (int i = 0; i < entries.Length; i++)
                                {
                                    if (entries[i].StartsWith("0x"))
                                    {
                                        data[i] = Convert.ToByte(entries[i].Substring(2), 16);
                                    }
                                    else
                                    {
                                        data[i] = Convert.ToByte(entries[i], 16);
                                    }
                                }
                            }
                            else
                            {
                                // Without separators the digits must pair up exactly, and the
                                // bytes keep the order in which they are written.
                                if ((hexdata.Length % 2) > 0)
                                {
                                    throw new System.FormatException($"The hexstring '{hexdata}' shall have an even number of characters");
                                }

                                data = new byte[hexdata.Length / 2];
                                if (hexdata.Length == 2)
                                {
                                    data[0] = Convert.ToByte(hexdata, 16);
                                }
                                else
                                {
                                    for (int i = 0; i < hexdata.Length; i += 2)
                                    {
                                        data[i / 2] = Convert.ToByte(hexdata.Substring(i, 2), 16);
                                    }
                                }
                            }
                            return data;
                        }

                    // This reads the bit pattern as REAL32 does, but over eight bytes:
                    // "0x3FF0000000000000" gives 1.0.
                    case DataTypeReal64:
                        return string.IsNullOrEmpty(hexdata) ? (double)0 : BitConverter.ToDouble(BitConverter.GetBytes(ulong.Parse(hexdata, NumberStyles.HexNumber)), 0);

                    // INTEGER40 to INTEGER56 share the 64-bit parse and come back as long.
                    case DataTypeInteger40:
                    case DataTypeInteger48:
                    case DataTypeInteger56:
                    case DataTypeInteger64:
                        return string.IsNullOrEmpty(hexdata) ? (long)0 : long.Parse(hexdata, NumberStyles.HexNumber);

                    case DataTypeUnsigned40:
                    case DataTypeUnsigned48:
                    case DataTypeUnsigned56:
                    case DataTypeUnsigned64:
                        return string.IsNullOrEmpty(hexdata) ? (ulong)0 : ulong.Parse(hexdata, NumberStyles.HexNumber);

                    // Returns a short[] with four digits per element. Input with separators or
                    // fewer than four digits is read as a list, so "0x12" gives one element, 0x12.
                    case DataTypeArrayOfInt:
                        {
                            if (string.IsNullOrEmpty(hexdata))
                            {
                                return null;
                            }

                            short[] data = null;
                            if (hexdata.Contains("-") || hexdata.Contains(",") || hexdata.Length < 4)
                            {
                                var entries = hexdata.Split('-', ',');
                                data = new short[entries.Length];
                                for (int i = 0; i < entries.Length; i++)
                                {
                                    if (entries[i].StartsWith("0x"))
                                    {
                                        data[i] = short.Parse(entries[i].Substring(2), NumberStyles.AllowHexSpecifier);
                                    }
                                    else
                                    {
                                        data[i] = short.Parse(entries[i], NumberStyles.AllowHexSpecifier);
                                    }
                                }
                            }
                            else
                            {
                                // A run without separators must hold a whole number of elements:
                                // "0x00010002" gives 1 and 2, and an element "FFFF" gives -1.
                                if ((hexdata.Length % 4) > 0)
                                {
                                    throw new System.FormatException($"The hexstring '{hexdata}' shall have an multiple number of 4 characters");
                                }

                                data = new short[hexdata.Length / 4];
                                if (hexdata.Length == 4)
                                {
                                    data[0] = short.Parse(hexdata, NumberStyles.AllowHexSpecifier);
                                }
                                else
                                {
                                    for (int i = 0; i < hexdata.Length; i += 4)
                                    {
                                        data[i / 4] = short.Parse(hexdata.Substring(i, 4), NumberStyles.AllowHexSpecifier);
                                    }
                                }
                            }
                            return data;
                        }

                    // The digits are cut into bytes and decoded with Encoding.Unicode, which is
                    // UTF-16 with the lower byte first, so each character takes four digits. The
                    // result is a string, and empty input gives null.
                    case DataTypeUnicodeString:
                        {
                            if (string.IsNullOrEmpty(hexdata))
                            {
                                return null;
                            }

                            byte[] data = null;
                            if (hexdata.Contains("-") || hexdata.Contains(",") || hexdata.Length < 4)
                            {
                                var entries = hexdata.Split('-', ',');
                                data = new byte[entries.Length];
                                for (int i = 0; i < entries.Length; i++)
                                {
                                    if (entries[i].StartsWith("0x"))
                                    {
                                        data[i] = Convert.ToByte(entries[i].Substring(2), 16);
                                    }
                                    else
                                    {
                                        data[i] = Convert.ToByte(entries[i], 16);
                                    }
                                }
                            }
                            else
                            {
                                // The multiple-of-four rule keeps whole UTF-16 code units together
                                // before the digits are sliced into bytes.
                                if ((hexdata.Length % 4) > 0)
                                {
                                    throw new System.FormatException($"The hexstring '{hexdata}' shall have an multiple number of 4 characters");
                                }

                                data = new byte[hexdata.Length / 2];
                                if (hexdata.Length == 2)
                                {
                                    data[0] = Convert.ToByte(hexdata, 16);
                                }
                                else
                                {
                                    for (int i = 0; i < hexdata.Length; i += 2)
                                    {
                                        data[i / 2] = Convert.ToByte(hexdata.Substring(i, 2), 16);
                                    }
                                }
                            }
                            return Encoding.Unicode.GetString(data);
                        }

                    // Returns an int[] with eight digits per element, where "FFFFFFFF" gives -1.
                    // Separators or fewer than eight digits select the list form.
                    case DataTypeArrayOfDint:
                        {
                            if (string.IsNullOrEmpty(hexdata))
                            {
                                return null;
                            }

                            int[] data = null;
                            if (hexdata.Contains("-") || hexdata.Contains(",") || hexdata.Length < 8)
                            {
                                var entries = hexdata.Split('-', ',');
                                data = new int[entries.Length];
                                for (int i = 0; i < entries.Length; i++)
                                {
                                    if (entries[i].StartsWith("0x"))
                                    {
                                        data[i] = int.Parse(entries[i].Substring(2), NumberStyles.AllowHexSpecifier);
                                    }
                                    else
                                    {
                                        data[i] = int.Parse(entries[i], NumberStyles.AllowHexSpecifier);
                                    }

                                }
                            }
                            else
                            {
                                if ((hexdata.Length % 8) > 0)
                                {
                                    throw new System.FormatException($"The hexstring '{hexdata}' shall have an multiple number of 8 characters");
                                }

                                data = new int[hexdata.Length / 8];
                                if (hexdata.Length == 8)
                                {
                                    data[0] = int.Parse(hexdata, NumberStyles.AllowHexSpecifier);
                                }
                                else
                                {
                                    for (int i = 0; i < hexdata.Length; i += 8)
                                    {
                                        data[i / 8] = int.Parse(hexdata.Substring(i, 8), NumberStyles.AllowHexSpecifier);
                                    }
                                }
                            }
                            return data;
                        }

                    // This uses the ARRAY_OF_DINT layout but unsigned, so "FFFFFFFF" gives
                    // 4294967295.
                    case DataTypeArrayOfUdint:
                        {
                            if (string.IsNullOrEmpty(hexdata))
                            {
                                return null;
                            }

                            uint[] data = null;
                            if (hexdata.Contains("-") || hexdata.Contains(",") || hexdata.Length < 8)
                            {
                                var entries = hexdata.Split('-', ',');
                                data = new uint[entries.Length];
                                for (int i = 0; i < entries.Length; i++)
                                {
                                    if (entries[i].StartsWith("0x"))
                                    {
                                        data[i] = uint.Parse(entries[i].Substring(2), NumberStyles.AllowHexSpecifier);
                                    }
                                    else
                                    {
                                        data[i] = uint.Parse(entries[i], NumberStyles.AllowHexSpecifier);
                                    }

                                }
                            }
                            else
                            {
                                if ((hexdata.Length % 8) > 0)
                                {
                                    throw new System.FormatException($"The hexstring '{hexdata}' shall have an multiple number of 8 characters");
                                }

                                data = new uint[hexdata.Length / 8];
                                if (hexdata.Length == 8)
                                {
                                    data[0] = uint.Parse(hexdata, NumberStyles.AllowHexSpecifier);
                                }
                                else
                                {
                                    for (int i = 0; i < hexdata.Length; i += 8)
                                    {
                                        data[i / 8] = uint.Parse(hexdata.Substring(i, 8), NumberStyles.AllowHexSpecifier);
                                    }
                                }
                            }
                            return data;
                        }
                    // ANY_DATA_TYPE carries no value and yields null, like DataTypeNotDefined.
                    case DataTypeAny:
                        return null;
                    // DataTypeEnum, enum-range ids and table entries without a constant land here.
                    default:
                        throw (new NotImplementedException($"GetData : data type id 0x{id.ToString("X")} not supported."));
                }
            }
            catch (Exception ex)
            {
                // The message quotes hexdata after prefix removal and reversal, not the caller's
                // original text, and prints the id in decimal.
                throw (new Exception($"Failed to convert '{hexdata}' (Id '{id}') to .net value. {ex.Message}"));
            }
        }

        /// <summary>
        /// This is the inverse of ConvertHexDataStringToObject. It formats a boxed value as
        /// 0x-prefixed hex, most significant digit first for numbers, so the prefixed form reads
        /// back to the same value. A null value gives null.
        /// </summary>
        public static string ConvertObjectToHexDataString(ushort id, object value)
        {
            if (value == null)
            {
                return null;
            }
            // digits is the width in hex digits, bits / 4 with a floor of 2: 64 bits give 16, 16
            // give 4, 24 give 6, and 3 or 0 give 2. This lookup sits outside the try, so an
            // exception from GetBitLength reaches the caller unwrapped.
            int digits = GetBitLength(GetCoeName(id)) / 4;
            if (digits < 2)
            {
                digits = 2;
            }
            // Everything inside is rewrapped as a plain Exception that names the value, its
            // runtime type and the id.
            try
            {
                switch (id)
                {
                    case DataTypeNotDefined:
                        return null;

                    case DataTypeBoolean:
                        {
                            // Only a boxed bool is accepted; an int 1 or the text "true" throws.
                            if (value is bool v)
                            {
                                return (v) ? "0x01" : "0x00";
                            }
                            throw new Exception(string.Format("Failed to convert '{0}' ({1}) to bool", value, value.GetType()));
                        }

                    case DataTypeInteger8:
                    case DataTypeInteger16:
                    case DataTypeInteger32:
                    case DataTypeUnsigned8:
                    case DataTypeUnsigned16:
                    case DataTypeUnsigned32:
                    case DataTypeByte:
                    case DataTypeWord:
                    case DataTypeDWord:
                    case DataTypeBitArr8:
                    case DataTypeBitArr16:
                    case DataTypeBitArr32:
                    case DataTypeBit1:
                    case DataTypeBit2:
                    case DataTypeBit3:
                    case DataTypeBit4:
                    case DataTypeBit5:
                    case DataTypeBit6:
                    case DataTypeBit7:
                    case DataTypeBit8:
                    case DataTypeInteger24:
                        // The format string is assembled as, for example, "0x{0:X04}" for 16 bits,
                        // so 0x12 prints as "0x0012". The X format needs an integral boxed value,
                        // and a negative one prints in two's complement of its own type, so short
                        // -1 gives "0xFFFF".
                        return string.Format("0x{0:X0" + digits.ToString() + "}", value);

                    case DataTypeReal32:
                        {
                            // (float)value unboxes, so the boxed object must be exactly a float; a
                            // boxed double throws InvalidCastException.
                            byte[] bytes = BitConverter.GetBytes((float)value);
                            var helpstring = new StringBuilder();
                            helpstring.Append("0x");
                            // Bytes from BitConverter are written last to first, which on a
                            // little-endian machine gives the bit pattern most significant first:
                            // 1.0f becomes "0x3F800000".
                            for (int i = bytes.Length - 1; i >= 0; i--)
                            {
                                helpstring.AppendFormat("{0:X02}", bytes[i]);
                            }
                            return helpstring.ToString();
                        }

                    case DataTypeVisibleString:
                        {
                            // A value that is not a string gives null instead of throwing.
                            char[] chars = (value as string)?.ToCharArray();
                            if (chars == null)
                            {
                                return null;
                            }
                            var helpstring = new StringBuilder();
                            helpstring.Append("0x");
                            for (int i = 0; i < chars.Length; i++)
                            {
                                // Each character's code is written in at least two digits, so
                                // codes above 0xFF take more than two.
                                helpstring.AppendFormat("{0:X02}", (int)chars[i]);
                            }
                            return helpstring.ToString();
                        }

                    case DataTypeOctetString:
                    case DataTypeArrayOfSint:
                        {
                            // BitConverter.ToString gives "01-02-FF", and removing the dashes
                            // leaves "0x0102FF". The value must be a byte[].
                            return $"0x{BitConverter.ToString((byte[])value).Replace("-", "")}";
                        }

                    case DataTypeReal64:
                        {
                            // This works as REAL32 does but over eight bytes, so 1.0 becomes
                            // "0x3FF0000000000000".
                            byte[] bytes = BitConverter.GetBytes((double)value);
                            var helpstring = new StringBuilder();
                            helpstring.Append("0x");
                            for (int i = bytes.Length - 1; i >= 0; i--)
                            {
                                helpstring.AppendFormat("{0:X02}", bytes[i]);
                            }
                            return helpstring.ToString();
                        }

                    case DataTypeInteger40:
                    case DataTypeInteger48:
                    case DataTypeInteger56:
                    case DataTypeInteger64:
                    case DataTypeUnsigned24:
                    case DataTypeUnsigned40:
                    case DataTypeUnsigned48:
                    case DataTypeUnsigned56:
                    case DataTypeUnsigned64:
                        // The same digit count is used, so INTEGER40 gets ten digits and
                        // UNSIGNED64 sixteen.
                        return string.Format("0x{0:X0" + digits.ToString() + "}", value);

                    case DataTypeArrayOfInt:
                        {
                            // The value is cast to ushort[], and each element is written in four
                            // digits, in array order.
                            var values = (ushort[])value;
                            var helpstring = new StringBuilder();
                            helpstring.Append("0x");
                            for (int i = 0; i < values.Length; i++)
                            {
                                helpstring.AppendFormat("{0:X04}", values[i]);
                            }
                            return helpstring.ToString();
                        }

                    case DataTypeUnicodeString:
                        {
                            // Encoding.Unicode writes each character as two bytes, lower byte
                            // first, so "A" becomes "0x4100".
                            byte[] bytes = Encoding.Unicode.GetBytes(value as string);
                            var helpstring = new StringBuilder();
                            helpstring.Append("0x");
                            for (int i = 0; i < bytes.Length; i++)
                            {
                                helpstring.AppendFormat("{0:X02}", bytes[i]);
                            }
                            return helpstring.ToString();
                        }

                    case DataTypeArrayOfDint:
                        {
                            // Each element takes eight digits, in array order; -1 prints as
                            // "FFFFFFFF".
                            var values = (int[])value;
                            var helpstring = new StringBuilder();
                            helpstring.Append("0x");
                            for (int i = 0; i < values.Length; i++)
                            {
                                helpstring.AppendFormat("{0:X08}", values[i]);
                            }
                            return helpstring.ToString();
                        }

                    case DataTypeArrayOfUdint:
                        {
                            // A uint[] uses the same layout, eight digits per element in array
                            // order.
                            var values = (uint[])value;
                            var helpstring = new StringBuilder();
                            helpstring.Append("0x");
                            for (int i = 0; i < values.Length; i++)
                            {
                                helpstring.AppendFormat("{0:X08}", values[i]);
                            }
                            return helpstring.ToString();
                        }

                    // DataTypeEnum, enum-range ids and table entries without a constant end here.
                    default:
                        throw new NotImplementedException($"GetData : data type id 0x{id.ToString("X")} not supported.");
                }
            }
            catch (Exception ex)
            {
                // The message names the value, its runtime type and the id in decimal; the
                // original exception object is not attached.
                throw new Exception(string.Format("Failed to convert '{0}' ({1}) to data (id '{2}'). {3}", value, value?.GetType(), id, ex.Message));
            }
        }

        /// <summary>
        /// Parses text from a description into a boxed value. Empty text gives null, and
        /// 0x-prefixed text goes to ConvertHexDataStringToObject. Anything else is read as decimal
        /// or plain text per type, with lists split on '-' or ','.
        /// </summary>
        public static object ConvertStringValueToObject(ushort id, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                //do not call ConvertHexDataStringToObject(id, value) since that will return object of the respective type with its "empty" value which may not be 
                //the same as the datatype "NULL" that we need to pass for 'empty' values. typical eg. is when parsing xml need to know that the XML element has no value.
                return null;
            }

            // XML datatypes can be hexadecimal (0x) or something else..
            // If it starts with 0X (case insensetive) we assume it's hex
            if (value.ToUpper().StartsWith("0X"))
            {
                // Because the prefixed text is passed on as it is, its digits are read most
                // significant first.
                return ConvertHexDataStringToObject(id, value);
            }

            try
            {
                switch (id)
                {
                    // Breaking out of the switch is the only way past the try, so
                    // DataTypeNotDefined is the case that reaches the ArgumentException at the
                    // end.
                    case DataTypeNotDefined:
                        break;

                    case DataTypeBoolean:
                        // bool.Parse accepts "True" or "false" in any letter case, with
                        // surrounding spaces; "1" throws.
                        return bool.Parse(value);

                    // INTEGER8 and INTEGER16 both come back as a boxed short; "-5" gives -5.
                    case DataTypeInteger8:
                    case DataTypeInteger16:
                        return short.Parse(value);

                    case DataTypeInteger32:
                    case DataTypeInteger24:
                        return int.Parse(value);

                    // On this decimal path the boxed type for UNSIGNED8 is ushort, while the hex
                    // path returns a byte for it.
                    case DataTypeUnsigned8:
                    case DataTypeUnsigned16:
                    case DataTypeWord:
                    case DataTypeBitArr16:
                        return ushort.Parse(value);

                    case DataTypeUnsigned32:
                    case DataTypeUnsigned24:
                    case DataTypeDWord:
                    case DataTypeBitArr32:
                        return uint.Parse(value);

                    // Reals use InvariantCulture, so "1.5" is read with a dot on every system; the
                    // integer parses use the current culture.
                    case DataTypeReal32:
                        return float.Parse(value, CultureInfo.InvariantCulture);

                    case DataTypeVisibleString:
                        return value;

                    case DataTypeOctetString:
                    case DataTypeArrayOfSint:
                        // Each decimal element becomes a byte, so "1,2,255" gives 01, 02, FF. A
                        // minus sign counts as a separator, so negative elements cannot be written
                        // in this form.
                        try
                        {
                            var entries = value.Split('-', ',');
                            byte[] data = new byte[entries.Length];
                            for (int i = 0; i < entries.Length; i++)
                            {
                                data[i] = Convert.ToByte(entries[i]);
                            }
                            return data;

                        }
                        catch (Exception ex)
                        {
                            // This NotSupportedException is caught again by the outer handler and
                            // rewrapped as a plain Exception carrying its message.
                            throw new System.NotSupportedException("dec array values shall be separated with '-' or ',', in case of hex values use the prefix '0x'", ex);
                        }

                    case DataTypeUnicodeString:
                        return value;

                    case DataTypeReal64:
                        return double.Parse(value, CultureInfo.InvariantCulture);

                    case DataTypeInteger40:
                    case DataTypeInteger48:
                    case DataTypeInteger56:
                    case DataTypeInteger64:
                        return long.Parse(value);

                    case DataTypeUnsigned40:
                    case DataTypeUnsigned48:
                    case DataTypeUnsigned56:
                    case DataTypeUnsigned64:
                        return ulong.Parse(value);

                    case DataTypeByte:
                    case DataTypeBitArr8:
                    case DataTypeBit1:
                    case DataTypeBit2:
                    case DataTypeBit3:
                    case DataTypeBit4:
                    case DataTypeBit5:
                    case DataTypeBit6:
                    case DataTypeBit7:
                    case DataTypeBit8:
                        // BYTE, BITARR8 and BIT1 to BIT8 come back as a byte; "256" overflows and
                        // throws.
                        return byte.Parse(value);

                    case DataTypeArrayOfInt:
                        // Elements go through Convert.ToInt16, so "-5" splits into an empty entry
                        // and "5", and the empty entry throws FormatException. Negative values
                        // need the 0x form.
                        try
                        {
                            var entries = value.Split('-', ',');
                            var data = new short[entries.Length];
                            for (int i = 0; i < entries.Length; i++)
                            {
                                data[i] = Convert.ToInt16(entries[i]);
                            }
                            return data;
                        }
                        catch (Exception ex)
                        {
                            throw new System.NotSupportedException("dec array values shall be separated with '-' or ',', in case of hex values use the prefix '0x'", ex);
                        }

                    case DataTypeArrayOfDint:
                        try
                        {
                            var entries = value.Split('-', ',');
                            var data = new int[entries.Length];
                            for (int i = 0; i < entries.Length; i++)
                            {
                                data[i] = Convert.ToInt32(entries[i]);
                            }
                            return data;
                        }
                        catch (Exception ex)
                        {
                            throw new System.NotSupportedException("dec array values shall be separated with '-' or ',', in case of hex values use the prefix '0x'", ex);
                        }

                    case DataTypeArrayOfUdint:
                        try
                        {
                            var entries = value.Split('-', ',');
                            var data = new uint[entries.Length];
                            for (int i = 0; i < entries.Length; i++)
                            {
                                data[i] = Convert.ToUInt32(entries[i]);
                            }
                            return data;
                        }
                        catch (Exception ex)
                        {
                            throw new System.NotSupportedException("dec array values shall be separated with '-' or ',', in case of hex values use the prefix '0x'", ex);
                        }

                    default:
                        throw new NotImplementedException($"GetData : data type id 0x{id.ToString("X")} not supported.");
                }
            }
            catch (Exception ex)
            {
                throw (new Exception($"Failed to convert '{value}' to DataType '{id}' : {ex.Message}"));
            }
            // This is reached only from the DataTypeNotDefined case, which breaks out of the
            // switch; every other case returns or throws.
            throw new ArgumentException(string.Format("'{0}' ({1}) can't be converted to data type 0x{2:X} ({3})", value, value.GetType(), id, GetCoeName(id)));
        }

        /// <summary>
        /// Returns the table entry for an id, or null when there is none, which leaves each caller
        /// to choose its own exception.
        /// </summary>
        internal static BaseDataTypeInfo GetDataType(ushort id)
        {
            if ((id >= DataTypeEnumFirst) && (id <= DataTypeEnumLast))
            {
                //Enums are identified by the base type, and the Id value is not storage in CoE itself, so return the same DataType for all enums
                id = DataTypeEnum;
            }
            // This is a linear scan in table order; the first entry with the id wins.
            for (int i = 0; i < DataTypes.Length; i++)
            {
                if (DataTypes[i].Id == id)
                {
                    return DataTypes[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Reverses the four bytes of a uint by taking the lowest byte off a at each step and
        /// shifting it up through b, c, d and e. For 0x11223344: b = 0x44, c = 0x4433, d = 0x443322
        /// and e = 0x44332211.
        /// </summary>
        public static uint uintSwap(uint a)
        {
            uint b, c, d, e;
            b = a & 0x000000ff;
            a = a >> 8;

            c = b << 8;
            c = c + (a & 0x000000ff);
            a = a >> 8;

            d = c << 8;
            d = d + (a & 0x000000ff);
            a = a >> 8;
            e = d << 8;
            e = e + a;
            a = e;
            return (a);
        }

        public static ushort ushortSwap(ushort a)
        {
            // a << 8 is computed as an int, so the high byte is not dropped until the cast. For
            // 0x1234 this gives 0x123400 + 0x12 = 0x123412, which the ushort cast cuts to 0x3412.
            return ((ushort)((a << 8) + (a >> 8)));
        }

        /// <summary>
        /// Returns the ASCII bytes of a string as hex digits, so "AB" becomes "4142". Characters
        /// outside ASCII become '?' through Encoding.ASCII's replacement, and a null string makes
        /// GetBytes throw ArgumentNullException.
        /// </summary>
        public static string GetAsciiString(string inputstring)
        {
            byte[] buffer = Encoding.ASCII.GetBytes(inputstring);
            string helperstring = string.Empty;
            for (int i = 0; i < buffer.Length; i++)
            {
                helperstring += buffer[i].ToString("X");
            }
            return helperstring;
        }
    }
}
