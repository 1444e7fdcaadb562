/*
 * Reads an .eds text file into an ObjectInfoCollection with one ObjectInfo per hexadecimal index.
 * ParseFile walks every line, reports progress, and acts only on bracketed section headers such as
 * [1018] or [1018sub2]. The first header seen for an index builds the object through
 * CreateNewObject. Each later header for that index must carry a subindex and adds one entry
 * through AddObjectEntry. Both helpers read the key=value lines after their header up to the next
 * bracketed line, fill an EntryInfo, and report conversions, value errors and unknown keys through
 * the base class's message events.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ET9300Utilities.ApplicationHandler
{
	public class EdsFileHandler:OdFileHandler
	{
		#region Methods
		
		/// <summary>
		/// The checks run in the order null, existence, extension, so a missing file gets the
		/// existence error even if its extension is wrong. The extension test ignores case, so
		/// "device.EDS" is accepted.
		/// </summary>
		public override ObjectInfoCollection ParseFile(string file)
		{
			if(file == null)
				throw new ArgumentNullException("'file' shall not be null.");
			
			if(!File.Exists(file))
				throw new ArgumentException("'file' ("+file+") shall reference an existing file.");
			
			if(!string.Equals(Path.GetExtension(file), ".eds", StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("'file'("+file+") shall reference an *.eds file.");

			ObjectInfoCollection oic = new ObjectInfoCollection();
			
			// The whole file is read at once, and the helpers receive the full line array plus the
			// header position, so they can scan forward without moving this loop's index.
			var edsLines = File.ReadAllLines(file);
			
			// The pattern is not anchored, so it matches a header anywhere on a line: four hex
			// digits for the index, then optionally "sub" and one or two hex digits. For
			// "[6000sub1A]" Index is "6000" and Subindex is "1A"; for "[6000]" Subindex is empty.
			Regex indexRegex = new Regex(@"\[(?<Index>[0-9a-fA-F]{4})(?:sub(?<Subindex>[0-9a-fA-F]{1,2}))?\]");
			
			for(int i=0;	 i < edsLines.Length; i++)
			{
				// Progress is raised for every line, header or not, with the current position and
				// the total line count.
				OnParsingProgressChanged(i, edsLines.Length, string.Empty);
				
				if(!indexRegex.IsMatch(edsLines[i]))
					continue;
				
				Match m = indexRegex.Match(edsLines[i]);
				
				// The index is parsed as hex, so "1018" becomes 0x1018 (4120).
				ushort index = ushort.Parse(m.Groups["Index"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
				
				// The first header for an index always creates the object, even when that header
				// carries a subindex; in that case its subindex text is not parsed.
				if(!oic.Contains(index))
				{
					oic.Add(CreateNewObject(index, edsLines, i));

				}
				else
				{
					// got to define an entry or subindex
					if(m.Groups["SubIndex"] == null || string.IsNullOrEmpty(m.Groups["Subindex"].Value))
						throw new Exception("Invalid line "+(i+1).ToString()+" : Object with the index '"+index.ToString()+"' already exists in object dictionary.");
					// 0000sub00XX, XXXXsubXX
					
					ushort subindex = ushort.Parse(m.Groups["Subindex"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
					
					// oic[index] is the object created by an earlier header. AddObjectEntry throws
					// if that subindex is already present.
					AddObjectEntry(oic[index], subindex, edsLines, i);
				}
				
			}
			
			return oic;
		}
		
		/// <summary>
		/// Builds the object for a main section. If the ObjectType value ends in anything other
		/// than 0x7 (for example "ObjectType=0x9"), the implicit entry is dropped and scanning
		/// stops. The object then comes back with no entries, and its entries come later from the
		/// [XXXXsubYY] sections that ParseFile passes to AddObjectEntry.
		/// </summary>
		private ObjectInfo CreateNewObject(ushort index, string[] edsLines, int curline)
		{
			if(edsLines == null)
				throw new ArgumentNullException("'edsLines' shall not be null");
			// curline is the header line itself; scanning starts on the line after it.
			if(curline >= edsLines.Length)
				throw new ArgumentException("'curline' shall reference a valid line with the eds file");
			
			ObjectInfo oi = new ObjectInfo();
			// An object is a VAR until its ObjectType says otherwise, so its keys may come in any
			// order.
			EntryInfo entryInfo = new EntryInfo(oi);
			string tmpDt = null;
			string tmpAccess = null;
			
			oi.Index = index;
			
			// look for the object data
			for(int i=curline+1; i < edsLines.Length; i++)
			{
				// A line that both starts with '[' and ends with ']' ends this section, and
				// ParseFile's loop handles that header itself.
				if(edsLines[i].StartsWith("[") && edsLines[i].EndsWith("]"))	// next index
					break;
				
				if(string.IsNullOrEmpty(edsLines[i])) // empty
					continue;
				
				// The name is the text after the key; Replace removes every occurrence of
				// "ParameterName=", not only the prefix.
				if(edsLines[i].StartsWith("ParameterName="))
				{
					oi.Name = edsLines[i].Replace("ParameterName=", "");
					continue;
				}
				
				// Object Type
				if(edsLines[i].StartsWith("ObjectType="))
				{
					// 7 = VAR -> rest of the data describes the specified variable
					if(!edsLines[i].EndsWith("0x7"))
					{
						// Setting the entry to null makes the final block skip AddEntry, and break
						// leaves the rest of this section's keys unread.
						entryInfo = null;
						break;
					}
					
					
					entryInfo = entryInfo ?? new EntryInfo(oi);
					
					// add data type if defined
					if(tmpDt != null)
					{
						entryInfo.DataTypeId = ushort.Parse(tmpDt, System.Globalization.NumberStyles.AllowHexSpecifier);
						tmpDt = null;
					}
					
					// add access if defined
					if(tmpAccess != null)
					{
						entryInfo.Flags &= ~(EntryFlags.ronly|EntryFlags.wonly);
						try
						{
							Tests.TestFlags testFlags;
							
							entryInfo.Flags |= EntryFlagsHandler.GetAccessFlags(tmpAccess,out testFlags);
							entryInfo.TestFlags = testFlags;
						}
						catch (Exception ex)
						{
							throw new Exception(ex.Message +" (Line"+(i+1).ToString()+")");
						}
						
						tmpAccess = null;
					}
					continue;
				}
				
				// define data type
				if(edsLines[i].StartsWith("DataType="))
				{
					if(entryInfo == null)
					{
						// The held value is parsed as hex when ObjectType comes.
						tmpDt = edsLines[i].Replace("DataType=0x", "");
					}
					else
					{
						// object "Type
						var datatype = edsLines[i].Replace("DataType=", "");
						// Both notations are accepted: "DataType=0x0007" is read as hex 7 and
						// "DataType=7" as decimal 7.
						if(datatype.StartsWith("0x"))
							entryInfo.DataTypeId = ushort.Parse(datatype.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
						else
							entryInfo.DataTypeId = ushort.Parse(datatype);
					}


					continue;
				}
				
				if(edsLines[i].StartsWith("AccessType="))
				{
					// object "Type
					var accessSyntax = edsLines[i].Replace("AccessType=", "");
					
					// GetAccessFlags is given "ro" in place of "const", and "rw" in place of "rww"
					// and "rwr". Each substitution is reported with the object and entry.
					if(accessSyntax == "const")
					{
						OnNewMessage(oi, entryInfo, "Convert access type 'const' to 'ro'.");
						accessSyntax = "ro";
					}
					if(accessSyntax == "rww")
					{
						OnNewMessage(oi, entryInfo, "Convert access type 'rww' to 'rw'.");
						accessSyntax = "rw";
					}
					if(accessSyntax == "rwr")
					{
						OnNewMessage(oi, entryInfo, "Convert access type 'rwr' to 'rw'.");
						accessSyntax = "rw";
					}

					if(entryInfo == null)
					{
						tmpAccess = accessSyntax;
					}
					else
					{
						// Clearing ronly and wonly first means a later AccessType line replaces
						// the earlier read-only and write-only bits instead of adding to them.
						entryInfo.Flags &= ~(EntryFlags.ronly|EntryFlags.wonly);

						// decode settings: 
						// rw (object: 
						//	read all states
						//	write only prop. and op. state
						// wo (object)
						//	write all states
						// ro (attribute)
						//	read all states
						try
						{
							Tests.TestFlags testFlags;
							
							// GetAccessFlags also supplies the optional-access test flags. Its
							// exceptions are rethrown with the 1-based line number appended, which
							// aborts the whole ParseFile call.
							entryInfo.Flags |= EntryFlagsHandler.GetAccessFlags(accessSyntax, out testFlags);
							entryInfo.TestFlags = testFlags;
						}
						catch (Exception ex)
						{
							throw new Exception(ex.Message +" (Line"+(i+1).ToString()+")");
						}
					}
					continue;
				}
				
				if(edsLines[i].StartsWith("PDOMapping="))
				{
					if(entryInfo == null)
					{
						// Reached only when the object has no entry.
						throw new Exception("PDOMapping was set before Object Type was specified (Line "+(i+1).ToString()+")");
					}
					// rpdo and tpdo mapping
					entryInfo.Flags &= ~(EntryFlags.mapRxPDO|EntryFlags.mapTxPDO);
					
					// Any value ending in "1", such as "PDOMapping=1", enables both receive and
					// transmit mapping. "0" leaves both bits cleared.
					if(edsLines[i].EndsWith("1"))
						entryInfo.Flags |= EntryFlags.mapRxPDO|EntryFlags.mapTxPDO;
					continue;
				}
				
				if(edsLines[i].StartsWith("DefaultValue="))
				{
					string value = edsLines[i].Replace("DefaultValue=", "");
					if(!string.IsNullOrEmpty(value))
					{
						// The literal "0" is stored as the text "00" directly, without type
						// conversion.
						if(value == "0")
						{
							entryInfo.DefaultData = "00";
						}
						else
						{
							try
							{
								// Conversion uses the DataTypeId the entry holds when this line is
								// read, so DataType must come before DefaultValue in the section
								// to take effect. A conversion failure becomes an error message
								// and parsing continues.
								entryInfo.DefaultData = BaseDataTypeHandler.GetData(entryInfo.DataTypeId, value);
							}
							catch (Exception ex)
							{
								OnNewMessage(MessageType.Error,oi,entryInfo, ex.Message);
							}
						}
					}
					continue;
				}

				if(edsLines[i].StartsWith("LowLimit="))
				{
					string value = edsLines[i].Replace("LowLimit=", "");
					if(!string.IsNullOrEmpty(value))
					{
						if(value == "0")
						{
							entryInfo.MinData = "00";
						}
						else
						{
							try
							{
								// Same ordering rule and error handling as DefaultValue.
								entryInfo.MinData = BaseDataTypeHandler.GetData(entryInfo.DataTypeId, value);
							}
							catch (Exception ex)
							{
								OnNewMessage(MessageType.Error,oi,entryInfo, ex.Message);
							}
						}
					}
					continue;
				}

				if(edsLines[i].StartsWith("HighLimit="))
				{
					string value = edsLines[i].Replace("HighLimit=", "");
					if(!string.IsNullOrEmpty(value))
					{
						
						if(value == "0")
						{
							entryInfo.MaxData = "00";
						}
						else
						{
							try
							{
								// Same ordering rule and error handling as DefaultValue.
								entryInfo.MaxData = BaseDataTypeHandler.GetData(entryInfo.DataTypeId, value);
							}
							catch (Exception ex)
							{
								OnNewMessage(MessageType.Error,oi,entryInfo, ex.Message);
							}
						}
					}
					continue;
				}
				
				// all other
				OnNewMessage("Not supported Information (line "+(i+1).ToString()+") : '"+edsLines[i]+"'.");
				
			}
			
			// if there were an entry defined add entry
			if(entryInfo != null)
			{
				// The bit length is derived only after all keys are read, so it reflects the final
				// DataTypeId.
				entryInfo.Bitlength = BaseDataTypeHandler.GetBitLength(entryInfo);
				oi.AddEntry(entryInfo);
			}
			
			return oi;
		}
		/// <summary>
		/// Adds one subindex entry to an object that already exists, from a [XXXXsubYY] section.
		/// Unlike CreateNewObject, it ignores ObjectType and applies each key to the entry
		/// immediately. DataType must therefore precede DefaultValue, LowLimit and HighLimit for
		/// their conversion to use it.
		/// </summary>
		private void AddObjectEntry(ObjectInfo oi, ushort subindex, string[] edsLines, int curline)
		{
			if(edsLines == null)
				throw new ArgumentNullException("'edsLines' shall not be null");
			if(curline >= edsLines.Length)
				throw new ArgumentException("'curline' shall reference a valid line with the eds file");
			
			if(oi == null)
				throw new ArgumentNullException("'oi' shall not be null");
			
			EntryInfo entryInfo = new EntryInfo(oi){Subindex=subindex };
			
			// Duplicates are rejected before any key is read, for example a second [1A00sub1]
			// section.
			if(oi.Entries != null && oi.Entries.Contains(subindex))
				throw new Exception("Object 0x"+oi.Index.ToString("X")+" already contains an entry with subindex '" + subindex.ToString() + "'.");
			
			// look for the object data
			for(int i=curline+1; i < edsLines.Length; i++)
			{
				if(edsLines[i].StartsWith("[") && edsLines[i].EndsWith("]"))	// next index
					break;
				
				if(string.IsNullOrEmpty(edsLines[i])) // empty
					continue;
				if(edsLines[i].StartsWith("ParameterName="))
				{
					entryInfo.Name = edsLines[i].Replace("ParameterName=", "");
					continue;
				}
				
				// Object Type
				if(edsLines[i].StartsWith("ObjectType="))
				{
					// 7 – VAR; VAR – Single value; the rest of the data describes the specified variable
					continue;
				}
				
				// define data type
				if(edsLines[i].StartsWith("DataType="))
				{
					// object "Type
					var datatype = edsLines[i].Replace("DataType=", "");
					if(datatype.StartsWith("0x"))
						entryInfo.DataTypeId = ushort.Parse(datatype.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
					else
						entryInfo.DataTypeId = ushort.Parse(datatype);


					continue;
				}
				
				if(edsLines[i].StartsWith("AccessType="))
				{
					// object "Type
					var accessSyntax = edsLines[i].Replace("AccessType=", "");
					
					if(accessSyntax == "const")
					{
						OnNewMessage(oi, entryInfo, "Convert access type 'const' to 'ro'.");
						accessSyntax = "ro";
					}
					if(accessSyntax == "rww")
					{
						OnNewMessage(oi, entryInfo, "Convert access type 'rww' to 'rw'.");
						accessSyntax = "rw";
					}
					if(accessSyntax == "rwr")
					{
						OnNewMessage(oi, entryInfo, "Convert access type 'rwr' to 'rw'.");
						accessSyntax = "rw";
					}

					// Same clear-then-merge as in CreateNewObject: the previous ronly and wonly
					// bits are replaced.
					entryInfo.Flags &= ~(EntryFlags.ronly|EntryFlags.wonly);
					
					// decode settings: 
					// rw (object: 
					//	read all states
					//	write only prop. and op. state
					// wo (object)
					//	write all states
					// ro (attribute)
					//	read all states
					try
					{
						Tests.TestFlags testFlags;
						
						entryInfo.Flags |= EntryFlagsHandler.GetAccessFlags(accessSyntax, out testFlags);
						entryInfo.TestFlags = testFlags;
					}
					catch (Exception ex)
					{
						throw new Exception(ex.Message +" (Line"+(i+1).ToString()+")");
					}
					continue;
				}
				
				if(edsLines[i].StartsWith("PDOMapping="))
				{
					// rpdo and tpdo mapping
					entryInfo.Flags &= ~(EntryFlags.mapRxPDO|EntryFlags.mapTxPDO);
					
					// Same rule as in CreateNewObject: a trailing "1" sets both mapping bits, and
					// anything else leaves them cleared.
					if(edsLines[i].EndsWith("1"))
						entryInfo.Flags |= EntryFlags.mapRxPDO|EntryFlags.mapTxPDO;
					continue;
				}
				
				if(edsLines[i].StartsWith("DefaultValue="))
				{
					string value = edsLines[i].Replace("DefaultValue=", "");
					if(!string.IsNullOrEmpty(value))
					{
						if(value == "0")
						{
							entryInfo.DefaultData = "00";
						}
						else
						{
							try
							{
								// Conversion uses the current DataTypeId. Failures are reported as
								// errors and do not stop the parse.
								entryInfo.DefaultData = BaseDataTypeHandler.GetData(entryInfo.DataTypeId, value);
							}
							catch (Exception ex)
							{
								OnNewMessage(MessageType.Error,oi,entryInfo, ex.Message);
							}
						}
					}
					continue;
				}

				if(edsLines[i].StartsWith("LowLimit="))
				{
					string value = edsLines[i].Replace("LowLimit=", "");
					if(!string.IsNullOrEmpty(value))
					{
						
						if(value == "0")
						{
							entryInfo.MinData = "00";
						}
						else
						{
							try
							{
								entryInfo.MinData = BaseDataTypeHandler.GetData(entryInfo.DataTypeId, value);
							}
							catch (Exception ex)
							{
								OnNewMessage(MessageType.Error, oi, entryInfo, ex.Message);
							}
						}
					}
					continue;
				}

				if(edsLines[i].StartsWith("HighLimit="))
				{
					string value = edsLines[i].Replace("HighLimit=", "");
					if(!string.IsNullOrEmpty(value))
					{
						
						if(value == "0")
						{
							entryInfo.MaxData = "00";
						}
						else
						{
							try
							{
								entryInfo.MaxData = BaseDataTypeHandler.GetData(entryInfo.DataTypeId, value);
							}
							catch (Exception ex)
							{
								OnNewMessage(MessageType.Error,oi,entryInfo, ex.Message);
							}
						}
					}
					continue;
				}
				
				// all other
				OnNewMessage("Not supported Information (line "+(i+1).ToString()+") : '"+edsLines[i]+"'.");
				
			}
			
			// The entry is added even when its section has no keys; its bit length comes from
			// whatever DataTypeId it holds.
			entryInfo.Bitlength = BaseDataTypeHandler.GetBitLength(entryInfo);
			oi.AddEntry(entryInfo);
		}
		#endregion
	}
}
