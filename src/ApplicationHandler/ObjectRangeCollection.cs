namespace ET9300Utilities.ApplicationHandler
{
	using System;
	using System.Collections.ObjectModel;

	/// <summary>
	/// This collections keeps track of all ObjectRanges in one object dictionary.
	/// An ObjectRange is a specific section of the OD. Something like e.g. 0x1C00 - 0x1CFF.
	/// </summary>
	public class ObjectRangeCollection : Collection<ObjectRange>
	{
		/// <summary>
		/// Creates a new, uninitialized instance of the object ObjectRangeCollection.
		/// </summary>
		public ObjectRangeCollection()
		{
		}

		/// <summary>
		/// Creates a new, initialized instance of the object ObjectRangeCollection.
		/// </summary>
		/// <param name="profileRange">Specifies the profile range, which contains all object headline definitions.</param>
		/// <param name="DumpErrorOnMultipleHeadlineDefinition">Specifies if a message shall be generated if object headlines are defined multiple times.
		/// These headlines are ignored.</param>
		public ObjectRangeCollection(ProfileRange profileRange, bool DumpErrorOnMultipleHeadlineDefinition)
		{
			if (profileRange == null)
			{
				throw new ArgumentNullException("profileRange shall not be null");
			}

			if (profileRange.Table == null)
			{
				throw new ArgumentNullException("No data table is assigned to the profile");
			}

			ObjectRange range = null;
			// Rows are scanned top to bottom, so when two headlines have the same bounds the first
			// one wins.
			for (int i = 0; i < profileRange.Table.RowCount; i++)
			{
				string strStartIdx = string.Empty;
				string strName = string.Empty;

				if (IsObjectRangeHeadline(profileRange.Table[i]))
				{
					// The leading "//" is removed, leaving e.g. "0x10nn" for ObjectRange.Parse.
					strStartIdx = GetObjectRangeStartString(profileRange.Table[i]).Trim();
					strName = GetObjectRangeName(profileRange.Table[i]).Trim();
				}

				// A headline with no name, or one whose parse failed (null range), adds nothing.
				if (!string.IsNullOrEmpty(strStartIdx) && !string.IsNullOrEmpty(strName))
				{
					range = ObjectRange.Parse(strStartIdx, strName);

					if (range != null)
					{
						// evaluate index increment for PDO objects
						if (range.Start >= 0x1400 && range.Start <= 0x1BFF)
						{
							if (profileRange.PdoIndexIncrement >= 0)
							{
								range.IndexIncr = profileRange.PdoIndexIncrement;
							}
						}
						else if (range.Start >= 0x2000 && range.Start <= 0xBFFF)
						{
							if (profileRange.IndexIncrement >= 0)
							{
								range.IndexIncr = profileRange.IndexIncrement;
							}
						}

						bool found = false;
						for (int j = 0; j < Count; j++)
						{
							// A duplicate is judged by Start and Stop only; a different name with
							// the same bounds still counts as a duplicate.
							if (this[j].Start == range.Start && this[j].Stop == range.Stop)
							{
								found = true;
								break;
							}
						}

						if (found)
						{
							if (DumpErrorOnMultipleHeadlineDefinition)
							{
								OdFileHandler.OnNewMessage(MessageType.Error, "Object Range 0x" + range.Start.ToString("X") + " - 0x" + range.Stop.ToString("X") + " defined multiple times in the table (new range will be skipped).");
							}
						}
						else
						{
							Add(range);
						}
					}
				}
			}
		}

		/// <summary>
		/// Determines whether the profile row is a proper ObjectRangeHeadline or not.
		/// The headline shall start with "//0x", the next column shall be empty and there shall be the name.
		/// However it is also possible that the headline consists of another profile information. But then the next three fields shall be empty
		/// to indicate thta this row is not a proper object range headline.
		/// </summary>
		/// <param name="row">Specifies the DataRow which shall be analyzed.</param>
		/// <returns>True, if the specified row is a proper object rage headline, otherwise false.</returns>
		private bool IsObjectRangeHeadline(DataRow row)
		{
			int idx = 0;

			if (row == null || row.Length == 0)
			{
				return false;
			}

			//
			// normally an OD range is defined in two columns, if it is defined in only one the first cell shall not be empty.
			//
			if (!row[idx].StartsWith("//0x"))
			{
				idx++;

				//
				// If we have only one field so the structure condition is not the one of an object range definition.
				//
				if (row.Length - 1 < idx)
				{
					return false;
				}

				if (!row[idx].StartsWith("//0x"))
				{
					return false;
				}
			}

			idx++;

			//
			// If we have only one field so the structure condition is not the one of an object range definition.
			//
			if (row.Length - 1 < idx)
			{
				return false;
			}

			//
			// If the next columns are empty, so it is no structure condition definition but it might be still an object range definition.
			// If these fields are not empty, the following line is a structure condition definition and not an object range definition.
			//
			if (string.IsNullOrEmpty(row[idx]))
			{
				idx++;

				//
				// If we have only two fields and the third is invalid so the structure condition is not the one of an object range definition.
				//
				if (row.Length - 1 < idx)
				{
					return false;
				}

				if (string.IsNullOrEmpty(row[idx]))
				{
					idx++;

					//
					// If we have only two fields and the third is invalid so the structure condition is not the one of an object range definition.
					//
					if (row.Length - 1 < idx)
					{
						return false;
					}

					//
					// When the last field is no empty, it might be an entryheadline, which is not indexed with a 0x.
					//
					if (string.IsNullOrEmpty(row[idx]))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Gets the start index string of the ObjectRangeHeadline which has to be checked for object ranges e.g. 0x10nn.
		/// </summary>
		/// <param name="row">Specifies the row which contains the headline information.</param>
		/// <returns>The range string find in the specifies datarow, empty string in erroneous cases (also if no range is defined).</returns>
		private string GetObjectRangeStartString(DataRow row)
		{
			if (row != null)
			{
				for (int i = 0; i < row.Length; i++)
				{
					// The first cell carrying the marker wins; later marker cells in the same row
					// are ignored.
					if (row[i].StartsWith("//0x"))
					{
						return row[i].Substring(2);
					}
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Gets the name of the ObjectRangeHeadline.
		/// </summary>
		/// <param name="row">Specifies the row which contains the headline information.</param>
		/// <returns>The rang name find in the specifies datarow, empty string in erroneous cases (also if no range is defined).</returns>
		private string GetObjectRangeName(DataRow row)
		{
			if (row != null)
			{
				for (int i = 0; i < row.Length; i++)
				{
					// The name is the first non-empty cell without the marker, which may come
					// before the marker cell.
					if (!row[i].StartsWith("//0x") && !string.IsNullOrEmpty(row[i]))
					{
						return row[i];
					}
				}
			}

			return string.Empty;
		}
	}
}
