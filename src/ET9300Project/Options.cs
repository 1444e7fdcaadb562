using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Reflection;

using ET9300Utilities;
using ET9300Utilities.ET9300Project.Configuration;
using ET9300Utilities.ET9300Project.GenericSettingOption;

namespace ET9300Utilities.ET9300Project
{
    /// <summary>
    /// default options for the ET9300 config project
    /// </summary>
    public class Options : AdminInstanceCheck
    {
        #region fields
        /// <summary>
        /// Both constructors overwrite this, the default one with DefaultOptionsFile and the file
        /// one with the path given, so WriteOptionFile saves to wherever the options came from.
        /// </summary>
        private string _OptionFile = String.Empty;
        
        private bool _OpenLastProjectOnStartup = true;
        private string _LastUsedProject = String.Empty;

        private bool _ShowAdvancedSettings;
        private bool _ShowReadOnlySettings;
        private bool _BlockMismatchingValues = true;
        private DependentSettingChange _DependentSettingChangeBehaviour = DependentSettingChange.ApplyAll;
        private bool _AddDeleteComment;
        private bool _DumpFileEvaluationProgress;

        private bool _CreateDocumentation = false;
        private string _DoxygenPath = String.Empty;
        private string _GraphVizPath = String.Empty;
        private string _HtmlHelpWorkshopPath = String.Empty;
        private string _UserDoxygenConfigFile = String.Empty;

        private string _MergeToolPath = String.Empty;
        /// <summary>
        /// %TargetFile% and %SourceFile% are placeholders kept literally in the stored value;
        /// String.Format has no format items here and returns the text unchanged.
        /// </summary>
        private string _MergeToolArguments = String.Format("\"%TargetFile%\" \"%SourceFile%\"");
        private bool _CreateDeviceDescription = true;

        private uint _VendorID = 0;
        private string _LastProjectFolder = String.Empty;

        private List<string> _SscToolConfigurationFiles = new List<string>();
        private string _VendorName = String.Empty;
        /// <summary>
        /// Stays null after the file constructor if the file is missing, has an older-than-allowed
        /// version or lacks a readable links node; WriteOptionFile then fails on
        /// CreateConfigLinksNode.
        /// </summary>
        private ConfigurationLinkCollection _ConfigLinks;

        private string _ApplicationFileFormat = ".xlsx";
        private bool _UseLegacyXlsxParser = false;
        /// <summary>
        /// flag to enable application automatic application on each project
        /// </summary>
        public bool? _ApplyDefaultPatchOnNewProjects = null;
        /// <summary>
        /// full path to the default patch file
        /// </summary>
        public string _DefaultPatchFile = Path.Combine(SlaveProjectGlobalOptions.LocalProgramFolder, "DefaultPatch.patch");
        ///<summary>
        ///<para>Flag to enable the online update check, null to create a request of the user, "true" => automatic activation, "false => automatic deactivation</para>
        ///<para>Only used if option is stand alone or admin.</para>
        ///</summary>
        public bool? _CheckForUpdatesOnline = null;
        #endregion

        #region delegates
        /// <summary>
        /// delegate to specify the eventhandler for a changed option value
        /// </summary>
        /// <param name="OptionName"></param>
        public delegate void OptionChangedEventHandler(string OptionName);
        /// <summary>
        /// eventhandler for this option class for changed option values
        /// </summary>
        public event OptionChangedEventHandler OptionChanged;
        #endregion

        #region private_methods
        /// <summary>
        /// raises the "OptionChanged" event with the corresponding option name
        /// </summary>
        /// <param name="OptionName"> option name to be submitted to the event</param>
        private void OnOptionchanged(string OptionName)
        {
            // The null check keeps a setter from throwing when nothing has subscribed; a handler
            // that throws propagates into the property setter that raised the change.
            if (OptionChanged != null)
            {
                OptionChanged(OptionName);
            }
        }
        #endregion

        #region public_properties
        /// <summary>
        /// full path of the current option file
        /// </summary>
        public string OptionFile
        {
            get { return _OptionFile; }
            set { _OptionFile = value; }
        }

        /// <summary>
        /// returns the path of the default option file
        /// </summary>
        public static string DefaultOptionsFile
        {
            get
            {
                return Path.Combine(SlaveProjectGlobalOptions.LocalProgramFolder, "Options.xml");
            }
        }
        /// <summary>
        /// gets the version of the version file
        /// </summary>
        public Version Version { get; private set; }
        /// <summary>
        /// if new ST9+ config tool is started with no commandline argument (no file)
        ///  this option defines whether to open the "LastUsedProject" or to create a new project
        /// </summary>
        /// <remarks>
        /// You can change this value via tools-menu of the ET9300 config tool
        /// </remarks>
        public bool OpenLastProjectOnStartup
        {
            get { return _OpenLastProjectOnStartup; }
            set 
            {
                // Every setter follows this pattern: the event fires only on an actual change, so
                // assigning the same value again raises nothing.
                if (_OpenLastProjectOnStartup != value)
                {
                    _OpenLastProjectOnStartup = value; 
                    OnOptionchanged("OpenLastProjectOnStartup");
                }
            }
        }

        /// <summary>
        /// saves the path to the last loaded project; 
        /// 
        /// this file will be loaded e.g. via double click to the generated ET9300 Config file (sub_optionfile) <br/>
        /// or if a new tool is startet without commandline argument and the option <see cref="Options.OpenLastProjectOnStartup"/> is set to true<br />
        /// </summary>
        public string LastUsedProject
        {
            get { return _LastUsedProject; }
            set
            {
                if (_LastUsedProject != value)
                {
                    _LastUsedProject = value;
                    OnOptionchanged("LastUsedProject");
                }
            }
        }
        /// <summary>
        /// flag for showing and/or hiding "advanced" Settings.
        /// </summary>
        /// <remarks>
        /// A "advanced" setting is a setting where the behaviour of the whole
        /// slave may be changed if the user modify this setting 
        /// the configurable settings should only be configured
        /// by advanced user how have an detailed description of the meaning of the setting
        /// </remarks>
        public bool ShowAdvancedSettings
        {
            get { return _ShowAdvancedSettings; }
            set 
            {
                if (_ShowAdvancedSettings != value)
                {
                    _ShowAdvancedSettings = value;
                    OnOptionchanged("ShowAdvancedSettings");
                }
            }
        }
        /// <summary>
        /// flag for showing and/or hiding read-only Settings.
        /// </summary>
        /// <remarks> if this flag is set (true), read-only Settings are displayed in the user interface,<br />
        /// otherwise these settings are hidden to the user
        /// a read-only setting is necessary for some slaves to allow a proper functionallity
        /// so this flag should only be changed to true, if you know exactly what you do!
        /// </remarks>
        public bool ShowReadOnlySettings
        {
            get { return _ShowReadOnlySettings; }
            set 
            {
                if (_ShowReadOnlySettings != value)
                {
                    _ShowReadOnlySettings = value; 
                    OnOptionchanged("ShowReadOnlySettings");
                }
            }
        }

        /// <summary>
        /// flag to block the user to change a modified setting value to parameter value if a mismatch between 
        /// this settings value and the previous version is detected
        /// </summary>
        /// <remarks> 
        /// (this may happen if new slave is loaded or the current slave is updated ) <br />
        /// if this flag is false, the user is allowed to change the setting to the parameter value nevertheless <br />
        /// It is recommended that this flag is kept true to avoid misbehaviour of the slave if parameter of a slave changes
        /// </remarks>
        public bool BlockMismatchingValues
        {
            get { return _BlockMismatchingValues; }
            set 
            {
                if (_BlockMismatchingValues != value)
                {
                    _BlockMismatchingValues = value; 
                    OnOptionchanged("BlockMismatchingValues");
                }
            }
        }

        /// <summary>
        /// defines the strategy to apply changes to dependent settings
        /// </summary>
        public DependentSettingChange DependentSettingChangeBehaviour
        {
            get { return _DependentSettingChangeBehaviour; }
            set
            {
                if (_DependentSettingChangeBehaviour != value)
                {
                    _DependentSettingChangeBehaviour = value;
                    OnOptionchanged("DependentSettingChangeBehaviour");
                }
            }
        }

        /// <summary>
        /// enables/disables the Insertion of a comment if a setting is removed or added 
        /// </summary>
        /// <remarks>
        /// This option is used to show/hide settings and 
        /// insert a comment if a setting is removed or added explaining 
        /// that a setting is removed, because it is not necessary or added 
        /// because  the project setting becomes invalid
        /// </remarks>
        public bool AddDeleteComment
        {
            get { return _AddDeleteComment; }
            set 
            {
                if (_AddDeleteComment != value)
                {
                    _AddDeleteComment = value;
                    OnOptionchanged("AddDeleteComment");
                }
            }
        }

        /// <summary>
        /// switches on/off the generation of the progess logfile files during 
        /// evaluation of the slave file. is supposed to debug issues in the 
        /// slave file parser
        /// </summary>
        public bool DumpFileEvaluationProgress
        {
            get { return _DumpFileEvaluationProgress; }
            set
            {
                if (_DumpFileEvaluationProgress != value)
                {
                    _DumpFileEvaluationProgress = value;
                    OnOptionchanged("DumpFileEvaluationProgress");
                }
            }
        }

        /// <summary>
        /// Flag to enable automatic documentation
        /// </summary>
        public bool CreateDocumentation
        {
            get { return _CreateDocumentation; }
            set
            {
                if (_CreateDocumentation != value)
                {
                    _CreateDocumentation = value;
                    OnOptionchanged("CreateDocumentation");
                }
            }
        }

        /// <summary>
        /// path to the doxygen tool, typicaly "%ProgramFiles%\doxygen\bin\doxygen.exe"
        /// </summary>
        public string DoxygenPath
        {
            get { return _DoxygenPath; }
            set
            {
                if (_DoxygenPath != value)
                {
                    _DoxygenPath = value;
                    OnOptionchanged("DoxygenPath");
                }
            }
        }

        /// <summary>
        /// path to the graphviz main folder, typicaly "%ProgramFiles%\Graphviz2.38\Bin\"
        /// </summary>
        /// <remarks>last folder must contain the separator char ('\')</remarks>
        public string GraphVizPath
        {
            get { return _GraphVizPath; }
            set
            {
                if (_GraphVizPath != value)
                {
                    _GraphVizPath = value;
                    OnOptionchanged("GraphVizPath");
                }
            }
        }

        /// <summary>
        /// Path to the Microsoft HTML-Help workshop program (hhc.exe)<br/>
        /// typical path: %ProgramFiles%\HTML Help Workshop\hhc.exe)
        /// </summary>
        public string HtmlHelpWorkshopPath
        {
            get { return _HtmlHelpWorkshopPath; }
            set
            {
                if (_HtmlHelpWorkshopPath != value)
                {
                    _HtmlHelpWorkshopPath = value;
                    OnOptionchanged("HtmlHelpWorkshopPath");
                }
            }
        }

        /// <summary>
        /// path to the user doxygen configuration file
        /// </summary>
        public string UserDoxygenConfigFile
        {
            get { return _UserDoxygenConfigFile; }
            set
            {
                if (_UserDoxygenConfigFile != value)
                {
                    _UserDoxygenConfigFile = value;
                    OnOptionchanged("UserDoxygenConfigFile");
                }
            }
        }

        /// <summary>
        /// full path to an external merge tool 
        /// </summary>
        /// <remarks>
        /// <para> an example may be "WinMergeU.exe"</para>
        /// </remarks>
        public string MergeToolPath
        {
            get { return _MergeToolPath; }
            set
            {
                if (_MergeToolPath != value)
                {
                    _MergeToolPath = value;
                    OnOptionchanged("MergeToolPath");
                }
            }
        }

        /// <summary>
        /// calling arguments for an external merge tool
        /// </summary>
        public string MergeToolArguments
        {
            get { return _MergeToolArguments; }
            set
            {
                if (_MergeToolArguments != value)
                {
                    _MergeToolArguments = value;
                    OnOptionchanged("MergeToolArguments");
                }
            }
        }

        /// <summary>
        /// Identifies whether the device description header file should be created for the
        /// project ouput.
        /// </summary>
        public bool CreateDeviceDescription
        {
            get { return _CreateDeviceDescription; }
            set
            {
                if (_CreateDeviceDescription != value)
                {
                    _CreateDeviceDescription = value;
                    OnOptionchanged("CreateDeviceDescription");
                }
            }
        }

        /// <summary>
        /// holds the last path which was used to open a project file
        /// </summary>
        public string LastProjectFolder
        {
            get { return _LastProjectFolder; }
            set
            {
                if (_LastProjectFolder != value)
                {
                    _LastProjectFolder = value;
                    OnOptionchanged("LastProjectFolder");
                }
            }
        }

        /// <summary>
        /// Holds a list of configuration files used by PSSC for algorithm configuration.
        /// </summary>
        public List<string> SscToolConfigurationFiles
        {
            get { return _SscToolConfigurationFiles; }
            set { _SscToolConfigurationFiles = value; }
        }

        /// <summary>
        /// Gets or sets the vendor configured for the appication.
        /// </summary>
        public string VendorName
        {
            get { return _VendorName; }
            set
            {
                if (_VendorName != value)
                {
                    _VendorName = value;
                    OnOptionchanged("VendorName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the vendor identifier for the given vendo name if present.
        /// </summary>
        public uint VendorID
        {
            get { return _VendorID; }
            set
            {
                if (_VendorID != value)
                {
                    _VendorID = value;
                    OnOptionchanged("VendorID");
                }
            }
        }

        /// <summary>
        /// Gets or sets the configuration links to be used for ET9300 information diaply.
        /// </summary>
        public ConfigurationLinkCollection ConfigLinks
        {
            get { return _ConfigLinks; }
            set { _ConfigLinks = value; }
        }

        /// <summary>
        /// The file format the application will save the template document to.
        /// </summary>
        /// <remarks>
        /// Supported file formats are:
        ///     .xlsx -> MS Excel File Format
        ///     .csv -> ASCII CSV format -[;] Comma delimited- ASC II
        /// </remarks>
        public string ApplicationFileFormat
        {
            get { return _ApplicationFileFormat; }
            set
            {
                if (_ApplicationFileFormat != value)
                {
                    _ApplicationFileFormat = value;
                    OnOptionchanged("ApplicationFileFormat");
                }
            }
        }

        /// <summary>
        /// Gets or sets parsing method for the configuration project tool.
        /// </summary>
        public bool UseLegacyXlsxParser
        {
            get { return _UseLegacyXlsxParser; }
            set
            {
                if (_UseLegacyXlsxParser != value)
                {
                    _UseLegacyXlsxParser = value;
                    OnOptionchanged("UseLegacyXlsxParser");
                }
            }
        }

        /// <summary>
        /// flag to enable application automatic application on each project
        /// </summary>
        public bool? ApplyDefaultPatchOnNewProjects
        {
            get { return _ApplyDefaultPatchOnNewProjects; }
            set 
            {
                if (_ApplyDefaultPatchOnNewProjects != value)
                {
                    _ApplyDefaultPatchOnNewProjects = value; OnOptionchanged("ApplyDefaultPatchOnNewProjects"); 
                }
            }
        }

		/// <summary>
        /// Full name of the patch to be applied to each project of required
        /// </summary>
		/// <remarks>
        /// used only if <see cref="Options.ApplyDefaultPatchOnNewProjects"/> is true 
		/// </remarks>
        public string DefaultPatchFile
        {
            get { return _DefaultPatchFile; }
            set
            {
                if (_DefaultPatchFile != value)
                {
                    _DefaultPatchFile = value;
                    OnOptionchanged("DefaultPatchFile");
                }
            }
        }
        /// <summary>
        /// <para>flag to control the user request to enable online check for update.</para>
        ///  <para> null => ask user and if the user agrees check for update </para>
        ///  <para> true => enable check online</para>
        ///  <para> false => disable check</para>
        ///  <para> Only used if option type is admin or stand alone</para>
        /// </summary>
        public bool? CheckForUpdatesOnline
        {
            get { return _CheckForUpdatesOnline; }
            set 
            {
                if (_CheckForUpdatesOnline != value)
                {
                    _CheckForUpdatesOnline = value;
                    OnOptionchanged("CheckForUpdatesOnline");
                }
            }
        }
        #endregion

        #region constructor

        /// <summary>
        /// creates a new options container and sets default values
        /// </summary>
        public Options()
        {
            //initialize default paths
            string programfilepath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // Tool paths are probed only under the 64/32-bit Program Files folder that matches the
            // running process; a tool installed elsewhere, or no such folder, leaves its path empty.
            DirectoryInfo dirinfo = string.IsNullOrEmpty(programfilepath) ? null : new DirectoryInfo(programfilepath);       

            //check doxygen path
            if (String.IsNullOrEmpty(_DoxygenPath))
            {
                string pathdoxy = programfilepath + "\\doxygen\\bin\\doxygen.exe";
                if (File.Exists(pathdoxy))
                {
                    this._DoxygenPath = pathdoxy;
                }
            }
            //search for graphviz program
            if (String.IsNullOrEmpty(this.GraphVizPath) && dirinfo != null && dirinfo.Exists)
            {
                // When several Graphviz* folders exist, the first one returned by the file system
                // is taken, which is not guaranteed to be the newest.
                DirectoryInfo[] dirs = dirinfo.GetDirectories("Graphviz*", SearchOption.TopDirectoryOnly);
                if (dirs.Length > 0)
                {
                    // Goes through the property setter, so the changed event fires, but no handler
                    // can be attached yet inside the constructor.
                    this.GraphVizPath = dirs[0].FullName + "\\bin\\";
                }
            }

            //search for hwm help compiler:
            if (String.IsNullOrEmpty(this.HtmlHelpWorkshopPath))
            {
                string path = programfilepath + "\\HTML Help Workshop\\hhc.exe";
                if (File.Exists(path))
                {
                    this.HtmlHelpWorkshopPath = path;
                }
            }

            if (this._ConfigLinks == null)
            {
                this._ConfigLinks = new ConfigurationLinkCollection();
            }

            // The field initializer already sets ".xlsx", so this only matters if that initializer
            // is changed to an empty value.
            if (String.IsNullOrEmpty(this._ApplicationFileFormat))
            {
                this._ApplicationFileFormat = ".xlsx";
            }

            this._OptionFile = DefaultOptionsFile;
        }

        /// <summary>
        /// creates a new options container and reads option values from the optionfile
        /// </summary>
        /// <param name="optionfile">
        /// the complete path to option file
        /// </param>
        public Options(string optionfile)
        {
            // This constructor skips the default-path probing and link creation of the
            // parameterless one; values absent from the file keep their field initializers.
            this._OptionFile = optionfile ;
            // The result is ignored: a missing file or a rejected version leaves an object with
            // initializer defaults and no exception.
            ParseOptionfile(optionfile);
        }
        #endregion

        /// <summary>
        /// Returns false without touching any field when the file is missing or its ToolVersion is
        /// newer than this assembly or absent; load exceptions from Load or Version.Parse propagate
        /// to the caller.
        /// </summary>
        private bool ParseOptionfile(string optionfile)
        {
            if (!File.Exists(optionfile))
            {
                return false;
            }

            ConfigXmlDoc doc = new ConfigXmlDoc();
            doc.Load(optionfile);

            bool validversion = false;
            // A file whose root is not ConfiguratorOptions or carries no attributes is rejected as
            // a whole, not partially read.
            if (doc.DocumentElement.Name.Equals("ConfiguratorOptions") && doc.DocumentElement.Attributes != null && doc.DocumentElement.Attributes.Count > 0)
            {
                XmlAttribute att = doc.DocumentElement.Attributes["ToolVersion"];
                if (att != null)
                {
                    this.Version = Version.Parse(ConfigXmlDoc.GetClearValue(att.Value));
                    // CompareTo returns greater than zero when the running assembly is newer, so
                    // files written by the same or an older tool are accepted, e.g. assembly 2.1
                    // accepts a file of 2.0 but rejects 2.2.
                    int comp = Assembly.GetExecutingAssembly().GetName().Version.CompareTo(this.Version);
                    if (comp == 0 || comp > 0)
                    {
                        //this option file is valid if the version numbers are equal 
                        //(SW version equals this option file version) or less (SW version is uptodate)
                        validversion = true;
                    }
                }
            }
            if (!validversion)
            {
                return false;
            }
            
            string upName;
            // Every element named Option anywhere in the document is read, in document order; if a
            // name appears twice, the later value wins, except ExternalConfigurationFiles, which
            // appends.
            foreach (XmlNode node in doc.GetElementsByTagName("Option"))
            {
                if (node.Attributes["Value"] != null)
                {
                    // Upper-cased once so the boolean cases compare case-insensitively: "true",
                    // "True" and "TRUE" all give true, anything else gives false.
                    upName = node.Attributes["Value"].Value.ToUpper();
                    if (node.Attributes["Name"] != null)
                    {
                        switch (node.Attributes["Name"].Value)
                        {
                            // An obsolete option name accepted silently so older files do not
                            // produce an "Undefined option" log entry.
                            case "AutoUpdateLoadedProjects":
                                //just be backwards compatible
                                break;
                            case "LastUsedProject":
                                this._LastUsedProject = node.Attributes["Value"].Value;

                                // Handle last used project not found
                                if (!File.Exists(this._LastUsedProject))
                                {
                                    Logger.Instance.AppendToLogger(LogLevel.WARNING, "Last Project not found \"" + this._LastUsedProject + "\" => options value cleared");
                                    this._LastUsedProject = String.Empty;
                                }
                                break;
                            case "OpenLastProjectOnStartup":
                                this._OpenLastProjectOnStartup = upName.Equals("TRUE");
                                break;
                            case "ShowAdvancedSettings":
                                this._ShowAdvancedSettings = upName.Equals("TRUE");
                                break;
                            case "ShowReadOnlySettings":
                                this._ShowReadOnlySettings = upName.Equals("TRUE");
                                break;
                            case "BlockMismatchingValues":
                                this._BlockMismatchingValues = upName.Equals("TRUE");
                                break;
                            case "DependentSettingChangeBehaviour":
                                try
                                {
                                    // Enum.Parse is case-sensitive and also accepts numeric
                                    // strings; any text it rejects falls back to ApplyAll rather
                                    // than aborting the load.
                                    this._DependentSettingChangeBehaviour = (DependentSettingChange)Enum.Parse(typeof(DependentSettingChange), node.Attributes["Value"].Value);
                                }
                                catch
                                {
                                    this._DependentSettingChangeBehaviour = DependentSettingChange.ApplyAll;
                                }
                                break;
                            case "AddDeleteComment":
                                this._AddDeleteComment = upName.Equals("TRUE");
                                break;
                            case "CreateDocumentation":
                                this._CreateDocumentation = upName.Equals("TRUE");
                                break;
                            case "DoxygenPath":
                                this._DoxygenPath = node.Attributes["Value"].Value;
                                break;
                            case "GraphVizPath":
                                this._GraphVizPath = node.Attributes["Value"].Value;
                                break;
                            case "HtmlHelpWorkshopPath":
                                this._HtmlHelpWorkshopPath = node.Attributes["Value"].Value;
                                break;
                            case "UserDoxygenConfigFile":
                                this._UserDoxygenConfigFile = node.Attributes["Value"].Value;
                                break;
                            case "CreateDeviceDescription":
                                this._CreateDeviceDescription = upName.Equals("TRUE");
                                break;
                            case "MergeToolPath":
                                this.MergeToolPath = node.Attributes["Value"].Value;
                                break;
                            case "MergeToolArguments":
                                this.MergeToolArguments = node.Attributes["Value"].Value;
                                break;
                            case "VendorName":
                                this._VendorName = node.Attributes["Value"].Value;
                                break;
                            case "VendorID":
                                try
                                {
                                    // Accepts decimal text only; a negative, non-numeric or larger
                                    // than uint.MaxValue value ends up as 0.
                                    this._VendorID = Convert.ToUInt32(node.Attributes["Value"].Value);
                                }
                                catch (Exception)
                                {
                                    this._VendorID = 0;
                                }
                                break;
                            case "LastProjectFolder":
                                this._LastProjectFolder = node.Attributes["Value"].Value;
                                break;
                            case "ExternalConfigurationFiles":
                                if (!String.IsNullOrEmpty(node.Attributes["Value"].Value))
                                {
                                    // Empty segments from ";;" or a trailing ";" are dropped, e.g.
                                    // "a.xml;;b.xml;" gives two names; files that no longer exist
                                    // are left out and will not be written back.
                                    string[] filenames = node.Attributes["Value"].Value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                    for (int i = 0; i < filenames.Length; i++)
                                    {
                                        string filename = filenames[i];
                                        if ( !File.Exists(filename) )
                                        {
                                            Logger.Instance.AppendToLogger(LogLevel.WARNING, "Configuration file \"" + filename + "\" not found. File will be discard");
                                        }
                                        else
                                        {
                                            this.SscToolConfigurationFiles.Add(filename);
                                        }
                                    }
                                }
                            break;
                            case "ApplicationFileFormat":
                                this.ApplicationFileFormat = node.Attributes["Value"].Value;
                                break;
                            case "ApplyDefaultPatchOnNewProjects":
                                // An empty Value, as written for a null nullable by
                                // CreateOptionElement, restores the "not yet decided" state
                                // instead of false.
                                if (String.IsNullOrEmpty(node.Attributes["Value"].Value))
                                {
                                    this.ApplyDefaultPatchOnNewProjects = null;
                                }
                                else
                                {
                                    this.ApplyDefaultPatchOnNewProjects = upName.Equals("TRUE");
                                }
                                break;
                            case "DefaultPatchFile":
                                this.DefaultPatchFile = node.Attributes["Value"].Value;
                                break;
                            case "CheckForUpdatesOnline":
                                // Any value other than TRUE or FALSE, including empty, maps to
                                // null so the user is asked again.
                                switch (upName)
                                {
                                    case "TRUE":
                                        this.CheckForUpdatesOnline = true;
                                        break;
                                    case "FALSE":
                                        this.CheckForUpdatesOnline = false;
                                        break;
                                    default:
                                        this.CheckForUpdatesOnline = null;
                                        break;
                                }
                                break;
                            default:
                                Logger.Instance.AppendToLogger(LogLevel.INFO, "Undefined option read \"" + node.Attributes["Name"].Value + "\"");
                                break;

                        }
                    }
                }
            }
            try
            {
                // Any failure here, including a file without a ConfigurationLinks node, is
                // swallowed and leaves _ConfigLinks unchanged.
                this._ConfigLinks = new ConfigurationLinkCollection(doc.SelectSingleNode(@"/ConfiguratorOptions/ConfigurationLinks"));
            }
            catch
            {

            }
            return true;
        }

        /// <summary>
        /// Writes Configurator options file.
        /// </summary>
        public void WriteOptionFile()
        {
            ConfigXmlDoc doc = new ConfigXmlDoc();
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
            doc.AppendChild(xmldecl);
            XmlElement root = doc.CreateElement(@"ConfiguratorOptions");
            XmlAttribute att = doc.CreateAttribute("ToolVersion");
            // Stamps the running tool version so ParseOptionfile later rejects this file in any
            // older tool.
            att.Value = AssemblyInfo.AssemblyVersionString;
            root.Attributes.Append(att);

            doc.AppendChild(root);

            //write all options values in separate XML elements
            CreateOptionElement(root, "LastUsedProject", this._LastUsedProject);
            CreateOptionElement(root, "OpenLastProjectOnStartup", this._OpenLastProjectOnStartup);
            CreateOptionElement(root, "ShowAdvancedSettings", this._ShowAdvancedSettings);
            CreateOptionElement(root, "ShowReadOnlySettings", this._ShowReadOnlySettings);
            CreateOptionElement(root, "BlockMismatchingValues", this._BlockMismatchingValues);
            // Enum ToString writes the member name, which is what Enum.Parse reads back.
            CreateOptionElement(root, "DependentSettingChangeBehaviour", this._DependentSettingChangeBehaviour);
            CreateOptionElement(root, "AddDeleteComment", this._AddDeleteComment);
            CreateOptionElement(root, "CreateDocumentation", this._CreateDocumentation);
            CreateOptionElement(root, "DoxygenPath", this._DoxygenPath);
            CreateOptionElement(root, "GraphVizPath", this._GraphVizPath);
            CreateOptionElement(root, "HtmlHelpWorkshopPath", this._HtmlHelpWorkshopPath);
            CreateOptionElement(root, "UserDoxygenConfigFile", this._UserDoxygenConfigFile);
            CreateOptionElement(root, "MergeToolPath", MergeToolPath);
            CreateOptionElement(root, "MergeToolArguments", MergeToolArguments);
            CreateOptionElement(root, "CreateDeviceDescription", this._CreateDeviceDescription);
            CreateOptionElement(root, "VendorName", this._VendorName);
            CreateOptionElement(root, "VendorID", this._VendorID);
            CreateOptionElement(root, "LastProjectFolder", this._LastProjectFolder);
            CreateOptionElement(root, "ApplicationFileFormat", this.ApplicationFileFormat);
            // Paths are joined with ';', so a path that itself contains ';' would be split into
            // two on reading.
            CreateOptionElement(root, "ExternalConfigurationFiles", string.Join(";", SscToolConfigurationFiles));
            CreateOptionElement(root, "ApplyDefaultPatchOnNewProjects", this.ApplyDefaultPatchOnNewProjects);
            CreateOptionElement(root, "DefaultPatchFile", this.DefaultPatchFile);
            CreateOptionElement(root, "CheckForUpdatesOnline", this.CheckForUpdatesOnline);

           // create configuration links
            this._ConfigLinks?.CreateConfigLinksNode(root);

            // Overwrites the whole file; options that are not written above are dropped from it.
            doc.Save(this._OptionFile);
        }
        /// <summary>
        /// Imports configuration links from a compatible options file.
        /// </summary>
        /// <param name="configLinkFile"></param>
        public void ImportConfigurationLinks(string configLinkFile)
        {
            if (!File.Exists(configLinkFile))
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(configLinkFile);
            // The root name must be ConfigLinks; any other file is ignored and the current links
            // stay, while a successful import replaces them entirely.
            if (doc.DocumentElement.Name != @"ConfigLinks")
            {
                return;
            }
            this._ConfigLinks = new ConfigurationLinkCollection(doc.DocumentElement);
        }

        /// <summary>
        /// creates a new option element and inserts this under the given root node
        /// </summary>
        /// <param name="rootnode"></param>
        /// <param name="Name"></param>
        /// <param name="value"></param>
        private void CreateOptionElement(XmlNode rootnode, string Name, object value)
        {
            if (rootnode.OwnerDocument != null)
            {
                XmlDocument doc = rootnode.OwnerDocument;
                XmlNode node = doc.CreateNode(XmlNodeType.Element, "Option", null);
                XmlAttribute att = doc.CreateAttribute("Name");
                att.Value = Name;
                node.Attributes.Append(att);
                att = doc.CreateAttribute("Value");
                // Null becomes an empty Value, which the reader maps back to null for the nullable
                // options.
                if (value != null)
                {
                    att.Value = value.ToString();
                }
                else
                {
                    att.Value = string.Empty;
                }
                node.Attributes.Append(att);
                rootnode.AppendChild(node);
            }

        }

        #region static_methods

        /// <summary>
        /// gets the path of the options file from the application directory "Options.xml" and loads the options 
        /// from that file if it exists
        /// </summary>
        /// <returns></returns>
        public static Options TryLoadOptions()
        {
            // Stays null if the constructor throws, for example on malformed XML, so a broken file
            // falls back to defaults instead of stopping startup.
            Options options = null;

            if (File.Exists(Options.DefaultOptionsFile))
            {
                try
                {
                    options = new Options(Options.DefaultOptionsFile); // take settings from option file
                }
                catch (Exception e)
                {
                    Logger.Instance.AppendToLogger(e);
                }
            }
            if (options == null)
            {
                options = new Options();                       //take default settings of the options class
            }

            // import external configuration links from link file

            try
            {
                // External links are imported after the options file, so this file replaces any
                // links the options file contained.
                string filename = Path.Combine(SlaveProjectGlobalOptions.LocalProgramFolder, "ExternalConfigurationLinks.xml");
                if (File.Exists(filename))
                {
                    options.ImportConfigurationLinks(filename);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.AppendToLogger(e);
            }
            return options;
        }
        #endregion


     }
}
