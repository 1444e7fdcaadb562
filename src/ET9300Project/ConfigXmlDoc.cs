/*
 * Loads a configuration project into an XmlDocument, either from plain .xml or from
 * gzip-compressed .escfg or .esp files. It then validates the root element and tool version, and
 * exposes the ToolVersion and SSCVersion attributes after entity clean-up through GetClearValue.
 * WriteConfiguratorFile saves the document back in gzip form.
 */
using System;
using System.Xml;
using System.IO;
using System.IO.Compression;

namespace ET9300Utilities.ET9300Project
{
    public class ConfigXmlDoc : XmlDocument
    {
        #region Members

        /// <summary>
        /// Both values stay null when the root element lacks the attribute.
        /// </summary>
        private string _SSCVersion;
        private string _FileVersion;

        #endregion
        #region Properties

        internal string SSCVersion
        {
            get { return _SSCVersion; }
        }

        internal string FileVersion
        {
            get { return _FileVersion; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the document empty and both versions null.
        /// </summary>
        internal ConfigXmlDoc()
            : base()
        {
            _SSCVersion = null;
            _FileVersion = null;
        }

        /// <summary>
        /// Throws FileNotFoundException for a missing path and ArgumentException for any other
        /// extension. Extensions are compared case-sensitively, so ".XML" is rejected. A compressed
        /// file that cannot be read is reported in a new Exception that carries only the message
        /// text.
        /// </summary>
        public ConfigXmlDoc(string configuratorfile)
            : base()
        {
            _SSCVersion = null;
            _FileVersion = null;
            if (File.Exists(configuratorfile))
            {
                FileInfo loFileInfo = new FileInfo(configuratorfile);
                ///check extension escfg for internal coding or xml for external 
                if (loFileInfo.Extension.Equals(".escfg") || loFileInfo.Extension.Equals(".xml") || loFileInfo.Extension.Equals(".esp"))
                {
                    if (loFileInfo.Extension.Equals(".xml"))
                    {
                        //* to import old files
                        base.Load(configuratorfile);
                    }
                    else
                    {
                        //* to import new files
                        try
                        {
                            // FileShare.None keeps other handles from opening the file while it is
                            // decompressed.
                            using (FileStream fStream = new FileStream(configuratorfile, FileMode.Open, FileAccess.Read, FileShare.None))
                            {
                                using (GZipStream zStream = new GZipStream(fStream, CompressionMode.Decompress))
                                {
                                    base.Load(zStream);
                                    zStream.Close();
                                }
                            }
                        }
                        catch (Exception e2)
                        {
                            throw new Exception("Failed load the file \"" + configuratorfile + "\"" + e2.Message);
                        }
                    }
                }
                else
                    throw new ArgumentException("Invalid config file \"" + configuratorfile + "\" selected.");
            }
            else
                throw new FileNotFoundException("File \"" + configuratorfile + "\" don't exists.");
            ///validate document
            ValidateDocument();
            // Validation has already run, so the root element exists and carries ToolVersion here.
            XmlAttribute attrObj = null;
            attrObj = this.DocumentElement.Attributes["ToolVersion"];
            if (attrObj != null)
            {
                _FileVersion = GetClearValue(attrObj.Value);
            }
            attrObj = this.DocumentElement.Attributes["SSCVersion"];
            if (attrObj != null)
            {
                _SSCVersion = GetClearValue(attrObj.Value);
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// removes illegal characters from a xml string
        /// </summary>
        /// <param name="xmlValue"></param>
        /// <returns></returns>
        public static string GetClearValue(string xmlValue)
        {
            // The entity names are matched without a trailing ';', so "&amp;" becomes "&;". "&amp"
            // is replaced first, so a literal "&ampgt" turns into ">".
            string strOut = xmlValue;
            // A null input is returned as null.
            if (xmlValue != null)
            {
                strOut = strOut.Replace(@"&amp", "&");
                strOut = strOut.Replace(@"&apos", "'");
                strOut = strOut.Replace(@"&lt", "<");
                strOut = strOut.Replace(@"&gt", ">");
                strOut = strOut.Replace(@"&quot", "\"");
            }
            return strOut;
        }

        /// <summary>
        /// creates a compressed file from the current configurator xml data
        /// </summary>
        /// <param name="dstfile">destination file name</param>
        internal void WriteConfiguratorFile(string dstfile)
        {
            // FileMode.Create overwrites an existing file, and the StreamWriter writes UTF-8. The
            // nested usings close the writer first, flushing the XML into the gzip stream, which
            // then finishes its data before the file closes. Any failure is rethrown as
            // AccessViolationException, with the cause as the inner exception.
            try
            {
                using (FileStream fStream = new FileStream(dstfile, FileMode.Create, FileAccess.Write))
                {
                    using (GZipStream zStream = new GZipStream(fStream, CompressionMode.Compress))
                    {
                        using (StreamWriter strmWriter = new StreamWriter(zStream))
                            strmWriter.Write(this.InnerXml);
                    }
                }
            }
            catch (Exception e)
            {
                throw new AccessViolationException("Failed to write file " + dstfile, e);
            }
        }

        /// <summary>
        /// returns an xml node list containing all setting nodes
        /// </summary>
        public XmlNodeList GetSettingNodeElements()
        {
            if (this.GetElementsByTagName("SettingNodes") != null)
                return this.GetElementsByTagName("SettingNode");
            return null;
        }

        private bool ValidateDocument()
        {
            if (this.DocumentElement.Name.Equals("SlaveCodeConfigurations") || this.DocumentElement.Name.Equals("SlaveConfiguratorProject"))
            {
                if (this.DocumentElement.Attributes != null && this.DocumentElement.Attributes.Count > 0)
                {
                    XmlAttribute attrObj = this.DocumentElement.Attributes["ToolVersion"];
                    if (attrObj != null)
                    {
                        int IsAvailable = AssemblyInfo.AssemblyVersion.CompareTo(new Version(GetClearValue(attrObj.Value)));
                        if ((IsAvailable == 0) || (IsAvailable > 0))
                        {
                            return true;
                        }
                        else
                        {
                            throw new XmlException("Configuration file version (" + attrObj.Value + ") is greater than the SSC Project Handler version (" + AssemblyInfo.AssemblyVersion + ")."
                                                + Environment.NewLine + "Get the latest tool version (http://www.stackvendor.example/memberarea/stack_code.aspx).");
                        }
                    }
                    else
                        throw new XmlException("Config file version is not defined.\nInvalid configuration file");
                }
            }
            throw new XmlException("Invalid configuration file. Content don't match");

        }

        #endregion
    }
}
