/*
 * Loads, holds and saves a set of device configurations with a shared SSC version, vendor ID and
 * vendor name. Load picks a parser from the file extension. .escfg files, and .xml files that fail
 * plain deserialization, are read node by node through ConfigurationType.ParseNode. .esp files are
 * built from a SlaveProject, .xml files from the XML serializer, and .h files from #define lines.
 * For every source except .h, each configuration then receives the root's vendor, version and path
 * through GatherAdditionalInformation, which also folds its ESI fragments into settings and
 * additional objects. Save writes the root back with XmlSerializer, so members marked XmlIgnore,
 * such as each configuration's numeric vendor ID, are not written.
 */
using ET9300Utilities.SystemFunctions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace ET9300Utilities.ET9300Project.Configuration
{
    /// <summary>
    /// Root of the XML configuration file: vendor attributes plus a list of Configuration elements.
    /// The same class is built from .escfg, .esp and .h sources.
    /// </summary>
    [Serializable()]
    public class SscToolConfiguration
    {
        /// <summary>
        /// Path the instance was read from. Load sets it and GatherAdditionalInformation copies it
        /// into each configuration; it is never written to XML.
        /// </summary>
        private string _ConfigurationFile;
        /// <summary>
        /// Null until a parser creates the list. An .xml file with no Configurations element also
        /// leaves it null after deserialization.
        /// </summary>
        private List<ConfigurationType> configurationsField;
        private string sSCVersionField;
        private string vendorIDField;
        private string vendorNameField;

        /// <summary>
        /// Static, so the serializer never treats it as data. Load uses it to report single
        /// Configuration nodes that fail without aborting the file.
        /// </summary>
        [XmlIgnore()]
        static Logger logger { get { return Logger.Instance; } }

        /// <summary>
        /// Set by Load before any configuration is gathered, because GatherAdditionalInformation
        /// copies it from here.
        /// </summary>
        [XmlIgnore()]
        public string ConfigurationFile { get { return this._ConfigurationFile; } set { this._ConfigurationFile = value; } }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. Configurations stays null until a
        /// parser or the deserializer fills it.
        /// </summary>
        public SscToolConfiguration()
        {
        }

        /// <summary>
        /// Builds a one-entry configuration from a slave project file; throws FileNotFoundException
        /// if the path does not exist.
        /// </summary>
        public SscToolConfiguration(string SscToolProject)
        {
            // The path is checked before SlaveProject is built, so a missing file fails with the
            // path in the message.
            if (!System.IO.File.Exists(SscToolProject))
            {
                throw new System.IO.FileNotFoundException(string.Format("The file '{0}' does not exists", SscToolProject));
            }


            var scctool = new SlaveProject(null, SscToolProject);

            this.SSCVersion = scctool.Version;
            // Written with a "#x" prefix so that TryGetUint32 can read it back as hex in
            // GatherAdditionalInformation.
            this.VendorID = string.Format("#x{0:X}", scctool.SlaveSettings[SettingNames.VendorID].FormattedValue);
            // The formatted value is used here, while Load's .esp branch stores the raw Value
            // strings of the same settings.
            this.VendorName = scctool.SlaveSettings[SettingNames.VendorName].FormattedValue.ToString();

            // GatherAdditionalInformation is not called here, so the one configuration keeps
            // VendorID 0 and its ESI unconverted until a caller runs it.
            this.Configurations = new List<ConfigurationType>();
            this.Configurations.Add(new ConfigurationType(scctool));
        }

        /// <summary>
        /// Picks a parser by file extension, compared case sensitively. Unknown extensions throw
        /// NotSupportedException, and so does a missing file.
        /// </summary>
        public static SscToolConfiguration Load(string file)
        {
            // Returned as null if the .escfg node query itself yields null, because then no branch
            // assigns it.
            SscToolConfiguration retVal = null;
            #region Parse file

            // A missing file throws FileNotFoundException whatever its extension, before the
            // switch is reached.
            if (!System.IO.File.Exists(file))
            {
                throw new System.IO.FileNotFoundException("The configuration file does not exists", file);
            }

            // GetExtension keeps the dot, so "cfg.escfg" gives ".escfg". A name with no extension
            // gives an empty string, which falls to default.
            string fileext = System.IO.Path.GetExtension(file);
            switch (fileext)
            {
                case ".escfg":

                    // A failure outside the per-node handling, such as a load error, is rethrown
                    // as a plain Exception that carries only the inner message, not the inner
                    // exception.
                    try
                    {
                        // The node queries below use absolute paths, so only a document whose root
                        // is SlaveCodeConfigurations yields nodes.
                        ConfigXmlDoc doc = new ConfigXmlDoc(file);
                        var nlist = doc.SelectNodes("/SlaveCodeConfigurations/Configurations/Configuration");
                        if (nlist != null)
                        {
                            // This is read once and reused for every configuration in the loop. It
                            // is null when the attribute is absent.
                            var sscversionNode = doc.SelectSingleNode("/SlaveCodeConfigurations/@SSCVersion");

                            retVal = new SscToolConfiguration();
                            // SSCVersion stays null if the root element has no such attribute.
                            retVal.SSCVersion = doc.DocumentElement.Attributes["SSCVersion"] != null ? doc.DocumentElement.Attributes["SSCVersion"].Value : null;

                            // .escfg files carry no vendor, so each parsed configuration gets this
                            // fixed vendor ID and name. ToString treats this ID as its own vendor
                            // and omits the suffix.
                            retVal.VendorID = "0xE0000002";
                            retVal.VendorName = "Privalix Automation GmbH & Co. KG - Development Products";
                            // The path is set before the loop because GatherAdditionalInformation
                            // copies it into each configuration.
                            retVal.ConfigurationFile = file;

                            // A single bad Configuration node is logged and skipped; only a
                            // failure to load the document aborts the whole file.
                            foreach (XmlNode node in nlist)
                            {
                                if (node.Name == "Configuration")
                                {
                                    // The list is created on the first Configuration node, so a
                                    // file with none returns a result whose Configurations is
                                    // null.
                                    if (retVal.Configurations == null)
                                    {
                                        retVal.Configurations = new List<ConfigurationType>();
                                    }
                                    try
                                    {
                                        // ParseNode returns an instance with only default values,
                                        // not null, when the node has no Name attribute. Such an
                                        // entry is still added with a null Name.
                                        ConfigurationType config = ConfigurationType.ParseNode(node);
                                        if (config != null)
                                        {
                                            // Each configuration takes the root SSCVersion as its
                                            // Version, overriding any Version attribute read by
                                            // ParseNode.
                                            config.Version = sscversionNode != null ? sscversionNode.Value : null;
                                            // Must run before Add: it copies vendor data, on which
                                            // Identifier depends, and converts the ESI fragments.
                                            config.GatherAdditionalInformation(retVal);
                                            retVal.Configurations.Add(config);
                                        }
                                        else
                                        {
                                            logger.AppendToLogger(SscModule.ConfigGen, LogLevel.Warning, "Failed to parse configuration node from '{0}'", file);
                                        }
                                    }
                                    catch (Exception err)
                                    {
                                        // The whole exception is logged and the loop continues
                                        // with the next node. Earlier nodes stay in the result.
                                        logger.AppendToLogger(SscModule.ConfigGen, LogLevel.Error, "Failed to parse configuration Node. {0}", err);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        throw new Exception(string.Format("Failed to get configurations from '{0}'. {1}", file, err.Message));
                    }
                    break;

                case ".esp":

                    try
                    {
                        // The project's settings supply the version, the vendor data and the
                        // single configuration built below.
                        var sscproject = new SlaveProject(file);
                        if (sscproject != null)
                        {
                            retVal = new SscToolConfiguration();
                            retVal.SSCVersion = sscproject.Version;
                            // Missing vendor settings become empty strings, which later parse to
                            // vendor ID 0.
                            retVal.VendorID = sscproject.SlaveSettings.Contains(SettingNames.VendorID) ? sscproject.SlaveSettings[SettingNames.VendorID].Value : string.Empty;
                            retVal.VendorName = sscproject.SlaveSettings.Contains(SettingNames.VendorName) ? sscproject.SlaveSettings[SettingNames.VendorName].Value : string.Empty;
                            retVal.ConfigurationFile = file;

                            // retVal was just created, so the list is always null here and this
                            // only creates it.
                            if (retVal.Configurations == null)
                            {
                                retVal.Configurations = new List<ConfigurationType>();
                            }
                            // A project yields exactly one configuration, so index 0 on the next
                            // line is that entry.
                            retVal.Configurations.Add(new ConfigurationType(sscproject));
                            // Here Gather runs after Add, since the list was empty and nothing
                            // keys the entries between the two calls.
                            retVal.Configurations[0].GatherAdditionalInformation(retVal);
                        }
                    }
                    catch (Exception err)
                    {
                        throw new Exception(string.Format("Failed to get configurations from '{0}'. {1}", file, err.Message));
                    }
                    break;

                case ".xml":

                    // Holds the deserialization failure. The fallback below may clear it, and
                    // whatever remains is rethrown at the end of this branch.
                    Exception xmlerr = null;
                    // The nested types are passed so the serializer knows every type it may meet
                    // in the document.
                    var x = new System.Xml.Serialization.XmlSerializer(typeof(SscToolConfiguration), typeof(SscToolConfiguration).GetNestedTypes());
                    // Declared outside try so that finally can close it on both paths.
                    TextReader r = null;
                    try
                    {
                        // File.ReadAllText reads and closes the file first, so deserialization
                        // works from an in-memory string.
                        r = new StringReader(File.ReadAllText(file));
                        // XmlSerializer reports a document that does not fit this class's layout
                        // as an InvalidOperationException. That lands in xmlerr and triggers the
                        // fallback.
                        retVal = (SscToolConfiguration)x.Deserialize(r);
                        retVal.ConfigurationFile = file;
                        // Throws if the file deserialized with no Configurations element, because
                        // the list is then null. That exception also sends control to the fallback
                        // below.
                        for (int i = 0; i < retVal.Configurations.Count; i++)
                        {
                            // Vendor, version and path data on each configuration are XmlIgnore
                            // and absent from the file, so they are filled only by this call.
                            retVal.Configurations[i].GatherAdditionalInformation(retVal);
                        }
                    }
                    catch (Exception err)
                    {
                        xmlerr = err;
                    }
                    finally
                    {
                        // Runs whether or not deserialization succeeded, before any fallback
                        // parsing starts.
                        if (r != null) { r.Close(); }
                    }


                    // If plain deserialization fails, the file is retried in the .escfg layout.
                    // Only a node list from that layout clears the original error.
                    if (xmlerr != null)
                    {
                        try
                        {
                            // The same file is reloaded as a plain document for the node-based
                            // parser, following the .escfg layout.
                            ConfigXmlDoc doc = new ConfigXmlDoc(file);
                            var nlist = doc.SelectNodes("/SlaveCodeConfigurations/Configurations/Configuration");
                            if (nlist != null)
                            {
                                // The error is cleared as soon as the node list is found, so
                                // failures in the individual nodes below do not make Load throw.
                                xmlerr = null;
                                var sscversionNode = doc.SelectSingleNode("/SlaveCodeConfigurations/@SSCVersion");

                                // From here on the block follows the .escfg branch: fixed vendor
                                // values, the root SSCVersion on every configuration, and per-node
                                // logging instead of throwing.
                                retVal = new SscToolConfiguration();
                                retVal.SSCVersion = doc.DocumentElement.Attributes["SSCVersion"] != null ? doc.DocumentElement.Attributes["SSCVersion"].Value : null;

                                retVal.VendorID = "0xE0000002";
                                retVal.VendorName = "Privalix Automation GmbH & Co. KG - Development Products";
                                retVal.ConfigurationFile = file;

                                foreach (XmlNode node in nlist)
                                {
                                    if (node.Name == "Configuration")
                                    {
                                        if (retVal.Configurations == null)
                                        {
                                            retVal.Configurations = new List<ConfigurationType>();
                                        }
                                        try
                                        {
                                            ConfigurationType config = ConfigurationType.ParseNode(node);
                                            if (config != null)
                                            {
                                                config.Version = sscversionNode != null ? sscversionNode.Value : null;
                                                config.GatherAdditionalInformation(retVal);
                                                retVal.Configurations.Add(config);
                                            }
                                            else
                                            {
                                                logger.AppendToLogger(SscModule.ConfigGen, LogLevel.Warning, "Failed to parse configuration node from '{0}'", file);
                                            }
                                        }
                                        catch (Exception err)
                                        {
                                            logger.AppendToLogger(SscModule.ConfigGen, LogLevel.Error, "Failed to parse configuration Node. {0}", err);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }


                    // The error is still set when the fallback threw or found no node list. The
                    // inner exception is then the first deserialization error, since the
                    // fallback's own exception is swallowed.
                    if (xmlerr != null)
                    {
                        throw new Exception(string.Format("Failed to parse SSC Tool Configuration file '{0}'", file), xmlerr);
                    }
                    break;

                // Header files yield one configuration named after the file, its SSC version is
                // the header's; vendor data comes only from #define lines in the header.
                case ".h":
                    try
                    {
                        // This branch never calls GatherAdditionalInformation. The root's VendorID
                        // and VendorName stay null, and the configuration keeps the vendor values
                        // its header constructor parsed.
                        retVal = new SscToolConfiguration();
                        retVal.ConfigurationFile = file;
                        retVal.Configurations = new List<ConfigurationType>();
                        // The header constructor throws FileNotFoundException for a missing file;
                        // the catch below wraps it.
                        ConfigurationType config = new ConfigurationType(file);
                        // In the chained assignment, the version from the header's "SSC version :"
                        // line goes to both the configuration and the root. Both are null if the
                        // header has no such line.
                        retVal.SSCVersion = config.SSCVersion = config.Version;
                        config.ConfigurationFile = file;
                        // For example, "C:\cfg\demo.h" gives the name "demo".
                        config.Name = System.IO.Path.GetFileNameWithoutExtension(file);
                        retVal.Configurations.Add(config);
                    }
                    catch (Exception err)
                    {
                        // Unlike the other branches, this one keeps the original error as the
                        // inner exception.
                        throw new Exception(string.Format("Failed to parse header file '{0}'", file), err);
                    }
                    break;

                default:
                    // An extension such as ".ESCFG" also lands here, because the labels are exact
                    // strings.
                    throw new NotSupportedException(string.Format("The type '{0}' is not supported", fileext));
            }

            #endregion Parse file


            return retVal;
        }

        /// <summary>
        /// Overwrites the file. A serialization or IO error is passed on to the caller.
        /// </summary>
        public void Save(string file)
        {

            // The serializer is set up the same way as in Load's .xml branch, so a file saved with
            // an .xml extension can be loaded back.
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(SscToolConfiguration), typeof(SscToolConfiguration).GetNestedTypes());
            FileStream fs = null;
            try
            {
                // FileMode.Create truncates an existing file. FileShare.None blocks other opens
                // until the stream is closed.
                fs = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None);
                x.Serialize(fs, this);
            }
            catch
            {
                // A bare throw passes the original exception on with its stack trace intact.
                throw;
            }
            finally
            {
                // The finally runs after success and after the rethrow, so the handle is released
                // in both cases.
                if (fs != null) { fs.Close(); fs.Dispose(); }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Configuration", IsNullable = false)]
        public List<ConfigurationType> Configurations
        {
            // Serialized as a Configurations element with one Configuration child per entry. These
            // are the names the node-based parser queries.
            get
            {
                return this.configurationsField;
            }
            set
            {
                this.configurationsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SSCVersion
        {
            // Written as an attribute on the root element, the same attribute name the .escfg path
            // reads.
            get
            {
                return this.sSCVersionField;
            }
            set
            {
                this.sSCVersionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string VendorID
        {
            // Kept as text. It may hold a "#x"-prefixed value from the project constructor, the
            // fixed hex literal of the .escfg path, or a raw setting value.
            // GatherAdditionalInformation parses it into each configuration's numeric VendorID.
            get
            {
                return this.vendorIDField;
            }
            set
            {
                this.vendorIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string VendorName
        {
            // Copied as-is into each configuration by GatherAdditionalInformation.
            // ConfigurationType.ToString prints it next to the name.
            get
            {
                return this.vendorNameField;
            }
            set
            {
                this.vendorNameField = value;
            }
        }
    }

    /// <summary>
    /// One named device configuration: settings, files and ESI fragments. Vendor, version and
    /// source file are runtime data, excluded from XML.
    /// </summary>
    public class ConfigurationType
    {
        /// <summary>
        /// Filled from the parent by GatherAdditionalInformation, or directly by Load's .h branch.
        /// </summary>
        private string sSCVersionField;
        /// <summary>
        /// Numeric vendor ID used by Identifier and ToString. It is 0 when no source set it or the
        /// parent's text did not parse.
        /// </summary>
        private uint vendorIDField;
        private string vendorNameField;
        private string configurationFileField;
        /// <summary>
        /// Null until ConvertEsiFragments finds an object outside the default SSC set. The property
        /// has no setter, so only that method fills it.
        /// </summary>
        private ApplicationHandler.ObjectInfoCollection additonalObjectsField;
        private OutputType outputField;
        /// <summary>
        /// Setting, file and ESI lists stay null until a constructor or parser adds the first
        /// entry.
        /// </summary>
        private List<SettingType> settingField;
        private List<FileType> fileField;
        private string applicationFileField;
        private List<ESIType> eSIField;
        private string nameField;
        /// <summary>
        /// Set by the header constructor through the field, by ParseNode from the Version
        /// attribute, or by Load, which may overwrite it.
        /// </summary>
        private string versionField;
        private string infoField;
        private string patchField;

        /// <summary>
        /// Static and XmlIgnore, so it is never part of the serialized configuration.
        /// </summary>
        [XmlIgnore()]
        static Logger logger { get { return Logger.Instance; } }

        /// <summary>
        /// Not serialized. It is taken from the parent root, not from the configuration's own
        /// Version attribute.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string SSCVersion { get { return this.sSCVersionField; } set { this.sSCVersionField = value; } }


        /// <summary>
        /// Not serialized, so a deserialized configuration has 0 here until
        /// GatherAdditionalInformation runs.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public uint VendorID { get { return this.vendorIDField; } set { this.vendorIDField = value; } }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string VendorName { get { return this.vendorNameField; } set { this.vendorNameField = value; } }

        /// <summary>
        /// Path of the file this configuration came from, copied from the parent or set by Load's
        /// .h branch.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string ConfigurationFile { get { return this.configurationFileField; } set { this.configurationFileField = value; } }

        /// <summary>
        /// Also the key in ConfigurationCollection, e.g. vendor 2 and name "Demo" give "0x2_Demo".
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Identifier { get { return string.Format("0x{0:X}_{1}", this.VendorID, this.Name); } }


        /// <summary>
        /// Read-only, and XmlIgnore as well, so additional objects found in ESI fragments are never
        /// written back as objects.
        /// </summary>
        [XmlIgnore()]
        public ApplicationHandler.ObjectInfoCollection AdditionalObjects
        {
            get { return this.additonalObjectsField; }
        }

        /// <summary>
        /// Strips every character that is invalid in a file name, e.g. "A/B" becomes "AB". Throws
        /// if Name is null.
        /// </summary>
        [XmlIgnore()]
        public string PathFrindlyName
        {
            get
            {
                string retVal = this.Name;
                // Every invalid file-name character of the current platform is removed wherever it
                // occurs, one Replace call per character.
                foreach (var illc in System.IO.Path.GetInvalidFileNameChars())
                {
                    retVal = retVal.Replace(illc.ToString(), "");
                }

                return retVal;
            }
        }

        /// <summary>
        /// Used when a configuration is formatted into log messages, as ParseNode does. For
        /// example, VendorID 7 with no VendorName prints "Demo &lt;unknown&gt;", and with
        /// VendorName "Acme" prints "Demo &lt;Acme&gt;".
        /// </summary>
        public override string ToString()
        {
            // Both the fixed .escfg vendor ID and ID 2 are shown without a vendor suffix.
            if (this.VendorID == 0xE0000002 || this.VendorID == 2)
            {
                return this.Name;
            }
            else
            {
                if (string.IsNullOrEmpty(this.VendorName))
                {
                    return string.Format("{0} <unknown>", this.Name);
                }
                else
                {
                    return string.Format("{0} <{1}>", this.Name, this.VendorName);
                }
            }
        }

        /// <summary>
        /// Needed by XmlSerializer and used by ParseNode. Every field starts null, and VendorID
        /// starts at 0.
        /// </summary>
        public ConfigurationType()
        {
        }

        /// <summary>
        /// Each #define becomes a setting, taking the text up to the first '/' as its value with
        /// quotes and blanks trimmed. A "SSC version :" line sets Version.
        /// </summary>
        public ConfigurationType(string ecatdefFile)
        {
            int cnt = 0;
            if (!System.IO.File.Exists(ecatdefFile))
            {
                throw new System.IO.FileNotFoundException(string.Format("The file '{0}' doe not exist", ecatdefFile));
            }

            // The def group takes the first non-blank token after #define, and the value group
            // takes the following text up to the first '/'. For example, "#define MAX_PD 64 //
            // limit" gives def "MAX_PD" and value "64 ", which is trimmed to "64".
            Regex defineRegex = new Regex(@"#define\s+(?<def>\S+)\s+(?<value>[^/]+)?(//.+)?");
            // Matches digits and dots after the literal "SSC version : ". For example, "SSC
            // version : 5.12" gives "5.12".
            Regex versionRegex = new Regex(@"SSC version : (?<version>[0-9\.]+)");

            // Each line is matched on its own, so a value continued on a following line is not
            // joined to it.
            string[] ecatdefs = System.IO.File.ReadAllLines(ecatdefFile);
            foreach (string ecatdef in ecatdefs)
            {
                // The define pattern is tried first, so a line that matches both patterns becomes
                // a setting and does not set the version.
                if (defineRegex.IsMatch(ecatdef))
                {
                    Match match = defineRegex.Match(ecatdef);
                    // A header with no #define lines leaves Setting null.
                    if (this.Setting == null) { this.Setting = new List<SettingType>(); }
                    SettingType st = new SettingType();
                    st.CodeDefine = match.Groups["def"].Value.Trim();
                    // Groups[] never returns null; a define with no value gives an empty string.
                    st.Value = match.Groups["value"] != null ? match.Groups["value"].Value.Trim(new[] { ' ', '\"', '\t' }) : string.Empty;
                    this.Setting.Add(st);

                    // The vendor settings are also kept in Setting; these branches only copy them
                    // into the vendor fields.
                    if (st.CodeDefine == SettingNames.VendorID)
                    {
                        uint val = 0;
                        // A vendor ID that cannot be parsed leaves VendorID at 0.
                        if (ET9300Utilities.SystemFunctions.Convert.TryGetUint32(st.Value, out val))
                        {
                            this.vendorIDField = val;
                        }
                    }
                    else if (st.CodeDefine == SettingNames.VendorName)
                    {
                        // Stored after the quote and blank trimming above, so "#define VENDOR_NAME
                        // "X"" gives X.
                        this.vendorNameField = st.Value;
                    }

                    cnt++;
                }
                else if (versionRegex.IsMatch(ecatdef))
                {
                    Match match = versionRegex.Match(ecatdef);
                    // Each later version line replaces the earlier one, so the last one in the
                    // file wins.
                    this.versionField = match.Groups["version"].Value;
                }
            }
        }

        /// <summary>
        /// Takes only settings that are not read-only. Hidden settings keep a Visible="false" flag,
        /// and values starting with "#include" also become File entries under "files\".
        /// </summary>
        public ConfigurationType(SlaveProject project)
        {
            // On a new instance Setting is always null, so this only creates the list.
            if (this.Setting == null) { this.Setting = new List<SettingType>(); }

            // Every project-built configuration starts with this fixed version. Load's .esp branch
            // keeps it as is.
            this.Version = "0.0.0.1";
            // Throws if the project has no DeviceName setting.
            this.Info = string.Format("Configuration to create a {0} application", project.SlaveSettings[SettingNames.DeviceName].FormattedValue);

            foreach (SlaveSetting sset in project.SlaveSettings)
            {
                // Only a read-only flag of exactly True skips a setting; False and any other
                // Tristate state are kept.
                if (sset.Flags.bReadOnly != Tristate.True)
                {
                    SettingTypeFlags flags = null;
                    // Flags stay null unless visibility is exactly False, so visible and unset
                    // settings carry no flag object.
                    if (sset.Flags.bVisible == Tristate.False)
                    {
                        flags = new SettingTypeFlags();
                        flags.Visible = "false";
                    }
                    this.Setting.Add(new SettingType(sset.Name, sset.Value, flags));
                    // Name is set only if the DeviceName setting passed the read-only check; a
                    // read-only DeviceName leaves Name null.
                    if (sset.Name == SettingNames.DeviceName)
                    {
                        this.Name = sset.Value;
                    }

                    // A value such as '#include "app.h"' becomes a File entry named "app.h", while
                    // the setting itself is still kept above.
                    if (!string.IsNullOrEmpty(sset.Value) && sset.Value.StartsWith("#include"))
                    {
                        if (this.File == null)
                        {
                            this.File = new List<FileType>();
                        }
                        FileType file = new FileType();
                        // The text "#include" and every double quote are removed, then blanks are
                        // trimmed. For example, '#include "app.c"' gives "app.c".
                        file.Name = sset.Value.Replace("#include", "").Replace("\"", "").Trim();
                        // Every such file gets the same relative folder, whatever folder the
                        // include named.
                        file.Path = @"files\";
                        // Only .h and .c names get a Type; anything else keeps the default.
                        if (file.Name.EndsWith(".h"))
                        {
                            file.Type = FileTypeType.header;
                        }
                        else if (file.Name.EndsWith(".c"))
                        {
                            file.Type = FileTypeType.source;
                        }
                        this.File.Add(file);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the specified configuration XML-node.
        /// </summary>
        /// <param name="xNode">The xml node which has to be parsed.</param>
        /// <returns>A predefined configuration instance. <b>null</b> if the
        /// parsing of the node failed</returns>
        public static ConfigurationType ParseNode(System.Xml.XmlNode xNode)
        {
            // Created before the name check. A node not named Configuration therefore returns this
            // empty instance, not null.
            ConfigurationType pconfig = new ConfigurationType();
            if (xNode.Name.Equals("Configuration"))
            {
                try
                {
                    // Without a Name attribute, every other attribute and child is ignored and the
                    // empty instance is returned.
                    if (xNode.Attributes != null)
                    {
                        XmlAttribute attrib = xNode.Attributes["Name"];
                        if (attrib != null)
                        {
                            pconfig.Name = ConfigXmlDoc.GetClearValue(attrib.Value);
                            attrib = xNode.Attributes["Info"];
                            if (attrib != null) { pconfig.Info = attrib.Value; }
                            attrib = xNode.Attributes["Patch"];
                            if (attrib != null) { pconfig.Patch = attrib.Value; }
                            // One attribute supplies both output folders, so ESI and source output
                            // share a folder.
                            attrib = xNode.Attributes["SrcDefaultOutput"];
                            if (attrib != null)
                            {
                                pconfig.Output = new OutputType();
                                pconfig.Output.ESIFolder = attrib.Value;
                                pconfig.Output.SourceFolder = attrib.Value;
                            }

                            // Load's .escfg path overwrites this with the root SSCVersion after
                            // ParseNode returns.
                            attrib = xNode.Attributes["Version"];
                            if (attrib != null) { pconfig.Version = attrib.Value; }

                            if (xNode.ChildNodes != null)
                            {
                                foreach (XmlNode child in xNode.ChildNodes)
                                {
                                    if (child.NodeType == XmlNodeType.Text)
                                    {
                                        // Text content between child elements overrides the Info
                                        // attribute.
                                        pconfig.Info = ConfigXmlDoc.GetClearValue(child.Value);
                                    }
                                    else if (child.Name.Equals("Setting") || child.Name.Equals("Defines"))
                                    {
                                        // Created on the first Setting or Defines child, so a node
                                        // without either leaves Setting null.
                                        if (pconfig.Setting == null) { pconfig.Setting = new List<SettingType>(); }

                                        SettingType setting = null;
                                        if (child.Name.Equals("Defines"))
                                        {
                                            /*
                                             * Conversion of
                                             * <Defines Name="DEVICE_NAME" Value="ET9300Demo"/>
                                             * to
                                             * <Setting CodeDefine="DEVICE_NAME" Value="ET9300Demo"/>
                                             * for serialization
                                             */

                                            XmlNode defNode = null;
                                            // Only a Defines element with exactly two attributes
                                            // is converted; anything else throws.
                                            if (child.Attributes != null && child.Attributes.Count == 2)
                                            {
                                                // The node is created by the same document so that
                                                // its attribute factory can be used. It is never
                                                // inserted into the tree.
                                                defNode = child.OwnerDocument.CreateNode(XmlNodeType.Element, "Setting", null);
                                                string defName = string.Empty;
                                                string defValue = string.Empty;

                                                // Attribute lookup is by exact, case-sensitive name,
                                                // as XML requires.
                                                attrib = child.Attributes["Name"];
                                                if (attrib != null) { defName = ConfigXmlDoc.GetClearValue(attrib.Value); }
                                                attrib = child.Attributes["Value"];
                                                if (attrib != null) { defValue = ConfigXmlDoc.GetClearValue(attrib.Value); }

                                                // An empty name or value gives a Setting node with
                                                // no attributes, which SettingType.ParseNode then
                                                // receives.
                                                if (!defName.Equals(string.Empty) && !defValue.Equals(string.Empty))
                                                {
                                                    attrib = child.OwnerDocument.CreateAttribute("CodeDefine");
                                                    attrib.Value = defName;
                                                    defNode.Attributes.Append(attrib);
                                                    attrib = child.OwnerDocument.CreateAttribute("Value");
                                                    attrib.Value = defValue;
                                                    defNode.Attributes.Append(attrib);
                                                }
                                            }

                                            // defNode is null only when the Defines element lacks
                                            // exactly two attributes. An empty name or value still
                                            // gives a node, just without attributes.
                                            if (defNode == null)
                                            {
                                                throw new System.Xml.XmlException("Failed to convert \"Defines\" to \"Settings\" node.");
                                            }

                                            // The converted node goes through the same SettingType
                                            // parser as a native Setting element.
                                            setting = SettingType.ParseNode(defNode);
                                        }
                                        else
                                        {
                                            setting = SettingType.ParseNode(child);
                                        }

                                        // Only a null result is skipped with a warning. The rest
                                        // of the children are still read.
                                        if (setting != null)
                                        {
                                            pconfig.Setting.Add(setting);
                                        }
                                        else
                                        {
                                            logger.AppendToLogger(SscModule.ConfigGen, LogLevel.Warning, "Failed to parse setting node from '{0}'", setting);
                                        }
                                    }
                                    else if (child.Name.Equals("File"))
                                    {
                                        // File children are parsed one at a time; one that fails
                                        // to parse is logged and skipped.
                                        if (pconfig.File == null) { pconfig.File = new List<FileType>(); }
                                        FileType file = FileType.ParseNode(child);
                                        if (file != null)
                                        {
                                            pconfig.File.Add(file);
                                        }
                                        else
                                        {
                                            logger.AppendToLogger(SscModule.ConfigGen, LogLevel.Warning, "Failed to parse File information from config '{0}'", pconfig);
                                        }
                                    }
                                    else if (child.Name.Equals("ApplicationFile"))
                                    {
                                        // InnerText joins all text under the element, so any
                                        // nested markup is flattened into the one string.
                                        pconfig.ApplicationFile = child.InnerText;
                                    }
                                    else if (child.Name.Equals("ESI"))
                                    {
                                        // The raw fragments are kept here; ConvertEsiFragments
                                        // later decides which of them remain.
                                        if (pconfig.ESI == null) { pconfig.ESI = new List<ESIType>(); }
                                        ESIType esi = ESIType.ParseNode(child);
                                        if (esi != null)
                                        {
                                            pconfig.ESI.Add(esi);
                                        }
                                        else
                                        {
                                            logger.AppendToLogger(SscModule.ConfigGen, LogLevel.Warning, "Failed to parse ESI node from '{0}'", pconfig);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // The log uses ToString, so it shows the Name parsed so far. Load catches the
                    // rethrown error and logs it again for that node.
                    logger.AppendToLogger(SscModule.ConfigGen, LogLevel.Warning, "Failed to create Predefined Configuration instance '{0}' : {1}", pconfig, err.Message);
                    // "throw err" resets the stack trace to this line.
                    throw err;
                }
            }

            return pconfig;
        }


        /// <summary>
        /// Creates the XML node.
        /// </summary>
        /// <returns>A XmlNode</returns>
        public XmlNode CreateXmlNode()
        {
            // Serializes this configuration alone and renames the root element so it matches the
            // file's "Configuration" element name. The rename is a plain text replace, so the text
            // "ConfigurationType" in values is renamed too.
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(ConfigurationType), typeof(ConfigurationType).GetNestedTypes());

            StringWriter w = new StringWriter();
            x.Serialize(w, this);

            XmlDocument doc = new XmlDocument();

            doc.LoadXml(w.ToString().Replace("ConfigurationType", "Configuration"));

            w.Close();

            // The returned element belongs to a new document, so a caller must import it before
            // inserting it into another document.
            return doc.DocumentElement;
        }

        /// <summary>
        /// Source files from the configuartion
        /// </summary>
        /// <returns>An array of slave files. Empty if no source file found</returns>
        public SlaveFile[] GetSlaveFiles()
        {
            // Built up first and returned only if every entry converts.
            List<SlaveFile> sourceFileList = new List<SlaveFile>();
            // A null File list is treated as empty, so the result is an empty array.
            foreach (var configfile in this.File ?? new List<FileType>())
            {
                try
                {
                    sourceFileList.Add(new SlaveFile(configfile, this));
                }
                catch (Exception ex)
                {
                    // A single failing entry is logged and discards the whole result; the caller
                    // gets an empty array, not the entries that did convert.
                    logger.AppendToLogger(SscModule.ConfigGen, ex);
                    return new List<SlaveFile>().ToArray();
                }
            }
            return sourceFileList.ToArray();
        }

        /// <summary>
        /// Merges ESI fragments into one EtherCATInfo document, drops fragments the code
        /// regenerates itself, turns the rest into settings and additional objects, and clears ESI
        /// when none are left.
        /// </summary>
        private void ConvertEsiFragments()
        {
            // With no fragments the method returns early. Settings are left alone and
            // AdditionalObjects keeps its current value.
            if (this.ESI == null || this.ESI.Count == 0) { return; }
            
            // A fresh document with a single EtherCATInfo root that every fragment is merged into.
            // It lives only for this call.
            XmlDocument esiDoc = new XmlDocument();
            esiDoc.AppendChild(esiDoc.CreateElement("EtherCATInfo"));

            List<XmlNode> esiNodes = null;
            // Built from the settings list before any ESI values are added. The fragments and the
            // mailbox check below read from it.
            SlaveSettingCollection oldesiset = new SlaveSettingCollection(this.Setting);

            #region Remove default values which could not be managed by ESI-File

            // The index advances only when the current fragment is kept; RemoveAt followed by
            // continue revisits the same index.
            for (int i = 0; this.ESI.Count > i; )
            {
                // Each fragment is built with the settings so its path and values can be worked
                // out against them.
                EsiFragment frag = new EsiFragment(this.ESI[i], oldesiset); 

                // The fragment is added to esiDoc before the removal check, so even removed
                // fragments still feed the settings and objects parsed below.
                frag.AddDeviceFragment(esiDoc.DocumentElement, oldesiset);


                // These three paths are always dropped from ESI, after their content was already
                // merged into esiDoc above.
                switch (frag.Path)
                {
                    case "/EtherCATInfo/Descriptions/Devices/Device/Profile/Dictionary/DataTypes":
                    case "/EtherCATInfo/Descriptions/Devices/Device/Profile/Dictionary/Objects":
                    case "/EtherCATInfo/Descriptions/Devices/Device/Info/StateMachine/Timeout":
                        this.ESI.RemoveAt(i);
                        continue;

                    // A Device fragment is dropped only when one of its values yields a node with
                    // one of the names below; otherwise it is kept.
                    case "/EtherCATInfo/Descriptions/Devices/Device":

                        var removeNode = false;

                        // The first fragment value holding any of these generated nodes removes
                        // the whole Device fragment.
                        foreach (EsiFragmentValue fgmval in frag.FragmentValues)
                        {
                            // A value that yields null is skipped and the next value is checked.
                            esiNodes = fgmval.GetValue(oldesiset);
                            if (esiNodes != null)
                            {
                                foreach (XmlNode esiNode in esiNodes)
                                {
                                    var esiNodeName = esiNode.Name;
                                    switch (esiNodeName)
                                    {
                                        case "Sm":
                                        case "RxPdo":
                                        case "TxPdo":
                                        case "GroupType":
                                        case "ImageData16x14":
                                            removeNode = true;
                                            break;

                                        default:
                                            break;
                                    }
                                }
                            }

                            // Leaves the value loop as soon as one generated node was found, since
                            // one is enough to drop the fragment.
                            if (removeNode) { break; }
                        }

                        if (removeNode)
                        {
                            this.ESI.RemoveAt(i);
                            continue;
                        }
                        break;

                    // A fragment with an empty or null path is root-level. It is dropped when it
                    // holds a Descriptions node whose first child is Groups.
                    case "":
                    case null:
                        bool Devices = false;
                        foreach (EsiFragmentValue fgmval in frag.FragmentValues)
                        {
                            esiNodes = fgmval.GetValue(oldesiset);
                            if (esiNodes != null)
                            {
                                foreach (XmlNode esiNode in esiNodes)
                                {

                                    // Only the first child is checked, so Groups in any later
                                    // position does not drop the fragment.
                                    if (esiNode.Name == "Descriptions" && esiNode.FirstChild != null)
                                    {
                                        if (esiNode.FirstChild.Name == "Groups")
                                        {
                                            Devices = true;
                                        }
                                    }
                                }
                            }

                            if (Devices) { break; }
                        }

                        if (Devices)
                        {
                            this.ESI.RemoveAt(i);
                            continue;
                        }
                        break;

                    default:
                        break;
                }

                // Reached only when the fragment is kept. For example, with fragments [Objects, X]
                // the first is removed at i=0 and X moves to i=0, then is kept and i becomes 1.
                i++;
            }

            #endregion Remove default values

            #region Write ESI values to settings

            // Parsed from the full merged document, so removed fragments still contribute
            // settings.
            SlaveSetting[] newSettings = SlaveSetting.ParseESI(esiDoc);
            if (this.Setting == null) { this.Setting = new List<SettingType>(); }
            // An explicit setting takes precedence over the ESI value; a conflict is logged, never
            // applied.
            foreach (var esiset in newSettings)
            {
                // Matches on CodeDefine against the ESI name, and only the first match is
                // compared.
                SettingType oldset = this.Setting.FirstOrDefault(x => x.CodeDefine == esiset.Name);
                if (oldset == null)
                {
                    // New settings from ESI get no flags, so they are visible by default.
                    this.Setting.Add(new SettingType(esiset.Name, esiset.Value, null));
                }
                else if (oldset.Value != esiset.Value)
                {
                    logger.AppendToLogger(SscModule.ESIParser, LogLevel.Error, "The ESI based setting '{0}' = '{1}' is ignored (value '{2}' is used based on setting list)",
                        esiset.Name, esiset.Value, oldset.Value);
                }
            }

            // Mailbox SyncManagers are inserted only when mailbox support is on or unset; they go
            // before the first Sm that is empty, Outputs or Inputs, Out first and then In.
            if (oldesiset[SettingNames.MailboxSupported] == null || oldesiset[SettingNames.MailboxSupported].Value.Equals("1"))
            {
                // This insertion changes only esiDoc. Settings were already read from it above, so
                // only the object parse below sees the new SyncManagers.
                XmlNode device = esiDoc.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device");
                if (device != null && device.ChildNodes != null)
                {
                    XmlDocument esiSmBoxOut = new XmlDocument();
                    esiSmBoxOut.LoadXml("<Sm MaxSize=\"1024\" DefaultSize=\"128\" MinSize=\"36\" StartAddress=\"#x1000\" ControlByte=\"#x26\" Enable=\"1\">MBoxOut</Sm>");
                    XmlDocument esiSmBoxIn = new XmlDocument();
                    esiSmBoxIn.LoadXml("<Sm MaxSize=\"1024\" DefaultSize=\"128\" MinSize=\"36\" StartAddress=\"#x1400\" ControlByte=\"#x22\" Enable=\"1\">MBoxIn</Sm>");

                    // ChildNodes is a live list that grows on insertion, which is why the loop
                    // stops at the first insert.
                    for (int i = 0; device.ChildNodes.Count > i; i++)
                    {
                        if (device.ChildNodes[i].Name == "Sm")
                        {
                            XmlNode ipn = device.ChildNodes[i].SelectSingleNode("text()");
                            if (ipn == null || ipn.InnerText == "Outputs" || ipn.InnerText == "Inputs")
                            {
                                // The Out node is inserted at i, which moves the found Sm to i+1,
                                // so the In node goes between them. For example, [Sm Outputs, Sm
                                // Inputs] becomes [MBoxOut, MBoxIn, Outputs, Inputs].
                                device.InsertBefore(esiDoc.ImportNode(esiSmBoxOut.DocumentElement, true), device.ChildNodes[i]);
                                device.InsertBefore(esiDoc.ImportNode(esiSmBoxIn.DocumentElement, true), device.ChildNodes[i + 1]);
                                break;
                            }
                        }
                    }
                }
            }
            // Read added objects
            var dictionarynode = esiDoc.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device");
            // Parses objects from the Device node. A null result adds nothing, and
            // AdditionalObjects keeps its current value.
            var retObj = ET9300Utilities.ApplicationHandler.ObjectInfoCollection.Parse(dictionarynode);
            // Indexes in this set are never added to AdditionalObjects.
            var defaultsscobjectids = SlaveProject.GetDefaultSscObjects();
            var ignoredSskObjects = new List<string>();
            if (retObj != null)
            {
                foreach (var item in retObj)
                {
                    // Objects with default SSC indexes are dropped from the additional objects and
                    // reported in one log entry.
                    if (defaultsscobjectids.Contains(item.Index))
                    {
                        // The index is formatted in hex for the log. For example, index 4120 gives
                        // "0x1018".
                        ignoredSskObjects.Add(string.Format("0x{0:X}", item.Index));
                    }
                    else
                    {
                        if (this.additonalObjectsField == null) { this.additonalObjectsField = new ApplicationHandler.ObjectInfoCollection(); }
                        this.additonalObjectsField.Add(item);
                    }
                }
            }

            // Several dropped objects are joined with ';' into one log entry; a single one gets
            // the singular wording.
            if (ignoredSskObjects.Count > 1)
            {
                logger.AppendToLogger(SscModule.ConfigGen, LogLevel.Error, "The additional objects {0} are default SSC objects an will be ignored.", string.Join(";", ignoredSskObjects));
            }
            else if (ignoredSskObjects.Count == 1)
            {
                logger.AppendToLogger(SscModule.ConfigGen, LogLevel.Error, "The additional object {0} is a default SSC object an will be ignored.", ignoredSskObjects[0]);
            }

            // When every fragment was dropped, ESI becomes null, so saving writes no ESI elements
            // for this configuration.
            if (this.ESI.Count == 0) { this.ESI = null; }

            #endregion Write ESI values to settings
        }

        /// <summary>
        /// Copies vendor and version data from the parent, then converts ESI. Must run before the
        /// configuration is keyed, since Identifier uses VendorID. An unparsable vendor ID becomes
        /// 0.
        /// </summary>
        internal void GatherAdditionalInformation(SscToolConfiguration parentConfig)
        {
            // A null parent throws before any field changes.
            if (parentConfig == null) { throw new ArgumentNullException("The parent config shall not be null"); }

            uint vendorid = 0;
            ET9300Utilities.SystemFunctions.Convert.TryGetUint32(parentConfig.VendorID, out vendorid);

            // The parent's SSCVersion replaces any value this configuration had. That value can be
            // null, as in an .escfg file without the attribute.
            this.SSCVersion = parentConfig.SSCVersion;
            this.VendorID = vendorid;
            this.VendorName = parentConfig.VendorName;
            this.ConfigurationFile = parentConfig.ConfigurationFile;
            // Runs last, after the vendor data is copied, and changes Setting, ESI and
            // AdditionalObjects in place.
            ConvertEsiFragments();
        }

        /// <remarks/>
        public OutputType Output
        {
            // Serialized as an Output element. ParseNode fills it only from the SrcDefaultOutput
            // attribute.
            get
            {
                return this.outputField;
            }
            set
            {
                this.outputField = value;
            }
        }


        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Setting")]
        public List<SettingType> Setting
        {
            // With XmlElement on a list, each entry is written as a Setting element directly under
            // Configuration, with no wrapper element.
            get
            {
                return this.settingField;
            }
            set
            {
                this.settingField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("File")]
        public List<FileType> File
        {
            // Each entry is written as a File element directly under Configuration, the same
            // element name ParseNode reads.
            get
            {
                return this.fileField;
            }
            set
            {
                this.fileField = value;
            }
        }

        /// <remarks/>
        public string ApplicationFile
        {
            // Written as a child element, and ParseNode reads it from the element's text.
            get
            {
                return this.applicationFileField;
            }
            set
            {
                this.applicationFileField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ESI")]
        public List<ESIType> ESI
        {
            // Each kept fragment is written as an ESI element, and a null list writes none.
            get
            {
                return this.eSIField;
            }
            set
            {
                this.eSIField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            // Used by Identifier, ToString and PathFrindlyName. ParseNode sets it only when the
            // Name attribute is present.
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version
        {
            // Serialized as an attribute. Load sets it from the root SSCVersion for node-parsed
            // configurations, and the header constructor sets it from the version line.
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Info
        {
            // ParseNode takes it from the Info attribute, which text content then overrides; the
            // project constructor builds it from DeviceName.
            get
            {
                return this.infoField;
            }
            set
            {
                this.infoField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Patch
        {
            // Read from the Patch attribute by ParseNode and written back as an attribute; nothing
            // in this file reads it.
            get
            {
                return this.patchField;
            }
            set
            {
                this.patchField = value;
            }
        }
    }
}
