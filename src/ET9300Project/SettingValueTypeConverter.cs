using System;
using System.Linq;

namespace ET9300Utilities.ET9300Project
{
	public class SettingValueTypeConverter
	{
		/// <summary>
		/// Method that returns the SettingValueType for a certain object. In case of a string it analyses it further to determinate so its Code
		/// </summary>
		/// <param name="obj">Any object, very often associated to a SlaveSetting Value</param>
		/// <returns>The type of the code line to be generated</returns>
		public static SettingValueType GetSettingValueType(object obj)
		{
			// Null is reported as NotDefined rather than throwing.
			if (obj == null)
			{
				return SettingValueType.NotDefined;
			}
			Type objType = obj.GetType();

			// The comparison uses exact runtime types. An Int32 value such as 5 is not mapped and
			// throws below.
			if (objType == typeof(Boolean))
			{
				return SettingValueType.Boolean;
			}
			else if (objType == typeof(String))
			{
				// Only Environment.NewLine counts. On Windows this is "\r\n", so text with bare
				// "\n" stays String.
				if (((string)obj).Contains(Environment.NewLine))
				{
					return SettingValueType.Code;
				}
				else
				{
					return SettingValueType.String;
				}
			}
			else if (objType == typeof(Byte[]))
			{
				return SettingValueType.CodeBlock;
			}
			else if (objType == typeof(Byte))
			{
				return SettingValueType.Byte;
			}
			else if (objType == typeof(UInt16))
			{
				return SettingValueType.Uint16;
			}
			else if (objType == typeof(UInt32))
			{
				return SettingValueType.Uint32;
			}
			else
			{
				throw new NotSupportedException(string.Format("The data type '{0}' can't be converted to setting value type", objType));
			}
		}
	}
}
