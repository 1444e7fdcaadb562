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
            return ET9300Utilities.ApplicationHandler.EsiFileHandler.GetBool(value);
        }

        /// <summary>
        /// Reads a decimal, "0x" or "#x" hex value.
        /// </summary>
        public static bool TryGetUint32(string str, out uint val)
        {
            return ET9300Utilities.ApplicationHandler.EsiFileHandler.TryGetUint32(str, out val);
        }
    }
}
