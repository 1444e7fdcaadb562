using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Drawing;
using ET9300Utilities.ET9300Project.Properties;
using System.Xml;

namespace ET9300Utilities.ET9300Project
{
	#region class SettingsConflict
	/// <summary>
	/// This class represents a conflict between two or several parameter settings within the configuration set of a single or several slave projects
	/// </summary>
	public class SettingsConflict : AdminInstanceCheck, INotifyPropertyChanged, IDisposable
	{
		#region class constant definitions

		/// <summary>
		/// The regular expression pattern used for evaluation of the expression, in this instance used for the evaluation of the relevant settings for a conflict
		/// </summary>
		private const string RegExPattern = "(?<define>[A-Z_][A-Za-z0-9_]+)";

		#endregion

		#region class member variables

		/// <summary>
		/// Reference to the slave project this instance belongs to
		/// </summary>
		private SlaveProject _SlvProject;

		/// <summary>
		/// Cross reference list to all referenced settings, bound to the PropertyChanged event of the settings
		/// </summary>
		private SlaveSettingCollection _LinkedSettings;

		/// <summary>
		/// Reference to the icon shown for this conflict
		/// </summary>
		private Image _ConflictImage;

		/// <summary>
		/// The type of the conflict
		/// </summary>
		private ConflictType _Type;

		/// <summary>
		/// The description text of the conflict
		/// </summary>
		private string _InfoText = string.Empty;

		/// <summary>
		/// The expression language expression, on the basis of which the activation of this conflict is controlled c.f. SettingCompilerExpression.cs class
		/// </summary>
		private string _LinkedExpression = string.Empty;

		/// <summary>
		/// Flag indicating if this conflict is active
		/// </summary>
		private bool _bActive = true;

		/// <summary>
		/// The event handler used for the PropertyChanged notifications of the digested parameter settings
		/// </summary>
		private PropertyChangedEventHandler _SettingPropertyChanged;

		/// <summary>
		///  The regular expression object used to evaluate the expression pattern and so retrieve all relevant linked settings
		/// </summary>
		private Regex _RegExpression;

		/// <summary>
		/// Flag indicating if this conflict is only applicable for a tool compilation
		/// </summary>
		private bool _ToolOnlyConflict;

		#endregion

		#region class properties

		/// <summary>
		/// Event listeners of any class instance can be registered in order to get informed on a property value change of any of the evaluated configuration settings
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Local reference to the only application wide instance of the logger object
		/// </summary>
		private Logger logger { get { return Logger.Instance; } }

		/// <summary>
		/// Notifies changes in the instance to all registered listeners
		/// </summary>
		/// <param name="info">String parameter that can be evaluated by the listeners</param>
		private void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		/// <summary>
		/// Property for the icon to be displayed for it
		/// </summary>
		public Image ConflictImage { get { return _ConflictImage; } }

		/// <summary>
		/// Property for the type of the conflict
		/// </summary>
		public ConflictType InfoType { get { return _Type; } }

		/// <summary>
		/// Property for the linked expression of the conflict
		/// </summary>
		public string Expression { get { return _LinkedExpression; } }

		/// <summary>
		/// Property for the decription text of the conflict
		/// </summary>
		public string InfoText { get { return _InfoText; } }

		/// <summary>
		/// Property returns the active state of this conflict, active means the expression evaluates to true (if)
		/// </summary>
		public bool Active { get { return _bActive; } }

		#endregion

		#region class Methods
		/// <summary>
		/// The formatting method of the class
		/// </summary>
		/// <returns>The string value to be displayed</returns>
		public override string ToString()
		{
			return InfoType.ToString() + " : " + Expression;
		}
		#endregion

		#region class constructors
		/// <summary>
		/// Copy constructor, only there to copy the conflict without unlinking the conditions properties
		/// </summary>
		/// <param name="project">The project to which the conflict is belonging</param>
		private SettingsConflict(SlaveProject project)
		{
			// Used only by CopyTo. The fields in CopyTo's object initializer are assigned after
			// this constructor returns, so they override these defaults, including the active
			// state.
			_SlvProject = project;
			SetDefaultValues();
			// set initial evaluation state
			this.OnActiveStateChange(CodeGenerator.EvaluateBooleanExpression(null, this._LinkedExpression, this._SlvProject.SlaveSettings));
		}

		/// <summary>
		/// The main instance constructor
		/// </summary>
		/// <param name="project">The project to which the conflict is belonging</param>
		/// <param name="xNode">The xml - node for the conflict</param>
		internal SettingsConflict(SlaveProject project, XmlNode xNode)
		{
			bool bConflictCreated = false;

			_SlvProject = project;
			_SettingPropertyChanged = Setting_PropertyChanged;

			if (xNode.Name.Equals("SettingConflict"))
			{
				try
				{
					if(xNode.Attributes != null)
					{
						XmlAttribute xAttribute = xNode.Attributes["Define"];
						string LinkedExpression = string.Empty;
						if (xAttribute != null)
						{
							// Define and LinkedExpression are both optional and are joined with a
							// space. Define "A" and LinkedExpression "&& B" give "A && B". With
							// only LinkedExpression, the result starts with a space, which
							// CreateXmlElemet trims on write.
							LinkedExpression = ConfigXmlDoc.GetClearValue(xAttribute.Value);
						}
						xAttribute = xNode.Attributes["LinkedExpression"];
						if (xAttribute != null)
						{
							LinkedExpression = LinkedExpression + " " + ConfigXmlDoc.GetClearValue(xAttribute.Value);
						}
						// Without any expression no conflict is created, and the instance falls
						// back to an inactive, blank Info entry.
						if (!string.IsNullOrEmpty(LinkedExpression))
						{
							_LinkedExpression = LinkedExpression;
							if (xNode.ChildNodes != null)
							{
								foreach (XmlNode xchild in xNode.ChildNodes)
								{
									if (xchild.NodeType == XmlNodeType.Text)
									{
										_InfoText = ConfigXmlDoc.GetClearValue(xchild.Value);
									}
								}
							}
							// This is set before Type is parsed. An unknown type throws after this
							// point and is logged, and the conflict is not created. A missing Type
							// leaves _Type at its enum default and _ConflictImage null.
							bConflictCreated = true;

							xAttribute = xNode.Attributes["Type"];
							if (xAttribute != null)
							{
								if (xAttribute.Value.Equals("error"))
								{
									_Type = ConflictType.Error;
									_ConflictImage = Resources.error_Icon_16x16;
								}
								else if (xAttribute.Value.Equals("warning"))
								{
									_Type = ConflictType.Warning;
									_ConflictImage = Resources.warning_icon_16x16;
								}
								else if (xAttribute.Value.Equals("info"))
								{
									_Type = ConflictType.Info;
									_ConflictImage = Resources.info_icon_16x16;
								}
								else
								{
									throw new InvalidCastException("Unknown information message type in configuration file");
								}
							}
							xAttribute = xNode.Attributes["ToolOnly"];
							_ToolOnlyConflict = false;
							if (xAttribute != null)
							{
								// A value that is missing or unparsable leaves the flag false.
								// "true" and "True" are both accepted.
								bool.TryParse(xAttribute.Value, out _ToolOnlyConflict);
							}
						}
					}
				}
				catch (Exception ex)
				{
					logger.AppendToLogger(LogLevel.Error, "Failed to create Conflict instance {0}", ex.Message);
					bConflictCreated = false;
				}
			}

			// If all this information was available then create the linked setting references
			if (bConflictCreated)
			{
				// This path never calls SetDefaultValues, so the regex and the linked list are
				// created here instead.
				this._RegExpression = new Regex(RegExPattern);
				this.CreateLinkedSettingList();

				// set initial evaluation state
				this.OnActiveStateChange(CodeGenerator.EvaluateBooleanExpression(null, this._LinkedExpression, this._SlvProject.SlaveSettings));
			}
			else
			{
				this.SetDefaultValues();
			}
		}

		/// <summary>
		/// Clear of the instance method
		/// </summary>
		private void SetDefaultValues()
		{
			// This must run before _LinkedSettings is replaced, so the handlers are detached from
			// the settings actually bound.
			this.ClearLinkedSettingList();
			_ConflictImage = Resources.blank_icon_16x16;
			_Type = ConflictType.Info;
			_LinkedExpression = string.Empty;
			_InfoText = string.Empty;
			_bActive = false;
			_LinkedSettings = new SlaveSettingCollection();
			_SettingPropertyChanged = new PropertyChangedEventHandler(Setting_PropertyChanged);
			_RegExpression = new Regex(RegExPattern);
			_ToolOnlyConflict = false;
		}
		#endregion

		#region class methods

		/// <summary>
		/// Clean up method used when the class is destroyed
		/// </summary>
		public void Dispose()
		{
			// The settings drop an active conflict, and detaching the handlers stops them from
			// calling back into this conflict.
			this.OnActiveStateChange(false);
			this.ClearLinkedSettingList();
			_RegExpression = null;
		}

		/// <summary>
		/// Copy Method used for the copy constructor
		/// </summary>
		/// <param name="cpyProject">The project refering to the current conflict</param>
		/// <returns>A copy of the current conflict</returns>
		internal SettingsConflict CopyTo(SlaveProject cpyProject)
		{
			// The regex instance is shared with the source. The linked settings are instead
			// resolved by name in cpyProject, so the copy reacts to the copied project's settings.
			SettingsConflict cpyConflict = new SettingsConflict(cpyProject){
				_bActive = this._bActive,
				_ConflictImage = this._ConflictImage,
				_InfoText = this._InfoText,
				_LinkedExpression = this._LinkedExpression,
				_RegExpression = this._RegExpression,
				_ToolOnlyConflict = this._ToolOnlyConflict,
				_Type = this._Type
			};
			if (_LinkedSettings != null)
			{
				cpyConflict._LinkedSettings = new SlaveSettingCollection();
				foreach(SlaveSetting setting in _LinkedSettings)
				{
					if (!cpyConflict._SlvProject.SlaveSettings.Contains(setting.Name))
					{
						// A define that is missing from the target project aborts the whole copy.
						throw new KeyNotFoundException(string.Format("Failed to copy conflict '{0}', the referenced define '{1}' is not available in the copied slave project", this._InfoText, setting.Name));
					}
					cpyConflict._LinkedSettings.Add(cpyConflict._SlvProject.SlaveSettings[setting.Name]);
					cpyConflict._SlvProject.SlaveSettings[setting.Name].PropertyChanged += cpyConflict._SettingPropertyChanged;
					if (cpyConflict._bActive)
						cpyConflict._SlvProject.SlaveSettings[setting.Name].AddToActiveConflictList(cpyConflict);
				}
			}

			return cpyConflict;
		}

		/// <summary>
		/// This method unbinds all recently bound settings
		/// </summary>
		private void ClearLinkedSettingList()
		{
			if (_LinkedSettings == null)
			{
				return;
			}
			// Only the handlers are detached. The list keeps its entries.
			foreach(SlaveSetting lnkSetting in _LinkedSettings)
			{
				lnkSetting.PropertyChanged -= this._SettingPropertyChanged;
			}
		}

		/// <summary>
		/// Creates the initial cross reference list of all configuration settings, evaluates the expression settings which are referred  
		/// </summary>
		private void CreateLinkedSettingList()
		{
			if (_SlvProject != null)
			{
				// reset the whole list of known settings
				if (_LinkedSettings == null)
				{
					_LinkedSettings = new SlaveSettingCollection();
				}
				else
				{
					_LinkedSettings.Clear();
				}

				SlaveSetting FoundSetting = null;
				foreach(Match MatchInfo in _RegExpression.Matches(_LinkedExpression))
				{
					try
					{
						// The indexer may return null or throw KeyNotFoundException. Both are
						// logged and the token is skipped.
						FoundSetting = _SlvProject.SlaveSettings[MatchInfo.Groups["define"].Value.Trim()];
						if (FoundSetting == null)
						{
							logger.AppendToLogger(LogLevel.Error, "Conflict (Create setting reference) setting '{0}' not found", MatchInfo.Groups["define"].Value);
						}
					}
					catch(KeyNotFoundException)
					{
						logger.AppendToLogger(LogLevel.Error, "Conflict (Create setting reference) setting '{0}' not found", MatchInfo.Groups["define"].Value);
						FoundSetting = null;
					}
					catch (Exception ex)
					{
						logger.AppendToLogger(LogLevel.Error, "Conflict (Create setting reference) {0}", ex.Message);
					}

					if (FoundSetting != null)
					{
						// The list holds each setting once, and its handler is attached once.
						if (!_LinkedSettings.Contains(FoundSetting))
						{
							_LinkedSettings.Add(FoundSetting);
							FoundSetting.PropertyChanged += _SettingPropertyChanged;
						}
					}
				}
			}
		}

		/// <summary>
		/// Event handler for the PropertyChanged of the linked settings c.f. CreateLinkedSettingList()
		/// </summary>
		/// <param name="sender">The source object of the event</param>
		/// <param name="e">The additional event parameter</param>
		private void Setting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes of "Value" trigger re-evaluation. The whole expression is evaluated
			// again against all project settings.
			if (e.PropertyName.Equals("Value"))
			{
				OnActiveStateChange(CodeGenerator.EvaluateBooleanExpression(null, this._LinkedExpression, this._SlvProject.SlaveSettings));
			}
		}

		/// <summary>
		/// This method checks if a certain define is refered by the expression of this conflict
		/// </summary>
		/// <param name="CodeDefine">The define name to check for</param>
		/// <returns></returns>
		private bool IncludesDefine(string CodeDefine)
		{
			// This is a substring test, not a token test: "AB" is found in an expression that uses
			// "ABC".
			if (_LinkedExpression.Contains(CodeDefine))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// This method generates the c - code defines, if the type of this conflict is not succeptible for code generation, null is returned
		/// </summary>
		/// <returns>string array of code lines, including #if, #else and #endif, others types or if conflict is flagged as toolonly</returns>
		internal string[] CreateSourceCode()
		{
			// Callers must handle null. It is returned for tool-only conflicts and for Info
			// conflicts.
			if (_ToolOnlyConflict)
			{
				return null;
			}

			List<string> CodeList = new List<string>();
			string cTypeString = "";

			if(this._Type == ConflictType.Error)
			{
				cTypeString = "#error ";
			}
			else if(this._Type == ConflictType.Warning)
			{
				cTypeString = "#warning ";
			}
			else 
			{
				return null;
			}
			// For expression "A && B" and error text "X", this yields "#if A && B", "#error X" and
			// "#endif", plus a line-break entry that separates consecutive conflicts.
			CodeList.Add("#if " + this._LinkedExpression);
			CodeList.Add(cTypeString + this._InfoText);
			CodeList.Add("#endif");
			CodeList.Add(Environment.NewLine);
			return CodeList.ToArray();
		}

		/// <summary>
		/// Method that creates a xml node instance of this current instance
		/// </summary>
		/// <param name="xDocNode">The parent node of the newly created node</param>
		/// <returns>Flag indicating if the adding of the element was successful</returns>
		internal bool CreateXmlElemet(XmlNode xDocNode)
		{
			ConfigXmlDoc xDoc = null;
			if (xDocNode.OwnerDocument is ConfigXmlDoc)
			{
				xDoc = (ConfigXmlDoc)xDocNode.OwnerDocument;
			}
			else
			{
				return false;
			}
			bool bRetValue = true;

			// The Define attribute is never written. The combined expression goes into
			// LinkedExpression, which the reader accepts alone.
			XmlNode xChild = xDoc.CreateNode(XmlNodeType.Element, "SettingConflict", null);

			XmlAttribute xAttribute = xDoc.CreateAttribute("Type");
			switch (this._Type)
			{
				case ConflictType.Error:
					{
						xAttribute.Value = "error";
						break;
					}
				case ConflictType.Warning:
					{
						xAttribute.Value = "warning";
						break;
					}
				case ConflictType.Info:
					{
						xAttribute.Value = "info";
						break;
					}
				default:
					{
						// An unlisted type returns false and appends nothing to the parent.
						bRetValue = false;
						break;
					}
			}
			if (bRetValue)
			{
				xChild.Attributes.Append(xAttribute);

				if (_ToolOnlyConflict)
				{
					xAttribute = xDoc.CreateAttribute("ToolOnly");
					xAttribute.Value = "true";
					xChild.Attributes.Append(xAttribute);
				}

				xAttribute = xDoc.CreateAttribute("LinkedExpression");
				xAttribute.Value = this._LinkedExpression.Trim();
				xChild.Attributes.Append(xAttribute);

				// The text node is written even when the info text is empty.
				XmlNode xInnerChild = xDoc.CreateNode(XmlNodeType.Text, "Text", null);
				xInnerChild.Value = _InfoText;
				xChild.AppendChild(xInnerChild);

				xDocNode.AppendChild(xChild);
			}

			return bRetValue;
		}

		/// <summary>
		/// Method that sets the active state of this conflict, it is called when the expression value is changed
		/// </summary>
		/// <param name="active"></param>
		private void OnActiveStateChange(bool active)
		{
			// Acts only on a real transition, so the linked settings get exactly one add or remove
			// per change. The "Active" notification comes after they are updated.
			if (active != this._bActive)
			{
				// set the new active state
				this._bActive = active;
				// in case of error or warning notify the linked settings about it since there the color notification can happen
				for (int i = 0; i < this._LinkedSettings.Count; i++)
				{
					if (active)
					{
						this._LinkedSettings[i].AddToActiveConflictList(this);
					}
					else
					{
						this._LinkedSettings[i].RemoveFromActiveConflictList(this);
					}
				}
				NotifyPropertyChanged("Active");
			}
		}
		#endregion
	}
	#endregion

	#region class SettingsConflictCollection

	/// <summary>
	/// This class is responsible for handling the collection of conflicts, since it is a collection of complex objects
	/// </summary>
	public class SettingsConflictCollection : Collection<SettingsConflict>
	{
		/// <summary>
		/// Event that is fired in case of Add, Remove, and Clear operations
		/// </summary>
		public event EventHandler ItemsChanged;

		/// <summary>
		/// Default Constructor, required for serialization
		/// </summary>
		public SettingsConflictCollection()
			: base()
		{
		}

		/// <summary>
		/// Constructor, used for deserialization from XML node
		/// </summary>
		/// <param name="xSettings">The xml node for configuration of the collection of conflicts</param>
		/// <param name="project">The project containing this collections</param>
		public SettingsConflictCollection(XmlNode xSettings, SlaveProject project)
		{
			// Loading is strict. A null node, a wrongly named node or any other child, including
			// comment nodes, throws.
			if (xSettings == null)
			{
				throw new ArgumentNullException("xSettings");
			}
			if (xSettings.Name != "SettingConflicts")
			{
				throw new ArgumentException("The xml node shall be a SettingConflicts element.");
			}

			foreach (XmlNode xChild in xSettings.ChildNodes)
			{
				if (xChild.Name == "SettingConflict")
				{
					this.Add(new SettingsConflict(project, xChild));
				}
				else
				{
					throw new System.IO.FileLoadException("Invalid child element (" + xChild.Name + ") in \"SettingConflicts\" node.");
				}
			}
		}

		/// <summary>
		/// Nested property to retrieve a list of all warnings from the list
		/// </summary>
		private List<SettingsConflict> Warnings 
		{ 
			get 
			{
				// Only active conflicts are counted. Each access builds a new list.
				return this.Where(x => x.Active && x.InfoType == ConflictType.Warning).ToList();
			} 
		}

		/// <summary>
		/// Nesited property to retrieve a list of all errors
		/// </summary>
		private List<SettingsConflict> Errors 
		{ 
			get
			{
				return this.Where(x => x.Active && x.InfoType == ConflictType.Error).ToList();
			}
		}

		internal virtual void OnItemsChanged()
		{
			if (ItemsChanged != null)
			{
				ItemsChanged(this, EventArgs.Empty);
			}
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			OnItemsChanged();
		}

		protected override void InsertItem(int index, SettingsConflict item)
		{
			base.InsertItem(index, item);
			OnItemsChanged();
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			OnItemsChanged();
		}

		/// <summary>
		/// Method copies the information of one conflict collection to a new instance
		/// </summary>
		/// <returns>The new copy instance of the current collection</returns>
		internal SettingsConflictCollection CopyTo(SlaveProject cpyProject)
		{
			// Each conflict is rebound to cpyProject. A missing define propagates the exception
			// and no collection is returned.
			SettingsConflictCollection cpyConflicts = new SettingsConflictCollection();
			for(int index = 0; index < this.Count; index++)
			{
				cpyConflicts.Add((this[index]).CopyTo(cpyProject));
			}

			return cpyConflicts;
		}
	}
	#endregion
}
