/*
 * Loads, holds, copies and saves a slave configuration project made of settings, setting
 * conflicts, source files, ESI fragments, an optional application and output folders. The public
 * constructor finds an input file, either a given folder or file or a path read from the local
 * machine registry, and CreateProject parses the XML root's children in document order into fresh
 * collections. While parsing, it subscribes each setting and the file collection to change
 * handlers declared elsewhere in the class. The Application setter keeps the file list and the
 * application-related settings in step whenever the application changes. ProjectSaved tracks
 * unsaved work: loading an .esp file or calling Save marks the project saved, and callers can only
 * set it to false. CopyTo builds a separate project with its own collections and subscriptions,
 * and the static helpers turn a folder or file into an input file or read version attributes
 * without building a project.
 */
using ET9300Utilities.ApplicationHandler;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using ET9300Utilities.ET9300Project.GenericSettingOption;

namespace ET9300Utilities.ET9300Project
{
    public partial class SlaveProject : AdminInstanceCheck, IDisposable
    {
        /// <summary>
        /// Last comment that has been used together with a setting nodePath
        /// </summary>
        private string _ConfigFileComment;
        /// <summary>
        /// Group paths with their Advanced flag, read from SettingNode entries. The collection is
        /// created lazily while loading and is replaced by an empty one when the project is
        /// cleared.
        /// </summary>
        private SettingGroupInfoCollection _SettingGroupInfos;

        #region private variables
        /// <summary>
        /// False while there are changes not yet written. Save, ClearCurrentProject and loading an
        /// .esp file set it to true.
        /// </summary>
        private bool _isSaved;

        /// <summary>
        /// Settings read from Settings nodes. Each entry stays subscribed to
        /// Setting_PropertyChanged while it belongs to this project.
        /// </summary>
        private SlaveSettingCollection _SlaveSettings;

        /// <summary>
        /// Filled from ConfigXmlDoc.SSCVersion of the loaded document and exposed through Version.
        /// </summary>
        private string _BasicSscVersion;

        /// <summary>
        /// Filled from ConfigXmlDoc.FileVersion of the loaded document, and empty after a clear.
        /// </summary>
        private string _ConfigFileVersion;

        /// <summary>
        /// Whenever a new collection is created here, its FilePropertyChanged and CollectionChanged
        /// events are wired to this instance's handlers.
        /// </summary>
        private SlaveFileCollection _SlaveFiles;

        private SettingsConflictCollection _SettingConflicts;

        private SlaveApplication _Application;

        /// <summary>
        /// Holds the MinSSCVersion attribute of the Configurations node. It is null when the
        /// attribute is absent and after a clear.
        /// </summary>
        private string _PredefConfigSscVersion;

        /// <summary>
        /// Set only when the input is an .esp file or after Save. Projects read from a
        /// configuration file leave it empty, so they start out unsaved.
        /// </summary>
        private string _ProjectFile;

        /// <summary>
        /// Path of the file actually read, whether .esp, .xml or .escfg. It is recorded before
        /// parsing starts.
        /// </summary>
        private string _ConfigFile;

        private Options _Options;

        /// <summary>
        /// Built from the Dictionary child of an AdditionalObjects node. It stays null when that
        /// node is missing or fails to parse.
        /// </summary>
        private ObjectInfoCollection _AdditionalObjects;

        /// <summary>
        /// ESI nodes in the order they appear in the document.
        /// </summary>
        private List<EsiFragment> _EsiFragments;

        /// <summary>
        /// Once the project file exists on disk, this holds a path relative to that file's folder;
        /// otherwise it holds the value as assigned or as read.
        /// </summary>
        private string _SourceCodeOutputDir;
        #endregion

        #region lowlevel delegates
        // Callbacks
        public event PropertyChangedEventHandler ProjectPropertyChanged;
        /// <summary>
        /// Raised through OnProgressChanged with the current step, the maximum and a text.
        /// </summary>
        public event ProgressUpdateHandler ProgressChanged;
        #endregion

        #region public properties
        public bool ProjectSaved
        {
            get
            {
                return _isSaved;
            }
            set
            {
                // Assigning true has no effect. The saved state is reached only through Save,
                // loading or clearing, so outside code can only mark the project dirty.
                if (value == false)
                {
                    _isSaved = false;
                    // The notification is raised even when the project was already unsaved.
                    OnPropertyChanged("ProjectSaved");
                }
            }
        }

        public SlaveSettingCollection SlaveSettings
        {
            get
            {
                return _SlaveSettings;
            }
        }

        public string Version
        {
            get
            {
                return _BasicSscVersion;
            }
            private set
            {
                // Only CopyTo uses this private setter. Assigning the current value does nothing.
                if (_BasicSscVersion != value)
                {
                    _BasicSscVersion = value;
                }
            }
        }

        public string CfgVersion
        {
            get { return _ConfigFileVersion; }
        }

        public SlaveFileCollection SlaveFiles
        {
            get
            {
                return _SlaveFiles;
            }
        }

        public SettingsConflictCollection Conflicts
        {
            get
            {
                return _SettingConflicts;
            }
        }

        [Browsable(true)]
        public SlaveApplication Application
        {
            get { return _Application; }
            set
            {
                // Captured before the assignment so the code below can still tell that an
                // application was removed.
                bool hadApplication = _Application != null;
                // remove old application files
                if (_Application != null)
                {
                    // Old files are removed only when the application goes away or its name
                    // changes. Reassigning an application with the same name keeps them, and the
                    // reload below then works on the existing list.
                    if ((value == null) || (_Application.Name != value.Name))
                    {
                        RemoveCurrentApplicationFiles(null);
                    }
                }

                _Application = value;

                // add new application files
                if (_Application != null)
                {
                    // Runs on every non-null assignment, including one with the same name as
                    // before.
                    ReloadApplicationFiles(false);
                }
                // an application, or the removal of one from a project with settings, updates the related settings
                if (_Application != null || (hadApplication && SlaveSettings.Count > 0))
                {
                    // Example: setting null on a project that had no application skips this.
                    // Setting null after an application while settings exist runs the update.
                    UpdateApplicationRelatedProjectSettings();
                }
            }
        }

        public string PredefConfigSscVersion
        {
            get { return _PredefConfigSscVersion; }
        }

        public string ProjectFile
        {
            get
            {
                return _ProjectFile;
            }
        }

        /// <summary>
        /// Path of the file containing the configuration might be a slave project file in future
        /// </summary>
        public string ConfigurationFile
        {
            get
            {
                return _ConfigFile;
            }
        }

        /// <summary>
        /// gets the options provided at creation time
        /// Use with care only the options provided during instance creation process will set global un to this instance
        /// </summary>
        public Options Options
        {
            get
            {
                return _Options;
            }
        }

        /// <summary>
        /// Returns the project's own list, so changes made through it affect this project.
        /// </summary>
        internal List<EsiFragment> EsiFragments
        {
            get
            {
                return _EsiFragments;
            }
        }

        /// <summary>
        /// Null until a Migrations node is loaded. CopyTo copies it through the collection's own
        /// CopyTo.
        /// </summary>
        public SettingMigrationCollection SettingsMigration { get; private set; }

        public string SourceCodeOutputDir
        {
            get
            {
                // An absolute path is produced only when the project file exists on disk and a
                // value is stored. Any exception from MakeAbsolutePath falls back to the stored
                // string.
                if (File.Exists(ProjectFile) && !String.IsNullOrEmpty(_SourceCodeOutputDir))
                {
                    FileInfo prjFileInfo = new FileInfo(ProjectFile);
                    try
                    {
                        // Resolves the stored value against the folder of the project file. For
                        // example, with a project at C:\Work\Dev.esp, a stored 'Src\' is resolved
                        // against C:\Work.
                        return MakeAbsolutePath(prjFileInfo.Directory.ToString(), _SourceCodeOutputDir);
                    }
                    catch { }
                }

                return _SourceCodeOutputDir;
            }
            set
            {
                // convert to absolute path if project already has been saved
                if (File.Exists(ProjectFile))
                {
                    try
                    {
                        string baseDir = Path.GetDirectoryName(ProjectFile);
                        string newDir = value;

                        #region madatory to get right relative path
                        // the function MakeRelativePath needs dirctory inputs with a closing backslash
                        if (!baseDir.EndsWith("\\"))
                        {
                            // Example: 'C:\Work' becomes 'C:\Work\', while a value that already
                            // ends in a backslash is left as it is.
                            baseDir = String.Format("{0}\\", baseDir);
                        }

                        if (!newDir.EndsWith("\\"))
                        {
                            newDir = String.Format("{0}\\", newDir);
                        }
                        #endregion

                        _SourceCodeOutputDir = MakeRelativePath(baseDir, newDir);
                    }
                    catch
                    {
                        // If path handling throws, for example because value is null and EndsWith
                        // fails, the raw value is stored.
                        _SourceCodeOutputDir = value;
                    }
                }
                else
                {
                    _SourceCodeOutputDir = value;
                }
            }
        }

        /// <summary>
        /// gets or sets the folder where to store generated ESI files
        /// </summary>
        public string EsiOutputDir
        {
            // Stored exactly as assigned, unlike SourceCodeOutputDir. Loading fills it from the
            // EsiOutputDir root attribute.
            get;
            set;
        }

        /// <summary>
        /// True when a SettingNames property names a setting missing from the loaded settings.
        /// ClearCurrentProject resets it to false.
        /// </summary>
        public bool LegacyProject { get; private set; }
        #endregion

        /// <summary>
        /// Creates a deep copy of the current SlaveProject (method)
        /// </summary>
        /// <returns>a deep copy of the current project</returns>
        public SlaveProject CopyTo()
        {
            // The private constructor runs ClearCurrentProject, so the copy starts with empty,
            // subscribed collections before the values below overwrite them. The initializer
            // writes fields directly, so no property logic runs.
            SlaveProject t = new SlaveProject(_Options)
            {
                #region copy private vars
                _BasicSscVersion = this._BasicSscVersion,
                _ConfigFile = this._ConfigFile,
                _ConfigFileComment = this._ConfigFileComment,
                _ConfigFileVersion = this._ConfigFileVersion,
                _SettingGroupInfos = this._SettingGroupInfos?.Copy(),
                _SourceCodeOutputDir = this._SourceCodeOutputDir,
                EsiOutputDir = this.EsiOutputDir
                #endregion
            };

            #region copy privat vars
            // A new list is built so adding or removing fragments in one project does not change
            // the other. When this list is null, the copy keeps the empty list created by
            // ClearCurrentProject.
            if (_EsiFragments != null)
            {
                EsiFragment[] x = new EsiFragment[this._EsiFragments.Count];
                this._EsiFragments.CopyTo(x);
                t._EsiFragments = x.ToList();
            }

            t._isSaved = this._isSaved;
            t._Options = this._Options;
            t._PredefConfigSscVersion = this._PredefConfigSscVersion;
            t._AdditionalObjects = (_AdditionalObjects != null) ? this._AdditionalObjects.Copy() : null;

            // this one has to be copied before the _SlaveSettings object is copied!
            t._ProjectFile = _ProjectFile;

            // Without migrations here, the copy keeps the null it started with, because only
            // loading ever assigns this property.
            if (this.SettingsMigration != null)
            {
                t.SettingsMigration = this.SettingsMigration.CopyTo();
            }

            // The copied file collection replaces the one made during construction. Handlers of
            // the copy are attached so file changes reach the copy and not this project.
            t._SlaveFiles = this._SlaveFiles?.CopyTo();
            if (t._SlaveFiles != null)
            {
                t._SlaveFiles.FilePropertyChanged += t.File_PropertyChanged;
                t._SlaveFiles.CollectionChanged += t._SlaveFiles_CollectionChanged;
            }

            if (_SlaveSettings != null)
            {
                // CopyTo receives the new project as owner, and each copied setting is subscribed
                // to the copy's handler. Without settings here, the empty collection from
                // construction remains.
                t._SlaveSettings = _SlaveSettings.CopyTo(t);
                for (int i = 0; i < t._SlaveSettings.Count; i++)
                {
                    t._SlaveSettings[i].PropertyChanged += t.Setting_PropertyChanged;
                }
            }

            if (_SettingConflicts != null)
            {
                // Copied with the new project as owner. Otherwise the empty conflict collection
                // from construction remains.
                t._SettingConflicts = this._SettingConflicts.CopyTo(t);
            }

            t.Version = Version;

            // Assigned after files and settings are in place, and it goes through the setter. The
            // copy has no application yet, so nothing is removed, and the copy's application files
            // are reloaded and its related settings updated. The copy refers to the same
            // application object.
            t.Application = this.Application;

            // copy private vars
            #endregion

            t.LegacyProject = this.LegacyProject;

            return t;
        }

        #region constructor methods
        /// <summary>
        /// No options and no source, so the configuration file path is looked up in the registry.
        /// </summary>
        public SlaveProject() : this(null, null)
        {
        }

        /// <summary>
        /// Used only by CopyTo. It does not load anything and starts from a cleared project.
        /// </summary>
        private SlaveProject(Options options)
        {
            _Options = options;
            ClearCurrentProject();
        }

        /// <summary>
        /// Loads from the given folder or file with no options.
        /// </summary>
        public SlaveProject(string projectsource) : this(null, projectsource)
        {
        }

        /// <summary>
        /// Creates a slave project based on the file(s) that are made available in the passed directory or files
        /// </summary>
        /// <param name="options">options use during the project creation</param>
        /// <param name="projectsource">if empty the default configuration file will be used</param>
        public SlaveProject(Options options, string projectsource)
        {
            // store options
            _Options = options;

            string configurationFiles = projectsource;

            // use predefined configuration file if no argument is passed
            if (String.IsNullOrEmpty(configurationFiles))
            {
                RegistryKey key = Registry.LocalMachine;
                // The native registry view is read first, and the Wow6432Node path is tried only
                // if that gives no value. A missing key, a missing value or a read error leaves
                // the path empty.
                key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Privalix\\ET9300", false);
                #region check registrykey on 64bit system
                if (key != null)
                {
                    try
                    {
                        object value = key.GetValue("et9300configfile");
                        if (value != null)
                        {
                            configurationFiles = value.ToString();
                        }
                    }
                    catch
                    {
                    }
                    key.Close();
                }

                if (String.IsNullOrEmpty(configurationFiles))
                {
                    key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Privalix\\ET9300", false);
                    #region check registrykey on 32bit system
                    if (key != null)
                    {
                        try
                        {
                            object value = key.GetValue("et9300configfile");
                            if (value != null)
                            {
                                configurationFiles = value.ToString();
                            }
                        }
                        catch
                        {
                        }
                        key.Close();
                    }
                    #endregion
                }
                #endregion
            }

            // in case there was no project file or a problem with opening it, the project shouldbe cleared
            if (String.IsNullOrEmpty(configurationFiles) || !CreateProject(configurationFiles))
            {
                // Reached when no path was found or loading returned false. Exceptions thrown
                // while resolving or loading are not caught here and leave the constructor.
                ClearCurrentProject();
            }

            #region check if all predefined settings are available in the project
            // Each public property of SettingNames is read with a null target and its value
            // checked as a setting name. A single missing name marks the project legacy. Example:
            // a cleared project has no settings, so it is legacy whenever SettingNames has any
            // property.
            foreach (PropertyInfo info in typeof(SettingNames).GetProperties())
            {
                object value = info.GetValue(null, null);
                if (!SlaveSettings.Contains(value as string))
                {
                    LegacyProject = true;
                }
            }
            #endregion
        }

        #endregion

        #region create project
        /// <summary>
        /// Resolves prjsource to an input file, chooses the source folder used for file entries,
        /// and rebuilds the collections from the root element's children. It returns true or
        /// throws, and the caller clears the project only on false.
        /// </summary>
        private bool CreateProject(string prjsource)
        {
            string prjInputFile = String.Empty;
            string sourceDir = string.Empty;
            bool success = true;

            if (String.IsNullOrEmpty(prjsource))
            {
                throw new ArgumentNullException("prjsource");
            }
            Logger.Instance.AppendToLogger("Create slave project based on '{0}'", prjsource);
            // Null here means the path is neither an existing folder nor an existing file with an
            // accepted ending. A folder without a configuration file has already thrown inside the
            // call.
            prjInputFile = GetGetProjectInputFile(prjsource);
            if (String.IsNullOrEmpty(prjInputFile))
            {
                throw new ArgumentException(String.Format("Failed to get project input based on '{0}'", prjsource));
            }
            if (!File.Exists(prjInputFile))
            {
                throw new ArgumentException(String.Format("Not existing project input created from '{0}'", prjsource));
            }
            // An .esp input becomes the project file and leaves sourceDir empty. Any other input
            // is treated as a configuration file and sets only _ConfigFile.
            if (prjInputFile.EndsWith(".esp"))
            {
                _ProjectFile = prjInputFile;
            }
            else
            {
                // get the isource code folder from the config file input
                sourceDir = Path.GetDirectoryName(prjInputFile);
                // Only the top level of the folder is searched for .c files.
                if (Directory.GetFiles(sourceDir, "*.c").Length == 0)
                {
                    // check second level
                    if (sourceDir.EndsWith(@"\cfg"))
                    {
                        sourceDir = sourceDir.Substring(0, sourceDir.Length - 4) + @"\src";
                        // Falls back to the sibling "src" folder when the config folder holds no C
                        // files, e.g. "...\Proj\cfg" becomes "...\Proj\src". A missing "src"
                        // folder or one without C files leaves no source folder.
                        if (!Directory.Exists(sourceDir) || Directory.GetFiles(sourceDir, "*.c").Length == 0)
                        {
                            sourceDir = String.Empty;
                        }
                    }
                    else
                    {
                        // A folder with no C files whose path does not end in \cfg (checked
                        // case-sensitively) gets no source folder.
                        sourceDir = String.Empty;
                    }
                }
            }


            // Set before parsing, so it keeps this path even if parsing throws.
            _ConfigFile = prjInputFile;
            #region read project from input file
            try
            {
                ConfigXmlDoc cfgDoc = new ConfigXmlDoc(prjInputFile);

                // Only these two root names are accepted; any other root throws FileLoadException
                // below.
                if ((cfgDoc.DocumentElement.Name == "SlaveCodeConfigurations") || (cfgDoc.DocumentElement.Name == "SlaveConfiguratorProject"))
                {
                    XmlNode xmlNode = null;
                    // Fresh collections replace any earlier ones. The new file collection needs
                    // its handlers attached here.
                    _SlaveSettings = new SlaveSettingCollection();
                    _SettingConflicts = new SettingsConflictCollection();
                    _SlaveFiles = new SlaveFileCollection();
                    _SlaveFiles.FilePropertyChanged += File_PropertyChanged;
                    _SlaveFiles.CollectionChanged += this._SlaveFiles_CollectionChanged;
                    _EsiFragments = new List<EsiFragment>();
                    // Goes through the setter, which would remove an earlier application's files.
                    // In a newly constructed project it is already null, so nothing happens.
                    Application = null;

                    #region extract settings
                    // loop on all nodes
                    for (int i = 0; i < cfgDoc.DocumentElement.ChildNodes.Count; i++)
                    {
                        xmlNode = cfgDoc.DocumentElement.ChildNodes[i];

                        // loop on all root node childs
                        if (xmlNode.NodeType == XmlNodeType.Element)
                        {
                            // Element names not listed in the switch match no case and are
                            // ignored.
                            switch (xmlNode.Name)
                            {
                                case "Settings":
                                    {
                                        // loop on all requested settings nodes nodes
                                        foreach (XmlNode child in xmlNode.ChildNodes)
                                        {
                                            // check the current node
                                            if (child.Name == "Setting")
                                            {
                                                // A setting whose Name comes out empty is dropped
                                                // without error and is never subscribed.
                                                SlaveSetting s = new SlaveSetting(this, child);

                                                #region Create new setting in collection
                                                if (!String.IsNullOrEmpty(s.Name))
                                                {
                                                    _SlaveSettings.Add(s);
                                                    s.PropertyChanged += Setting_PropertyChanged;
                                                }
                                                #endregion

                                            }
                                            else
                                            {
                                                // Any child not named Setting aborts the whole load.
                                                throw new FileLoadException("File " + prjInputFile + " is not a valid SSC Tool file." + Environment.NewLine + "Invalid child element (" + child.Name + ") in \"Settings\" node.");
                                            }
                                        }

                                        // A Settings node that yields no named setting aborts
                                        // loading. With several Settings nodes, the count covers
                                        // all settings gathered so far.
                                        if (_SlaveSettings == null || _SlaveSettings.Count < 1)
                                        {
                                            throw new System.Xml.XmlException("Failed to read settings from file(" + prjInputFile + ")");
                                        }
                                        continue;
                                    }
                                // parse setting conflict node
                                case "SettingConflicts":
                                    {
                                        // Replaces the collection created above, and a later
                                        // SettingConflicts node would replace an earlier one.
                                        _SettingConflicts = new SettingsConflictCollection(xmlNode, this);
                                        continue;
                                    }
                                case "Configurations":
                                    {
                                        // Without the attribute, the value becomes null rather
                                        // than keeping an earlier one.
                                        if (xmlNode.Attributes["MinSSCVersion"] != null)
                                        {
                                            _PredefConfigSscVersion = xmlNode.Attributes["MinSSCVersion"].Value;
                                        }
                                        else
                                        {
                                            _PredefConfigSscVersion = null;
                                        }

                                        continue;
                                    }

                                case "Migrations":
                                    {
                                        // Assigned only when a Migrations node exists; otherwise
                                        // SettingsMigration keeps its earlier value.
                                        SettingsMigration = new SettingMigrationCollection(xmlNode);
                                        continue;
                                    }

                                // parse load list
                                #region extract Application files
                                case "Files":
                                    {
                                        // check for valid entries
                                        foreach (XmlNode child in xmlNode.ChildNodes)
                                        {
                                            if (child.Name == "File")
                                            {
                                                // sourceDir is empty for .esp input and for
                                                // configuration folders without C sources.
                                                SlaveFile nf = new SlaveFile(child, sourceDir, false, false);
                                                // The collection's Contains decides what counts as a
                                                // duplicate. A new file is added, and if adding
                                                // fails the error is logged and loading continues.
                                                if (!_SlaveFiles.Contains(nf))
                                                {
                                                    try
                                                    {
                                                        _SlaveFiles.Add(nf);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to add '{0}', {1}", nf.Name, ex.Message);
                                                    }
                                                }
                                                else
                                                {
                                                    // A duplicate replaces the existing entry only when
                                                    // it is both a user file and an application file and
                                                    // an application element came earlier in the
                                                    // document. Any other duplicate is only logged, as
                                                    // an error when it lacks the user flag.
                                                    if (nf.Flags.HasFlag(FileFlags.UserFile))
                                                    {
                                                        if ((Application != null) && (nf.Flags.HasFlag(FileFlags.ApplFile)))
                                                        {
                                                            try
                                                            {
                                                                // Add with the second argument true is used only on
                                                                // this replacement path.
                                                                _SlaveFiles.Add(nf, true);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to overwrite user file '{0}', {1}", nf.Name, ex.Message);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Logger.Instance.AppendToLogger("The user file '{0}' has already been added.", nf.Name);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Logger.Instance.AppendToLogger(LogLevel.Error, "The SSC file '{0}' has already been added.", nf.Name);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Like the Settings node, any child not named File
                                                // aborts the load.
                                                throw new FileLoadException("File " + prjInputFile + " is not a valid SSC Tool file." + Environment.NewLine + "Invalid child element (" + child.Name + ") in \"Files\" node.");
                                            }
                                        }
                                        continue;
                                    }
                                #endregion
                                // parse the ESI fragments
                                case "ESI":
                                    {
                                        // Each ESI node becomes one fragment, built with the
                                        // settings collection as parsed up to this point.
                                        _EsiFragments.Add(new EsiFragment(xmlNode, _SlaveSettings));
                                        continue;
                                    }
                                case "SettingNodes":
                                    {
                                        // create the nodes element if needed
                                        if (_SettingGroupInfos == null)
                                        {
                                            // Created on first use, because the public constructor
                                            // gets here before ClearCurrentProject has ever run.
                                            _SettingGroupInfos = new SettingGroupInfoCollection();
                                        }

                                        foreach (XmlNode child in xmlNode.ChildNodes)
                                        {
                                            if (child.Name == "SettingNode")
                                            {
                                                SettingGroupInfo initem = new SettingGroupInfo();
                                                if (child.Attributes["Path"] != null)
                                                {
                                                    initem.Path = child.Attributes["Path"].Value;
                                                    // An entry is kept only when it has both Path and
                                                    // Advanced; without Advanced it is dropped, not
                                                    // defaulted. Advanced is lower-cased and parsed, and
                                                    // any value bool.TryParse rejects, such as 'yes',
                                                    // gives false. A path that is already present is
                                                    // skipped, so the first entry wins.
                                                    if (child.Attributes["Advanced"] != null)
                                                    {
                                                        bool adnvanced = false;
                                                        bool.TryParse(child.Attributes["Advanced"].Value.ToLower(), out adnvanced);
                                                        initem.Advanced = adnvanced;

                                                        if (!_SettingGroupInfos.Contains(initem.Path))
                                                        {
                                                            _SettingGroupInfos.Add(initem);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        continue;
                                    }
                                case "AdditionalObjects":
                                    {
                                        try
                                        {
                                            // Only the first Dictionary child is read. A missing
                                            // one is logged and the node is skipped, and a parse
                                            // failure is logged and leaves _AdditionalObjects
                                            // unchanged.
                                            XmlNode objHandle = xmlNode.SelectSingleNode("Dictionary");
                                            if (objHandle == null)
                                            {
                                                Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to get Dictionary element.");
                                                continue;
                                            }

                                            _AdditionalObjects = new ObjectInfoCollection(objHandle);
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to parse the additional objects element. " + ex.Message);
                                        }
                                        break;
                                    }
                                case "Application":
                                    {
                                        try
                                        {
                                            // Goes through the Application setter, which loads the
                                            // application's files and updates related settings. A
                                            // failure is logged and loading continues.
                                            Application = new SlaveApplication(xmlNode);
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to parse the Application element. " + ex.Message);
                                        }
                                        break;
                                    }
                                // workaround to read SSC v0.3 beta b (ET9300)
                                case "Applications": // obsolete element; only the active application will be parsed
                                    {
                                        Logger.Instance.AppendToLogger(LogLevel.Warning, "Obsolete Element 'Applications' (only the active application will be parsed)");

                                        // get the active application
                                        string selecteApplication = null;
                                        // Without SelectedApplication the name to match is null.
                                        if (xmlNode.Attributes["SelectedApplication"] != null)
                                        {
                                            selecteApplication = xmlNode.Attributes["SelectedApplication"].Value;
                                        }

                                        // check for valid entries
                                        foreach (XmlNode child in xmlNode.ChildNodes)
                                        {
                                            // Children other than Application are logged and
                                            // skipped, not fatal as they are in Settings or Files.
                                            if (child.Name != "Application")
                                            {
                                                Logger.Instance.AppendToLogger(LogLevel.Error, "Invalid child element in 'Applications' element.");
                                            }
                                            else
                                            {
                                                // The dictionary is expected at Dict/Dictionary, and
                                                // an entry without it is skipped.
                                                XmlNode objHandle = child.SelectSingleNode("Dict/Dictionary");
                                                if (objHandle == null)
                                                {
                                                    Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to get Dictionary element.");
                                                    continue;
                                                }

                                                // skip not active application
                                                if ((xmlNode.ChildNodes.Count > 1) && ((child.Attributes["Name"] == null) || (child.Attributes["Name"].Value != selecteApplication)))
                                                {
                                                    Logger.Instance.AppendToLogger(LogLevel.Warning, "Skip not active application");
                                                    continue;
                                                }

                                                ObjectInfoCollection objCol = null;
                                                try
                                                {
                                                    objCol = new ObjectInfoCollection(objHandle);

                                                    // An unnamed dictionary takes the selected
                                                    // application name, which may be null.
                                                    if (String.IsNullOrEmpty(objCol.Name))
                                                    {
                                                        objCol.Name = selecteApplication;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to parse the  Dictionary element.");
                                                    Logger.Instance.AppendToLogger(ex);
                                                    continue;
                                                }

                                                #region read the application attributes
                                                foreach (XmlAttribute element in child.Attributes)
                                                {
                                                    // In this inner switch, continue moves on to the
                                                    // next attribute. Each numeric attribute must parse
                                                    // as a UInt16 from 0 to 65535. For example, '70000'
                                                    // or '0x10' fails, is logged and leaves the property
                                                    // unset.
                                                    UInt16 tmpVal;
                                                    switch (element.Name)
                                                    {
                                                        case "DeviceProfile":
                                                            {
                                                                if (UInt16.TryParse(element.Value, out tmpVal))
                                                                {
                                                                    objCol.DeviceProfile = tmpVal;
                                                                    continue;
                                                                }
                                                                Logger.Instance.AppendToLogger(LogLevel.Error, String.Format("Failed to convert '{0}' ({1}) to Uint16", element.Value, element.Name));
                                                                continue;
                                                            }
                                                        case "ModuleProfile":
                                                            {
                                                                if (UInt16.TryParse(element.Value, out tmpVal))
                                                                {
                                                                    objCol.ModuleProfile = tmpVal;
                                                                    continue;
                                                                }
                                                                Logger.Instance.AppendToLogger(LogLevel.Error, String.Format("Failed to convert '{0}' ({1}) to Uint16", element.Value, element.Name));
                                                                continue;
                                                            }
                                                        case "ObjectIndexIncrement":
                                                            {
                                                                if (UInt16.TryParse(element.Value, out tmpVal))
                                                                {
                                                                    objCol.ObjectIndexIncrement = tmpVal;
                                                                    continue;
                                                                }

                                                                Logger.Instance.AppendToLogger(LogLevel.Error, String.Format("Failed to convert '{0}' ({1}) to Uint16", element.Value, element.Name));
                                                                continue;
                                                            }
                                                        case "PdoMappingObjectIndexIncrement":
                                                            {
                                                                if (UInt16.TryParse(element.Value, out tmpVal))
                                                                {
                                                                    objCol.PdoMappingObjectIndexIncrement = tmpVal;
                                                                    continue;
                                                                }
                                                                Logger.Instance.AppendToLogger(LogLevel.Error, String.Format("Failed to convert '{0}' ({1}) to Uint16", element.Value, element.Name));
                                                                continue;
                                                            }

                                                        default:
                                                            {
                                                                // Name is already handled by the filter above, and
                                                                // any other unknown attribute is only logged.
                                                                if (element.Name != "Name")
                                                                {
                                                                    Logger.Instance.AppendToLogger(LogLevel.Error, String.Format("Unknown application attribute '{0}'", element.Name));
                                                                }
                                                                break;
                                                            }
                                                    }
                                                }
                                                #endregion read the application attributes

                                                try
                                                {
                                                    // Each entry that passes the filter goes through the
                                                    // setter, so if several pass, the last one becomes
                                                    // the application.
                                                    Application = new SlaveApplication(objCol);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to create slave application instance.");
                                                    Logger.Instance.AppendToLogger(ex);
                                                }
                                            }
                                        }
                                        break;
                                    }
                            }
                        }
                        else if (xmlNode.NodeType == XmlNodeType.Comment)
                        {
                            // Only root-level comments are recorded, and each replaces the
                            // previous one, so the last one is kept.
                            _ConfigFileComment = xmlNode.InnerText;
                        }
                    }
                    #endregion extract settings
                }
                else
                {
                    throw new FileLoadException("File " + prjInputFile + " is not a valid SSC Tool file." + Environment.NewLine + "Invalid document element.");
                }

                // update latest used version
                // project must be resaved to apply new version number
                _BasicSscVersion = cfgDoc.SSCVersion;
                _ConfigFileVersion = cfgDoc.FileVersion;

                // get the source code output dir
                if (cfgDoc.DocumentElement != null)
                {
                    // Both root attributes are optional, and a missing one leaves the earlier
                    // value, which is null in a newly constructed project.
                    XmlAttribute atr = cfgDoc.DocumentElement.Attributes["SourceCodeOutputDir"];
                    if (atr != null)
                    {
                        // Stored as written in the file, which is the relative form the getter
                        // resolves against the project file's folder.
                        _SourceCodeOutputDir = atr.Value;
                    }

                    atr = cfgDoc.DocumentElement.Attributes["EsiOutputDir"];
                    if (atr != null)
                    {
                        EsiOutputDir = atr.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                // hand exception to son; no need to log
                throw ex;
            }
            #endregion

            // if a project has been loaded the project would be saved initially
            if (_isSaved == String.IsNullOrEmpty(_ProjectFile))
            {
                // In a new instance _isSaved starts false. Loading an .esp makes the condition
                // true, so the flag becomes true and a notification is raised. Loading a
                // configuration file leaves _ProjectFile empty, so the condition is false and the
                // project stays unsaved.
                _isSaved = !String.IsNullOrEmpty(_ProjectFile);
                OnPropertyChanged("ProjectSaved");
            }
            return success;
        }
        #endregion

        /// <summary>
        /// clears the current slave project
        /// </summary>
        private void ClearCurrentProject()
        {
            // A cleared project reports itself as saved, and no ProjectSaved notification is
            // raised here.
            _isSaved = true;
            _BasicSscVersion = String.Empty;
            _ConfigFile = String.Empty;
            _ConfigFileVersion = String.Empty;
            _ProjectFile = String.Empty;
            EsiOutputDir = string.Empty;
            _SourceCodeOutputDir = string.Empty;

            #region clear collection
            // Existing collections are emptied in place, so subscriptions already on the file
            // collection still apply. New ones are created only when none exists yet.
            if (_SettingConflicts == null)
            {
                _SettingConflicts = new SettingsConflictCollection();
            }
            else
            {
                _SettingConflicts.Clear();
            }

            if (_SlaveFiles == null)
            {
                _SlaveFiles = new SlaveFileCollection();
                _SlaveFiles.FilePropertyChanged += File_PropertyChanged;
                _SlaveFiles.CollectionChanged += this._SlaveFiles_CollectionChanged;
            }
            else
            {
                _SlaveFiles.Clear();
            }
            if (_SlaveSettings == null)
            {
                _SlaveSettings = new SlaveSettingCollection();
            }
            else
            {
                // Handlers are detached before clearing so removed settings no longer notify this
                // project.
                for (int i = 0; i < _SlaveSettings.Count; i++)
                {
                    _SlaveSettings[i].PropertyChanged -= Setting_PropertyChanged;
                }
                _SlaveSettings.Clear();
            }

            // Emptied but never created here, so it stays null until a Migrations node is loaded.
            if (this.SettingsMigration != null)
            {
                this.SettingsMigration.Clear();
            }

            if (this._EsiFragments == null)
            {
                this._EsiFragments = new List<EsiFragment>();
            }
            else
            {
                _EsiFragments.Clear();
            }

            _ConfigFileComment = String.Empty;
            _PredefConfigSscVersion = null;
            // Replaced with a new empty collection rather than cleared.
            _SettingGroupInfos = new SettingGroupInfoCollection();
            // Runs after files and settings are emptied, so the setter removes from an empty file
            // list and skips the settings update because no settings remain.
            Application = null;
            // Reset here, and the public constructor re-evaluates it after loading.
            LegacyProject = false;
            #endregion
        }

        /// <summary>
        /// Destroy SlaveProject object
        /// </summary>
        public void Dispose()
        {
            // Exceptions during cleanup are swallowed. Settings are unsubscribed but not disposed.
            try
            {
                #region unregister handler
                if (_SlaveFiles != null)
                {
                    _SlaveFiles.FilePropertyChanged -= File_PropertyChanged;
                    _SlaveFiles.CollectionChanged -= this._SlaveFiles_CollectionChanged;
                    _SlaveFiles.Dispose();
                }
                if (_SlaveSettings != null)
                {
                    for (int i = 0; i < _SlaveSettings.Count; i++)
                    {
                        _SlaveSettings[i].PropertyChanged -= Setting_PropertyChanged;
                    }
                }
                #endregion
            }
            catch { }
        }
        #region static information methods
        /// <summary>
        /// gets the input file for the slave project based on the available directory or file informaion
        /// allowed inputs are: project folder, project(.xml). solution (.esp), cfg-folder, src-folder
        /// </summary>
        /// <param name="projectsource"></param>
        /// <returns></returns>
        public static string GetGetProjectInputFile(string projectsource)
        {
            // An existing folder gives its cfg\SlaveConfigFile.xml, or failing that
            // cfg\SlaveConfigFile.escfg, and throws if neither exists. An existing file ending in
            // SlaveConfigFile.xml, .esp or .escfg is returned unchanged. Anything else returns
            // null.
            string fileToUse = null;
            if (Directory.Exists(projectsource))
            {
                // get the parent folder if the seleceted folder ist a pure source folder
                string dstFolder = Path.GetFullPath(projectsource);
                // Example: 'C:\Work\src' and 'C:\Work\src\' both move up to 'C:\Work\', and so
                // does any folder name ending in src, such as 'mysrc'.
                if (dstFolder.EndsWith("src") || dstFolder.EndsWith(@"src\"))
                {
                    dstFolder = Path.GetFullPath(Path.Combine(dstFolder, @"..\"));
                }

                #region get predefined files from cfg folder
                // The .xml name is checked first, so it wins when both files exist.
                fileToUse = Path.Combine(dstFolder, @"cfg\SlaveConfigFile.xml");
                if (File.Exists(fileToUse))
                {
                    return fileToUse;
                }
                fileToUse = Path.Combine(dstFolder, @"cfg\SlaveConfigFile.escfg");
                if (File.Exists(fileToUse))
                {
                    return fileToUse;
                }
                #endregion
                throw new System.IO.FileNotFoundException(String.Format("No slave configuration file found in the selected folder '{0}'", projectsource));
            }

            else if (File.Exists(projectsource))
            {
                // check if filename is the correct one
                if (projectsource.EndsWith("SlaveConfigFile.xml"))
                {
                    return projectsource;
                }
                if (projectsource.EndsWith(".esp"))
                {
                    return projectsource;
                }
                if (projectsource.EndsWith(".escfg"))
                {
                    return projectsource;
                }
            }
            // Null here: the path is neither an existing folder nor an existing file with an
            // accepted ending.
            return fileToUse;
        }

        /// <summary>
        /// gets the ssc tool version that has been used for the last save
        /// </summary>
        /// <param name="projectsource">the project source directory; the project file; the solution file</param>
        /// <returns>the saved version or null if no version attribute has been found</returns>
        public static Version GetSscVersion(string projectsource)
        {
            // A folder without a configuration file makes this call throw rather than return null.
            string prjFile = GetGetProjectInputFile(projectsource);

            // File.Exists returns false for null, which covers the unresolved case.
            if (!File.Exists(prjFile))
            {
                return null;
            }

            ConfigXmlDoc cfgDoc = new ConfigXmlDoc(prjFile);
            // Only the root attribute is read, and any other root name gives null.
            if ((cfgDoc.DocumentElement.Name == "SlaveCodeConfigurations") || (cfgDoc.DocumentElement.Name == "SlaveConfiguratorProject"))
            {
                if (cfgDoc.DocumentElement.Attributes["SSCVersion"] != null)
                {
                    try
                    {
                        // System.Version needs at least a major and a minor part: '5.12' parses,
                        // while '5' or 'abc' throws and gives null.
                        return new Version(cfgDoc.DocumentElement.Attributes["SSCVersion"].Value);

                    }
                    catch
                    {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// gets the ssc tool version that has been used for the last save
        /// </summary>
        /// <param name="projectsource">the project source directory; the project file; the solution file</param>
        /// <returns>the saved version or null if no version attribute has been found</returns>
        public static Version GetToolVersion(string projectsource)
        {
            // Resolves the input and fails in the same ways as GetSscVersion, but reads the
            // ToolVersion attribute.
            string prjFile = GetGetProjectInputFile(projectsource);

            if (!File.Exists(prjFile))
            {
                return null;
            }

            ConfigXmlDoc cfgDoc = new ConfigXmlDoc(prjFile);
            if ((cfgDoc.DocumentElement.Name == "SlaveCodeConfigurations") || (cfgDoc.DocumentElement.Name == "SlaveConfiguratorProject"))
            {
                if (cfgDoc.DocumentElement.Attributes["ToolVersion"] != null)
                {
                    try
                    {
                        // '5.12' parses, while a single number or text throws and gives null.
                        return new Version(cfgDoc.DocumentElement.Attributes["ToolVersion"].Value);

                    }
                    catch
                    {
                    }
                }
            }
            return null;
        }
        #endregion

        #region handle events
        /// <summary>
        /// Send notification
        /// </summary>
        /// <param name="property">Property i.e. </param>
        private void OnPropertyChanged(string property)
        {
            if (ProjectPropertyChanged != null)
            {
                // Callers in this class pass literal property names such as "ProjectSaved".
                ProjectPropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Raises the ProgressChanged event.
        /// </summary>
        /// <param name="cur">Current Step</param>
        /// <param name="max">Maximum steps</param>
        /// <param name="text">Text of the current step</param>
        private void OnProgressChanged(int cur, int max, string text)
        {
            if (ProgressChanged != null)
            {
                // Passes the arguments on unchanged, and with no subscriber the call does nothing.
                ProgressChanged(cur, max, text);
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Saves the configuration into a file specified while loading or previous save
        /// </summary>
        public void Save()
        {
            // An empty string means the current project file.
            Save(string.Empty);
        }

        /// <summary>
        /// Writes the ConfigFile having the currently opened configuration
        /// In case there was no file specified while loading or is empty the file will be stored in the same file opened
        /// </summary>
        /// <param name="DstFile">Destination Configuration File</param>
        public void Save(string DstFile)
        {
            // Example: Save() on a project loaded from x.esp writes back to x.esp. A project read
            // from a configuration file has no project file yet, so it needs an explicit path.
            if (string.IsNullOrEmpty(DstFile))
            {
                DstFile = _ProjectFile;
            }

            if (string.IsNullOrEmpty(DstFile))
            {
                throw new ArgumentNullException("Save Project failed no file is specified");
            }

            // If writing throws, _ProjectFile and the saved flag stay unchanged, because they are
            // updated only after this call.
            CreateConfiguratorFile(DstFile, false, null);

            // After this, Save() without a path and the SourceCodeOutputDir getter both use this
            // file.
            _ProjectFile = DstFile;
            _isSaved = true;
            OnPropertyChanged("ProjectSaved");
        }
        #endregion
    }
}
