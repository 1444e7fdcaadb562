/*
 * Represents one file of a slave project in memory, holding its content as lines of text or raw
 * bytes, together with its type, flags, version, summary and change history. Instances are built
 * from a file on disk, from generated lines, from a project XML File node, or from a configuration
 * file entry. CreateXmlElement writes the same node shape that the XML constructor reads back,
 * with binary content stored as hex. For source and header text, ReadFileInformation parses the
 * version, group summary and history entries out of the comments. ReadFileContent and
 * UpdateSourceFileContent run that parse again after each content change and then raise
 * PropertyChanged for Content. Files with the UserFile flag get a FileSystemWatcher on their local
 * path that reloads the content on change until Dispose detaches it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using ET9300Utilities.ET9300Project.Configuration;
using ET9300Utilities.SystemFunctions;
using ET9300Utilities.ApplicationHandler;
using Path = System.IO.Path;

namespace ET9300Utilities.ET9300Project
{
    #region :: Enumerations ::

    /// <summary>
    /// The bits combine freely; CreateXmlElement writes each set bit as a "true" attribute of a
    /// Flags child node, and the XML constructor reads them back without regard to case.
    /// </summary>
    [Flags]
    public enum FileFlags
    {
        /// <summary>
        /// With no bit set, CreateXmlElement writes no Flags child node at all.
        /// </summary>
        None = 0x00,
        //Display -------------------------------------
        /// <summary>
        /// Visible in SSC project file display 
        /// </summary>
        HwFile = 0x01,
        //Custom --------------------------------------
        /// <summary>
        /// Customer Specific file (not shown in online)
        /// </summary>
        UserFile = 0x02,
        //Build ---------------------------------------
        /// <summary>
        /// Include in project build-on-the-fly 
        /// </summary>
        ApplFile = 0x04,
    };

    /// <summary>
    /// Source, header and patch content is kept as string[] lines, while binary and notdefined
    /// files are read from disk as raw bytes by ReadFileContent.
    /// </summary>
    public enum SlaveFileType
    {
        binary,
        header,
        source,
        patch,
        notdefined
    };

    #endregion

    /// <summary>
    /// Slave File class (single file)
    /// </summary>
    public class SlaveFile : AdminInstanceCheck, IDisposable
    {
        #region :: Class Variables ::

        #region Private Variables

        /// <summary>
        /// Set once Dispose(bool) has run, so a second call does nothing.
        /// </summary>
        private bool isdisposed = false;

        /// <summary>
        /// Created only for files with the UserFile flag; its Changed event reloads the local file
        /// through ReadFileContent.
        /// </summary>
        private FileSystemWatcher _FileWatch = null;

        /// <summary>
        /// Image for file display
        /// </summary>
        private System.Drawing.Image _FileImage;

        /// <summary>
        /// File name to display (Parent folder - file name)
        /// </summary>
        private string _Name = string.Empty;

        /// <summary>
        /// Null or empty until a version is parsed from the text, taken from a binary's product
        /// version, or copied from a project or configuration file; the Version property shows "-"
        /// in both cases.
        /// </summary>
        private string _Version = string.Empty;

        private SlaveFileType _FileType = SlaveFileType.notdefined;

        /// <summary>
        /// Holds string[] lines for text types, byte[] for binary types, or null when nothing could
        /// be read; ContentEqual and CreateXmlElement only handle the two array types.
        /// </summary>
        private Object _Content = null;

        /// <summary>
        /// Read from the XML Expression attribute, copied by the copy constructor and written back
        /// only when non-empty; nothing in this class evaluates it.
        /// </summary>
        private string _ActiveExpression = string.Empty;

        /// <summary>
        /// Changed through the Flags setter, UpdateFileFlags or the constructors; the icon choice
        /// and watcher creation depend on the UserFile bit.
        /// </summary>
        private FileFlags _Flags = FileFlags.None;

        /// <summary>
        /// Rebuilt by ReadFileInformation from the comments of text content; only entries that
        /// carry a markup text are kept.
        /// </summary>
        private SlaveFileChangeLogCollection _HistoryLog = null;

        /// <summary>
        /// Local file path
        /// </summary>
        private string _LocalFile = string.Empty;

        /// <summary>
        /// Summary text from the last defgroup or addtogroup line that ReadFileInformation reached;
        /// cleared whenever the content is read again.
        /// </summary>
        private string _Summary = string.Empty;

        /// <summary>
        /// Set to DateTime.Now after each content load or update, not to the file system timestamp.
        /// </summary>
        private DateTime _LastChanged;
        #endregion

        #region Events

        /// <summary>
        /// Raised for FileType changes and, under the name "Content", after ReadFileContent or
        /// UpdateSourceFileContent replace the content; when triggered by the watcher it fires on a
        /// thread-pool thread.
        /// </summary>
        internal event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Accessors

        public Image FileImage
        {
            get
            {
                return _FileImage;
            }
        }

        public string Name
        {
            get { return _Name; }
        }

        /// <summary>
        /// Reports "-" for a null or empty version; the setter stores any new value without raising
        /// PropertyChanged.
        /// </summary>
        [ReadOnly(true)]
        public string Version
        {
            get
            {
                if (string.IsNullOrEmpty(_Version))
                {
                    return "-";
                }
                return _Version;
            }
            set
            {
                if (_Version != value)
                {
                    _Version = value;
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes; setting a new type does not
        /// read or parse the content again.
        /// </summary>
        public SlaveFileType FileType
        {
            get
            {
                return _FileType;
            }
            set
            {
                if (_FileType != value)
                {
                    _FileType = value;

                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("FileType"));
                    }
                }
            }
        }

        /// <summary>
        /// File Content (Text; Binary; null)
        /// </summary>
        [Browsable(false)]
        public Object Content
        {
            get { return _Content; }
        }

        /// <summary>
        /// Null content, a zero-length byte[] or string[], and an empty string count as empty,
        /// while content of any other type counts as non-empty; a string[] holding one empty line
        /// has Length 1 and is therefore not empty.
        /// </summary>
        public bool ContentNullOrEmpty
        {
            get
            {
                if (Content == null)
                {
                    return true;
                }

                string[] SourceString;

                byte[] SourceBytearray = Content as byte[];
                if (SourceBytearray != null)
                {
                    return (SourceBytearray.Length == 0);
                }

                SourceString = Content as string[];
                if (SourceString != null)
                {
                    return (SourceString.Length == 0);
                }

                string ContentText = Content as string;
                return (ContentText != null) && string.IsNullOrEmpty(ContentText);
            }
        }

        /// <summary>
        /// Source file expression value
        /// </summary>
        internal string ActiveExpression
        {
            get { return _ActiveExpression; }
        }

        public FileFlags Flags
        {
            get { return _Flags; }
            // The setter requires the HwFile bit, and any bit outside the three named flags, to
            // stay as it was; only UserFile and ApplFile may change, so None to ApplFile passes
            // but None to HwFile throws.
            set
            {
                if (_Flags != value)
                {
                    if (((_Flags & ~(FileFlags.UserFile | FileFlags.ApplFile)) != (value & ~(FileFlags.UserFile | FileFlags.ApplFile))))
                    {
                        throw new Exception(string.Format("The file flags '{0}' are not valid (onlye the 'appl' and 'hw' flag are writeable)", value));
                    }
                    _Flags = value;
                }
            }
        }

        /// <summary>
        /// History Log of the source code file
        /// </summary>       
        public SlaveFileChangeLogCollection HistoryLog
        {
            get
            {
                return _HistoryLog;
            }
        }

        public string LocalFile
        {
            get
            {
                return _LocalFile;
            }
        }

        public string Summary
        {
            get
            {
                return _Summary;
            }
        }

        public DateTime LastChanged
        {
            get
            {
                return _LastChanged;
            }
        }

        #endregion

        #endregion

        #region :: Base Methods ::

        public override string ToString()
        {
            return _Name;
        }

        /// <summary>
        /// Names are compared with ordinal, case-sensitive string equality, and a file also equals
        /// a plain string holding its name; any other object falls back to the base class Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            SlaveFile ComparativeFile = obj as SlaveFile;
            if (ComparativeFile != null)
            {
                return _Name.Equals(ComparativeFile.Name);
            }

            string StrObj = obj as String;
            if (StrObj != null)
            {
                return _Name.Equals(StrObj);
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Check if content of files are identical,
        /// Version is not 
        /// </summary>
        /// <param name="cmpfile"></param>
        /// <returns></returns>
        public bool ContentEqual(SlaveFile cmpfile)
        {
            // Returns true when both contents are empty under ContentNullOrEmpty; otherwise both
            // must be string[] with equal lines or byte[] with equal bytes, of the same length.
            // Mixed types, different lengths or any other content type give false, and name and
            // version are not compared.
            if(cmpfile == null)
            {
                return false;
            }

            if (this.ContentNullOrEmpty && cmpfile.ContentNullOrEmpty)
            {
                return true;
            }

            string[] SourceString = Content as string[];
            string[] TargetString = cmpfile.Content as string[];

            if ((SourceString != null) && (TargetString != null))
            {
                // Lines are compared with plain string equality, so a change in trailing
                // whitespace alone makes the contents differ.
                if (SourceString.Length == TargetString.Length)
                {
                    for (int i = 0; i < SourceString.Length; i++)
                    {
                        if (SourceString[i] != TargetString[i])
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }

            byte[] SourceBytearray = Content as byte[];
            byte[] TargetBytearray = cmpfile.Content as byte[];

            if ((SourceBytearray != null) && (TargetBytearray != null))
            {
                if (SourceBytearray.Length == TargetBytearray.Length)
                {
                    for (int i = 0; i < SourceBytearray.Length; i++)
                    {
                        if (SourceBytearray[i] != TargetBytearray[i])
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }


            return false;
        }

        /// <summary>
        /// Hashes the name alone, matching Equals, so the hash equals that of the name string
        /// itself.
        /// </summary>
        public override int GetHashCode()
        {
            return _Name == null ? 0 : _Name.GetHashCode();
        }
        #endregion


        #region :: Public void Contructor ::

        /// <summary>
        /// Initial method that setup the slave file by default
        /// </summary>
        internal SlaveFile()
        {
            // Gives an empty file; SetDefaultValues leaves _Version null, which Version shows as
            // "-".
            this.SetDefaultValues();
        }

        /// <summary>
        /// Create a new locked file based on an existing file and new content
        /// </summary>
        /// <param name="BaseFile"></param>
        /// <param name="NewContent"></param>
        internal SlaveFile(SlaveFile BaseFile, Object NewContent)
        {
            // Name, type, version, expression and flags come from BaseFile, but the history log
            // starts empty and is refilled only when the new content is text.
            this._Name = BaseFile.Name;
            this._FileType = BaseFile.FileType;
            this._Version = BaseFile._Version;
            this._ActiveExpression = BaseFile.ActiveExpression;
            this._Flags = BaseFile.Flags;
            this._HistoryLog = new SlaveFileChangeLogCollection();

            if (NewContent != null)
            {
                // String and byte arrays are copied into new arrays, so later edits to the
                // NewContent array do not reach this file; any other object is stored by
                // reference.
                string[] SourceString = NewContent as string[];
                if (SourceString != null)
                {
                    this._Content = new string[SourceString.Length];
                    SourceString.CopyTo((string[])this._Content, 0);
                    // Parsing the copied lines resets _Version to null and restores it only from a
                    // \version tag in source or header text, so for text content the version taken
                    // from BaseFile is replaced by what the lines contain.
                    ReadFileInformation();
                    if (string.IsNullOrEmpty(_Version))
                    {
                        this._Version = string.Empty;
                    }
                }
                else
                {
                    byte[] SourceBytearray = NewContent as byte[];
                    if (SourceBytearray != null)
                    {
                        this._Content = new byte[SourceBytearray.Length];
                        SourceBytearray.CopyTo((byte[])this._Content, 0);
                    }
                    else
                    {
                        this._Content = NewContent;
                    }
                }
            }
            else
            {
                this._Content = null;
            }

            this._LastChanged = DateTime.Now;
            // LocalFile is shared with BaseFile; when that file exists and this copy is a user
            // file, the copy gets its own watcher and reloads on edits as well.
            this._LocalFile = BaseFile.LocalFile;
            if (File.Exists(this._LocalFile))
            {
                if (this.Flags.HasFlag(FileFlags.UserFile))
                {
                    this._FileWatch = new FileSystemWatcher(Path.GetDirectoryName(this.LocalFile), Path.GetFileName(this.LocalFile));
                    this._FileWatch.EnableRaisingEvents = true;
                    this._FileWatch.Changed += new FileSystemEventHandler(_FileWatch_Changed);
                }
            }

            // The icon follows the UserFile bit; each constructor makes the same choice, and it is
            // not updated when the flags change later.
            if (this._Flags.HasFlag(FileFlags.UserFile))
            {
                this._FileImage = global::ET9300Utilities.ET9300Project.Properties.Resources.user;
            }
            else
            {
                this._FileImage = global::ET9300Utilities.ET9300Project.Properties.Resources.blank_icon_16x16;
            }
        }

        /// <summary>
        /// Create an file by the content (filecontent) and the file name (filename.ext)
        /// </summary>
        /// <param name="filecontent"></param>
        /// <param name="filename"></param>
        public SlaveFile(string[] filecontent, string filename, Boolean userfile, SlaveFileType type)
        {
            // Empty content is refused before any field is set; the file name itself is not
            // checked.
            if ((filecontent == null) || (filecontent.Length == 0))
            {
                throw new ArgumentNullException("File content is empty");
            }

            this._Name = filename;

            if (userfile)
            {
                this._Flags = FileFlags.UserFile;
            }
            else
            {
                this._Flags = FileFlags.None;
            }

            this._FileType = type;

            // A patch is always treated as a user file, whatever userfile says.
            if(_FileType == SlaveFileType.patch)
            {
                _Flags |= FileFlags.UserFile;
            }

            this._Version = string.Empty;
            this._ActiveExpression = string.Empty;

            if (this._Flags.HasFlag(FileFlags.UserFile))
            {
                this._FileImage = global::ET9300Utilities.ET9300Project.Properties.Resources.user;
            }
            else
            {
                this._FileImage = global::ET9300Utilities.ET9300Project.Properties.Resources.blank_icon_16x16;
            }

            // UpdateSourceFileContent copies and parses the lines and raises Content.
            // ReadFileInformation then runs a second time, so text without a \version tag ends
            // with a null _Version, which Version shows as "-". No local file or watcher is set
            // up.
            this.UpdateSourceFileContent(filecontent);
            this.ReadFileInformation();
        }

        /// <summary>
        /// Create an file based on a file 
        /// </summary>
        /// <param name="file"></param>
        public SlaveFile(string file, Boolean userfile)
            : base()
        {
            // The type comes from the extension with an exact, case-sensitive compare, so "main.c"
            // is source but "MAIN.C" ends up binary.
            if (File.Exists(file))
            {
                FileInfo fi = new FileInfo(file);

                this._Name = fi.Name;

                if (userfile)
                {
                    this._Flags = FileFlags.UserFile;
                }
                else
                {
                    this._Flags = FileFlags.None;
                }

                if (fi.Extension.Equals(".c") || fi.Extension.Equals(".cpp"))
                {
                    this._FileType = SlaveFileType.source;
                }
                else if (fi.Extension.Equals(".h"))
                {
                    this._FileType = SlaveFileType.header;
                }
                else if (fi.Extension.Equals(".patch"))
                {
                    this._FileType = SlaveFileType.patch;
                    this._Flags = FileFlags.UserFile;
                }
                else
                {
                    this._FileType = SlaveFileType.binary;
                }

                this._Version = string.Empty;
                this._ActiveExpression = string.Empty;

                if (_Flags.HasFlag(FileFlags.UserFile))
                {
                    this._FileImage = global::ET9300Utilities.ET9300Project.Properties.Resources.user;
                }
                else
                {
                    this._FileImage = global::ET9300Utilities.ET9300Project.Properties.Resources.blank_icon_16x16;
                }

                // ReadFileContent sets LocalFile, starts a watcher for user files and parses text
                // content. The following ReadFileInformation call repeats the parse and, for text
                // without a \version tag, leaves _Version null.
                this.ReadFileContent(file);
                this.ReadFileInformation();
            }
            else
            {
                throw new FileNotFoundException("File \"" + file + "\" do not exists");
            }
        }

        /// <summary>
        /// Create an new instance of an SlaveFile based on an Xml Node
        /// </summary>
        /// <param name="xNode"></param>
        /// <param name="sourcefilefolder"></param>
        public SlaveFile(XmlNode xNode, string sourcefilefolder, bool ForceVersionValidation, bool bUserFiles) : base()
        {
            // Records whether a Type attribute was read; without one, every field is reset to its
            // default at the end of the constructor.
            bool SetType = false;
            // Stays empty when the node has no Version attribute, and the StartsWith checks below
            // then accept any version, since every string starts with an empty string.
            string RequiredVersion = string.Empty;

            // Nodes not named File skip all parsing, so SetType stays false and the defaults are
            // applied.
            if (xNode.Name.Equals("File"))
            {
                // Read The Attributes
                try
                {
                    // Any exception while reading attributes or content, such as a malformed hex
                    // string, is logged, and construction continues with whatever was read so far.
                    if (xNode.Attributes != null)
                    {
                        // Create the name of the file
                        XmlAttribute xmlAttribute = xNode.Attributes["Name"];
                        if (xmlAttribute != null)
                        {
                            // Without a Name attribute no other attribute is read and SetType
                            // stays false.
                            this._Name = ConfigXmlDoc.GetClearValue(xmlAttribute.Value);


                            xmlAttribute = xNode.Attributes["Type"];
                            if (xmlAttribute != null)
                            {
                                // Unknown values map to notdefined, whose embedded text is ignored
                                // below; the empty Type that CreateXmlElement writes for
                                // notdefined lands here as well.
                                if (xmlAttribute.Value.Equals("source"))
                                {
                                    this._FileType = SlaveFileType.source;
                                }
                                else if (xmlAttribute.Value.Equals("header"))
                                {
                                    this._FileType = SlaveFileType.header;
                                }
                                else if (xmlAttribute.Value.Equals("binary"))
                                {
                                    this._FileType = SlaveFileType.binary;
                                }
                                else if (xmlAttribute.Value.Equals("patch"))
                                {
                                    this._FileType = SlaveFileType.patch;
                                }
                                else
                                {
                                    this._FileType = SlaveFileType.notdefined;
                                }

                                SetType = true;
                            }

                            // Read File version controll information
                            xmlAttribute = xNode.Attributes["Version"];
                            if (xmlAttribute != null)
                            {
                                RequiredVersion = ConfigXmlDoc.GetClearValue(xmlAttribute.Value);
                                // Commas become dots, so "5,12" in the project file compares alike
                                // with a parsed "5.12".
                                RequiredVersion = RequiredVersion.Replace(',', '.');
                            }
                            else
                            {
                                this._Version = string.Empty;
                            }

                            xmlAttribute = xNode.Attributes["Expression"];
                            if (xmlAttribute != null)
                            {
                                _ActiveExpression = ConfigXmlDoc.GetClearValue(xmlAttribute.Value);
                            }
                            else
                            {
                                _ActiveExpression = string.Empty;
                            }

                            // Read the flags for the file
                            if (xNode.ChildNodes != null)
                            {
                                // Flags are rebuilt only from the Flags child node, the file type
                                // and bUserFiles; any earlier value is discarded.
                                this._Flags = FileFlags.None;
                                // Create the content
                                foreach (XmlNode node in xNode.ChildNodes)
                                {
                                    // A text child holds the embedded content; for text types it
                                    // is split on Environment.NewLine, matching how
                                    // CreateXmlElement joins the lines.
                                    if (node.NodeType == XmlNodeType.Text)
                                    {
                                        if ((this._FileType == SlaveFileType.header) || (this._FileType == SlaveFileType.source) || (this._FileType == SlaveFileType.patch))
                                        {
                                            this._Content = ConfigXmlDoc.GetClearValue(node.Value).Split(new String[] { Environment.NewLine }, StringSplitOptions.None);
                                            // Embedded content has no local path; one is set only
                                            // if the named file is found on disk below.
                                            this._LocalFile = string.Empty;
                                        }
                                        else if (this._FileType == SlaveFileType.binary)
                                        {
                                            // Each pair of hex digits becomes one byte, e.g.
                                            // "0A1B" gives {0x0A, 0x1B}; an odd-length string
                                            // makes the last Substring throw, which the outer
                                            // catch logs.
                                            string cc = ConfigXmlDoc.GetClearValue(node.Value);
                                            int cclen = cc.Length;
                                            byte[] BinData = new byte[cclen / 2];
                                            for (int bi = 0; bi < cclen; bi += 2)
                                            {
                                                BinData[bi / 2] = System.Convert.ToByte(cc.Substring(bi, 2), 16);
                                            }
                                            this._Content = BinData;
                                        }
                                    }
                                    else if (node.Name.Equals("Flags"))
                                    {
                                        string flgv = string.Empty;
                                        foreach (XmlAttribute flga in node.Attributes)
                                        {
                                            // Values are upper-cased, so "true", "True" and "TRUE"
                                            // all count.
                                            flgv = flga.Value.ToUpper();
                                            // With bUserFiles set, any attribute on the Flags node
                                            // adds UserFile, whatever its name or value.
                                            if (bUserFiles || (flga.Name.Equals("UserFile") && flgv.Equals("TRUE")))
                                            {
                                                _Flags |= FileFlags.UserFile;
                                            }
                                            if ((flga.Name.Equals("HwFile") && flgv.Equals("TRUE")))
                                            {
                                                _Flags |= FileFlags.HwFile;
                                            }
                                            if ((flga.Name.Equals("ApplFile") && flgv.Equals("TRUE")))
                                            {
                                                _Flags |= FileFlags.ApplFile;
                                            }
                                        }
                                    }
                                }

                                // Patch files, and every file loaded with bUserFiles, end up as
                                // user files even without a Flags node.
                                if (FileType == SlaveFileType.patch || bUserFiles)
                                {
                                    _Flags |= FileFlags.UserFile;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to create file instance " + ex.Message);
                }

                // Check if the file exists (from xml file)
                string LocalFile = Path.GetFullPath(sourcefilefolder + "\\" + this._Name);
                if ((File.Exists(LocalFile)))
                {
                    this.ReadFileContent(LocalFile);
                }
                else
                {
                    // With no file on disk, only the embedded text, if any, is parsed for version,
                    // summary and history.
                    ReadFileInformation();
                }

                // Missing content is fatal only when the source folder exists; with no such folder
                // the instance is kept with null content.
                if (this._Content == null)
                {
                    if (Directory.Exists(sourcefilefolder))
                        throw new FileLoadException("File " + this.Name + " is not available.\nUpdate SSC files.");
                }

                // A null version, or one not starting with the required version, throws; required
                // "5.12" accepts "5.12" and "5.12.1" but rejects "5.11".
                if (ForceVersionValidation)
                {
                    if (this._Version == null || RequiredVersion == null || !this._Version.StartsWith(RequiredVersion))
                    {
                        // These placeholders only make the exception text readable; the throw
                        // below abandons the instance.
                        if (RequiredVersion == null)
                            RequiredVersion = "\"null\"";

                        if (this._Version == null)
                            this._Version = "\"null\"";

                        throw new FileLoadException("File " + this.Name + " has an invalid version.\nRequired " + RequiredVersion + "\nCurrent " + this.Version);
                    }
                }

                // When the content carried no version, the required version from the project file
                // is adopted, so CreateXmlElement writes it back.
                if (string.IsNullOrEmpty(this._Version))
                {
                    // copy version from config file!
                    this._Version = RequiredVersion;
                }
                else
                {
                    // Even without ForceVersionValidation, a non-empty version that does not start
                    // with the required one throws; only an empty parsed version skips this check.
                    if ((!this._Version.StartsWith(RequiredVersion)) && (this._Version != RequiredVersion))
                    {
                        throw new FileLoadException("File " + this.Name + " has an invalid version.\nRequired " + RequiredVersion + "\nCurrent " + this.Version);
                    }
                }
            }

            // Resets every field, including any content and version read above, when no Type
            // attribute was found.
            if (!SetType)
            {
                this.SetDefaultValues();
            }

            if (this._Flags.HasFlag(FileFlags.UserFile))
            {
                this._FileImage = global::ET9300Utilities.ET9300Project.Properties.Resources.user;
            }
            else
            {
                this._FileImage = global::ET9300Utilities.ET9300Project.Properties.Resources.blank_icon_16x16;
            }
        }

        /// <summary>
        /// Builds a user file from a configuration entry whose path is resolved relative to the
        /// directory of the configuration file. A missing path, a failed resolution or a missing
        /// file all end in FileNotFoundException.
        /// </summary>
        public SlaveFile(FileType fileDescription, ConfigurationType configuration) : base()
        {
            string SourceFileRef = string.Empty;
            try
            {
                //
                // Get and Check file reference information
                //
                if (!string.IsNullOrEmpty(fileDescription.Path))
                {
                    try
                    {
                        SourceFileRef = SystemFunctions.Path.GetAbsoluteFilePath(Path.GetDirectoryName(configuration.ConfigurationFile), fileDescription.Path, fileDescription.Name);
                    }
                    catch (Exception ex)
                    {
                        throw new FileNotFoundException(String.Format("Failed to get absolute file reference from 'Path : {0}'; 'File : {1}", fileDescription.Path, fileDescription.Name), ex);
                    }
                }
                else
                {
                    throw new FileNotFoundException("No file path defined");
                }

                if (!File.Exists(SourceFileRef))
                {
                    throw new FileNotFoundException(String.Format("Failed to get reference to '{0}' (Path '{1}').", fileDescription.Name, fileDescription.Path));
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }

            //
            // Add file information
            //
            _LocalFile = SourceFileRef;
            _Name = fileDescription.Name;
            // The configuration types map one to one; any other value becomes notdefined, which
            // ReadFileContent reads as bytes.
            switch(fileDescription.Type)
            {
                case FileTypeType.binary: _FileType = SlaveFileType.binary; break;
                case FileTypeType.header: _FileType = SlaveFileType.header; break;
                case FileTypeType.source: _FileType = SlaveFileType.source; break;
                default: _FileType = SlaveFileType.notdefined; break;
            }
            // ReadFileContent below resets _Version and fills it from the file: from a \version
            // tag for source and header text, or from the product version for other types.
            _Version = fileDescription.Version;
            _ActiveExpression = string.Empty;            
            // Flags start from None, so every file built from a configuration is a user file;
            // ApplFile and HwFile follow the configuration strings.
            _Flags |= FileFlags.UserFile;

            if (fileDescription.Flags != null)
            {
                if (ET9300Utilities.SystemFunctions.Convert.StringToBool(fileDescription.Flags.ApplFile))
                {
                    _Flags |= FileFlags.ApplFile;
                }

                if (ET9300Utilities.SystemFunctions.Convert.StringToBool(fileDescription.Flags.HwFile))
                {
                    _Flags |= FileFlags.HwFile;
                }
            }

            this._FileImage = global::ET9300Utilities.ET9300Project.Properties.Resources.user;

            //
            // Read local file
            //
            this.ReadFileContent(SourceFileRef);
            // ReadFileContent returns without loading when the read fails, which leaves the
            // content null and is reported here.
            if (this._Content == null)
            {                
                throw new FileLoadException("File " + SourceFileRef + " is not available.");
            }
        }

        /// <summary>
        /// Returns every field to its empty state: a null version, no flags, a fresh history log,
        /// no content or local file, and the blank icon.
        /// </summary>
        private void SetDefaultValues()
        {
            _Name = string.Empty;

            _FileType = SlaveFileType.notdefined;
            _Version = null;
            _ActiveExpression = string.Empty;
            _Flags = FileFlags.None;
            _HistoryLog = new SlaveFileChangeLogCollection();
            _LocalFile = string.Empty;
            _Content = null;
            _Summary = string.Empty;
            _FileWatch = null;
            _FileImage = global::ET9300Utilities.ET9300Project.Properties.Resources.blank_icon_16x16;
        }

        /// <summary>
        /// Replaces all flags at once, but only when the UserFile bit stays the same; otherwise it
        /// returns false and changes nothing. Unlike the Flags setter, it lets HwFile change.
        /// </summary>
        public bool UpdateFileFlags(FileFlags flags)
        {
            if(this.Flags.HasFlag(FileFlags.UserFile) != flags.HasFlag(FileFlags.UserFile))
            {
                return false;
            }

            _Flags = flags;
            return true;
        }

        #endregion

        #region ET9300Utilities Studio Functions

        /// <summary>
        /// Write file content to file if not exists - or override exists file if defined directory
        /// </summary>
        public void CreateLocalFile(string directory)
        {
            // Writes when there is no local file yet, and always when directory exists; otherwise
            // nothing happens. Without an existing directory the file goes to the system temp
            // folder.
            if (!File.Exists(this.LocalFile) || Directory.Exists(directory))
            {
                // Updated abs. file path for compiling
                string FilePath = System.IO.Path.GetTempPath() + this.Name;                
                string BaseFolder = System.IO.Path.GetTempPath();
                if (Directory.Exists(directory))
                {
                    FilePath = directory + "\\" + this.Name;
                    BaseFolder = directory;
                }

                // A name that resolves outside BaseFolder, such as "..\x.c", raises IOException
                // before anything is written.
                if (!IsPathInFolder(BaseFolder, FilePath))
                {
                    throw new IOException(string.Format("File name '{0}' does not refer to a file within folder '{1}'", this.Name, BaseFolder));
                }

                // Null content, or content of any other type, writes nothing, but LocalFile still
                // moves to FilePath.
                if (this.Content is string[])
                {
                    File.WriteAllLines(FilePath, (string[])this.Content);
                }
                else if (this.Content is byte[])
                {
                    File.WriteAllBytes(FilePath, (byte[])this.Content);
                }

                _LocalFile = FilePath;
                // User files get a watcher on the new location; an existing watcher is pointed at
                // it instead of being replaced.
                if (this.Flags.HasFlag(FileFlags.UserFile))
                {
                    if (this._FileWatch == null)
                    {
                        this._FileWatch = new FileSystemWatcher(Path.GetDirectoryName(this.LocalFile), Path.GetFileName(this.LocalFile));
                        this._FileWatch.EnableRaisingEvents = true;
                        this._FileWatch.Changed += new FileSystemEventHandler(_FileWatch_Changed);
                    }
                    else
                    {
                        this._FileWatch.Path = Path.GetDirectoryName(this.LocalFile);
                        this._FileWatch.Filter = Path.GetFileName(this.LocalFile);
                    }
                }
            }
        }

        /// <summary>
        /// A trailing separator is added so that a sibling such as "C:\out2\a.c" does not pass for
        /// folder "C:\out", and the length check rejects the folder itself; case is ignored.
        /// </summary>
        private static bool IsPathInFolder(string folder, string filePath)
        {
            string basePath = Path.GetFullPath(folder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) && fullPath.Length > basePath.Length;
        }

        /// <summary>
        /// Reloads the whole file on every Changed notification; a single save can raise several of
        /// them, and they arrive on a thread-pool thread.
        /// </summary>
        private void _FileWatch_Changed(object sender, FileSystemEventArgs e)
        {
            this.ReadFileContent(_LocalFile);
        }

        /// <summary>
        /// Used by the content update methods; the FileType setter raises its event directly.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region :: File Manipulation Functions ::

        /// <summary>
        /// Loads the file as text lines for source, header and patch types, or as raw bytes
        /// otherwise, then records the version and raises Content; a missing file leaves everything
        /// unchanged.
        /// </summary>
        public void ReadFileContent(string localfile)
        {
            if (!File.Exists(localfile))
            {
                return;
            }

            // A watcher is created or moved only when the path changes or none exists yet, and
            // only for user files.
            if (this._LocalFile != localfile || this._FileWatch == null)
            {
                _LocalFile = localfile;
                
                if (this.Flags.HasFlag(FileFlags.UserFile))
                {
                    if (this._FileWatch == null)
                    {
                        this._FileWatch = new FileSystemWatcher(Path.GetDirectoryName(this.LocalFile), Path.GetFileName(this.LocalFile));
                        this._FileWatch.EnableRaisingEvents = true;
                        this._FileWatch.Changed += new FileSystemEventHandler(_FileWatch_Changed);
                    }
                    else
                    {
                        this._FileWatch.Path = Path.GetDirectoryName(this.LocalFile);
                        this._FileWatch.Filter = Path.GetFileName(this.LocalFile);
                    }
                }
            }

            // Cleared before reading, so stale values never survive a reload; if a read below
            // fails, the method returns with these cleared, keeps the previous content and raises
            // no event.
            _Version = string.Empty;
            _Summary = string.Empty;
            if ((this.FileType == SlaveFileType.source) || (this.FileType == SlaveFileType.header) || (this.FileType == SlaveFileType.patch))
            {
                try
                {
                    // FileShare.ReadWrite allows the read while another process still has the file
                    // open for writing.
                    using (FileStream fs = new FileStream(localfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (TextReader reader = new StreamReader(fs))
                        {
                            List<string> linelist = new System.Collections.Generic.List<String>();

                            // Lines are read until Peek reports the end of the stream; line
                            // endings are dropped, and CreateLocalFile later writes them back with
                            // the platform line ending.
                            while (reader.Peek() >= 0)
                            {
                                linelist.Add(reader.ReadLine());
                            }

                            _Content = linelist.ToArray();
                        }
                    }
                }
                catch (Exception)
                {
                    // File see by other programs
                    return;
                }

                // read file information
               this.ReadFileInformation();
            }
            else
            {

                try
                {
                    // Every non-text type, including notdefined, is held as raw bytes.
                    _Content = File.ReadAllBytes(localfile);
                }
                catch (Exception)
                {
                    // File see by other programs
                    return;
                }

                _Version = FileVersionInfo.GetVersionInfo(localfile).ProductVersion;
                if (!string.IsNullOrEmpty(_Version))
                {
                    _Version = _Version.Replace(",", ".");
                }
            }

            // A null version, whether from ReadFileInformation or FileVersionInfo, is turned into
            // an empty string.
            if (string.IsNullOrEmpty(_Version))
            {
                _Version = string.Empty;
            }

            _LastChanged = DateTime.Now;
            OnPropertyChanged("Content");
        }

        /// <summary>
        /// Replaces the content with a copy of the given lines, parses it and raises Content;
        /// LocalFile and the watcher are left alone, and the file on disk is not rewritten.
        /// </summary>
        internal void UpdateSourceFileContent(string[] content)
        {
            if ((content == null) || (content.Length == 0))
            {
                throw new ArgumentNullException("New file content shall not be null");
            }

            _Content = new string[content.Length];
            content.CopyTo((string[])this._Content, 0);

            this.ReadFileInformation();
            if (string.IsNullOrEmpty(_Version))
            {
                _Version = string.Empty;
            }

            _LastChanged = DateTime.Now;
            OnPropertyChanged("Content");
        }

        /// <summary>
        /// Read the file information from file header
        /// </summary>
        private void ReadFileInformation()
        {
            Match match = null;

            // The log is cleared on every call, so its entries always reflect the current content
            // only.
            if (_HistoryLog == null)
            {
                _HistoryLog = new SlaveFileChangeLogCollection();
            }
            else
            {
                _HistoryLog.Clear();
            }

            _Summary = string.Empty;
            // For text content the version is reset to null and only a \version line restores it;
            // for byte content the version set elsewhere is kept.
            _Version = _Content is string[] ? null : _Version;

            if (_Content is string[])
            {
                // Patch and other text pass through with an empty summary and history.
                if ((FileType == SlaveFileType.source) || (FileType == SlaveFileType.header))
                {
                    SlaveFileChangeLog FileLog = null;
                    Match vmatch;

                    string[] SrcFile = (string[])_Content;

                    bool DescStart = false;

                    // Check expression for version tag within file description / head (1st comment)
                    Regex vrex = new Regex(@"^(\s|\*)*\\version (?<version>.*)$");
                    // Check expression for group definition string (summary)
                    Regex srex = new Regex(@"^\\(defgroup.*:|addtogroup )(?<summary>.*)$");

                    for (int i = 0; i < SrcFile.Length; i++)
                    {
                        // Lines are trimmed first, so leading spaces and tabs do not defeat the
                        // anchored patterns.
                        string line = SrcFile[i].Trim();

                        // Check for block summary --------------------------------
                        // Search group definition string within content
                        if (srex.IsMatch(line))
                        {
                            // A line such as "\addtogroup Mailbox handling" gives the summary
                            // "Mailbox handling"; the last matching line before the loop stops
                            // wins.
                            vmatch = srex.Match(line);
                            _Summary = vmatch.Groups["summary"].Value.Trim();
                        }

                        // Check for file header
                        // Search version tag within content header ---------------
                        if (vrex.IsMatch(line))
                        {
                            // A trimmed line such as "* \version 5.12" gives "5.12"; later matches
                            // overwrite earlier ones until the loop stops.
                            vmatch = vrex.Match(line);
                            _Version = vmatch.Groups["version"].Value.Trim();
                        }

                        // Check for description block and document parsing
                        if (line.StartsWith("/**"))
                        {
                            // Check if block is not a function block
                            if ((i < (SrcFile.Length - 1)) && (!SrcFile[i + 1].Trim().StartsWith("*")))
                            {
                                DescStart = true;
                            }
                        }

                        // At the end of a comment, once the description block was seen, parsing
                        // stops if a version is known and a history entry is stored or pending; a
                        // pending entry is still stored after the loop.
                        if (line.StartsWith("*/") && (DescStart))
                        {
                            if (!string.IsNullOrEmpty(_Version))
                            {
                                if (_HistoryLog != null)
                                {
                                    // an entry stored or still pending ends the log here
                                    if (_HistoryLog.Count > 0 || FileLog != null)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        //
                        // check for history log
                        //
                        match = Regex.Match(line, @"V(?<Version>[0-9]+.[0-9]+)\s?(?<Markup>[a-zA-Z0-9\s]+)?: (?<Descr>.*)");
                        // A line such as "V5.12 ECAT1: Fixed startup" gives version 5.12, markup
                        // "ECAT1" and description "Fixed startup"; the pattern is unanchored, so
                        // the V can sit anywhere in the line.
                        if (match.Success)
                        {
                            // The previous entry is stored only if it had a markup; entries
                            // without one are dropped.
                            if (FileLog != null)
                            {
                                if (!string.IsNullOrEmpty(FileLog._CodeMarkup))
                                {
                                    _HistoryLog.Add(FileLog);
                                }
                            }

                            FileLog = new SlaveFileChangeLog(this);

                            System.Version version = new System.Version();
                            // When the version text does not parse, FileVersion is not set here.
                            if (System.Version.TryParse(match.Groups["Version"].Value, out version))
                            {
                                FileLog.FileVersion = version;
                            }

                            FileLog._CodeMarkup = match.Groups["Markup"].Value.Trim();
                            FileLog._Description = match.Groups["Descr"].Value.Replace("<br>", string.Empty);
                        }
                        else
                        {
                            // Identify End of File Info!

                            if (line.Contains("<br>Changes to version - :<br>"))
                            {
                                // This marker line ends the history section outright.
                                break;
                            }

                            // exclude empty lines parts
                            if (!line.StartsWith(@"\brief Changes to version")
                                && !line.StartsWith(@"\version")
                                && !line.StartsWith(@"\date")
                                && !line.StartsWith(@"\author")
                                && !line.StartsWith(@"<br>Changes to version")
                                && !line.StartsWith(@"Changes to version"))
                            {
                                // Any other line continues the current entry, adding " ; " and the
                                // line stripped of \brief and <br>, followed by a newline; lines
                                // before the first entry are ignored.
                                if (FileLog != null)
                                {
                                    FileLog._Description += " ; ";
                                    FileLog._Description += line.Replace("\n", "").Replace(@"\brief", "").Replace("<br>", string.Empty).Trim() + System.Environment.NewLine;
                                }
                            }

                        }
                    }

                    // The last entry is stored here because no later V line triggered its
                    // addition.
                    if (FileLog != null)
                    {
                        if (!string.IsNullOrEmpty(FileLog._CodeMarkup))
                        {
                            _HistoryLog.Add(FileLog);
                        }
                    }                   
                }   // header and source files
            }   // possible none empty contenct
        }

        #endregion

        /// <summary>
        /// Create an Xml Node for file node in project file
        /// </summary>
        /// <param name="xDocNode"></param>
        /// <param name="bCreateProjectNode"></param>
        /// <returns></returns>
        internal bool CreateXmlElement(XmlNode xDocNode, bool bCreateProjectNode)
        {
            // Works only inside a ConfigXmlDoc; for any other owner document nothing is appended
            // and false is returned.
            ConfigXmlDoc xConfig = null;
            if (xDocNode.OwnerDocument is ConfigXmlDoc)
            {
                xConfig = (ConfigXmlDoc)xDocNode.OwnerDocument;
            }
            else
            {
                return false;
            }

            // Create file node
            XmlNode xNode = xConfig.CreateNode(XmlNodeType.Element, "File", null);

            // ----------------
            // Create attributes
            XmlAttribute xAttribute = xConfig.CreateAttribute("Name");
            xAttribute.Value = _Name;
            xNode.Attributes.Append(xAttribute);

            xAttribute = xConfig.CreateAttribute("Type");
            // These strings match the ones the XML constructor recognises; notdefined is written
            // as an empty value, which reads back as notdefined.
            switch (this._FileType)
            {
                case SlaveFileType.binary: xAttribute.Value = "binary"; break;
                case SlaveFileType.header: xAttribute.Value = "header"; break;
                case SlaveFileType.source: xAttribute.Value = "source"; break;
                case SlaveFileType.patch: xAttribute.Value = "patch"; break;
                default:
                    xAttribute.Value = string.Empty;
                    break;
            }
            xNode.Attributes.Append(xAttribute);

            // An empty version is left out, and on reading the node RequiredVersion then stays
            // empty.
            if (!string.IsNullOrEmpty(_Version))
            {
                xAttribute = xConfig.CreateAttribute("Version");
                xAttribute.Value = this._Version;
                xNode.Attributes.Append(xAttribute);
            }

            if (!string.IsNullOrEmpty(_ActiveExpression))
            {
                xAttribute = xConfig.CreateAttribute("Expression");
                xAttribute.Value = this._ActiveExpression;
                xNode.Attributes.Append(xAttribute);
            }

            if (this._Flags != FileFlags.None)
            {
                XmlNode fNode = xConfig.CreateNode(XmlNodeType.Element, "Flags", null);

                if (this._Flags.HasFlag(FileFlags.HwFile))
                {
                    xAttribute = xConfig.CreateAttribute("HwFile");
                    xAttribute.Value = "true";
                    fNode.Attributes.Append(xAttribute);
                }

                if (this._Flags.HasFlag(FileFlags.UserFile))
                {
                    xAttribute = xConfig.CreateAttribute("UserFile");
                    xAttribute.Value = "true";
                    fNode.Attributes.Append(xAttribute);
                }

                if (this._Flags.HasFlag(FileFlags.ApplFile))
                {
                    xAttribute = xConfig.CreateAttribute("ApplFile");
                    xAttribute.Value = "true";
                    fNode.Attributes.Append(xAttribute);
                }

                xNode.AppendChild(fNode);
            }

            // Content is embedded only when bCreateProjectNode is set; otherwise the node just
            // names the file, and the XML constructor relies on finding it in its source folder.
            if (bCreateProjectNode && this._Content != null)
            {
                if (this._Content is string[])
                {
                    // Content file content as node test string        
                    XmlNode cNode = xConfig.CreateNode(XmlNodeType.Text, "Text", null);
                    string[] content = (string[])this._Content;
                    // Lines are joined with Environment.NewLine, the separator the XML constructor
                    // splits on.
                    cNode.Value = string.Join(System.Environment.NewLine, content);
                    xNode.AppendChild(cNode);
                }
                else if (this._Content is byte[])
                {
                    // Write binary data as hex string
                    XmlNode cNode = xConfig.CreateNode(XmlNodeType.Text, "Text", null);
                    byte[] cbytes = (byte[])this._Content;
                    StringBuilder sb = new StringBuilder(cbytes.Length * 2);
                    for (int i = 0; i < cbytes.Length; i++)
                    {

                        // Writes two upper-case hex digits per byte, e.g. {0x0A, 0x1B} becomes
                        // "0A1B", which the XML constructor decodes back into bytes.
                        sb.Append(cbytes[i].ToString("X2"));
                    }
                    cNode.Value = sb.ToString();
                    xNode.AppendChild(cNode);
                }
            }

            xDocNode.AppendChild(xNode);
            return true;
        }

        public SlaveFile Copy()
        {
            // The copy constructor duplicates the arrays, shares the local path and parses text
            // content again for a fresh history.
            return new SlaveFile(this, this.Content);
        }

        #region :: IDispose ::

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Detaches and disposes the watcher so no further reloads happen, then disposes the
        /// history log. Errors during cleanup are swallowed, the instance is marked disposed either
        /// way, and later calls do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!isdisposed)
            {
                if (disposing)
                {
                    try
                    {
                        // Instances
                        if (_FileWatch != null)
                        {
                            _FileWatch.Changed -= _FileWatch_Changed;
                            _FileWatch.Dispose();
                            _FileWatch = null;
                        }

                        // Collections
                        if (_HistoryLog != null)
                        {
                            _HistoryLog.Dispose();
                            _HistoryLog = null;
                        }
                    }
                    catch
                    {
                    }
                }

                isdisposed = true;
            }
        }
        #endregion

        /// <summary>
        /// Generates the files for an application: a .c and a .h named from ApplicationFileName as
        /// user files, a header named from ApplicationOdFileName, and one more header per module
        /// dictionary, all marked ApplFile.
        /// </summary>
        public static SlaveFile[] CreateApplicationSlaveFiles(SlaveApplication application)
        {
            if(application == null)
            {
                throw new ArgumentNullException("application");
            }

            List<SlaveFile> files = new List<SlaveFile>();

            // The string[] constructor throws if the generated lines are null or empty.
            SlaveFile file = new SlaveFile(SourceFileHandler.CreateApplication_SourceFile(application), string.Format("{0}.c", application.ApplicationFileName), true, SlaveFileType.source);
            // Adding ApplFile passes the Flags setter, because HwFile stays unchanged.
            file.Flags |= FileFlags.ApplFile;
            files.Add(file);

            file = new SlaveFile(SourceFileHandler.CreateApplication_HeaderFile(application.Name), string.Format("{0}.h", application.ApplicationFileName), true, SlaveFileType.header);
            file.Flags |= FileFlags.ApplFile;
            files.Add(file);

            // This header and the per-module headers are not user files, so they show the blank
            // icon and CreateLocalFile sets no watcher for them.
            file = new SlaveFile(SourceFileHandler.CreateApplication_OdHeader(application), string.Format("{0}.h", application.ApplicationOdFileName), false, SlaveFileType.header);
            file.Flags |= FileFlags.ApplFile;
            files.Add(file);

            if (application.ContainsModules)
            {
                // One header per module dictionary, named after its OdFileName.
                foreach (ObjectInfoCollection odc in application.ModuleDictionaries)
                {
                    file = new SlaveFile(SourceFileHandler.CreateApplication_OdHeader(application.Name, odc), string.Format("{0}.h", odc.OdFileName), false, SlaveFileType.header);
                    file.Flags |= FileFlags.ApplFile;
                    files.Add(file);
                }
            }

            return files.ToArray();
        }
    }

}
