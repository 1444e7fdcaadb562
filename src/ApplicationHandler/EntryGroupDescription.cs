/*
 * Describes a range of subindexes as one base EntryInfo plus a first and last subindex. The row
 * constructor parses the subindex cell, for example "1...4" or "0xnn+1...0xnn+4", and builds the
 * base entry from the rest of the row through EntryInfo.Parse. Parse wraps that constructor and
 * returns null when no base entry results. GetEntries expands the range into one entry copy per
 * subindex, and CreateProfileElement writes the whole range as a single XML Entry element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;

namespace ET9300Utilities.ApplicationHandler
{
	/// <summary>
	/// Definition of an entry range.
	/// </summary>
	public class EntryGroupDescription
	{
		#region Members
		/// <summary>
		/// Template that GetEntries copies once per subindex of the range.
		/// </summary>
		private readonly EntryInfo _BaseEntry;

		/// <summary>
		/// Inclusive bounds. The row constructor keeps FirstSi at most 255 and never lets LastSi
		/// fall below FirstSi.
		/// </summary>
		private readonly ushort _FirstSi;
		private readonly ushort _LastSi;
		#endregion
		
		#region Properties
		public ushort FirstSi
		{
			get { return _FirstSi; }
		}
		public ushort LastSi
		{
			get { return _LastSi; }
		}
		
		public EntryInfo BaseEntry
		{
			get { return _BaseEntry; }
		}
		#endregion
		
		#region Methods

		/// <summary>
		/// Returns null when EntryInfo.Parse yields no entry; invalid cells still throw from the
		/// constructor.
		/// </summary>
		public static EntryGroupDescription Parse(ObjectInfo oi, DataRow row)
		{
			EntryGroupDescription egd = new EntryGroupDescription(oi, row);
			
			if(egd._BaseEntry == null)
				return null;
			
			return egd;
		}	
		public EntryGroupDescription(ObjectInfo oi, DataRow row)
		{
			_BaseEntry = new EntryInfo();
			
			if(row == null)
				throw new ArgumentNullException("DataRow shall not be null");
			string SiCell = row[ColumnType.Subindex];
			// The "partial" marker is dropped before the cell is checked for emptiness and for a
			// range separator.
			SiCell = SiCell.Replace("partial", "");
			if(string.IsNullOrEmpty(SiCell))
				throw new ArgumentException("The cell \"subindex\" shall not be empty");
			// A cell without any range separator is rejected, so a lone "3" never forms a group.
			if(!SiCell.Contains("…") && !SiCell.Contains("-") && !SiCell.Contains("...") && !SiCell.Contains(".."))
				throw new ArgumentException("The cell \"Subindex\" shall specify an entry range");
			
			// ModuleInc becomes 1 when the cell is written relative to a module base n. For
			// "0xnn+1...0xnn+4", everything up to the first '+' is cut, leaving "1...0xnn+4", and
			// removing "0xnn+" leaves "1...4". A bare 'n' is instead replaced by '0'.
			ushort ModuleInc = 0;
			
			// parse ‘n+i’/’n’, si is specified by "similar/none" in the subindex column (e.g. Ch. 1, and so on)
			if(SiCell.Contains(@"0xnn+") || SiCell.Contains("n+"))
			{					
				ModuleInc = 1;
				
				SiCell = SiCell.Substring(SiCell.IndexOf("+")+1).Replace("0xnn+", "").Replace("n+", ""); // more general
			}
			else if(SiCell.Contains("n"))
			{
				ModuleInc = 1;
				SiCell = SiCell.Replace("n", "0");
			}
			
			// "..." is listed before ".." so three dots split as one separator. The first part
			// becomes FirstSi and the second, if present, LastSi.
			string[] tmp = SiCell.Split(new string[] {"…","-","...",".."}, StringSplitOptions.RemoveEmptyEntries);
			
			if(!EsiFileHandler.TryGetUint16(tmp[0], out _FirstSi))
				throw new Exception(string.Format("Failed to parse \"{0}\" to UINT16.", tmp[0]));
			
			// The bound exists because FirstSi is later cast to byte for EntryInfo.Parse.
			if(_FirstSi > 255)
				throw new Exception(string.Format("Invalid Subindex value \"{0}\" (shall be less 255).", tmp[0]));
			
			// Without a second part the range has a single subindex: "5-" gives 5 to 5.
			_LastSi = _FirstSi;
			if(tmp.Length > 1)
			{
				if(!EsiFileHandler.TryGetUint16(tmp[1], out _LastSi))
					throw new Exception(string.Format("Object 0x{1:X} : Failed to parse Subindex \"{0}\" to UINT16.", tmp[1], oi.Index));
				
				if(_LastSi < _FirstSi)
					throw new Exception(string.Format("Invalid SubIndex range ({0} to {1}).", _FirstSi, _LastSi));
			}

			// add base entry
			_BaseEntry = EntryInfo.Parse(oi, row, (byte)_FirstSi);
			// ModuleInc is set only when EntryInfo.Parse returned an entry; a null entry makes
			// Parse return null.
			if(_BaseEntry != null)
			{
				// set sub index increment
				_BaseEntry.ModuleInc = ModuleInc;
			}
		}
		
		/// <summary>
		/// Do not use
		/// </summary>
		/// <param name="baseEntry"></param>
		/// <param name="from"></param>
		/// <param name="to"></param>
		public EntryGroupDescription(EntryInfo baseEntry, byte from, byte to)
		{
			// The range is inclusive, so from equal to to covers one subindex. The constructor
			// works on baseEntry.Copy(), not on the caller's object.
			if(to < from)
				throw new ArgumentException(string.Format("'from' shall be greater than 'to', current values 'from' {0} ; 'to' {1} ", from, to));
			
			_FirstSi = from;
			
			if(baseEntry != null)
			{
				// set base entry and sub index to start index
				_BaseEntry = baseEntry.Copy();
				
			}
			else
			{
				throw new ArgumentNullException("baseEntry");
			}
			
			_BaseEntry.Subindex = _FirstSi;
			// A trailing " n" is cut from the name, so "Channel n" becomes "Channel", and the
			// change is noted in Comment.
			if(_BaseEntry.IsNameDefined && _BaseEntry.Name.EndsWith(" n"))
			{
				_BaseEntry.Comment += Environment.NewLine + "Remove ' n' from name";
				_BaseEntry.Name = _BaseEntry.Name.Substring(0, _BaseEntry.Name.Length-2);
			}
			_LastSi = to;
		}
		
		/// <summary>
		/// Returns LastSi - FirstSi + 1 copies; a range of 1 to 4 gives four entries with Subindex
		/// 1, 2, 3 and 4.
		/// </summary>
		public EntryInfo[] GetEntries()
		{
			List<EntryInfo> complist = new List<EntryInfo>();
			int i =1;
			
			for(ushort si = _FirstSi; si <= _LastSi; si++)
			{
				EntryInfo ei = _BaseEntry.Copy();
				ei.Subindex = si;
				
				// A {_SI_...} placeholder turns the name into a format string. "Channel {_SI_}"
				// becomes "Channel {0}" and, for subindex 3, "Channel 3". A format part is kept,
				// so "{_SI_:X2}" gives "03".
				if(ei.IsNameDefined && Regex.IsMatch(_BaseEntry.Name, "{_SI_.*}"))
				{
					ei.Name = string.Format(ei.Name.Replace("{_SI_", "{0"), ei.Subindex);
				}
				i++;
				
				complist.Add(ei);
			}
			
			return complist.ToArray();
		}
		
		/// <summary>
		/// Writes the range as one Entry element whose Subindex attribute holds both bounds in hex;
		/// 1 to 16 becomes "#x1 ... #x10". Child elements are written only for values that are set.
		/// </summary>
		public void CreateProfileElement(XmlWriter xwriter)
		{
			if(xwriter == null)
				throw new ArgumentNullException("xwriter");
			
			xwriter.WriteStartElement("Entry");
			
			xwriter.WriteAttributeString("Subindex", string.Format("#x{0:X} ... #x{1:X}", _FirstSi, _LastSi));
			if (_BaseEntry.IsNameDefined)
			{
				xwriter.WriteElementString("Name", _BaseEntry.Name);
			}
			
			if(_BaseEntry.AlternativeNames != null)
			{
				foreach (var item in _BaseEntry.AlternativeNames)
				{
					xwriter.WriteElementString("AlternativeName", item);
				}
			}
			
			#region datatype
			// The type name is written for a nonzero id. BitLength is written when there is no
			// type id or the type is an array type.
			if(_BaseEntry.DataTypeId != 0)
			{
				xwriter.WriteElementString("DataType", BaseDataTypeHandler.GetCoeName(_BaseEntry.DataTypeId));
			}
			
			if(_BaseEntry.DataTypeId == 0 || BaseDataTypeHandler.IsArrayType(_BaseEntry.DataTypeId))
			{
				xwriter.WriteElementString("BitLength", _BaseEntry.Bitlength.ToString());
			}
			#endregion
			
			#region Flags
			if(_BaseEntry.Flags != EntryFlags.none)
			{
				// Only the low six flag bits are compared. Exactly ronly|wonly prints "rw", ronly
				// alone "ro" and wonly alone "wo". Any other mix lists the per-state codes found
				// in those bits, for example "rP,rO".
				uint accessFlags = Convert.ToUInt32(_BaseEntry.Flags) & 0x3F;
				string accessStr = null;
				if( accessFlags== (uint)(EntryFlags.ronly|EntryFlags.wonly))
				{
					accessStr = "rw";
				}
				else if(accessFlags == (uint)EntryFlags.ronly)
				{
					accessStr = "ro";
				}
				else if(accessFlags == (uint)EntryFlags.wonly)
				{
					accessStr = "wo";
				}
				else
				{
					List<string> spl = new List<string>();
					if((accessFlags & (uint)EntryFlags.rP) > 0)
						spl.Add("rP");
					if((accessFlags & (uint)EntryFlags.rS) > 0)
						spl.Add("rS");
					if((accessFlags & (uint)EntryFlags.rO) > 0)
						spl.Add("rO");
					
					if((accessFlags & (uint)EntryFlags.wP) > 0)
						spl.Add("wP");
					if((accessFlags & (uint)EntryFlags.wS) > 0)
						spl.Add("wS");
					if((accessFlags & (uint)EntryFlags.wO) > 0)
						spl.Add("wO");
					
					accessStr = string.Join(",", spl.ToArray());
				}
				
				#region Access
				xwriter.WriteElementString("Access", accessStr);
				#endregion
				
				#region Pdo Mapping
				// Mapping is written as "r", "t" or "rt", and the element is omitted when neither
				// bit is set.
				accessStr = string.Empty;
				if(_BaseEntry.Flags.HasFlag(EntryFlags.mapRxPDO))
					accessStr = "r";
				
				if(_BaseEntry.Flags.HasFlag(EntryFlags.mapTxPDO))
					accessStr = string.Format("{0}t", accessStr);
				
				if(!string.IsNullOrEmpty(accessStr))
				{
					xwriter.WriteElementString("PdoMapping", accessStr);
				}
				#endregion
				
				if(_BaseEntry.Flags.HasFlag(EntryFlags.backup))
				{
					xwriter.WriteElementString("Backup", "true");
				}

				if(_BaseEntry.Flags.HasFlag(EntryFlags.setting))
				{
					xwriter.WriteElementString("Setting", "true");
				}
			}
			#endregion
			
			#region Test Flags
			if(_BaseEntry.TestFlags != Tests.TestFlags.none)
			{
				
				xwriter.WriteStartElement("TestFlags");
				// One attribute is written per set test flag, named after the enum member. The
				// zero member is skipped because HasFlag of zero is always true.
				foreach (var flagValue in Enum.GetValues(_BaseEntry.TestFlags.GetType()))
				{
					if(Convert.ToUInt64(flagValue) == 0)
						continue;
					if(_BaseEntry.TestFlags.HasFlag((Tests.TestFlags)flagValue))
					{
						xwriter.WriteAttributeString(flagValue.ToString(), "true");
					}
					
				}
				xwriter.WriteEndElement();
				
			}
			#endregion
			
			#region Unit
			if(_BaseEntry.DataTypeId != 0)
			{
				if(!string.IsNullOrEmpty(_BaseEntry.Unit))
				{
					xwriter.WriteElementString("Unit", _BaseEntry.Unit);
				}
			}
			#endregion
			
			#region manadotory/recommend
			// The Category element is written unless Required is nd; each condition attribute
			// appears only when its text is non-empty.
			if(_BaseEntry.Required != EntryRequired.nd)
			{
				xwriter.WriteStartElement("Category");
				xwriter.WriteAttributeString("Value", _BaseEntry.Required.ToString());
				
				if(!string.IsNullOrEmpty(_BaseEntry.MandatoryCondition))
					xwriter.WriteAttributeString("MandatoryCondition", _BaseEntry.MandatoryCondition);
				if(!string.IsNullOrEmpty(_BaseEntry.RecommendCondition))
					xwriter.WriteAttributeString("RecommendCondition", _BaseEntry.RecommendCondition);
				xwriter.WriteEndElement();
			}
			#endregion
			
			#region defaultvalue
			// The stored data string decides whether the element appears, but its text comes from
			// the DefaultValue property; MinValue and MaxValue below follow the same pattern.
			if(!string.IsNullOrEmpty(_BaseEntry.DefaultData))
			{
				xwriter.WriteElementString("DefaultValue", _BaseEntry.DefaultValue?.ToString());
			}
			#endregion
			
			#region MinValue
			if(!string.IsNullOrEmpty(_BaseEntry.MinData))
			{
				xwriter.WriteElementString("MinValue", _BaseEntry.MinValue?.ToString());
			}
			#endregion
			
			#region MaxValue
			if(!string.IsNullOrEmpty(_BaseEntry.MaxData))
			{
				xwriter.WriteElementString("MaxValue", _BaseEntry.MaxValue?.ToString());
			}
			#endregion
			
			xwriter.WriteEndElement();
		}
		#endregion
	}
}
