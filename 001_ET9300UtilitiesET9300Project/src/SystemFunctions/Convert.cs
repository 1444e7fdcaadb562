using System.Globalization;

namespace ET9300Utilities.SystemFunctions
{
    /// <summary>
    /// Conversions of configuration values.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// "true" (any case) and "1" are true, anything else is false.
        /// </summary>
        public static bool StringToBool(string value)
        {
            value = value?.Trim();
            return value == "1" || string.Equals(value, "true", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads a decimal, "0x" or "#x" hex value.
        /// </summary>
        public static bool TryGetUint32(string str, out uint val)
        {
            val = 0;
            if (string.IsNullOrEmpty(str))
                return false;
            str = str.Trim();
            if (str.StartsWith("0x") || str.StartsWith("#x"))
                return uint.TryParse(str.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out val);
            return uint.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out val);
        }
    }
}
