/*
 * Converts object indexes between ushort values and text for TypeConverter callers: text is parsed
 * through EsiFileHandler.TryGetUint16, and a ushort is shown as "0x" plus four upper-case hex
 * digits.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ET9300Utilities.ApplicationHandler
{
    /// <summary>
    /// Shows an object index as hex ("0x1A00") and reads it as hex ("0x1A00", "#x1A00") or decimal.
    /// </summary>
    public class ObjIndexTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string str = value as string;
            if (str == null)
                return base.ConvertFrom(context, culture, value);
            ushort index;
            // Any text that TryGetUint16 rejects ends in a FormatException; no default index is
            // returned.
            if (!EsiFileHandler.TryGetUint16(str, out index))
                throw new FormatException(string.Format("'{0}' is not a valid object index", str));
            return index;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Example: 6656 gives "0x1A00". Values that are not a boxed ushort, such as an int, go
            // to the base conversion.
            if (destinationType == typeof(string) && value is ushort)
                return string.Format("0x{0:X4}", (ushort)value);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
