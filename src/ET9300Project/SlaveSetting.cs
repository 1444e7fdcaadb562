/*
 * Holds one configuration define of a slave project: a named text value with a type, an optional
 * length limit, a list of default values, flags, a description and a status icon driven by
 * attached conflicts. Instances come from a config XML "Setting" node, from a configuration type
 * object, from plain name/value pairs, or from fixed fields of an ESI device description, and
 * CopyTo can clone them into another project. Type and length decide how Convert checks the text
 * and turns it into a byte, number, byte array, bool or string. The Value setter runs that check
 * unless the owning project's options turn it off. The same state is written out either as a
 * Setting XML element that the XML constructor reads back, or as a C preprocessor block guarded by
 * #ifndef.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;

using ET9300Utilities.ET9300Project.Properties;
using ET9300Utilities.ET9300Project.Configuration;
using ET9300Utilities.ET9300Project.GenericSettingOption;

namespace ET9300Utilities.ET9300Project
{
    /// <summary>
    /// Name, value, the default-value list and CalculateValue come from the base; PropertyChanged
    /// is raised only for Value, so changes to the other properties are not announced.
    /// </summary>
    public class SlaveSetting : Define, INotifyPropertyChanged
    {

        /// <summary>
        /// Name of a parent setting, read from the "ParentSetting" attribute; it is written back
        /// only when non-empty.
        /// </summary>
        private string _ParentSetting = string.Empty;

        private string ParentSetting
        {
            get { return _ParentSetting; }
        }

        /// <summary>
        /// Taken from the "FileArea" attribute and written back only when non-empty, in the same
        /// way as NodePath and ParentSetting.
        /// </summary>
        private string _FileArea = string.Empty;

        /// <summary>
        /// Status icon for the setting: error or warning from active conflicts, a lock for
        /// read-only settings, otherwise blank.
        /// </summary>
        private Image _ConflictImage;

        /// <summary>
        /// Private, so the icon changes only inside this class; assigning the same image object
        /// again does nothing.
        /// </summary>
        private Image ConflictImage
        {
            get { return _ConflictImage; }
            set
            {
                if (!ReferenceEquals(_ConflictImage, value))
                {
                    _ConflictImage = value;
                }
            }
        }


        /// <summary>
        /// Read from and written to the "NodePath" attribute; an empty path is left out of the XML.
        /// </summary>
        private string _NodePath = string.Empty;

        public string NodePath
        {
            get { return _NodePath; }
            set
            {
                if (_NodePath != value)
                {
                    _NodePath = value;
                }
            }
        }


        #region Metadata Setting

        #region internal fields

        internal string FileArea
        {
            get { return _FileArea; }
            set
            {
                if (_FileArea != value)
                {
                    _FileArea = value;
                }
            }
        }

        /// <summary>
        /// Falls back to Name when the XML has no DisplayName attribute.
        /// </summary>
        private string _DisplayName = string.Empty;

        public string DisplayName
        {
            get { return _DisplayName; }
        }

        /// <summary>
        /// Free text from the element's text content; CreateSourceCode turns its lines into the
        /// comment above the define.
        /// </summary>
        private string _Description = string.Empty;

        public string Description
        {
            get { return _Description; }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                }
            }
        }


        /// <summary>
        /// Decides which branch of Convert checks values and how the type is written back to XML;
        /// NotDefined with no expression accepts any text.
        /// </summary>
        private SettingValueType _SettingType;

        public SettingValueType SettingType
        {
            get { return _SettingType; }
        }

        /// <summary>
        /// Each flag is a Tristate, so Null can mean "not given"; Null flags are left out when the
        /// setting is written to XML.
        /// </summary>
        private SettingFlags _Flags = new SettingFlags();

        public SettingFlags Flags
        {
            get { return _Flags; }
            set
            {
                if (!Flags.Equals(value))
                {
                    _Flags = value;
                }
            }
        }

        /// <summary>
        /// Reads a "(N)" suffix from a ValueType attribute: "string(32)" gives 32 and true,
        /// "hex(8)" gives 8, and "bool" gives -1 and false. Because the leading .* is greedy, the
        /// last parenthesised group is the one used.
        /// </summary>
        private bool GetMaxValueLength(string xmlvalue, out int length)
        {
            Match match = Regex.Match(xmlvalue, @".*\((?<maxval>\d*)\)");
            if (match.Success)
            {
                length = System.Convert.ToInt32(match.Groups["maxval"].Value);
                return true;
            }
            length = -1;
            return false;
        }

        /// <summary>
        /// -1 means no length limit; TypeString, Convert, the hex expressions and the written
        /// ValueType attribute apply a limit only when this is above zero.
        /// </summary>
        private int _MaxValueLength = -1;

        public int MaxValueLength
        {
            get { return _MaxValueLength; }
        }

        /// <summary>
        /// A String setting with limit 32 gives "String(32)", and with limit -1 just "String"; the
        /// conversion error messages use this text.
        /// </summary>
        public string TypeString
        {
            get
            {
                if (MaxValueLength > 0)
                {
                    return string.Format("{0}({1})", SettingType, MaxValueLength);
                }
                return string.Format("{0}", SettingType);
            }
        }


        /// <summary>
        /// Checks the new text through Convert before storing it, and raises PropertyChanged for
        /// "Value" only when the text actually changes.
        /// </summary>
        public override string Value
        {
            get { return base.Value; }
            set
            {
                // Validation is skipped only when the setting has a project whose options exist
                // and have BlockMismatchingValues false. With no project or no options, text that
                // Convert rejects raises FormatException and is not stored.
                if ((_SlvProject == null || _SlvProject.Options == null) || _SlvProject.Options.BlockMismatchingValues)
                {
                    if (!ValueValid(value))
                        throw new FormatException(string.Format("value '{0}' can not be converted to {1}", value, TypeString));
                }
                if (base.Value != value)
                {
                    base.Value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Converts the stored text on every read, so a value stored while validation was off can
        /// make this getter throw.
        /// </summary>
        public object FormattedValue
        {
            get { return Convert(Value); }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Set only for Hex and Bytes types; Convert consults it only in its default branch, which
        /// Hex values reach.
        /// </summary>
        private Regex _ValueExpression = null;

        public Regex ValueExpression
        {
            get { return _ValueExpression; }
        }

        private SlaveProject _SlvProject;

        /// <summary>
        /// Assigning a different non-null project recalculates the value against that project's
        /// define collection; assigning null only clears the reference.
        /// </summary>
        public SlaveProject Project
        {
            get { return _SlvProject; }
            set
            {
                if (!ReferenceEquals(_SlvProject, value))
                {
                    _SlvProject = value;
                    if (value != null)
                    {
                        CalculateValue(null, _SlvProject.SlaveSettings.DefineCollection, true);
                    }
                }
            }
        }

        /// <summary>
        /// Conflicts currently attached to this setting; the public (project, name, value)
        /// constructor leaves it null, which turns the add and remove methods into no-ops.
        /// </summary>
        private SettingsConflictCollection _ActiveConflictList;


        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// A string argument is compared ordinally with Name, so Equals("X") is true for a setting
        /// named X; any other argument uses the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is string)
            {
                return Name.Equals(obj);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a setting from a configuration type: CodeDefine becomes the name and Value the
        /// value, all flags start Null and the type is NotDefined. Visible is set only when Flags
        /// is present: True for "1" or "true" in any case, False otherwise.
        /// </summary>
        internal SlaveSetting(ET9300Utilities.ET9300Project.Configuration.SettingType settingtype) :
            base(settingtype.CodeDefine, settingtype.Value)
        {
            _SlvProject = null;

            _Flags.bAdvanced = Tristate.Null;
            _Flags.bEvaluate = Tristate.Null;
            _Flags.bVisible = Tristate.Null;
            _Flags.bReadOnly = Tristate.Null;

            _ActiveConflictList = new SettingsConflictCollection();
            _SettingType = SettingValueType.NotDefined;
            _ValueExpression = null;

            if (settingtype.Flags != null)
            {
                string visible = settingtype.Flags.Visible.ToUpper();
                if (visible == "1" || visible == "TRUE")
                {
                    _Flags.bVisible = Tristate.True;
                }
                else
                {
                    _Flags.bVisible = Tristate.False;
                }
            }
        }

        /// <summary>
        /// Used by CopyTo, which fills every field afterwards. SetDefaultValues gives a consistent
        /// starting state, including the NotDefined type, so the Value assigned during the copy
        /// passes validation.
        /// </summary>
        private SlaveSetting(SlaveProject project)
            : base(string.Empty)
        {
            _SlvProject = project;

            SetDefaultValues();
        }

        /// <summary>
        /// The value is stored as its string form, and SettingValueTypeConverter derives the type
        /// from the object. No conflict list is created, and the flags keep their field
        /// initializer.
        /// </summary>
        public SlaveSetting(SlaveProject project, string name, object value) : base(name, string.Format("{0}", value))
        {
            _SlvProject = project;
            _SettingType = SettingValueTypeConverter.GetSettingValueType(value);
        }

        /// <summary>
        /// Plain name/value setting with no project, Null flags and the NotDefined type; ParseESI
        /// builds all its results this way.
        /// </summary>
        internal SlaveSetting(string name, string value)
            : base(name, value)
        {
            _SlvProject = null;

            _Flags.bAdvanced = Tristate.Null;
            _Flags.bEvaluate = Tristate.Null;
            _Flags.bVisible = Tristate.Null;
            _Flags.bReadOnly = Tristate.Null;

            _ActiveConflictList = new SettingsConflictCollection();
            _SettingType = SettingValueType.NotDefined;
            _ValueExpression = null;
        }

        /// <summary>
        /// Reads a "Setting" element. _SlvProject is assigned before Value, so the project's
        /// options decide validation, and the type and expression are set before Value, so the
        /// check uses them. Errors inside are logged, and the constructor then throws XmlException
        /// unless the CodeDefine branch finished.
        /// </summary>
        internal SlaveSetting(SlaveProject project, XmlNode xNode)
            : base(string.Empty)
        {
            _SlvProject = project;

            _Flags.bAdvanced = Tristate.Null;
            _Flags.bEvaluate = Tristate.Null;
            _Flags.bVisible = Tristate.Null;
            _Flags.bReadOnly = Tristate.Null;
            _ActiveConflictList = new SettingsConflictCollection();

            // Becomes true only at the end of the CodeDefine branch; any exception before that
            // point leaves it false, and the constructor throws.
            bool bInit = false;
            if (xNode.Name.Equals("Setting"))
            {
                try
                {
                    if (xNode.Attributes != null)
                    {
                        XmlAttribute xAttrib = xNode.Attributes["CodeDefine"];
                        if (xAttrib != null)
                        {
                            // Without a CodeDefine attribute nothing else in this branch runs, and
                            // the element is rejected below.
                            Name = ConfigXmlDoc.GetClearValue(xAttrib.Value);

                            xAttrib = xNode.Attributes["ValueType"];
                            if (xAttrib != null && xAttrib.Value != null)
                            {
                                // "bool", "codeblock", "code", "byte", "uint16" and "uint32" must
                                // equal the attribute, ignoring case. "string", "hex" and "bytes"
                                // are case-sensitive prefixes, so a length suffix such as "hex(8)"
                                // can follow. Anything else becomes NotDefined.
                                if (xAttrib.Value.ToLower() == "bool")
                                {
                                    _SettingType = SettingValueType.Boolean;
                                }
                                else if (xAttrib.Value.StartsWith("string"))
                                {
                                    _SettingType = SettingValueType.String;
                                }
                                else if (xAttrib.Value.StartsWith("hex"))
                                {
                                    _SettingType = SettingValueType.Hex;
                                }
                                else if (xAttrib.Value.ToLower() == "codeblock")
                                {
                                    _SettingType = SettingValueType.CodeBlock;
                                }
                                else if (xAttrib.Value.ToLower() == "code")
                                {
                                    _SettingType = SettingValueType.Code;
                                }
                                else if (xAttrib.Value.StartsWith("bytes"))
                                {
                                    _SettingType = SettingValueType.Bytes;
                                }
                                else if (xAttrib.Value.ToLower() == "byte")
                                {
                                    _SettingType = SettingValueType.Byte;
                                }
                                else if (xAttrib.Value.ToLower() == "uint16")
                                {
                                    _SettingType = SettingValueType.Uint16;
                                }
                                else if (xAttrib.Value.ToLower() == "uint32")
                                {
                                    _SettingType = SettingValueType.Uint32;
                                }
                                else
                                {
                                    _SettingType = SettingValueType.NotDefined;
                                }

                                // Runs on the raw attribute for every type, so "string(32)" also
                                // gives a String a limit of 32; without a "(N)" suffix the limit
                                // is -1.
                                GetMaxValueLength(xAttrib.Value, out _MaxValueLength);
                            }
                            else
                            {
                                _SettingType = SettingValueType.NotDefined;
                            }

                            // The Hex pattern needs a leading "0", an optional "x", then hex
                            // digits; with limit 2, "0x1F" matches and "0x1FF" does not.
                            if (_SettingType == SettingValueType.Hex)
                            {
                                if (_MaxValueLength > 0)
                                {
                                    _ValueExpression = new Regex("^0x?[0-9a-fA-F]{1," + _MaxValueLength.ToString() + "}$");
                                }
                                else
                                {
                                    _ValueExpression = new Regex("^0x?[0-9a-fA-F]*$");
                                }
                            }
                            else if (SettingType == SettingValueType.Bytes)
                            {
                                if (_MaxValueLength > 0)
                                {
                                    // Bytes text is bare hex digits; Convert's Bytes branch makes
                                    // its own length check instead of using this pattern.
                                    _ValueExpression = new Regex("^[0-9a-fA-F]{1," + _MaxValueLength.ToString() + "}$");
                                }
                                else
                                {
                                    _ValueExpression = new Regex("^[0-9a-fA-F]*$");
                                }
                            }

                            // CreateXmlElemet writes DisplayName back only when it differs from
                            // Name, which matches this fallback.
                            xAttrib = xNode.Attributes["DisplayName"];
                            if (xAttrib != null)
                            {
                                _DisplayName = ConfigXmlDoc.GetClearValue(xAttrib.Value);
                            }
                            else
                            {
                                _DisplayName = Name;
                            }

                            xAttrib = xNode.Attributes["Value"];
                            if (xAttrib != null)
                            {
                                // Hex values get a "0x" prefix if it is missing, so "1F" becomes
                                // "0x1F"; the Hex pattern and Convert's prefix stripping expect
                                // this form.
                                string sVal = ConfigXmlDoc.GetClearValue(xAttrib.Value);
                                if (_SettingType == SettingValueType.Hex)
                                {
                                    if (!sVal.StartsWith("0x")) { sVal = "0x" + sVal; }
                                }
                                // Goes through the Value setter, so unconvertible text throws
                                // FormatException here when validation is on; the catch below logs
                                // it, and the constructor then throws XmlException.
                                Value = sVal;
                            }
                            else
                            {
                                // Convert accepts null for every type, so a missing Value
                                // attribute never fails validation.
                                Value = null;
                            }

                            if (xNode.HasChildNodes)
                            {
                                foreach (XmlNode xChild in xNode.ChildNodes)
                                {
                                    // Each child with exactly two attributes must include
                                    // Expression; its Value is optional and empty if absent.
                                    // Children with any other attribute count are skipped without
                                    // error.
                                    if (xChild.Name.Equals("DefaultValues"))
                                    {
                                        if (xChild.HasChildNodes)
                                        {
                                            foreach (XmlNode xVal in xChild.ChildNodes)
                                            {
                                                if (xVal.Attributes != null && xVal.Attributes.Count == 2)
                                                {
                                                    xAttrib = xVal.Attributes["Expression"];
                                                    if (xAttrib != null)
                                                    {
                                                        string sExpr = ConfigXmlDoc.GetClearValue(xAttrib.Value);
                                                        string sVal = string.Empty;
                                                        xAttrib = xVal.Attributes["Value"];
                                                        if (xAttrib != null)
                                                        {
                                                            sVal = ConfigXmlDoc.GetClearValue(xAttrib.Value);
                                                        }
                                                        if (_SettingType == SettingValueType.Hex)
                                                        {
                                                            if (!sVal.StartsWith("0x")) { sVal = "0x" + sVal; }
                                                        }
                                                        DefaultValues.Add(new DefineValue(sExpr, sVal));
                                                    }
                                                    else
                                                    {
                                                        // Thrown inside the try, so the catch logs it and
                                                        // the generic XmlException below replaces it.
                                                        throw new XmlException("Parse default values failed \"" + Name + "\"");
                                                    }
                                                }
                                            }
                                        }
                                        // The "default" attribute is added after all children, so
                                        // it becomes the last list entry with an empty expression,
                                        // which CreateSourceCode writes as the #else branch.
                                        // Unlike the children, its value gets no "0x" prefix for
                                        // Hex.
                                        if (xChild.Attributes != null && xChild.Attributes.Count > 0)
                                        {
                                            xAttrib = xChild.Attributes["default"];
                                            if (xAttrib != null)
                                            {
                                                DefaultValues.Add(new DefineValue(string.Empty, ConfigXmlDoc.GetClearValue(xAttrib.Value)));
                                            }
                                        }
                                    }
                                    else if (xChild.Name.Equals("Flags"))
                                    {
                                        // Boolean.TryParse accepts only "true" or "false" in any
                                        // case. "1" or any other text fails and leaves the
                                        // temporary false, so that flag becomes False.
                                        bool _bTemp = false;
                                        if (xChild.Attributes != null)
                                        {
                                            xAttrib = xChild.Attributes["Advanced"];
                                            if (xAttrib != null)
                                            {
                                                Boolean.TryParse(ConfigXmlDoc.GetClearValue(xAttrib.Value), out _bTemp);
                                                if (_bTemp)
                                                { _Flags.bAdvanced = Tristate.True; }
                                                else
                                                { _Flags.bAdvanced = Tristate.False; }
                                            }
                                            xAttrib = xChild.Attributes["Evaluate"];
                                            if (xAttrib != null)
                                            {
                                                Boolean.TryParse(ConfigXmlDoc.GetClearValue(xAttrib.Value), out _bTemp);
                                                if (_bTemp)
                                                { _Flags.bEvaluate = Tristate.True; }
                                                else
                                                { _Flags.bEvaluate = Tristate.False; }
                                            }
                                            xAttrib = xChild.Attributes["Visible"];
                                            // A Flags element makes Visible True unless a Visible
                                            // attribute is present and not "true"; with no Flags
                                            // element at all, Visible stays Null.
                                            _Flags.bVisible = Tristate.True;
                                            if (xAttrib != null)
                                            {
                                                Boolean.TryParse(ConfigXmlDoc.GetClearValue(xAttrib.Value), out _bTemp);
                                                if (!_bTemp)
                                                { _Flags.bVisible = Tristate.False; }
                                            }
                                            else
                                            {
                                                Logger.Instance.AppendToLogger(LogLevel.Info, @"SlaveSetting node for '" + Name + @"' visibility flag is not set");
                                            }
                                            xAttrib = xChild.Attributes["ReadOnly"];
                                            if (xAttrib != null)
                                            {
                                                Boolean.TryParse(ConfigXmlDoc.GetClearValue(xAttrib.Value), out _bTemp);
                                                if (_bTemp)
                                                { _Flags.bReadOnly = Tristate.True; }
                                                else
                                                { _Flags.bReadOnly = Tristate.False; }
                                                // Sets the initial icon: a lock for read-only, blank
                                                // otherwise, and blank too when ReadOnly is absent.
                                                // Without a Flags element no icon is assigned here.
                                                if (_Flags.bReadOnly == Tristate.True)
                                                {
                                                    ConflictImage = Resources.Lock_icon_16x16;
                                                }
                                                else
                                                {
                                                    ConflictImage = Resources.blank_icon_16x16;
                                                }
                                            }
                                            else
                                            {
                                                ConflictImage = Resources.blank_icon_16x16;
                                            }
                                        }
                                    }
                                    else if (xChild.NodeType == XmlNodeType.Text)
                                    {
                                        // Direct text content of the element becomes the
                                        // description; when there are several text nodes, the last
                                        // one wins.
                                        _Description = ConfigXmlDoc.GetClearValue(xChild.Value);
                                    }
                                }
                            }
                            bInit = true;
                        }

                        // These three attributes are read even when CodeDefine is missing, though
                        // the constructor throws in that case anyway.
                        xAttrib = xNode.Attributes["ParentSetting"];
                        if (xAttrib != null)
                        {
                            _ParentSetting = ConfigXmlDoc.GetClearValue(xAttrib.Value);
                        }

                        xAttrib = xNode.Attributes["FileArea"];
                        if (xAttrib != null)
                        {
                            _FileArea = ConfigXmlDoc.GetClearValue(xAttrib.Value);
                        }

                        xAttrib = xNode.Attributes["NodePath"];
                        if (xAttrib != null)
                        {
                            _NodePath = ConfigXmlDoc.GetClearValue(xAttrib.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Swallows the error after logging it; bInit below decides whether
                    // construction succeeds.
                    Logger.Instance.AppendToLogger(LogLevel.Error, @"Failed to create setting instance " + ex.Message);
                }
            }
            if (!bInit)
            { throw new XmlException(@"Invalid XmlNode passed to Setting Constructor."); }

            // Recalculates the value from the project's define collection only after all
            // attributes, defaults and flags are in place.
            if (_SlvProject != null)
            {
                CalculateValue(null, _SlvProject.SlaveSettings.DefineCollection, true);
            }

            // Runs last, after the value was checked as Hex. A hex(4) setting becomes Uint16 and
            // hex(8) becomes Uint32 with no limit, so Convert uses the numeric branches and
            // CreateXmlElemet later writes "uint16" or "uint32". Other Hex lengths stay Hex.
            if (SettingType == SettingValueType.Hex)
            {
                switch (MaxValueLength)
                {
                    case 4:
                        _SettingType = SettingValueType.Uint16;
                        _MaxValueLength = -1;
                        break;
                    case 8:
                        _SettingType = SettingValueType.Uint32;
                        _MaxValueLength = -1;
                        break;
                }
            }
        }

        /// <summary>
        /// Resets the fields to neutral values for the copy constructor. The flags become a fresh
        /// SettingFlags rather than Null, and _ParentSetting keeps its field initializer.
        /// </summary>
        private void SetDefaultValues()
        {
            _ConflictImage = Resources.blank_icon_16x16;
            _FileArea = string.Empty;
            _NodePath = string.Empty;
            _DisplayName = string.Empty;
            _SettingType = SettingValueType.NotDefined;
            _Description = string.Empty;
            _Flags = new SettingFlags();
            _ActiveConflictList = new SettingsConflictCollection();
            _MaxValueLength = -1;
            _ValueExpression = null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clones this setting into another project with a fresh, empty conflict list.
        /// DefaultValues and Flags are copied by their own CopyTo methods, while the icon and the
        /// Regex objects are shared by reference.
        /// </summary>
        internal SlaveSetting CopyTo(SlaveProject cpyProject)
        {
            // Initializer assignments run in the order written. Value is set while the type is
            // still NotDefined with no expression, so its validation always passes. The field
            // assignments do not trigger CalculateValue the way the Project setter would.
            return new SlaveSetting(cpyProject)
            {
                Name = Name,
                Value = Value,
                DefaultValues = DefaultValues.CopyTo(),

                _ActiveConflictList = new SettingsConflictCollection(),
                _ConflictImage = _ConflictImage,
                _Description = _Description,
                _DisplayName = _DisplayName,
                _FileArea = _FileArea,
                _Flags = _Flags.CopyTo(),
                _MaxValueLength = _MaxValueLength,
                _NodePath = _NodePath,
                _ParentSetting = _ParentSetting,
                _SettingType = _SettingType,
                _ValueExpression = _ValueExpression,
            };
        }

        /// <summary>
        /// A value is valid exactly when Convert returns without throwing; any exception, such as a
        /// format or overflow error, gives false.
        /// </summary>
        public bool ValueValid(string value)
        {
            try
            {
                Convert(value);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Turns text into the typed value for the current SettingType and throws when the text
        /// does not fit; ValueValid and FormattedValue both rely on it.
        /// </summary>
        private object Convert(string value)
        {
            switch (SettingType)
            {
                case SettingValueType.Byte:
                    // Empty or null gives 0. A "0x" prefix means hex, so "0xFF" gives 255; other
                    // text is read as decimal, and "256" overflows and throws.
                    if (string.IsNullOrEmpty(value)) return (byte)0;
                    if (value.StartsWith("0x"))
                    {
                        return Byte.Parse(value.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    return Byte.Parse(value);
                // Spaces are removed and the text is read as two hex digits per byte, so "1A 23"
                // gives {0x1A, 0x23}. A "0x" prefix is not stripped, so such text fails to parse.
                case SettingValueType.Bytes:
                    if (string.IsNullOrEmpty(value)) return new byte[0];
                    string sVal = value;
                    if (sVal.Contains(" "))
                    {
                        sVal = value.Replace(" ", string.Empty);
                    }
                    // An odd digit count gets a leading zero: "ABC" becomes "0ABC", which gives
                    // {0x0A, 0xBC}.
                    if (sVal.Length % 2 > 0)
                    {
                        sVal = string.Format("0{0}", sVal);
                    }
                    // The limit counts hex digits after padding, so with limit 4 the text "ABCDEF"
                    // (6 digits) throws, and the message reports 2 bytes.
                    if ((_MaxValueLength > 0) && (_MaxValueLength < sVal.Length))
                    {
                        throw new FormatException(string.Format("Only {0} bytes shall be defined", (_MaxValueLength / 2)));
                    }
                    List<byte> lbytes = new List<byte>();
                    while (!string.IsNullOrEmpty(sVal))
                    {
                        lbytes.Add(Byte.Parse(sVal.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier));
                        sVal = sVal.Substring(2);
                    }
                    return lbytes.ToArray();
                // Accepts "0x" or "#x" for hex and decimal otherwise, so "0x10" and "16" both give
                // 16; empty gives 0. The Uint32 branch below works the same way.
                case SettingValueType.Uint16:
                    if (string.IsNullOrEmpty(value)) return (UInt16)0;
                    if (value.StartsWith("0x") || value.StartsWith("#x"))
                    {
                        return UInt16.Parse(value.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    return UInt16.Parse(value);
                case SettingValueType.Uint32:
                    if (string.IsNullOrEmpty(value)) return (UInt32)0;
                    if (value.StartsWith("0x") || value.StartsWith("#x"))
                    {
                        return UInt32.Parse(value.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    return UInt32.Parse(value);
                // "1" is true; "0", null or empty is false. Other text goes to Boolean.Parse,
                // which accepts "true" or "false" in any case and throws otherwise.
                case SettingValueType.Boolean:
                    if (value == "1") return true;
                    if (value == "0" || string.IsNullOrEmpty(value)) return false;
                    return Boolean.Parse(value);
                // Hex, String, Code, CodeBlock and NotDefined land here. Without an expression, or
                // for empty text, the text comes back unchanged, so such values always count as
                // valid.
                default:
                    if ((_ValueExpression != null) && (!string.IsNullOrEmpty(value)))
                    {
                        if (_ValueExpression.IsMatch(value))
                        {
                            if (SettingType == SettingValueType.Hex)
                            {
                                // Hex is sized by its digit count after an optional "0x": up to 2
                                // digits gives a byte, up to 4 a UInt16, up to 8 a UInt32. "0x1F"
                                // gives byte 31, and "0x0100" gives UInt16 256.
                                string parsable = (value.StartsWith("0x")) ? value.Substring(2) : value;
                                if (parsable.Length <= 2)
                                { return Byte.Parse(parsable, System.Globalization.NumberStyles.AllowHexSpecifier); }
                                if (parsable.Length <= 4)
                                { return UInt16.Parse(parsable, System.Globalization.NumberStyles.AllowHexSpecifier); }
                                if (parsable.Length <= 8)
                                { return UInt32.Parse(parsable, System.Globalization.NumberStyles.AllowHexSpecifier); }
                            }
                            // Matched text that is not Hex, or Hex with more than 8 digits, comes
                            // back as the unchanged string.
                            return value;
                        }
                        else
                        {
                            // ValueValid turns this into false, and the Value setter then raises
                            // FormatException.
                            throw new Exception(string.Format("value '{0}' can not be converted to {1}", value, TypeString));
                        }
                    }
                    break;
            }
            return value;
        }

        /// <summary>
        /// Emits the setting as C preprocessor lines, one string per array entry: a doc comment
        /// from the description, then the define inside #ifndef, so an existing definition is kept.
        /// With bIncludeList and more than one default value, each default becomes a conditional
        /// branch; otherwise a single define with the current or calculated value is written.
        /// </summary>
        internal string[] CreateSourceCode(bool bIncludeList)
        {
            List<string> lLines = new List<string>();

            bool bIfDefined = false;

            string[] split = new string[] { Environment.NewLine, "\n" };
            string[] sComments = _Description.Split(split, StringSplitOptions.RemoveEmptyEntries);

            lLines.Add("/** " + Environment.NewLine + Name + ": " + string.Join("<br>" + Environment.NewLine, sComments) + " */");

            // For a function-like name such as "MAX(a,b)" the guard tests "MAX"; a "(" at index 0
            // is not treated this way.
            if (Name.IndexOf("(") > 0)
            {
                lLines.Add(@"#ifndef " + Name.Substring(0, Name.IndexOf("(")));
            }
            else
            {
                lLines.Add(@"#ifndef " + Name);
            }

            if (bIncludeList && DefaultValues.Count > 1)
            {
                foreach (DefineValue val in DefaultValues)
                {
                    if (bIfDefined)
                    {
                        if (val.Expression.Equals(string.Empty))
                        {
                            lLines.Add(@"#else");
                        }
                        else
                        {
                            lLines.Add(@"#elif " + val.Expression);
                        }
                    }
                    else
                    {
                        // The first entry with an expression opens #if; later entries give #elif,
                        // or #else when their expression is empty. Defaults (A,1), (B,2), ("",3)
                        // give #if A, #elif B and #else, each followed by its define, then #endif.
                        // Empty-expression entries before the first #if are written unguarded.
                        if (!val.Expression.Equals(string.Empty))
                        {
                            lLines.Add(@"#if " + val.Expression);
                            bIfDefined = true;
                        }
                    }

                    string sVal = @"#define " + Name + " ";
                    if (!val.Value.Equals(string.Empty))
                    {
                        // Values start at column 50: "#define FOO " has 12 characters, so 38
                        // spaces follow, while longer names keep just the single space. String
                        // values are quoted, and an empty value leaves a bare define.
                        sVal = sVal.PadRight(50, ' ');
                        if (_SettingType == SettingValueType.String)
                        {
                            sVal = sVal + "\"" + val.Value + "\"";
                        }
                        else
                        {
                            sVal += val.Value;
                        }
                    }
                    lLines.Add(sVal);
                }
                // Closes the chain only if one was opened; the final #endif below closes the
                // #ifndef guard.
                if (bIfDefined) { lLines.Add(@"#endif"); }
            }
            else
            {
                // Uses the stored value unless the setting is read-only or has no value. In those
                // cases the value is recalculated from the project's settings; without a project
                // the stored value is kept and an info message is logged.
                string sVal = @"#define " + Name + " ";
                string sCalculatedValue = Value;
                if (((Flags.bReadOnly == Tristate.True) || (Value == null)))
                {
                    if (_SlvProject == null)
                    {
                        Logger.Instance.AppendToLogger(LogLevel.Info, @"Failed to calculate value for """ + Name + @""" (setting interface is null)");
                    }
                    else
                    {
                        sCalculatedValue = CalculateValue(null, _SlvProject.SlaveSettings, false);
                    }
                }
                // Whether a value is emitted depends on the calculated value. A null or empty
                // value gives a bare "#define NAME".
                if (!string.IsNullOrEmpty(sCalculatedValue))
                {
                    sVal = sVal.PadRight(50, ' ');
                    if (_SettingType == SettingValueType.String)
                    {
                        sVal = sVal + "\"" + sCalculatedValue + "\"";
                    }
                    else
                    {
                        sVal += sCalculatedValue;
                    }
                }
                // Evaluated settings get a trailing C comment naming the product and version; a
                // null version leaves the version text empty.
                if (_Flags.bEvaluate == Tristate.True)
                {
                    sVal = sVal + " //This define was already evaluated by " + AssemblyInfo.AssemblyProduct + "(V. " + AssemblyInfo.AssemblyVersion?.ToString() + ")!";
                }
                lLines.Add(sVal);
            }
            lLines.Add(@"#endif");
            lLines.Add(Environment.NewLine);
            return lLines.ToArray();
        }

        /// <summary>
        /// Appends a "Setting" element in the form the XML constructor reads, and returns false
        /// without adding anything when the parent's document is not a ConfigXmlDoc.
        /// </summary>
        internal bool CreateXmlElemet(XmlNode xParentNode, bool bConfigNode)
        {
            ConfigXmlDoc xDoc;
            if (xParentNode.OwnerDocument is ConfigXmlDoc) { xDoc = (ConfigXmlDoc)xParentNode.OwnerDocument; }
            else { return false; }

            XmlNode xNew = xDoc.CreateNode(XmlNodeType.Element, @"Setting", null);
            XmlAttribute xAttrib = xDoc.CreateAttribute(@"CodeDefine");
            xAttrib.Value = Name.Trim();
            xNew.Attributes.Append(xAttrib);

            if (!string.IsNullOrEmpty(_FileArea))
            {
                xAttrib = xDoc.CreateAttribute(@"FileArea");
                xAttrib.Value = _FileArea;
                xNew.Attributes.Append(xAttrib);
            }

            if (!string.IsNullOrEmpty(_NodePath))
            {
                xAttrib = xDoc.CreateAttribute(@"NodePath");
                xAttrib.Value = _NodePath;
                xNew.Attributes.Append(xAttrib);
            }

            if (!string.IsNullOrEmpty(_ParentSetting))
            {
                xAttrib = xDoc.CreateAttribute(@"ParentSetting");
                xAttrib.Value = ParentSetting;
                xNew.Attributes.Append(xAttrib);
            }

            // DisplayName is left out when it equals the name, which matches the reader's fallback
            // to Name.
            if (_DisplayName != Name)
            {
                xAttrib = xDoc.CreateAttribute(@"DisplayName");
                xAttrib.Value = _DisplayName;
                xNew.Attributes.Append(xAttrib);
            }

            // Enum names are lowercased to match the reader, so Uint16 gives "uint16" and a String
            // with limit 32 gives "string(32)". Boolean is spelled "bool" because that is the only
            // form the reader maps to Boolean.
            xAttrib = xDoc.CreateAttribute(@"ValueType");
            if (_SettingType == SettingValueType.Boolean)
            {
                xAttrib.Value = @"bool";
            }
            else
            {
                xAttrib.Value = _SettingType.ToString().ToLower();
            }            
            if (_MaxValueLength > 0)
            {
                xAttrib.Value = string.Format("{0}({1})", xAttrib.Value, _MaxValueLength.ToString());
            }
            if (!string.IsNullOrEmpty(xAttrib.Value))
            {
                xNew.Attributes.Append(xAttrib);
            }

            // Config nodes and read-only settings store their default list when it is non-empty;
            // other settings store only the current value, so their defaults are not written.
            if (bConfigNode || (Flags.bReadOnly == Tristate.True))
            {
                if (DefaultValues != null && DefaultValues.Count > 0)
                {
                    XmlNode xChild = xNew.AppendChild(xDoc.CreateNode(XmlNodeType.Element, @"DefaultValues", null));
                    for (int i = 0; i < DefaultValues.Count; i++)
                    {
                        // All entries but the last become <Value> children with exactly Expression
                        // and Value, the two attributes the reader requires. The last becomes the
                        // "default" attribute, which the reader appends last, so order survives a
                        // round trip; a last entry with an expression stays a <Value> child. Three
                        // entries give two children plus default.
                        if (i < (DefaultValues.Count - 1) || !string.IsNullOrEmpty(DefaultValues[i].Expression))
                        {
                            XmlNode xVal = xDoc.CreateNode(XmlNodeType.Element, @"Value", null);
                            xAttrib = xDoc.CreateAttribute(@"Expression");
                            xAttrib.Value = DefaultValues[i].Expression;
                            xVal.Attributes.Append(xAttrib);

                            xAttrib = xDoc.CreateAttribute(@"Value");
                            xAttrib.Value = DefaultValues[i].Value;
                            xVal.Attributes.Append(xAttrib);
                            xChild.AppendChild(xVal);
                        }
                        else
                        {
                            xAttrib = xDoc.CreateAttribute(@"default");
                            xAttrib.Value = DefaultValues[i].Value;
                            xChild.Attributes.Append(xAttrib);
                        }
                    }
                }
                else if (Value != null)
                {
                    // With no defaults to write, the current value is stored instead, if there is
                    // one.
                    xAttrib = xDoc.CreateAttribute(@"Value");
                    xAttrib.Value = Value;
                    xNew.Attributes.Append(xAttrib);
                }
            }
            else
            {
                if (Value != null)
                {
                    xAttrib = xDoc.CreateAttribute(@"Value");
                    xAttrib.Value = Value;
                    xNew.Attributes.Append(xAttrib);
                }
            }

            // Only flags other than Null are written; when all four are Null the Flags element is
            // left out, and the reader then leaves Visible Null.
            bool bTemp = false;
            XmlNode xFlags = xDoc.CreateNode(XmlNodeType.Element, @"Flags", null);
            if (_Flags.bAdvanced != Tristate.Null)
            {
                xAttrib = xDoc.CreateAttribute(@"Advanced");
                xAttrib.Value = _Flags.bAdvanced.ToString();
                xFlags.Attributes.Append(xAttrib);
                bTemp = true;
            }

            // The reader turns a Flags element without Visible into Visible True, so a Null
            // Visible written next to another flag comes back as True.
            if (_Flags.bVisible != Tristate.Null)
            {
                xAttrib = xDoc.CreateAttribute(@"Visible");
                xAttrib.Value = _Flags.bVisible.ToString();
                xFlags.Attributes.Append(xAttrib);
                bTemp = true;
            }

            if (_Flags.bReadOnly != Tristate.Null)
            {
                xAttrib = xDoc.CreateAttribute(@"ReadOnly");
                xAttrib.Value = _Flags.bReadOnly.ToString();
                xFlags.Attributes.Append(xAttrib);
                bTemp = true;
            }

            if (_Flags.bEvaluate != Tristate.Null)
            {
                xAttrib = xDoc.CreateAttribute(@"Evaluate");
                xAttrib.Value = _Flags.bEvaluate.ToString();
                xFlags.Attributes.Append(xAttrib);
                bTemp = true;
            }

            if (bTemp)
            {
                xNew.AppendChild(xFlags);
            }

            // Stored as a text child, which the reader takes back as the description.
            if (!string.IsNullOrEmpty(_Description))
            {
                XmlNode xDescr = xDoc.CreateNode(XmlNodeType.Text, @"Text", null);
                xDescr.Value = _Description;
                xNew.AppendChild(xDescr);
            }

            xParentNode.AppendChild(xNew);

            return true;
        }

        /// <summary>
        /// Adding or removing a conflict recomputes the icon from the whole remaining list; both do
        /// nothing when the list is null.
        /// </summary>
        internal void AddToActiveConflictList(SettingsConflict conflict)
        {
            if (_ActiveConflictList == null) { return; }
            _ActiveConflictList.Add(conflict);
            UpdateConflictIcon();
        }

        /// <summary>
        /// The icon is recomputed even when the conflict was not in the list.
        /// </summary>
        internal void RemoveFromActiveConflictList(SettingsConflict conflict)
        {
            if (_ActiveConflictList == null) { return; }
            _ActiveConflictList.Remove(conflict);
            UpdateConflictIcon();
        }

        /// <summary>
        /// Picks the icon from the most severe conflict, with error over warning over info;
        /// otherwise a lock for read-only settings, or blank. [Warning, Info, Error] stays Warning
        /// at the Info entry and becomes Error at the last; an empty list gives lock or blank.
        /// </summary>
        private void UpdateConflictIcon()
        {
            ConflictType maxType = ConflictType.Info;

            // Once Warning is reached only an Error can replace it, and the loop stops as soon as
            // Error is found.
            for (int i = 0; i < _ActiveConflictList.Count; i++)
            {
                if (maxType == ConflictType.Error) { break; }
                if (maxType == ConflictType.Warning && _ActiveConflictList[i].InfoType == ConflictType.Error)
                { maxType = ConflictType.Error; }
                else if (maxType != ConflictType.Warning)
                { maxType = _ActiveConflictList[i].InfoType; }
            }
            Image img;
            if (maxType == ConflictType.Error)
            { img = Resources.error_Icon_16x16; }
            else if (maxType == ConflictType.Warning)
            { img = Resources.warning_icon_16x16; }
            else if (Flags.bReadOnly == Tristate.True)
            {
                img = Resources.Lock_icon_16x16;
            }
            else
            { img = Resources.blank_icon_16x16; }

            if (!ReferenceEquals(ConflictImage, img)) { ConflictImage = img; }
        }

        #endregion

        #region ESI/STB file parsing


        /// <summary>
        /// A missing file throws FileNotFoundException before any parsing.
        /// </summary>
        public static SlaveSetting[] ParseESI(string esifile)
        {
            if (!File.Exists(esifile))
            {
                throw new FileNotFoundException(string.Format("The esi file '{0}' does not exist", esifile));
            }
            XmlDocument xESI = new XmlDocument();
            // With no resolver, Load does not fetch external resources that the document refers
            // to, such as a DTD.
            xESI.XmlResolver = null;
            xESI.Load(esifile);
            return ParseESI(xESI);
        }

        /// <summary>
        /// Pulls a fixed list of values from an ESI document into plain name/value settings with no
        /// project, in the order below. An absent element is simply skipped.
        /// </summary>
        public static SlaveSetting[] ParseESI(XmlDocument xESI)
        {
            List<SlaveSetting> lsettings = new List<SlaveSetting>();
            // An ESI number (decimal or "#x" hex) becomes the "0x" hex text of its value, as the settings read it.
            Func<string, string> number = x => string.Format("0x{0:X}", ESI.EsiGenerator.GetUint32(x));
            // A null document gives an empty array.
            if ((xESI == null) || (xESI.ChildNodes == null)) { return lsettings.ToArray(); }

            // SelectSingleNode returns only the first match, so with several groups or devices
            // only the first one's values are taken; the Sm loop below is the exception.
            XmlNode xNode = xESI.SelectSingleNode("/EtherCATInfo/Vendor/Id");
            if (xNode != null)
            {
                // Identifiers keep their text as written except that "#x" becomes "0x", so "#x1A"
                // gives "0x1A"; unlike number, the digits and their width are kept.
                lsettings.Add(new SlaveSetting(SettingNames.VendorID, xNode.InnerText.Replace("#x", "0x")));
            }
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Vendor/Name");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.VendorName, xNode.InnerText));
            }
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Vendor/ImageData16x14");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.VendorImage, xNode.InnerText));
            }
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Groups/Group/Name");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.GroupName, xNode.InnerText));
            }
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Groups/Group/ImageData16x14");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.GroupImage, xNode.InnerText));
            }

            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Type/@ProductCode");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.ProductCode, xNode.Value.Replace("#x", "0x")));
            }
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Type/@RevisionNo");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.RevisionNumber, xNode.Value.Replace("#x", "0x")));
            }
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Name");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.DeviceName, xNode.InnerText));
            }

            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Info/StateMachine/Timeout/PreopTimeout");
            if (xNode != null)
            {
                // Timeouts go through number, so a value of 4096 is stored as "0x1000".
                lsettings.Add(new SlaveSetting(SettingNames.PreopTimeout, number(xNode.InnerText)));
            }
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Info/StateMachine/Timeout/SafeopOpTimeout");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.SafeopOpTimeout, number(xNode.InnerText)));
            }
            // Any text other than "1" or "true" (any case) gives "0".
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Info/IdentificationReg134");
            if (xNode != null)
            {
                if (xNode.InnerText.ToLower() == "1" || xNode.InnerText.ToLower() == "true")
                {
                    lsettings.Add(new SlaveSetting(SettingNames.ExplicitDeviceId, "1"));
                }
                else
                {
                    lsettings.Add(new SlaveSetting(SettingNames.ExplicitDeviceId, "0"));
                }
            }
            // The profile number comes from the device's Profile, falling back to the first
            // ChannelInfo entry.
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Profile/ProfileNo");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.DeviceProfile0x1000, xNode.InnerText));
            }
            else
            {
                xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Profile/ChannelInfo/ProfileNo");
                if (xNode != null)
                {
                    lsettings.Add(new SlaveSetting(SettingNames.DeviceProfile0x1000, xNode.InnerText));
                }
            }
            // Sm entries are matched on exact inner text and all devices' Sm elements are visited,
            // so repeated kinds add repeated settings. Attribute values become "0x" hex numbers.
            XmlNodeList xSm = xESI.SelectNodes("/EtherCATInfo/Descriptions/Devices/Device/Sm");
            if (xSm != null)
            {
                foreach (XmlNode xSM in xSm)
                {
                    switch (xSM.InnerText)
                    {
                        case "MBoxOut":
                            xNode = xSM.Attributes["DefaultSize"];
                            if (xNode != null)
                            {
                                lsettings.Add(new SlaveSetting(SettingNames.DefMbxSize, number(xNode.Value)));
                            }
                            xNode = xSM.Attributes["StartAddress"];
                            if (xNode != null)
                            {
                                lsettings.Add(new SlaveSetting(SettingNames.DefMbxWriteAddress, number(xNode.Value)));
                            }
                            xNode = xSM.Attributes["MaxSize"];
                            if (xNode != null)
                            {
                                lsettings.Add(new SlaveSetting(SettingNames.MaxMbxSize, number(xNode.Value)));
                            }
                            xNode = xSM.Attributes["MinSize"];
                            if (xNode != null)
                            {
                                lsettings.Add(new SlaveSetting(SettingNames.MinMbxSize, number(xNode.Value)));
                            }
                            break;
                        case "MBoxIn":
                            xNode = xSM.Attributes["StartAddress"];
                            if (xNode != null)
                            {
                                lsettings.Add(new SlaveSetting(SettingNames.DefMbxReadAddress, number(xNode.Value)));
                            }
                            break;
                        case "Outputs":
                            xNode = xSM.Attributes["StartAddress"];
                            if (xNode != null)
                            {
                                lsettings.Add(new SlaveSetting(SettingNames.OutPdSmAddress, number(xNode.Value)));
                            }
                            break;
                        case "Inputs":
                            xNode = xSM.Attributes["StartAddress"];
                            if (xNode != null)
                            {
                                lsettings.Add(new SlaveSetting(SettingNames.InPdSmAddress, number(xNode.Value)));
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            // A mailbox protocol element only has to exist to produce a "1" setting; its content
            // is not read, apart from the CoE attributes below.
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Mailbox/AoE");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.AoeSupported, "1"));
            }
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Mailbox/EoE");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.EoeSupported, "1"));
            }
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Mailbox/FoE");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.FoeSupported, "1"));
            }
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Mailbox/CoE");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.CoeSupported, "1"));
                // CoE attributes are copied as written, without being converted to "1" or "0".
                if (xNode.Attributes["SegmentedSdo"] != null)
                {
                    lsettings.Add(new SlaveSetting(SettingNames.CoeSegmentedSupported, xNode.Attributes["SegmentedSdo"].Value));
                }
                if (xNode.Attributes["DiagHistory"] != null)
                {
                    lsettings.Add(new SlaveSetting(SettingNames.DiagnosisSupported, xNode.Attributes["DiagHistory"].Value));
                }
                if (xNode.Attributes["CompleteAccess"] != null)
                {
                    lsettings.Add(new SlaveSetting(SettingNames.CoeCompleteAccessSupported, xNode.Attributes["CompleteAccess"].Value));
                }
            }
            // As with the mailbox protocols, the presence of a Dc element is enough.
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Dc");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.DcSupported, "1"));
            }

            // ConfigData text is copied unchanged, ByteSize goes through number, and BootStrap
            // only has to exist.
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Eeprom/ConfigData");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.EscConfigData, xNode.InnerText));
            }
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Eeprom/ByteSize");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.EepromSize, number(xNode.InnerText)));
            }
            xNode = xESI.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device/Eeprom/BootStrap");
            if (xNode != null)
            {
                lsettings.Add(new SlaveSetting(SettingNames.BootStateSupported, "1"));
            }


            return lsettings.ToArray();
        }

        #endregion

    }
}
