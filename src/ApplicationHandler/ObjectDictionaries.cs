namespace ET9300Utilities.ApplicationHandler
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Presents a collection of ObjectDictionaries, which can easily browsed via module ID.
    /// </summary>
    public class ObjectDictionaries : KeyedCollection<uint?, ObjectInfoCollection>
    {
		// We've to override our GetKeyForItem function to use properies defined in
		// our inherited class.
		protected override uint? GetKeyForItem(ObjectInfoCollection item)
		{
			return item.ModuleIdent;
		}

		/// <summary>
		/// Parse all specified files and add the extracted ObjcetDictionaries to the ObjectDictionaries.
		/// </summary>
		/// <param name="files">The file paths to parse.</param>
		/// <returns>The newly created ObjectDictionaries.</returns>
		public static ObjectDictionaries Parse(string[] files)
		{
			// Each file is fully processed in order, so an exception on a later file discards
			// every dictionary gathered from earlier ones.
			ObjectDictionaries retVal = new ObjectDictionaries();

			foreach (string file in files)
			{
				if (!File.Exists(file))
				{
					throw new FileNotFoundException(string.Format("The file '{0}' does not exist.", file));
				}

				// The extension check ignores case, so ".XLSX" takes the spreadsheet path.
				if (Path.GetExtension(file).ToLower() == ".xlsx")
				{
					Exception NotifyEx = null;
					bool hasOneOD = false;

					XlsxParser oExcelParser = new XlsxParser(file);

					for (int j = 0; j < oExcelParser.Tables.Count; j++)
					{
						ObjectInfoCollection oInfoCollection = null;

						try
						{
							// A table without a profile throws ProfileNotFoundException; it is
							// remembered and skipped so other tables in the same workbook can
							// still succeed.
							oInfoCollection = oExcelParser.GetObjectDictionary(j);
							if (!oInfoCollection.ModuleIdent.HasValue)
							{
								// Without a module ID the key is null, so only one such dictionary
								// fits the collection; the file name becomes its name.
								oInfoCollection.Name = Path.GetFileNameWithoutExtension(file);
							}
						}
						catch (ProfileNotFoundException ex)
						{
							NotifyEx = ex;
							continue;
						}

						// A second table with the same module ID, or a second one with no ID, is
						// a hard error rather than a silent skip.
						if (!retVal.Any(x => x.ModuleIdent == oInfoCollection.ModuleIdent))
						{
							retVal.Add(oInfoCollection);
							hasOneOD = true;
						}
						else
						{
							uint? key = retVal.GetKeyForItem(oInfoCollection);
							if (key != null)
								throw new Exception(string.Format("The ObjectDictionary with the ID '0x{0:X}' is already defined", key));
							else
								throw new Exception(string.Format("A ObjectDictionary (without a module ID is already defined)"));
						}
					}

					// The file only fails as a whole when none of its tables yielded a dictionary;
					// then the last remembered profile error is rethrown in preference to a
					// generic one.
					if (!hasOneOD)
					{
						if (NotifyEx != null)
							throw NotifyEx;
						else
							throw new ProfileNotFoundException(string.Format("The file '{0}' does not contains a object dictionary definition", file));
					}
				}
                else if (Path.GetExtension(file).ToLower() == ".xml")
                {
                    // Duplicate keys from description files are not checked here; Add throws
                    // ArgumentException for them.
                    foreach (ObjectInfoCollection oi_coll in EsiFileHandler.ParseFile(file, 0x01, true))
                    {
                        // a device without a name is named after its file, as a table is
                        if (!oi_coll.ModuleIdent.HasValue && string.IsNullOrEmpty(oi_coll.Name))
                            oi_coll.Name = Path.GetFileNameWithoutExtension(file);
                        retVal.Add(oi_coll);
                    }
                }
                else
				{
					retVal.Add(ObjectInfoCollection.Parse(file));
				}
			}

			return retVal;
		}

		/// <summary>
		/// Parse the specified file and add the extracted ObjcetDictionaries to the ObjectDictionaries.
		/// </summary>
		/// <param name="file">Specifes the file path to parse.</param>
		/// <returns>The newly created ObjectDictionaries.</returns>
		public static ObjectDictionaries Parse(string file)
		{
			return Parse(new string[] { file });
		}

		/// <summary>
		/// Create a copy of the ObjectDictionaries.
		/// </summary>
		/// <returns>A CLONE</returns>
		public ObjectDictionaries Copy()
		{
			ObjectDictionaries retVal = new ObjectDictionaries();
			foreach (ObjectInfoCollection oi in this)
			{
				retVal.Add(oi.Copy());
			}

			return retVal;
		}

		#region Overrides
		/// <summary>
		/// Determines whether two ObjectDictionaries are identical.
		/// </summary>
		/// <param name="obj">Specifies the ObjectDictionaries to compare with.</param>
		/// <returns>
		/// TRUE, if they are identical, otherwise FALSE.
		/// </returns>
		public override bool Equals(object obj)
		{
			//
			// check for correct type
			//
			ObjectDictionaries compareItem = obj as ObjectDictionaries;
			if (compareItem != null)
			{
				if (this.Count != compareItem.Count)
				{
					return false;
				}

				for (int i = 0; i < Count; i++)
				{
					// Comparison is positional, so two collections with the same dictionaries in a
					// different insertion order are not equal.
					if (!this[i].Equals(compareItem[i]))
					{
						return false;
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns a hash value for the ObjectDictionaries, based on a certain set of data.
		/// </summary>
		/// <returns>A Hash Value which is the same for all identical objects.</returns>
		public override int GetHashCode()
		{
			// The hash is the reference hash of the inner list, so equal collections generally
			// hash differently; do not use these as dictionary keys expecting value equality.
			return this.Items.GetHashCode();
		}
		#endregion
	}
}
