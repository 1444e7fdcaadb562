using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ET9300Utilities.ET9300Project
{
	#region class SettingMigration
	/// <summary>
	/// One migration step from the From version to the To version, read from a "Migration" element.
	/// A node with any other name leaves the defaults: empty From and To, no settings node and both
	/// interface flags false.
	/// </summary>
	public class SettingMigration : AdminInstanceCheck
	{

		#region class member variables

		private string _From;
		private string _To;
		private XmlNode _SettingsNode;
		private bool _HwInterfaceChanged;
		private bool _ApplInterfaceChanged;
		private string _InfoText;

		#endregion

		#region class properties
		/// <summary>
		/// The base version of the migration
		/// </summary>
		internal string From { get { return _From; } }

		/// <summary>
		/// The target version of the migration
		/// </summary>
		internal string To { get { return _To; } }

		/// <summary>
		/// The xml node containing the changed configuration settings
		/// </summary>
		internal XmlNode SettingsNode { get { return _SettingsNode; } }

		/// <summary>
		/// The hardware interface changed in this migration?
		/// </summary>
		internal bool HwInterfaceChanged { get { return _HwInterfaceChanged; } }

		/// <summary>
		/// The application interface changed in this migration?
		/// </summary>
		internal bool ApplInterfaceChanged { get { return _ApplInterfaceChanged; } }

		/// <summary>
		/// Information text of the migration
		/// </summary>
		internal string InfoText { get { return _InfoText; } }

		#endregion

		#region class constructors

		/// <summary>
		/// Constructor that creates an instance from an XML node
		/// </summary>
		/// <param name="xnode">The XmlNode element that defines the migration</param>
		internal SettingMigration(XmlNode xnode)
		{
			_From = string.Empty;
			_To = string.Empty;
			_SettingsNode = null;
			_HwInterfaceChanged = false;
			_ApplInterfaceChanged = false;

			if (xnode.Name.Equals("Migration"))
			{
				// Any failure while reading is only logged. Fields read before the failure keep
				// their values and the instance is still created.
				try
				{
					if(xnode.Attributes != null)
					{
						XmlAttribute attr = xnode.Attributes["From"];
						if (attr != null)
						{
							_From = attr.Value;
						}
						attr = xnode.Attributes["To"];
						if (attr != null)
						{
							_To = attr.Value;
						}
					}

					if (xnode.HasChildNodes)
					{
						foreach(XmlNode xchild in xnode.ChildNodes)
						{
							if (xchild.Name.Equals("Settings"))
							{
								// If several "Settings" children exist, the last one wins. The
								// node is referenced, not copied.
								_SettingsNode = xchild;
							}
							else if (xchild.Name.Equals("InterfaceChanges"))
							{
								if(xchild.Attributes != null)
								{
									_HwInterfaceChanged = false;
									_ApplInterfaceChanged = false;
									string InterfaceChanged = string.Empty;
									for (int iAttrIndex = 0; iAttrIndex < xchild.Attributes.Count; iAttrIndex++ )
									{
										InterfaceChanged = xchild.Attributes[iAttrIndex].Value;
										// Attribute names must match exactly, but values are
										// compared case-insensitively, so "true" and "True" both
										// count. Any other value leaves the flag false.
										if (xchild.Attributes[iAttrIndex].Name.Equals("HwInterface") && InterfaceChanged.ToUpper().Equals("TRUE"))
										{
											_HwInterfaceChanged = true;
										}
										else if (xchild.Attributes[iAttrIndex].Name.Equals("ApplInterface") && InterfaceChanged.ToUpper().Equals("TRUE"))
										{
											_ApplInterfaceChanged = true;
										}
									}
								}
							}
							else if (xchild.NodeType == XmlNodeType.Text)
							{
								// Only a direct text child becomes the info text, and the last one
								// wins. Without one, _InfoText stays null because the constructor
								// never sets it.
								_InfoText = xchild.InnerText;
							}
						}
					}
				}
				catch(Exception ex)
				{
					Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to create Setting Migration Instance " + ex.Message);
				}
			}
		}

		#endregion

		#region class methods

		/// <summary>
		/// Creates an element for this item as sub-element of the parent XmlNode and adds it.
		/// </summary>
		/// <param name="xDocNode">The parent node to which this elements shall be added.</param>
		/// <returns>flag indicating if the adding of the element was successful</returns>
		internal bool CreateXmlElemet(XmlNode xDocNode)
		{
			ConfigXmlDoc xDoc = null;
			// Returns false and writes nothing unless the parent belongs to a ConfigXmlDoc.
			if (xDocNode.OwnerDocument is ConfigXmlDoc)
			{
				xDoc = (ConfigXmlDoc)xDocNode.OwnerDocument;
			}
			else
			{
				return false;
			}

			XmlNode xMigrationNode = xDoc.CreateNode(XmlNodeType.Element, "Migration", null);

			XmlAttribute xAttribute = xDoc.CreateAttribute("From");
			xAttribute.Value = this.From.Trim();
			xMigrationNode.Attributes.Append(xAttribute);

			xAttribute = xDoc.CreateAttribute("To");
			xAttribute.Value = this.To;
			xMigrationNode.Attributes.Append(xAttribute);

			XmlNode xChild = xDoc.CreateNode(XmlNodeType.Element, "InterfaceChanges", null);
			xAttribute = xDoc.CreateAttribute("HwInterface");
			// bool.ToString() writes "True" or "False". The reader's case-insensitive comparison
			// accepts these on the next load.
			xAttribute.Value = _HwInterfaceChanged.ToString();
			xChild.Attributes.Append(xAttribute);
			xAttribute = xDoc.CreateAttribute("ApplInterface");
			xAttribute.Value = _ApplInterfaceChanged.ToString();
			xChild.Attributes.Append(xAttribute);
			xMigrationNode.AppendChild(xChild);

			if (this.SettingsNode != null)
			{
				xChild = xDoc.CreateNode(XmlNodeType.Element, "Settings", null);
				// The contents are copied through InnerXml, so the new element belongs to xDoc and
				// the source node is left in place.
				xChild.InnerXml = this.SettingsNode.InnerXml;
				xMigrationNode.AppendChild(xChild);
			}

			if (!string.IsNullOrEmpty(InfoText))
			{
				// The info text is written as a plain text node, which is what the reader looks
				// for.
				xChild = xDoc.CreateNode(XmlNodeType.Text, "Text", null);
				xChild.Value = this.InfoText;
				xMigrationNode.AppendChild(xChild);
			}

			xDocNode.AppendChild(xMigrationNode);

			return true;
		}

		#endregion
	}

	#endregion

	#region class SettingMigrationCollection
	/// <summary>
	/// Every child of a "Migrations" node is added, including comment nodes. These become entries
	/// with an empty From and To.
	/// </summary>
	public class SettingMigrationCollection : System.Collections.ObjectModel.Collection<SettingMigration>
	{
		/// <summary>
		/// Returns the maximum "To" information of the collection
		/// </summary>
		public string TargetVersion
		{
			get
			{
				string strMaxVersion = string.Empty;
				for (int iIndex = 0; iIndex < this.Items.Count; iIndex++ )
				{
					// Versions compare by their numbers, so "5.10" ranks above "5.9". An empty
					// collection yields an empty string.
					Version version;
					if (Version.TryParse(this.Items[iIndex].To, out version) && (strMaxVersion.Length == 0 || version > new Version(strMaxVersion)))
					{
						strMaxVersion = this.Items[iIndex].To;
					}
				}
				return strMaxVersion;
			}
		}

		#region class constructors

		/// <summary>
		/// Instance constructor
		/// </summary>
		/// <param name="xnode">The XmlNode element that defines the configuration file</param>
		internal SettingMigrationCollection(XmlNode xnode)
		{
			Items.Clear();

			if (xnode.Name.Equals("Migrations"))
			{
				foreach(XmlNode xnodechild in xnode.ChildNodes)
				{
					this.Add(new SettingMigration(xnodechild));
				}
			}
		}

		/// <summary>
		/// Default constructor not to be used!
		/// </summary>
		private SettingMigrationCollection()
		{
			// Only CopyTo uses this constructor.
			new AdminInstanceCheck();
		}

		#endregion

		#region class methods

		/// <summary>
		/// Copy Method for the current instance of the migration collection
		/// </summary>
		/// <returns>A new instance of the migration collection that is a copy c.f. the current one</returns>
		internal SettingMigrationCollection CopyTo()
		{
			// This is a shallow copy: both collections hold the same SettingMigration instances.
			SettingMigrationCollection cpyCollection = new SettingMigrationCollection();
			SettingMigration[] cpyItems = new SettingMigration[this.Items.Count];
			this.Items.CopyTo(cpyItems, 0);
			foreach (SettingMigration cpyItem in cpyItems)
			{
				cpyCollection.Add(cpyItem);
			}

			return cpyCollection;
		}

		#endregion

		#region ItemsChanged event implementation

		private event EventHandler ItemsChanged;

		/// <summary>
		/// Raised only from ClearItems and RemoveItem. Adding or inserting items does not raise it.
		/// </summary>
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

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			OnItemsChanged();
		}
		#endregion

		/// <summary>
		/// Method returns the information if for a certain version range a xml migration is defined.
		/// </summary>
		/// <param name="from">The base version to migrate from</param>
		/// <param name="to">The target version to migrate to</param>
		/// <returns>true if for this version range a migration is defined</returns>
		internal bool IsMigrationDefined(string from, string to)
		{
			// Caps the number of passes so that cyclic definitions such as A→B and B→A cannot loop
			// forever.
			int MaximumIterationCounter = 30;
			string currentBase = from;
			bool foundNewBase = false;
			// search the definition set iteratively until the "To" is found or there is no matching definition
			do 
			{
				foundNewBase = false;
				// When from equals to, the result is true without any definition. A null from
				// throws here.
				if (currentBase.Equals(to))
				{
					return true;
				}
				for (int iIndex = 0; iIndex < this.Items.Count; iIndex++)
				{
					// One pass can take several hops, because currentBase changes during the scan.
					// With "1"→"2" followed by "2"→"3", one pass moves "1" to "3". A later match
					// in the same pass overrides an earlier one.
					if (currentBase.Equals(this.Items[iIndex].From))
					{
						currentBase = this.Items[iIndex].To;
						foundNewBase = true;
						if (currentBase.Equals(to))
						{
							return true;
						}
					}
				}
				MaximumIterationCounter--;
			} while (foundNewBase && (MaximumIterationCounter > 0));
			// The result is true only if a hop ended exactly on to.
			return currentBase.Equals(to);
		}
	}
	#endregion
}
