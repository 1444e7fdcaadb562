namespace ET9300Utilities.ApplicationHandler
{
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Provides all object which are defined in a certain range. Lik e.g. 0x10nn.
	/// This is required to keep track of some special object indices.
	/// </summary>
	public class ObjectRange
	{
		#region Properties
		/// <summary>
		/// Gets or sets the name of the object, takes from the IndexRange but comma seperated.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the start address of the range. 
		/// </summary>
		public int Start { get; set; }

		/// <summary>
		/// Gets or sets the stop (end) address of the range. 
		/// </summary>
		public int Stop { get; set; }

		/// <summary>
		/// Gets or sets the index increment value. This value is only relevant if 1-Byte index string is
		/// defined. The indices may differ from the address increment of the nibbles.
		/// I.e. 0x19AA -> 0x19 if the parameter values are 0x00 - 0x7F
		/// </summary>
		public int IndexIncr { get; set; }

		/// <summary>
		/// Gets or sets the string which is orginally parsed from the
		/// OD file.
		/// </summary>
		public string IndexString { get; set; }
		#endregion

		/// <summary>
		/// Creates a new, uninitialized ObjectRange.
		/// </summary>
		public ObjectRange()
		{
		}

		/// <summary>
		/// Parses the ObjectRange out of a IndexRange.
		/// </summary>
		/// <param name="IndexString">Specifies the way how the object indice increments.</param>
		/// <param name="name">Specifies the name of the object.</param>
		/// <returns>An ObjectRange with the specified properties.</returns>
		public static ObjectRange Parse(string IndexString, string name)
		{
			ObjectRange retVal = new ObjectRange();

			//
			// Set comma seperated name
			//
			if (name.IndexOf("(") > 0)
			{
				// Only text before the first "(" is kept, e.g. "Sync Manager (0x1C00 - 0x1CFF)"
				// gives "Sync Manager". A "(" at position 0 leaves the name untouched.
				retVal.Name = name.Substring(0, name.IndexOf("(")).Trim();
			}
			else
			{
				retVal.Name = name;
			}

			//
			// Try if the range is defined thru binary bits e.g. 0x10nn
			// 
			Match RangeMatch = System.Text.RegularExpressions.Regex.Match(IndexString, @"0x(?<Start>[a-fA-F0-9xXnN]{4}).+0x(?<Stop>[a-fA-F0-9xXnN]{4})");
			retVal.IndexString = IndexString;
			if (RangeMatch.Success)
			{
				try
				{
					retVal.Start = ushort.Parse(RangeMatch.Groups["Start"].Value.Replace("n", "0").Replace("N", "0"), NumberStyles.AllowHexSpecifier);
					retVal.Stop = ushort.Parse(RangeMatch.Groups["Stop"].Value.Replace("n", "0").Replace("N", "0"), NumberStyles.AllowHexSpecifier);
				}
				catch
				{
					OdFileHandler.OnNewMessage(MessageType.Error, "Failed to parse object range '" + IndexString + "'");
					return null;
				}
			}
			else
			{
				//
				// Parse start and ebd address out of 1-Byte indice string
				//
				try
				{
					// Parse start address out of the IndexString, at this point its always as e.g. 0xXX (n4-7) with variable n
					retVal.Start = ushort.Parse(IndexString.Substring(2).Replace("n", "0").Replace("x", "0"), NumberStyles.AllowHexSpecifier);
					retVal.Stop = retVal.Start;

					if (IndexString.Contains('n'))
					{
						// For the stop, "n" and "x" digits become F.
						retVal.Stop = ushort.Parse(IndexString.Substring(2).Replace("n", "F").Replace("x", "F"), NumberStyles.AllowHexSpecifier);
					}
					else
					{
						// Without "n", a trailing "(0xSTART - 0xSTOP)" in the name overrides the
						// stop; only the Stop group is used.
						Match match = Regex.Match(name, @"\(0x(?<Start>[0-9A-Fa-f]{1,4}) - 0x(?<Stop>[0-9A-Fa-f]{1,4})\)$");
						if (match.Success)
						{
							retVal.Stop = int.Parse(match.Groups["Stop"].Value, NumberStyles.AllowHexSpecifier);
						}
						else
						{
							retVal.Stop = ushort.Parse(IndexString.Substring(2).Replace("x", "F"), NumberStyles.AllowHexSpecifier);
						}
					}
				}
				catch
				{
					OdFileHandler.OnNewMessage(MessageType.Error, "Failed to parse object range '" + IndexString + "'");
					return null;
				}
            }

            //
            // Evaluate the default increment for the index range
            //
            retVal.IndexIncr = -1;
            
            if (retVal.IndexIncr < 0)
			{
				if (IndexString.Contains('n'))
				{
					// The count is the digits after the last "n", e.g. "0x10nn" gives 0 and an
					// increment of 1, "0x1n00" gives 2 and an increment of 0x100.
					int numBits = IndexString.Length - (IndexString.LastIndexOf("n") + 1);

					retVal.IndexIncr = 1 << (4 * numBits);
				}
				else
				{
					// For "static" indices, the index increment is 0
					retVal.IndexIncr = 0;
				}
			}

			return retVal;
		}

		#region Overloading
		/// <summary>
		/// Converms the ObjectRange object to its string representation.
		/// </summary>
		/// <returns>The name of the ObjectRange (or a string which says it ain't).</returns>
		public override string ToString()
		{
			// Parse always sets Name, so the fallback to the type name only applies to instances
			// built with the empty constructor.
			if (!string.IsNullOrEmpty(this.Name))
			{
				return this.Name;
			}

			return base.ToString();
		}
		#endregion
	}
}
