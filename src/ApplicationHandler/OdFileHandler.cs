namespace ET9300Utilities.ApplicationHandler
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using ET9300Utilities.ApplicationHandler.Properties;

	/// <summary>
	/// Provides a base class to convert OD files (.ods/.xlsx) to ET93ODBIN.
	/// </summary>
	public abstract class OdFileHandler
	{
		private string _OdFile;

		/// <summary>
		/// Abstract method which must exist in all OdFileHandler inherited objects.
		/// Parses a certain OD file to an object dictionary.
		/// </summary>
		/// <param name="odFile">Specifies the file path of the Object Dictionary to handle.</param>
		/// <returns>An ObjectDictionary.</returns>
		public abstract ObjectInfoCollection ParseFile(string odFile);

		/// <summary>
		/// Gets or sets the OD file which was parsed.
		/// </summary>
		public string OdFile
		{
			get { return _OdFile; }
			set
			{
				if (_OdFile != value)
				{
					_OdFile = value;
					OnPropertyChanged("OdFile");
				}
			}
		}

		#region Events
		/// <summary>
		/// Is triggered while parsing, when a new message was generated.
		/// </summary>
		public static event NewParsingMessageHandler NewMessageEvent;

		/// <summary>
		/// Is triggered while parsing to announce the current progress.
		/// </summary>
		public static event ParsingProgressHandler ParsingProgressChanged;

		/// <summary>
		/// Used to announce changed properties.
		/// </summary>
		public event PropertyChangedHandler PropertyChanged;
		#endregion

		/// <summary>
		/// Announces a property change.
		/// </summary>
		/// <param name="propName">Specifes the property which changed.</param>
		private void OnPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(propName);
			}
		}

		#region Helper methods for logging
		/// <summary>
		/// Exports a new message before parsing.
		/// </summary>
		/// <param name="oi">Specifies the object info if applicable.</param>
		/// <param name="ei">Specifies the entry info if applicable.</param>
		/// <param name="text">Specifies the message text.</param>
		public static void OnNewMessage(ObjectInfo oi, EntryInfo ei, string text)
		{
			OnNewMessage(MessageType.Info, oi, ei, text);
		}

		/// <summary>
		///  Exports a new message before parsing.
		/// </summary>
		/// <param name="type">Announces the message type.</param>
		/// <param name="oi">Specifies the object info if applicable.</param>
		/// <param name="ei">Specifies the entry info if applicable.</param>
		/// <param name="text">Specifies the message text.</param>
		public static void OnNewMessage(MessageType type, ObjectInfo oi, EntryInfo ei, string text)
		{
			string prefix = string.Empty;
			if (oi != null)
			{
				prefix = "Object 0x" + oi.Index.ToString("X");
			}

			if (ei != null)
			{
				if (string.IsNullOrEmpty(prefix))
				{
					prefix = "Entry " + ei.Subindex.ToString();
				}
				else
				{
					prefix = prefix + "." + ei.Subindex.ToString();
				}
			}

			if (!string.IsNullOrEmpty(prefix))
			{
				prefix += " | ";
			}

			OnNewMessage(type, prefix + text);
		}

		/// <summary>
		/// Exports a new message before parsing.
		/// </summary>
		/// <param name="type">Announces the message type.</param>
		/// <param name="format">Specifies the message.</param>
		/// <param name="args">Specifies the format parameters.</param>
		public static void OnNewMessage(MessageType type, string format, params object[] args)
		{
			if (NewMessageEvent != null)
			{
				// The text is run through string.Format, so braces in a message passed as format
				// must be escaped.
				NewMessageEvent(type, string.Format(format, args));
			}
		}

		/// <summary>
		/// Exports a new message before parsing.
		/// </summary>
		/// <param name="type">Announces the message type.</param>
		/// <param name="text">Specifies the message.</param>
		public static void OnNewMessage(MessageType type, string text)
		{
			if (NewMessageEvent != null)
			{
				NewMessageEvent(type, text);
			}
		}

		/// <summary>
		/// Exports a information message before parsing.
		/// </summary>
		/// <param name="text">Specifies the message.</param>
		public static void OnNewMessage(string text)
		{
			OnNewMessage(MessageType.Info, text);
		}

		/// <summary>
		/// Exports an Exception message.
		/// </summary>
		/// <param name="ex">Specifies the Exception message.</param>
		public static void OnNewMessage(Exception ex)
		{
			// generate new message for nested exception
			if (ex.InnerException != null)
			{
				OnNewMessage(ex.InnerException);
			}

			// generate new message for current exception
			OnNewMessage(MessageType.Error, ex.Message);
		}

		/// <summary>
		/// Announces a parsing progress change.
		/// </summary>
		/// <param name="cur">Current progress value.</param>
		/// <param name="max">The maximum progress value.</param>
		/// <param name="text">The additional progress status information.</param>
		protected static void OnParsingProgressChanged(int cur, int max, string text)
		{
			if (ParsingProgressChanged != null)
			{
				ParsingProgressChanged(cur, max, text);
			}
		}
		#endregion

		/// <summary>
		/// Gets the referenced object dictionary.
		/// </summary>
		/// <param name="ParentProfile">The present parent profile.</param>
		/// <param name="file">The parent file name.</param>
		/// <returns>The referenced object dictionary.</returns>
		public static ObjectInfoCollection GetReferencedObjectDictionary(ProfileRange ParentProfile, string file)
		{
			return GetReferencedObjectDictionary(ParentProfile, file, null);
		}

		/// <summary>
		/// Gets the referenced object dictionary.
		/// </summary>
		/// <param name="ParentProfile">The present parent profile.</param>
		/// <param name="file">The parent file name.</param>
		/// <param name="referenceStack">Specifies the number of already handled OD referneces.</param>
		/// <returns>The referenced object dictionary.</returns>
		private static ObjectInfoCollection GetReferencedObjectDictionary(ProfileRange ParentProfile, string file, List<string> referenceStack)
		{
			if (ParentProfile == null)
			{
				throw new ArgumentNullException("'ParentProfile' shall not be null");
			}

			// A profile without a reference yields an empty dictionary, not null, so callers can
			// always merge the result.
			if (string.IsNullOrEmpty(ParentProfile.ReferenceOD))
			{
				return new ObjectInfoCollection();
			}

			// The stack grows by one entry per nesting level, so this allows a chain of at most
			// four references before failing.
			if (referenceStack != null && referenceStack.Count > 3)
			{
				// It's not likely that one interface is referencing another one which is referencing even more ODs (max 3).
				// In such case we may have a dependency circle or a programming error
				throw new Exception("Too much object dictionaries are referenced (max. 3).");
			}

			// used if reference refers to another file
			string referenceOD = ParentProfile.ReferenceOD;
			string referenceFile = string.Empty;

			OnNewMessage(string.Format("Include '{0}'.", ParentProfile.ReferenceOD));

			// search for 'filename'
			if (ParentProfile.ReferenceOD.ToUpper().Contains("(FILE:"))
			{
				// get reference od filename
				referenceFile = ParentProfile.ReferenceOD.Substring(ParentProfile.ReferenceOD.ToUpper().IndexOf("(FILE:") + 6).Replace(")", string.Empty).Trim();
				referenceOD = ParentProfile.ReferenceOD.Substring(0, ParentProfile.ReferenceOD.ToUpper().IndexOf("(FILE:")).Trim();

				// detect if is absolute path or subdirectory of present file
				if (!Path.IsPathRooted(referenceFile))
				{
					// combine and convert to absolute path
					referenceFile = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), referenceFile));
				}
			}
			else
			{
				// use own file
				referenceFile = file;
			}

			// get reference device profile number, module profile, module profile subprofile ( "3000.21" )
			string[] device_module_subprofile = referenceOD.Split('.');

			ushort DeviceProfileRef = 0;
			ushort ModuleProfileRef = 0;
			ushort ModuleSubProfileRef = 0;

			// parse number
			if (device_module_subprofile.Length == 0)
			{
				throw new Exception(string.Format("{0} invalid Reference OD Syntax '{1}' (expect \"[DeviceProfile].[ModuleProfile].[ModuleSubProfile]\"", ParentProfile.ProfileIdString, ParentProfile.ReferenceOD));
			}

			// always needed
			if (!ushort.TryParse(device_module_subprofile[0], out DeviceProfileRef))
			{
				throw new Exception(string.Format("{0} invalid Reference OD, failed to convert DeviceProfile to UINT16 ('{1}')", ParentProfile.ProfileIdString, device_module_subprofile[0]));
			}

			// maybe needed
			if (device_module_subprofile.Length > 1 && !ushort.TryParse(device_module_subprofile[1], out ModuleProfileRef))
			{
				throw new Exception(string.Format("{0} invalid Reference OD, failed to convert ModuleProfile to UINT16 ('{1}')", ParentProfile.ProfileIdString, device_module_subprofile[1]));
			}

			// maybe needed
			if (device_module_subprofile.Length > 2 && !ushort.TryParse(device_module_subprofile[2], out ModuleSubProfileRef))
			{
				throw new Exception(string.Format("{0} invalid Reference OD, failed to convert ModuleSubProfile to UINT16 ('{1}')", ParentProfile.ProfileIdString, device_module_subprofile[2]));
			}

			// check for direct reference
			if (ParentProfile.DeviceProfile == DeviceProfileRef && ParentProfile.ModuleProfile == ModuleProfileRef && ParentProfile.ModuleSubProfile == ModuleSubProfileRef)
			{
				// not allowed, may result in stack overflow
				throw new Exception(string.Format("{0} invalid Reference OD, the profile reference itself.", ParentProfile.ProfileIdString));
			}

			// get refrenced od on sub level
			return GetReferencedObjectDictionary(referenceFile, DeviceProfileRef, ModuleProfileRef, ModuleSubProfileRef, referenceStack);
		}

		/// <summary>
		/// This method is recalled if objects or other ProfileRanges are referenced to another OD profile range.
		/// </summary>
		/// <param name="file">Specifies the OD file in which the wished profile range is defined.</param>
		/// <param name="DeviceProfile">The device profile number to return.</param>
		/// <param name="ModuleProfile">The module profile number to return.</param>
		/// <param name="ModuleSubProfile">The module profile subnumber to return.</param>
		/// <param name="IncludeStack">Specifies the number of already handled OD references.</param>
		/// <returns>The ObjectDictionary which is selected, or null if it's not defined in the specified file and all included ODs (psec->Inherit).</returns>
		private static ObjectInfoCollection GetReferencedObjectDictionary(string file, ushort DeviceProfile, ushort ModuleProfile, ushort ModuleSubProfile, List<string> IncludeStack)
		{
			ObjectInfoCollection retVal = null;
			// The whole file is parsed again for every reference level.
			ProfileRangeCollection profileRanges = ProfileRangeCollection.Parse(file);

			if (IncludeStack == null)
			{
				IncludeStack = new List<string>();
			}

			GenericApplicationLogger glogger = new GenericApplicationLogger();

			foreach (ProfileRange range in profileRanges)
			{
				// Only the first matching profile range is used.
				if (range.DeviceProfile == DeviceProfile && range.ModuleProfile == ModuleProfile && range.ModuleSubProfile == ModuleSubProfile)
				{
					//
					// Found the desired range.
					//
					retVal = new ObjectInfoCollection(range);

					//
					// No include -> exit loop
					//
					if (string.IsNullOrEmpty(range.ReferenceOD))
					{
						break;
					}

					// 
					// Handle include recursively 
					//
					IncludeStack.Add(range.ReferenceOD);

					//
					// merge referenced OD and clone objects
					//
					retVal.InheritObjects(GetReferencedObjectDictionary(range, file, IncludeStack), glogger);

					//
					// Exit the parent loop
					//
					break;
				}
			}

			// Null means no range in the file matched the requested profile numbers.
			return retVal;
		}

		/// <summary>
		/// Stores the ODS Wizard file as a file in the harddist and opens it.
		/// </summary>
		/// <param name="filePath">Specifies where the Table file of the compare object dictionary shall be created.</param>
		/// <param name="extension">Specifes which file type usage.</param>
		/// <returns>The process of the opened file.</returns>
		public static Process CreateAndOpenApplicationTableFile(string filePath, string extension)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				throw new ArgumentNullException("'filePath' shall not be null or empty.");
			}

			try
			{
				// make sure the directory exists
				if (!Directory.Exists(Path.GetDirectoryName(filePath)))
				{
					throw new DirectoryNotFoundException("The directory '" + Path.GetDirectoryName(filePath) + "' not found.");
				}

				// add extension if it was not defined
				if (string.IsNullOrEmpty(Path.GetExtension(filePath)))
				{
					filePath += extension;
				}

				// create the new file if it does not exist yet
				if (!File.Exists(filePath))
				{
					switch (extension.ToLower())
					{
						case ".xlsx":
							File.WriteAllBytes(filePath, Resource.MyApplication_xlsx_SscWizard);
							break;

						case ".csv":
							File.WriteAllText(filePath, Resource.MyApplication_csv_SscWizard);
							break;

						default:
							throw new FormatException(string.Format("The file format '{0}' is not supported.", extension));
					}
				}
			}
			catch
			{
				throw new Exception("Failed to create the temporary table file '" + filePath + "'.");
			}

			try
			{
				// open the file with the according program
				return Process.Start(filePath);
			}
			catch
			{
				throw new Exception("Failed to open the table file.");
			}
		}
	}
}
