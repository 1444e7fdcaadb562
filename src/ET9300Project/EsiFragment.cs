/*
 * Holds one ESI fragment: a target path below a device description node and an ordered list of
 * alternative values, each with an optional activation expression and a set of template XML nodes.
 * A fragment is built either from an "ESI" element of a configuration document or from an ESIType
 * configuration object, and CreateXmlElement writes it back in the element form. At generation
 * time AddDeviceFragment picks the first value that is active for the given settings. It clones
 * that value's nodes, resolves the value expressions in their attributes and text, and merges the
 * result into the node found or created along the path. For DataType and Object entries a
 * user-specific fragment replaces existing entries with the same Name or Index, while other
 * fragments leave the existing entry and skip their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ET9300Utilities.ET9300Project.Configuration;

namespace ET9300Utilities.ET9300Project
{
    /// <summary>
    /// Represents a ESI structure fragment.
    /// It is used to change the ESI based on the generation option settings.
    /// </summary>
    class EsiFragment
    {
        /// <summary>
        /// Resolved through Logger.Instance on each access rather than cached in a field.
        /// </summary>
        private static Logger logger { get { return Logger.Instance; } }

        /// <summary>
        /// Slash-separated element path relative to the node passed to AddDeviceFragment; null or
        /// empty means the fragment nodes go straight into that node.
        /// </summary>
        string _Path = null;
        internal string Path { get { return _Path; } }

        /// <summary>
        /// Alternatives in declaration order; AddDeviceFragment stops at the first one that is
        /// active, so order decides priority when several expressions are true.
        /// </summary>
        List<EsiFragmentValue> _FragmentValues = null;
        internal List<EsiFragmentValue> FragmentValues { get { return _FragmentValues; } }

        /// <summary>
        /// Text from the last XML comment child or the joined ESIType text; shown by ToString and
        /// written back as an XML comment.
        /// </summary>
        string _Comment = null;
        /// <summary>
        /// Decides the merge rule for DataType and Object entries that already exist in the target,
        /// and is persisted as the Userspecific attribute.
        /// </summary>
        bool _bUserFragment = false;
        internal bool bUserFragment
        {
            get { return _bUserFragment; }
            set { _bUserFragment = value; }
        }

        /// <summary>
        /// Examples: a user fragment with path "A/B" gives "User | A/B"; a built-in one gives "A/B
        /// (comment)"; one without a path shows only its comment.
        /// </summary>
        public override string ToString()
        {
            if (bUserFragment)
            {
                return "User | "+Path;
            }
            else if (string.IsNullOrEmpty(Path))
            {
                return _Comment;
            }
            else
            {
                return Path + " (" + _Comment + ")";
            }
        }

        /// <summary>
        /// creates new <see cref="EsiFragment"/> object from the specified ESI xml node.
        /// </summary>
        /// <param name="esinode"></param>
        internal EsiFragment(XmlNode esinode, SlaveSettingCollection settings)
        {
            // Reset first so that a node not named "ESI" yields an empty fragment with no path and
            // no values.
            SetDefaultValues();
            if (esinode.Name == "ESI")
            {
                XmlAttribute xValue = esinode.Attributes["Path"];
                if (xValue != null)
                    _Path = xValue.Value;

                xValue = esinode.Attributes["Userspecific"];
                if (xValue != null)
                {
                    // bool.TryParse accepts only true/false text, ignoring case, so any other text
                    // gives a non-user fragment.
                    if (!bool.TryParse(xValue.Value, out _bUserFragment))
                        _bUserFragment = false;
                }
                else
                    _bUserFragment = false;

                // Only "Value" children and comments are read; any other child element is ignored.
                for (int i = 0; i < esinode.ChildNodes.Count; i++)
                {
                    XmlNode cnode = esinode.ChildNodes[i];
                    if (cnode.Name == "Value")
                    {
                        // A fragment without Value children keeps an empty value list.
                        if (_FragmentValues == null)
                            _FragmentValues = new List<EsiFragmentValue>();
                        _FragmentValues.Add(new EsiFragmentValue(cnode, settings));
                    }
                    else if(cnode.Name == "#comment")
                    {
                        _Comment = cnode.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Validation runs before any field is set, so a fragment with no values throws and never
        /// exists half-built.
        /// </summary>
        internal EsiFragment(ESIType esi, SlaveSettingCollection settings)
        {
            if (esi == null)
                throw new ArgumentNullException("'esi' shall not be null");

            if (esi.Value == null || esi.Value.Length == 0)
            {
                // The message names the fragment by its text, or by its path when there is no
                // text; e.g. path "X/Y" gives "No Values defined for the ESI Fragment (X/Y).".
                string maketext = esi.Text != null ? string.Join(" ", esi.Text) : null;
                if(string.IsNullOrEmpty(maketext))
                {
                    maketext = esi.Path;
                }

                if(!string.IsNullOrEmpty(maketext))
                {
                    maketext = string.Format(" ({0})", maketext);
                }
               
                throw new Exception(string.Format("No Values defined for the ESI Fragment{0}.",maketext));
            }
                

            SetDefaultValues();
            _Path = esi.Path;
            // Every fragment built from a configuration object is user-specific, so it replaces
            // matching DataType and Object entries.
            bUserFragment = true;
            if (esi.Text != null)
                _Comment = string.Join(" ", esi.Text);

            if (esi.Value != null)
            {
                _FragmentValues = new List<EsiFragmentValue>();
                foreach (var item in esi.Value)
                {
                    _FragmentValues.Add(new EsiFragmentValue(item, settings));
                }
            }
        }

        private void SetDefaultValues()
        {
            _Path = null;
            _FragmentValues = new List<EsiFragmentValue>();
            _Comment = string.Empty;
            _bUserFragment = false;
        }

        /// <summary>
        /// Returns false and writes nothing when the parent's owner document is not a ConfigXmlDoc.
        /// </summary>
        internal bool CreateXmlElement(XmlNode xParentNode)
        {
            ConfigXmlDoc xDoc;
            if (xParentNode.OwnerDocument is ConfigXmlDoc)
            {
                xDoc = (ConfigXmlDoc)xParentNode.OwnerDocument;
            }
            else
                return false;
            XmlNode cnode = xDoc.CreateNode(XmlNodeType.Element, "ESI", null);
            // Userspecific is written only when true; on reading, a missing attribute gives false,
            // so the flag survives a round trip.
            if (_bUserFragment)
            {
                XmlAttribute xatt = xDoc.CreateAttribute("Userspecific");
                xatt.Value = _bUserFragment.ToString();
                cnode.Attributes.Append(xatt);
            }

            if (!string.IsNullOrEmpty(_Path))
            {
                XmlAttribute xatt = xDoc.CreateAttribute("Path");
                xatt.Value = _Path;
                cnode.Attributes.Append(xatt);
            }

            // A fragment read from an ESI node with no Value children writes no values.
            foreach (var value in _FragmentValues)
            {
                value.CreateXmlElement(xDoc, cnode);
            }

            // The comment is appended after the values; the reading constructor accepts it at any
            // position.
            if (!string.IsNullOrEmpty(_Comment))
            {
                XmlNode cmtnode = xDoc.CreateNode(XmlNodeType.Comment, "Comment", null);
                cmtnode.Value = _Comment;
                cnode.AppendChild(cmtnode);
            }


            xParentNode.AppendChild(cnode);

            return true;
        }

        internal void AddDeviceFragment(XmlNode xDocNode, SlaveProject project)
        {
            AddDeviceFragment(xDocNode, project.SlaveSettings);
        }

        /// <summary>
        /// adds the artefacts to the specified xml document node.
        /// It evaluates the device configuration and selects the correct fragment value.
        /// </summary>
        /// <param name="xDocNode">the xml document node to which the artefacts are added.</param>
        /// <param name="settings">the device settings which are used to calculate fragment value.</param>
        internal void AddDeviceFragment(XmlNode xDocNode, SlaveSettingCollection settings)
        {
            List<XmlNode> fragmentValue = null;
            XmlDocument xDoc = null;
            // The owner document is needed to import nodes, and an XmlDocument itself has no owner
            // document, so the caller must pass an element or other node inside a document.
            if (xDocNode.OwnerDocument != null)
            {
                xDoc = xDocNode.OwnerDocument;
            }
            else
            {
                logger.AppendToLogger(SscModule.ENI, LogLevel.Error, "Invalid xml document type " + xDocNode.GetType().ToString());
                throw new ArgumentException("Invalid xml document type");
            }

            // Later values are not evaluated once one is active; if none is active, nothing is
            // added and the target path is not created.
            foreach (var item in this._FragmentValues)
            {
                fragmentValue = item.GetValue(settings);
                if (fragmentValue != null)
                    break;
            }

            if (fragmentValue != null)
            {
                XmlNode xxml_node = xDocNode;
                if (!string.IsNullOrEmpty(_Path))
                    xxml_node = makeXPath(xDocNode.OwnerDocument, xDocNode, _Path);
                bool bAdd;
                XmlNode xImportNode;
                foreach (var item in fragmentValue)
                {
                    bAdd = false;
                    // Deep import into the target document is needed because the clones still
                    // belong to the configuration document.
                    xImportNode = xDoc.ImportNode(item, true);

                    // "AttributeNode" is only a carrier: its attributes are moved onto the target
                    // node, where an attribute with the same name is replaced, and the carrier
                    // itself is not appended.
                    if (xImportNode.Name == "AttributeNode")
                    {
                        while (xImportNode.Attributes.Count > 0)
                        {
                            // Appending an attribute moves it out of the carrier's collection.
                            xxml_node.Attributes.Append(xImportNode.Attributes[0]);
                        }
                        continue;
                    }
                    else
                    {
                        // Matching uses the text of the Name child against every existing
                        // DataType/Name in the target node.
                        if (xImportNode.Name == "DataType")
                        {
                            XmlElement xel_name = xImportNode["Name"];

                            foreach (XmlNode node in xxml_node.SelectNodes("DataType/Name"))
                            {
                                if (node.InnerText == xel_name.InnerText)
                                {
                                    // User fragments delete each existing entry with that name and
                                    // then append their own; other fragments keep the existing
                                    // entry and drop theirs.
                                    if (bUserFragment)
                                    {//removing current entry;
                                        xxml_node.RemoveChild(node.ParentNode);
                                    }
                                    else
                                    {
                                        bAdd = true;
                                    }
                                }
                            }
                        }
                        else if (xImportNode.Name == "Object")
                        {
                            // Objects are matched the same way, by the text of their Index child.
                            XmlElement xel_name = xImportNode["Index"];

                            foreach (XmlNode node in xxml_node.SelectNodes("Object/Index"))
                            {
                                if (node.InnerText == xel_name.InnerText)
                                {
                                    if (bUserFragment)
                                    {//removing current entry;
                                        xxml_node.RemoveChild(node.ParentNode);
                                    }
                                    else
                                    {
                                        bAdd = true;
                                    }
                                }
                            }
                        }
                    }

                    // Nodes of any other name are appended unconditionally, so adding the same
                    // fragment twice duplicates them.
                    if (!bAdd)
                        xxml_node.AppendChild(xImportNode);
                }
            }
        }

        /// <summary>
        /// creates a path of xml nodes based on the xpath node
        /// </summary>
        /// <param name="xdoc"></param>
        /// <param name="parent"></param>
        /// <param name="xpath"></param>
        /// <returns></returns>
        private static XmlNode makeXPath(XmlDocument xdoc, XmlNode parent, string xpath)
        {
            // Outer slashes are trimmed before splitting. For example, parent "EtherCATInfo" with
            // path "/EtherCATInfo/Descriptions" first matches the parent itself, then finds or
            // creates "Descriptions", and the remaining "" ends the recursion.
            string[] parts = xpath.Trim('/').Split('/');
            string first = parts.First();

            // An empty remainder splits into one empty string, which is the recursion's end case.
            if (string.IsNullOrEmpty(first))
                return parent;

            XmlNode next_node = null;

            if (parent.Name == first)
            { next_node = parent; }
            else
            {
                // The first matching child is reused, and a new element is appended only when none
                // exists, so repeated calls share one path.
                next_node = parent.SelectSingleNode(first);
                if (next_node == null)
                    next_node = parent.AppendChild(xdoc.CreateElement(first));
            }

            string rem = String.Join("/", parts.Skip(1).ToArray());

            return makeXPath(xdoc, next_node, rem);
        }
    }


    /// <summary>
    /// One alternative of a fragment: an activation expression plus the template nodes added when
    /// it is active.
    /// </summary>
    class EsiFragmentValue : AdminInstanceCheck
    {
        private static Logger logger { get { return Logger.Instance; } }


        string _ActiveExpression = null;
        List<XmlNode> _XmlValues = null;

        internal List<XmlNode> XmlValues { get { return _XmlValues; } }
        internal string ActiveExpression { get { return _ActiveExpression; } }


        internal EsiFragmentValue(ESITypeValue esivalue, SlaveSettingCollection settings)
        {
            SetDefaultValues();
            this._ActiveExpression = esivalue.ActiveExpression;
            // The node list is taken by reference from the configuration object, not copied.
            this._XmlValues = esivalue.Value;
        }

        /// <summary>
        /// creates a new <see cref="EsiFragmentValue"/> object from the ESI xml value node.
        /// </summary>
        /// <param name="fragmentvaluenode"></param>
        internal EsiFragmentValue(XmlNode fragmentvaluenode, SlaveSettingCollection settings)
        {
            SetDefaultValues();
            if (fragmentvaluenode.Name == "Value")
            {
                XmlAttribute xActivationAtt = fragmentvaluenode.Attributes["ActiveExpression"];
                if (xActivationAtt != null)
                    _ActiveExpression = ConfigXmlDoc.GetClearValue(xActivationAtt.Value);

                if (fragmentvaluenode.ChildNodes != null)
                {
                    // The list holds the nodes of the source document; GetValue works on clones,
                    // so these templates stay unevaluated for later calls.
                    _XmlValues = new List<XmlNode>();
                    foreach (XmlNode item in fragmentvaluenode.ChildNodes)
                    {
                        _XmlValues.Add(item);
                    }
                }
            }
        }

        private void SetDefaultValues()
        {
            // An empty expression means the value is always active.
            _ActiveExpression = string.Empty;
            _XmlValues = null;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(_ActiveExpression))
            {
                return "fixed ESI fragment";
            }
            else
            {
                return "Active if '" + _ActiveExpression + "'";
            }
        }


        internal bool CreateXmlElement(ConfigXmlDoc xParentDoc, XmlNode xparentNode)
        {
            // The Value element gets an ActiveExpression attribute only for a non-empty
            // expression, and the template nodes are imported deeply.
            XmlNode cnode = xParentDoc.CreateNode(XmlNodeType.Element, "Value", null);
            if (!string.IsNullOrEmpty(_ActiveExpression))
            {
                XmlAttribute xatt = xParentDoc.CreateAttribute("ActiveExpression");
                xatt.Value = _ActiveExpression;
                cnode.Attributes.Append(xatt);
            }

            if (_XmlValues != null)
            {
                foreach (var item in _XmlValues)
                {
                    cnode.AppendChild(xParentDoc.ImportNode(item, true));
                }
            }


            xparentNode.AppendChild(cnode);
            return true;
        }

        /// <summary>
        /// returns a clone of the xml values if the expression is true or the expression is empty.
        /// </summary>
        /// <param name="settings">Collection of device settings which are used to evaluate the calculations</param>
        /// <returns> the calculated list value</returns>
        internal List<XmlNode> GetValue(SlaveSettingCollection settings)
        {
            List<XmlNode> fragment = null;

            // The expression is evaluated with no trigger define, only against the settings.
            if (string.IsNullOrEmpty(this._ActiveExpression) || ET9300Utilities.ET9300Project.CodeGenerator.EvaluateBooleanExpression(null, this._ActiveExpression, settings))
            {
                fragment = new List<XmlNode>();
                foreach (var item in this._XmlValues)
                {
                    // XmlNode.Clone is a deep copy, so the expressions are resolved in the copy
                    // and the templates can be reused with other settings.
                    fragment.Add(item.Clone());
                    CreateDeviceFragment(fragment[fragment.Count - 1], settings, true);
                }
            }
            return fragment;
        }

        /// <summary>
        /// function evaluates the value expressions of the node, its attributes and its child nodes.
        /// </summary>
        /// <param name="xNode"></param>
        private void CreateDeviceFragment(XmlNode xNode, SlaveSettingCollection settings, bool updatevalue)
        {
            // Children are resolved before the node's own attributes and value, so the Vendor
            // check below sees already resolved Id text.
            foreach (XmlNode child in xNode.ChildNodes)
            {
                CreateDeviceFragment(child, settings, updatevalue);
            }
            try
            {
                if (xNode.Attributes != null)
                {
                    string newValue = string.Empty;
                    for (int i = 0; i < xNode.Attributes.Count; i++)
                    {
                        // Each attribute value is passed through the value expression resolver;
                        // with updatevalue false the result is computed but discarded.
                        newValue = ValueExpression.GetValue(xNode.Attributes[i].Value, settings, true);
                        if (updatevalue)
                        {
                            xNode.Attributes[i].Value = newValue;
                        }
                    }
                }

                // Elements have a null Value, so element text is resolved through their child text
                // nodes in the recursion above.
                if (!string.IsNullOrEmpty(xNode.Value))
                {
                    string newValue = ValueExpression.GetValue(xNode.Value, settings, true);
                    if (updatevalue)
                    {
                        xNode.Value = newValue;
                    }
                }

                // Children are scanned in order. An Id equal to the literal stops the scan with
                // nothing removed. Any other Id marks every later child whose name contains
                // "Image" for removal, while images before the Id are kept.
                if (xNode.Name == "Vendor" & updatevalue)
                {
                    bool bDelete = false;
                    for (int i = 0; i < xNode.ChildNodes.Count; i++)
                    {
                        if (xNode.ChildNodes[i].Name == "Id")
                        {
                            if (xNode.ChildNodes[i].InnerText == "#xE0000002")
                            {
                                break;
                            }
                            bDelete = true;
                        }
                        else if (xNode.ChildNodes[i].Name.Contains("Image"))
                        {
                            if (bDelete)
                            {
                                xNode.RemoveChild(xNode.ChildNodes[i]);
                                // Stepping back compensates for the shift of the remaining
                                // children after the removal.
                                i--;
                            }

                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so a partly resolved node stays in the
                // fragment and is still merged.
                logger.AppendToLogger(SscModule.ENI, LogLevel.Error, "Failed to update device description value : " + e.ToString());
            }

        }
    }
}
