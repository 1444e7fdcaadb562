/*
 * Reads vendor and configuration entries from XML into read-only link records, keeps them in a
 * collection keyed by vendor ID plus name, and writes them back as XML. The collection constructor
 * walks each Vendor node's Config children and builds one link per Config. It skips entries that
 * are duplicates or that fail to parse. Inserting, replacing, removing or clearing entries raises
 * CollectionChanged. CreateConfigLinksNode writes the VendorID in the "#x" hex form that the link
 * constructor parses back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace ET9300Utilities.ET9300Project.Configuration
{
    public class ConfigurationLink
    {
        private string _VendorName;

        /// <summary>
        /// Stays 0 when the vendor node has no VendorID attribute.
        /// </summary>
        private UInt32 _VendorID;

        private string _Name;

        private string _Info;

        private string _Path;

        private string _Link;

        /// <summary>
        /// VendorName
        /// </summary>
        public string VendorName
        {
            get { return _VendorName; }
        }

        /// <summary>
        /// VendorID
        /// </summary>
        public UInt32 VendorID
        {
            get { return _VendorID; }
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return _Name; }
        }

        /// <summary>
        /// Info
        /// </summary>
        public string Info
        {
            get { return _Info; }
        }

        /// <summary>
        /// Path
        /// </summary>
        public string Path
        {
            get { return _Path; }
        }

        /// <summary>
        /// Link
        /// </summary>
        public string Link
        {
            get { return _Link; }
        }


        [XmlIgnore]
        public string Identifier
        {
            get 
            {
                // Example: VendorID 0xE0000002 and Name "Foo" give "0xE0000002_Foo". The same
                // string is the collection key and the basis of Equals and GetHashCode.
                return String.Format("0x{0:X}_{1}", VendorID, Name);
            }
        }

        public override string ToString()
        {
            // Vendor IDs 0x00000002 and 0xE0000002 show only the name. Any other ID appends the
            // vendor name in angle brackets, or "<unknown>" when the name is empty.
            if ((VendorID != 0xE0000002) && (VendorID != 0x00000002))
            {
                if (String.IsNullOrEmpty(VendorName)) return String.Format("{0} <unknown>", Name);
                return String.Format("{0} <{1}>", Name, VendorName);
            }
            else
            {
                return Name;
            }
        }

        /// <summary>
        /// Missing string attributes become String.Empty. For VendorID, "#x1A" has its "#x" removed
        /// and is parsed as hex, giving 26, while "26" is parsed as decimal, also giving 26. A
        /// malformed or too large value throws from UInt32.Parse.
        /// </summary>
        public ConfigurationLink(XmlNode xVendor, XmlNode xCfg)
        {
            if (xVendor == null) throw new ArgumentNullException("xVendor shall not be null");
            if (xCfg == null) throw new ArgumentNullException("xVendor shall not be null");

            _VendorName = xVendor.Attributes["VendorName"] != null ? xVendor.Attributes["VendorName"].Value : String.Empty;
            if (xVendor.Attributes["VendorID"] != null)
            {
                if (xVendor.Attributes["VendorID"].Value.StartsWith("#x"))
                {
                    _VendorID = UInt32.Parse(xVendor.Attributes["VendorID"].Value.Replace("#x", ""),
                        System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    _VendorID = UInt32.Parse(xVendor.Attributes["VendorID"].Value);
                }
            }
            _Name = xCfg.Attributes["Name"] != null ? xCfg.Attributes["Name"].Value : String.Empty;
            _Info = xCfg.Attributes["Info"] != null ? xCfg.Attributes["Info"].Value : String.Empty;
            _Path = xCfg.Attributes["Path"] != null ? xCfg.Attributes["Path"].Value : String.Empty;
            _Link = xCfg.Attributes["Link"] != null ? xCfg.Attributes["Link"].Value : String.Empty;
        }

        public string GetInfoText()
        {
            StringBuilder sb = new StringBuilder();

            // The vendor line always comes first, with the ID in hex.
            sb.AppendFormat("Vendor: {0} (0x{1:X}).", VendorName, VendorID);
            sb.AppendLine(String.Empty);

            //write generic text if no Privalix configuration
            if ((VendorID!= 0x00000002) && (VendorID != 0xE0000002))
            {
                sb.AppendFormat("NOTE: This configuration is not provided by Privalix Automation and"
                    + " files or file fragments may be added which are NOT covered by the license from Privalix Automation GmbH & Co. KG.{0}{0}",
                    Environment.NewLine);
            }

            sb.AppendFormat("{0}{1}", Info, Environment.NewLine);

            // The download line appears only when a link URL was read, so the text ends after Info
            // otherwise.
            if (!String.IsNullOrEmpty(_Link))
            {
                sb.AppendFormat("Download : {0}", _Link);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Two links with the same vendor ID and name are equal even if Info, Path or Link differ.
        /// Objects of other types fall back to the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            ConfigurationLink cfg = obj as ConfigurationLink;
            if (cfg == null)
            {
                return base.Equals(obj);
            }
            return (this.Identifier == cfg.Identifier);
        }

        public override int GetHashCode()
        {
            // The hash comes from the Identifier, as equality does.
            return Identifier == null ? 0 : Identifier.GetHashCode();
        }
    }

    public class ConfigurationLinkCollection : KeyedCollection<String, ConfigurationLink>
    {
        /// <summary>
        /// The identifier comes only from read-only properties, so an item's key cannot change
        /// while it is stored. Adding a second item with an existing key makes KeyedCollection
        /// throw.
        /// </summary>
        protected override string GetKeyForItem(ConfigurationLink item)
        {
            return item.Identifier;
        }

        public ConfigurationLinkCollection()
            : base()
        {
        }

        /// <summary>
        /// A null node leaves the collection empty.
        /// </summary>
        public ConfigurationLinkCollection(XmlNode xNode)
        {
            if (xNode == null)
            {
                return;
            }

            // Only direct Vendor children of xNode and direct Config children of each Vendor are
            // read.
            foreach (XmlNode xVendor in xNode.SelectNodes("Vendor"))
            {
                foreach (XmlNode xCfg in xVendor.SelectNodes("Config"))
                {
                    // Any exception from one Config, such as a bad VendorID, is swallowed, so the
                    // remaining entries still load.
                    try
                    {
                        ConfigurationLink link = new ConfigurationLink(xVendor, xCfg);
                        // Contains here uses Equals, which compares identifiers, so a repeated
                        // vendor ID and name keeps the first entry instead of throwing on Add.
                        if (!this.Contains(link))
                        {
                            this.Add(link);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Add from the constructor also passes through here. No handler can be attached yet at
        /// that point.
        /// </summary>
        protected override void InsertItem(int index, ConfigurationLink item)
        {
            base.InsertItem(index, item);
            OnCollectionChanged(NotifyCollectionChangedAction.Add);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            OnCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            OnCollectionChanged(NotifyCollectionChangedAction.Remove);
        }

        protected override void SetItem(int index, ConfigurationLink item)
        {
            base.SetItem(index, item);
            OnCollectionChanged(NotifyCollectionChangedAction.Replace);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private void OnCollectionChanged(NotifyCollectionChangedAction action)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, null);
            }
        }

        /// <summary>
        /// xParent must have an OwnerDocument, because every element and attribute is created from
        /// it.
        /// </summary>
        public void CreateConfigLinksNode(XmlNode xParent)
        {
            // check input parameters
            if (xParent == null) return;

            // create configuration links node
            XmlNode xCfgLinks = xParent.OwnerDocument.CreateElement("ConfigurationLinks");
            XmlNode xVendor = null;
            XmlNode xConfig = null;

            // Each link gets its own Vendor element holding one Config, even when several links
            // share a vendor. Reading this output back with the collection constructor rebuilds
            // the same identifiers.
            foreach (ConfigurationLink rxCfgLink in this)
            {
                // create vendor element
                xVendor = xParent.OwnerDocument.CreateElement("Vendor");

                xVendor.Attributes.Append(xParent.OwnerDocument.CreateAttribute("VendorName"));
                xVendor.Attributes["VendorName"].Value = rxCfgLink.VendorName;

                xVendor.Attributes.Append(xParent.OwnerDocument.CreateAttribute("VendorID"));
                // Example: VendorID 26 is written as "#x1A", which matches the constructor's hex
                // branch.
                xVendor.Attributes["VendorID"].Value = "#x" + rxCfgLink.VendorID.ToString("X");

                // create configuration element
                xConfig = xParent.OwnerDocument.CreateElement("Config");
                xConfig.Attributes.Append(xParent.OwnerDocument.CreateAttribute("Name"));
                xConfig.Attributes["Name"].Value = rxCfgLink.Name;

                xConfig.Attributes.Append(xParent.OwnerDocument.CreateAttribute("Info"));
                xConfig.Attributes["Info"].Value = rxCfgLink.Info;

                xConfig.Attributes.Append(xParent.OwnerDocument.CreateAttribute("Path"));
                xConfig.Attributes["Path"].Value = rxCfgLink.Path;

                // An empty Link is left out. Reading it back still gives String.Empty.
                if (!String.IsNullOrEmpty(rxCfgLink.Link))
                {
                    xConfig.Attributes.Append(xParent.OwnerDocument.CreateAttribute("Link"));
                    xConfig.Attributes["Link"].Value = rxCfgLink.Link;
                }

                xVendor.AppendChild(xConfig);
                xCfgLinks.AppendChild(xVendor);
            }

            // The ConfigurationLinks element is appended even when the collection is empty.
            xParent.AppendChild(xCfgLinks);
        }
    }
}
