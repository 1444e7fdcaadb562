using ET9300Utilities.ApplicationHandler;
using System;
using System.IO;
using System.Xml;

namespace ET9300Utilities.ApplicationHandler
{
    /// <summary>
    /// Handles an Xml file holding a device configuration.
    /// </summary>
    public class EsiFileHandler:OdFileHandler
    {
        /// <summary>
        /// Parses a configuration file and returns a OdList holding all objects in the OD.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="devnum"></param>
        /// <param name="includemodules"></param>
        /// <returns></returns>
        public static ObjectDictionaries ParseFile(string file,uint devnum,bool includemodules)
        {
            if (string.IsNullOrEmpty(file))
                throw new ArgumentNullException("\"file\" shall not be null.");
            if (!File.Exists(file))
                throw new FileNotFoundException("\"file\" doesn't exists.");
            ObjectDictionaries list = new ObjectDictionaries();
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // The device's own dictionary is always list entry 0. Module dictionaries follow in
            // document order, then those from the referenced module file.
            list.Add(ParseXmlNode(doc.DocumentElement, devnum));

            // devnum is a 1-based XPath position, so 1 selects the first Device. Modules are added
            // only when that device has a Slots element.
            if (includemodules
                && doc.DocumentElement.Name == "EtherCATInfo"
                && doc.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device[" + devnum + "]/Slots") != null)
            {
                // ADD ALL Modules
                foreach (XmlNode mod in doc.SelectNodes("EtherCATInfo/Descriptions/Modules/Module"))
                {
                    // Modules are parsed with devnum 1 because ParseXmlNode rejects a larger value
                    // for Module nodes.
                    list.Add(ParseXmlNode(mod, 1));
                }

                // For Dorbelia HCU Slaves:  load the module file
                string otherfile = (doc.SelectSingleNode("/EtherCATInfo/InfoReference")?.InnerText);
                if (!string.IsNullOrEmpty(otherfile))
                {
                    // A relative reference is resolved against the main file's directory, not the
                    // working directory, so "mods.xml" next to "dev.xml" is found beside it.
                    if (!Path.IsPathRooted(otherfile))
                        otherfile = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), otherfile));

                    if (!File.Exists(otherfile))
                        throw new FileNotFoundException("the module file does not exists", otherfile);

                    // The document is reloaded in place. From here doc holds the module file,
                    // whose root must be EtherCATModule for any module to be found.
                    doc.Load(otherfile);

                    foreach (XmlNode mod in doc.SelectNodes("/EtherCATModule/Modules/Module"))
                    {
                        list.Add(ParseXmlNode(mod, 1));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Parses a configuration file and returns a OdList holding all objects in the OD.
        /// Ignores the Module information.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="devnum"></param>
        /// <returns></returns>
        public static ObjectInfoCollection ParseFile(string file, uint devnum)
        {
            if (string.IsNullOrEmpty(file))
                throw new ArgumentNullException("\"file\" shall not be null.");
            if (!File.Exists(file))
                throw new FileNotFoundException("\"file\" doesn't exists.");
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return ParseXmlNode(doc.DocumentElement, devnum);
        }

        /// <summary>
        /// Parses the given Xml Node.
        /// </summary>
        /// <param name="xNode"></param>
        /// <param name="devnum"></param>
        /// <returns></returns>
        private static ObjectInfoCollection ParseXmlNode(XmlNode xNode, uint devnum)
        {
            if (xNode == null)
                throw new ArgumentNullException("xNode shall not be null");

            if (xNode.Name == "EtherCATInfo")
            {
                // devnum 0 or a value past the last Device selects no node, so null is handed to
                // the collection.
                return new ObjectInfoCollection(xNode.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device[" + devnum + "]"));
            }
            else if (xNode.Name == "EtherCATDict")
            {
                if (devnum > 1)
                    throw new ArgumentException("devnum shall be set to 1 if an xml OD node is parsed");
                // The XPath is absolute, so it is evaluated from the owning document's root
                // whatever node was passed.
                return new ObjectInfoCollection(xNode.SelectSingleNode("/EtherCATDict/Dictionary"));
            }
            else if (xNode.Name == "Module")
            {
                if (devnum > 1)
                    throw new ArgumentException("devnum shall be set to 1 if an module node is parsed");
                return new ObjectInfoCollection(xNode);
            }
            else
                throw new XmlException(String.Format("Invalid xml Node '{0}', expect an ESI xml file.", xNode.Name));
        }

        /// <summary>
        /// Parses the given file and return the Object Dictionary List
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public override ObjectInfoCollection ParseFile(string file)
        {
            // This override always reads the first Device and never adds modules.
            return ParseFile(file, 1);
        }

        #region Helper function to read values from xml file.

        /// <summary>
        /// HElperfunction to convert strings into uint32 values.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool TryGetUint32(string str, out uint val)
        {
            if (string.IsNullOrEmpty(str))
            {
                val = 0;
                return false;
            }
            // Trimming comes before the prefix check, so " 0x1A " parses to 26. Only the lowercase
            // "0x" and "#x" prefixes select hex; "0X1A" goes to the decimal parse and fails.
            str = str.Trim();
            if (str.StartsWith("0x"))
            {
                return uint.TryParse(str.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out val);
            }
            else if (str.StartsWith("#x"))
            {
                // "#x1000" is read as hex 4096, the same as "0x1000".
                return uint.TryParse(str.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out val);
            }
            return uint.TryParse(str, out val);
        }

        /// <summary>
        /// Helerfunction t convert strings into uint16 values.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool TryGetUint16(string str, out ushort val)
        {
            if (string.IsNullOrEmpty(str))
            {
                val = 0;
                return false;
            }
            str = str.Trim();
            if (str.StartsWith("0x"))
            {
                return ushort.TryParse(str.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out val);
            }
            else if (str.StartsWith("#x"))
            {
                return ushort.TryParse(str.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out val);
            }
            return ushort.TryParse(str, out val);
        }

        /// <summary>
        /// Helper Function to get a uint16 value from a string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static ushort GetUint16(string str)
        {
            if (string.IsNullOrEmpty(str))
                return 0;
            ushort ui = 0;
            // Any parse failure or overflow returns 0, the same as a parsed zero; "0x10000" gives
            // 0. Use TryGetUint16 to tell them apart.
            if (str.StartsWith("0x"))
            {
                ushort.TryParse(str.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out ui);
            }
            else if (str.StartsWith("#x"))
            {
                ushort.TryParse(str.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out ui);
            }
            else
            {
                ushort.TryParse(str, out ui);
            }
            return ui;
        }

        /// <summary>
        /// Helper Function to get a uint32 value from a string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static uint GetUint32(string str)
        {
            if (string.IsNullOrEmpty(str))
                return 0;
            uint ui = 0;
            // As with GetUint16, the input is not trimmed, and a failed or overflowing parse
            // yields 0.
            if (str.StartsWith("0x"))
            {
                uint.TryParse(str.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out ui);
            }
            else if (str.StartsWith("#x"))
            {
                uint.TryParse(str.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out ui);
            }
            else
            {
                uint.TryParse(str, out ui);
            }
            return ui;
        }


        /// <summary>
        /// helper function to parse bool fieldss
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool GetBool(string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;
            str = str.ToLower();
            // Only "true" or "1" in any letter case count as true. "yes" and " true" with a
            // leading space are false.
            return (str == "true" || str == "1");
        }

        #endregion
    }
}
