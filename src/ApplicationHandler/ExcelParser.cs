/*
 * Reads object dictionary tables from Excel workbooks through COM automation. It either runs its
 * own hidden Excel instance or borrows a running one passed to the constructor. Open loads a
 * workbook and fills Worksheets with the sheet names, and ParseFile then picks SelectedWorksheet
 * and turns that sheet's cell data into an ObjectInfoCollection through the RawTableParser base.
 * Profile include directives are resolved recursively, across the worksheets of this workbook and,
 * when a FILE part is given, across other workbooks opened by nested parsers. Close and Dispose
 * release the COM workbook and application, but an attached application is not quit or released
 * here.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Office.Interop.Excel;
using System.Diagnostics;

namespace ET9300Utilities.ApplicationHandler
{
    /// <summary>
    /// Defines an object handling excel sheets to parse an object dictionary.
    /// It will allow importing excel files using a template only
    /// </summary>
    [Obsolete("Use Xlsx Parser instead")]
    public partial class ExcelParser : RawTableParser, IDisposable
    {
        #region Member Functions and Fields



        /// <summary>
        /// Private member handling the excel sheet
        /// </summary>
        private Workbook _Workbook;
        /// <summary>
        /// Private Member handling the Excel Application handle
        /// </summary>
        private Application _ExcelObj;
        /// <summary>
        /// Makes Dispose do its cleanup once; every later call, including the one from the
        /// finalizer, does nothing.
        /// </summary>
        private bool _bDisposed = false;
        /// <summary>
        /// True only when the constructor taking an Application was used. Open then takes that
        /// instance's active workbook instead of a path, and Dispose leaves the workbook and the
        /// Excel process alone.
        /// </summary>
        private readonly bool _bAttached;

        /// <summary>
        /// Holds the indexes of available worksheets
        /// </summary>
        public string[] Worksheets { get; private set; }

        /// <summary>
        /// Holds the index of the worksheet to parse.
        /// </summary>
        public int SelectedWorksheet { get; set; } = -1;

        /// <summary>
        /// Contains the workseeh wsRange data (row, col).
        /// </summary>
        private object[,] _wsRangeData = null;

        /// <summary>
        /// The ProgID lookup returns null when no Excel automation server is registered, so this
        /// needs no Excel process to be started.
        /// </summary>
        public static bool IsExcelInstalled
        {
            get
            {
                return Type.GetTypeFromProgID("Excel.Application") != null;
            }
        }
        #endregion Member Functions and Fields

        #region Constructor, destructor

        /// <summary>
        /// Borrows the caller's Excel instance without checking IsExcelInstalled; call Open
        /// afterwards to pick up its active workbook, whatever path is passed.
        /// </summary>
        public ExcelParser(Application excel)
        {
            _bAttached = true;
            _ExcelObj = excel; 
        }

        /// <summary>
        /// Initialize a new excel Reader instance.
        /// </summary>
        public ExcelParser()
        {
            if (!IsExcelInstalled)
                throw new Exception("Excel shall be installed (at least version 2010).");

            // Starts a new automation instance from the class ID and hides it, so parsing opens no
            // visible Excel window.
            Type type = System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"));
            _ExcelObj = (Application)Activator.CreateInstance(type);
            _ExcelObj.Visible = false;            
        }
        
        /// <summary>
        /// Initializes a new excel Reader instance, 
        /// </summary>
        /// <param name="excelfile"></param>
        public ExcelParser(string excelfile)
        {
            if(!IsExcelInstalled)
                throw new Exception("Excel shall be installed (at least version 2010).");

            Type type = System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"));
            _ExcelObj = (Application)Activator.CreateInstance(type);
            _ExcelObj.Visible = false;
            // Open catches its own failures and only reports them through OnNewMessage, so this
            // constructor can finish with no workbook loaded.
            Open(excelfile);
        }

        /// <summary>
        /// Destructor for the excelObj 
        /// </summary>
        ~ExcelParser()
        {
            // Runs the same cleanup as an explicit Dispose call.
            Dispose();
        }


        /// <summary>
        /// Forwards to the parameterless Dispose whatever the flag says.
        /// </summary>
        protected virtual void Dispose(bool flag)
        {
            Dispose();
        }

        /// <summary>
        /// Disposes the excel application.
        /// </summary>
        public void Dispose()
        {
            if (!_bDisposed)
            {
                // An attached instance belongs to the caller, so only an owned one is closed, quit
                // and released.
                if (!_bAttached)
                {
                    Close();
                    // Any failure from Quit is swallowed so that the COM release in finally still
                    // runs.
                    try
                    {
                        if (_ExcelObj != null)
                        {
                            _ExcelObj.Quit();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        if (_ExcelObj != null)
                            Marshal.ReleaseComObject(_ExcelObj);
                        _Workbook = null;

                    }
                    // Cleared so that later code finds no released COM object through this field.
                    _ExcelObj = null;
                }
           
                _bDisposed = true;
            }
        }

        #endregion Constructor, destructor

        /// <summary>
        /// Opens the given excel file, or the active workbook of an attached Excel instance.
        /// </summary>
        /// <param name="excelfile"></param>
        /// <returns></returns>
        public bool Open(string excelfile)
        {
            try
            {
                // Attached mode ignores excelfile and takes the workbook that is active in the
                // borrowed instance, along with its full path.
                if (_bAttached)
                {
                    _Workbook =_ExcelObj.ActiveWorkbook;
                    OdFile = _Workbook.FullName;
                }
                else
                {
                    if (string.IsNullOrEmpty(excelfile))
                        throw new ArgumentNullException("'excelfile' shall not be null.");
                    if (!File.Exists(excelfile))
                        throw new ArgumentNullException("'" + excelfile + "' shall exists.");
                    this.OdFile = excelfile;
                    // Any workbook still open from an earlier call is closed and released before
                    // the new one replaces it.
                    if (_Workbook != null)
                        Close();
                    OnNewMessage(MessageType.Info, String.Format("Excel parser | open '{0}'", excelfile));
                    // The third argument, true, opens the workbook read-only, so parsing cannot
                    // change the file.
                    _Workbook = _ExcelObj.Workbooks.Open(OdFile, 0, true, 5, "", "", true, XlPlatform.xlWindows, "\t", true, false, 0, true, Type.Missing, Type.Missing);
                }
                // Sheet names are collected in workbook order, so an index into Worksheets matches
                // the index that SelectedWorksheet and GetWorksheet use.
                List<string> worksheettemp = new List<string>();


                if (_Workbook != null)
                {
                    foreach (Worksheet wsheet in _Workbook.Worksheets)
                    {
                        worksheettemp.Add(wsheet.Name);
                    }
                }
                Worksheets = worksheettemp.ToArray();
            }
            catch(Exception ex)
            {
                // Every failure, including the argument checks above, ends here, so callers only
                // see false and a logged message.
                OnNewMessage(MessageType.Error, string.Format("Failed to get handle on Workbook {0}", ex.Message));
                return false;
            }
            return true;
        }

        public void Close()
        {
            try
            {
                // Closes without saving, then resets SelectedWorksheet so that the next ParseFile
                // starts at the first sheet of whatever is opened next.
                if(_Workbook != null)
                    _Workbook.Close(false, Type.Missing, Type.Missing);
                SelectedWorksheet = -1;
            }
            catch (Exception)
            { }
            finally
            {
                // The COM reference is released and cleared even when closing threw.
                if (_Workbook != null)
                    Marshal.ReleaseComObject(_Workbook);
                _Workbook = null;
            }
        }

        public override string  ToString()
        {
	        // Shows the workbook path once a file is loaded; otherwise falls back to the type
	        // name.
	        if(File.Exists(OdFile))
		        return OdFile;
	        return base.ToString();
        }


        /// <summary>
        /// Gets the profile ranges of the worksheet with the given index.
        /// </summary>
        /// <param name="worksheetIndex"></param>
        /// <returns></returns>
        public ProfileRangeCollection GetProfileRanges(int worksheetIndex)
        {           
            return GetProfileRanges(GetWorksheet(worksheetIndex));
        }

        /// <summary>
        /// Parses the worksheet for the given string identifiers.
        /// </summary>
        /// <returns></returns>
        public ProfileRangeCollection GetProfileRanges(Worksheet worksheet)
        {
            if (worksheet == null)
                throw new ArgumentNullException("'worksheet' shall not be null.");
            try
            {
                // Any failure is logged and turned into a null result. TryToGetProfile relies on
                // that null to skip sheets that hold no profile table.
                return new ProfileRangeCollection(this.GetRawData(worksheet), false);
            }
            catch (Exception ex)
            {
                OnNewMessage(ex);
                OnNewMessage(String.Format("Failed to Get Profile ranges."));
            }
            return null;
        }

        /// <summary>
        /// Opens a new Excel template.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static void OpenNewExcelTemplate(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("'name' shall not be null or empty.");
            // The temporary template is named after the caller's name, for example "Device" gives
            // "Device.xltx" in the user's temp folder, and overwrites any file already there.
            string template = Path.Combine(Path.GetTempPath(), name + ".xltx");
            try
            {
                // The template content is the embedded MyApplication resource, written as raw
                // bytes.
                File.WriteAllBytes(template, Properties.Resource.MyApplication);
            }
            catch
            {
                throw new Exception("Failed to create the temporary excel file '" + template + "'.");
            }
            Process excel = null;
            try
            {
                // Opens the template with whatever program the system associates with .xltx files;
                // Process.Start can return null when no new process is started, which the next
                // step allows for.
                excel = Process.Start(template);
            }
            catch
            {
                throw new Exception("Failed to open Excel template file.");
            }
            try
            {
                // The spreadsheet program reads the template until it is closed.
                if (excel != null)
                    excel.WaitForExit();
                // Deleting only after the program exits keeps the file in place while it is still
                // being read.
                if (File.Exists(template))
                    File.Delete(template);
            }
            catch
            {
                throw new Exception("Failed to delete the temporary excel file.");
            }
        }

        /// <summary>
        ///  Parses the current selected worksheet to retrieve the object dictionary.
        /// </summary>
        /// <param name="odFile"></param>
        /// <returns></returns>
        public override ObjectInfoCollection ParseFile(string odFile)
        {
            if(!string.IsNullOrEmpty(odFile))
            {
                // The workbook is reopened only when a different path is given or nothing is
                // loaded. An empty odFile parses the workbook that is already open.
                if((OdFile != odFile || _Workbook == null) && !Open(odFile))
                    return null;
            }


            if (Worksheets == null || Worksheets.Length == 0)
            {
                OnNewMessage("Excel Parser | File '" + odFile + "' does not contains worksheets.");
                return null;
            }
            // A value of -1 means no sheet has been chosen, so the first sheet is used and that
            // choice is kept for later calls.
            if (SelectedWorksheet == -1)
            {
                SelectedWorksheet = 0;
            }
            else if (SelectedWorksheet >= Worksheets.Length)
            {
                OnNewMessage("Excel Parser | Selected worksheet index is larger than the available number of worksheets.");
                return null;
            }

            OnNewMessage("Excel Parser | Parse the worksheet '" + Worksheets[SelectedWorksheet] + "'.");
            // Worksheets was filled in the same order as the workbook's sheets, so the name logged
            // above belongs to the sheet parsed here.
            return GetObjectDictionary(SelectedWorksheet);
        }


        public ObjectInfoCollection GetObjectDictionary(int worksheetIndex)
        {
            // The worksheet COM object is released right after its data is read, so the index form
            // does not leave sheet references behind.
            Worksheet wsheet = GetWorksheet(worksheetIndex);
            ObjectInfoCollection res = GetObjectDictionary(wsheet);
            Marshal.ReleaseComObject(wsheet);
            return res;
        }

        public ObjectInfoCollection GetObjectDictionary(Worksheet worksheet)
        {
            return RawTableParser.GetObjectDictionary(GetRawData(worksheet));
        }


        /// <summary>
        /// Returns the ObjectDictionary from the given Profile.
        /// Parse the optional included profiles.
        /// </summary>
        /// <param name="ParentProfile"></param>
        /// <returns></returns>
        public ObjectInfoCollection GetReferencedObjectDictionary(ProfileRange ParentProfile)
        {
            return GetReferencedObjectDictionary(ParentProfile, null);
        }


        #region include part

        /// <summary>
        /// Checks if the given Profile contains an 'include' directive and parses the referenced
        /// profile to get all included OD items.
        /// This Include are be nested (max 3 nest.
        /// </summary>
        /// <param name="ParentProfile"></param>
        /// <param name="referenceStack"></param>
        /// <returns></returns>
        private ObjectInfoCollection GetReferencedObjectDictionary(ProfileRange ParentProfile, List<string> referenceStack)
        {
            if (ParentProfile == null)
                throw new ArgumentNullException("'ParentProfile' shall not be null");
            // A profile without a ReferenceOD gives an empty collection, which ends the include
            // recursion. The depth check that follows throws once the include stack holds more
            // than three profile ids.
            if (string.IsNullOrEmpty(ParentProfile.ReferenceOD))
                return new ObjectInfoCollection();


            //Avoid infinite recursion.
            if (referenceStack != null && referenceStack.Count > 3)
                throw new Exception("Too much object dictionaries are referenced (max. 3).");

            // ReferenceOD starts as the whole directive and is cut down to the profile id when a
            // FILE part is present.
            string ReferenceOD = ParentProfile.ReferenceOD;
            string file = string.Empty;
            OnNewMessage(String.Format("Include '{0}'.", ParentProfile.ReferenceOD));
            //check if the referenc od contains a path to another excel file
            if (ParentProfile.ReferenceOD.ToUpper().Contains("(FILE:"))
            {
                // The match is case-insensitive. For "5001.2.3 (FILE:other.xlsx)", file becomes
                // "other.xlsx" once ")" is removed, and ReferenceOD becomes "5001.2.3".
                file = ParentProfile.ReferenceOD.Substring(ParentProfile.ReferenceOD.ToUpper().IndexOf("(FILE:") + 6).Replace(")", string.Empty).Trim();
                ReferenceOD = ParentProfile.ReferenceOD.Substring(0, ParentProfile.ReferenceOD.ToUpper().IndexOf("(FILE:")).Trim();

                // A relative file name is taken relative to the folder of the current workbook,
                // and OdFile is refreshed from that workbook first.
                if (!Path.IsPathRooted(file))
                {
                    OdFile = _Workbook.FullName;
                    file = Path.Combine(Path.GetDirectoryName(OdFile), file);
                }
            }

            // "5001.2.3" splits into DeviceProfile 5001, ModuleProfile 2 and ModuleSubprofile 3; a
            // shorter id such as "5001" leaves the missing parts at 0.
            string[] sp = ReferenceOD.Split('.');
            ushort DeviceProfile = 0;
            ushort ModuleProfile = 0;
            ushort ModuleSubprofile = 0;
            if (sp.Length == 0)
                throw new Exception("Invalid Reference OD Syntax '" + ParentProfile.ReferenceOD + "' (expect \"[DeviceProfile].[ModuleProfile].[SubModuleProfile]\"");

            if (!ushort.TryParse(sp[0], out DeviceProfile))
                throw new Exception("Failed to convert DeviceProfile to UINT16 ('" + sp[0] + "')");

            if (sp.Length > 1 && !ushort.TryParse(sp[1], out ModuleProfile))
                throw new Exception("Failed to convert ModuleProfile to UINT16 ('" + sp[1] + "')");
            if (sp.Length > 2 && !ushort.TryParse(sp[2], out ModuleSubprofile))
                throw new Exception("Failed to convert SubModuleProfile  to UINT16 ('" + sp[2] + "')");


            // A profile that names its own id would recurse forever, so it is rejected before any
            // lookup.
            if (ParentProfile.DeviceProfile == DeviceProfile
                && ParentProfile.ModuleProfile == ModuleProfile
                && ParentProfile.ModuleSubProfile == ModuleSubprofile)
                throw new Exception(String.Format("The Profile '{0}' reference itself.", ParentProfile.ProfileIdString));



            // An empty file means the referenced profile is searched for in this workbook.
            return GetReferencedObjectDictionary(file,
                                                DeviceProfile,
                                                ModuleProfile,
                                                ModuleSubprofile,
                                                referenceStack);
        }


        private ObjectInfoCollection GetReferencedObjectDictionary(string excelFile,
                                                                ushort DeviceProfile,
                                                                ushort ModuleProfile,
                                                                ushort ModuleSubprofile,
                                                                List<string> IncludeStack)
        {

            // This branch handles ids that are local to this workbook. That includes the call a
            // nested parser makes on itself, because the path it was opened with equals its own
            // OdFile.
            if (string.IsNullOrEmpty(excelFile) || excelFile == this.OdFile)
            {

                // The first include of a chain starts a fresh stack. Nested calls share the same
                // list, so its count grows with the include depth.
                if (IncludeStack == null)
                {
                    IncludeStack = new List<string>();
                }

                // In this Excel File or no external file referenced.
                ProfileRange profileRange;
                // The first profile with an exactly matching three-part id wins, searching
                // worksheets in workbook order.
                if (TryToGetProfile(out profileRange, DeviceProfile, ModuleProfile, ModuleSubprofile))
                {

                    // The id is pushed before recursing, so the depth check and the not-found
                    // message see the full chain.
                    IncludeStack.Add(profileRange.ProfileIdString);
                    // Parse the referenced profile which is defined in the same dictionary.
                    ObjectInfoCollection overwrittenOd = this.GetReferencedObjectDictionary(profileRange, IncludeStack);
                    // The included profile's objects are resolved first, and then this profile's
                    // own objects are read.
                    ObjectInfoCollection profileOD = RawTableParser.GetObjectDictionary(profileRange);
                    OnNewMessage(String.Format("The included Profile '{0}.{1}.{2}' contains {3} Object(s).", DeviceProfile, ModuleProfile, ModuleSubprofile, profileOD.Count));
                    // Objects in the profile itself take priority. If the include gives 0x1000 and
                    // 0x2000 and the profile has 0x1000, the result keeps the profile's 0x1000
                    // plus the included 0x2000, and a warning is logged for 0x1000.
                    foreach (ObjectInfo item in overwrittenOd)
                    {
                        if (profileOD.Contains(item.Index))
                        {
                            OnNewMessage(MessageType.Warning, "Profile '" + profileRange.ProfileIdString + "' : included object 0x" + item.Index.ToString("X") + " is overwritten.");
                        }
                        else
                        {
                            profileOD.Add(item);
                        }
                    }

                    return profileOD;
                }
                else
                {
                    // Builds the include chain for the error, for example "5001.0.0 -> 5001.2.0 ->
                    // " in front of the id that was not found.
                    string text = string.Empty;
                    foreach (var item in IncludeStack)
                    {
                        text += item + " -> ";
                    }
                    throw new Exception(String.Format("Profile {0}{1}.{2}.{3} not found", text, DeviceProfile, ModuleProfile, ModuleSubprofile));
                }
            }
            else
            {
                // An external workbook must already exist; it is opened with its own hidden Excel
                // instance.
                if (!File.Exists(excelFile))
                    throw new FileNotFoundException("The file '" + excelFile + "' does not exists.");

                OnNewMessage("Open Excel file '" + excelFile + "'");
                // Open the other excel file and parse it and return the object dictionary
                using (ExcelParser parser = new ExcelParser(excelFile))
                {
                    // The nested parser is disposed when the using block ends, which quits its
                    // Excel instance after the result has been built. The include stack is passed
                    // on so the depth limit covers all files together.
                    return parser.GetReferencedObjectDictionary(excelFile, DeviceProfile, ModuleProfile, ModuleSubprofile, IncludeStack);
                }
            }
        }

        private bool TryToGetProfile(out ProfileRange range, ushort DeviceProfile, ushort ModuleProfile, ushort ModuleSubProfile)
        {

            int idxWs = -1;
            // Every worksheet is scanned for profile ranges until the first match, so a large
            // workbook is read sheet by sheet on each lookup.
            foreach (Worksheet wsh in this._Workbook.Worksheets)
            {
                idxWs++;

                ProfileRangeCollection ranges = GetProfileRanges(wsh);
                // Sheets whose profile ranges could not be read are skipped instead of ending the
                // search.
                if (ranges == null)
                    continue;

                for (int i = 0; i < ranges.Count; i++)
                {
                    if (ranges[i].DeviceProfile == DeviceProfile
                        && ranges[i].ModuleProfile == ModuleProfile
                        && ranges[i].ModuleSubProfile == ModuleSubProfile)
                    {
                        range = ranges[i];
                        return true;
                    }

                }
            }
            range = null;
            return false;
        }
        #endregion include part


        #region Raw data functions
        private DataTable GetRawData(object[,] data)
        {
            // A null cell array gives null back, not an empty table.
            if (data == null)
                return null;
            return new DataTable(data);
        }


        public DataTable GetRawData(int index)
        {
            // Reads the raw table of the worksheet at the same index that Worksheets and
            // SelectedWorksheet use.
            return GetRawData(GetWorksheet(index));
        }
        #endregion Raw data functions

    }
}
