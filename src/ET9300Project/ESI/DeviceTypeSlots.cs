using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace ET9300Utilities.ET9300Project.ESI
{
    [Serializable()]
    [DesignerCategory("code")]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(AnonymousType = true)]
    [XmlRoot(ElementName = "Slots")]
    public partial class DeviceTypeSlots
    {
        private SlotType[] slotField;

        private DeviceTypeSlotsSlotGroupData[] slotGroupDataField;

        private DeviceTypeSlotsModulePdoGroup[] modulePdoGroupField;

        private DeviceTypeSlotsSlotSelections[] slotSelectionsField;

        private bool downloadModuleIdentListField;

        private bool downloadModuleIdentListFieldSpecified;

        private bool downloadModuleAddressListField;

        private bool downloadModuleAddressListFieldSpecified;

        private string downloadModuleListTransitionField;

        private string maxSlotCountField;

        private string maxSlotGroupCountField;

        private string slotPdoIncrementField;

        private string slotGroupPdoIncrementField;

        private string slotIndexIncrementField;

        private string slotGroupIndexIncrementField;

        private DeviceTypeSlotsIdentifyModuleBy identifyModuleByField;

        private bool identifyModuleByFieldSpecified;

        /// <remarks/>
        [XmlElement("Slot")]
        public SlotType[] Slot
        {
            get
            {
                return this.slotField;
            }
            set
            {
                this.slotField = value;
            }
        }

        /// <remarks/>
        [XmlElement("SlotGroupData")]
        public DeviceTypeSlotsSlotGroupData[] SlotGroupData
        {
            get
            {
                return this.slotGroupDataField;
            }
            set
            {
                this.slotGroupDataField = value;
            }
        }

        /// <remarks/>
        [XmlElement("ModulePdoGroup")]
        public DeviceTypeSlotsModulePdoGroup[] ModulePdoGroup
        {
            get
            {
                return this.modulePdoGroupField;
            }
            set
            {
                this.modulePdoGroupField = value;
            }
        }

        /// <remarks/>
        [XmlElement("SlotSelections")]
        public DeviceTypeSlotsSlotSelections[] SlotSelections
        {
            get
            {
                return this.slotSelectionsField;
            }
            set
            {
                this.slotSelectionsField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public bool DownloadModuleIdentList
        {
            get
            {
                return this.downloadModuleIdentListField;
            }
            set
            {
                this.downloadModuleIdentListField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public bool DownloadModuleIdentListSpecified
        {
            get
            {
                return this.downloadModuleIdentListFieldSpecified;
            }
            set
            {
                this.downloadModuleIdentListFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public bool DownloadModuleAddressList
        {
            get
            {
                return this.downloadModuleAddressListField;
            }
            set
            {
                this.downloadModuleAddressListField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public bool DownloadModuleAddressListSpecified
        {
            get
            {
                return this.downloadModuleAddressListFieldSpecified;
            }
            set
            {
                this.downloadModuleAddressListFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string DownloadModuleListTransition
        {
            get
            {
                return this.downloadModuleListTransitionField;
            }
            set
            {
                this.downloadModuleListTransitionField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string MaxSlotCount
        {
            get
            {
                return this.maxSlotCountField;
            }
            set
            {
                this.maxSlotCountField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string MaxSlotGroupCount
        {
            get
            {
                return this.maxSlotGroupCountField;
            }
            set
            {
                this.maxSlotGroupCountField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string SlotPdoIncrement
        {
            get
            {
                return this.slotPdoIncrementField;
            }
            set
            {
                this.slotPdoIncrementField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string SlotGroupPdoIncrement
        {
            get
            {
                return this.slotGroupPdoIncrementField;
            }
            set
            {
                this.slotGroupPdoIncrementField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string SlotIndexIncrement
        {
            get
            {
                return this.slotIndexIncrementField;
            }
            set
            {
                this.slotIndexIncrementField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string SlotGroupIndexIncrement
        {
            get
            {
                return this.slotGroupIndexIncrementField;
            }
            set
            {
                this.slotGroupIndexIncrementField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public DeviceTypeSlotsIdentifyModuleBy IdentifyModuleBy
        {
            get
            {
                return this.identifyModuleByField;
            }
            set
            {
                this.identifyModuleByField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public bool IdentifyModuleBySpecified
        {
            get
            {
                return this.identifyModuleByFieldSpecified;
            }
            set
            {
                this.identifyModuleByFieldSpecified = value;
            }
        }

        private static XmlSerializer SlotSerializer;

        public static DeviceTypeSlots CreateSlotElement(string xmlstring)
        {
            DeviceTypeSlots rxSlot = new DeviceTypeSlots();

            if (string.IsNullOrEmpty(xmlstring)) return null;

            XmlSerializer rxSerializer = SlotSerializer ?? (SlotSerializer = new XmlSerializer(typeof(DeviceTypeSlots), typeof(DeviceTypeSlots).GetNestedTypes()));

            using (TextReader documentReader = new StringReader(xmlstring))
            {
                try
                {
                    // Fill class with XML values
                    rxSlot = (DeviceTypeSlots)rxSerializer.Deserialize(documentReader); 
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to parse PDO element", ex);
                }
                finally
                {
                    if (documentReader != null)
                        documentReader.Close();
                }
            }

            return rxSlot;
        }
    }
}
