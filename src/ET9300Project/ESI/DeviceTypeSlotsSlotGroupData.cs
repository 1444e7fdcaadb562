using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace ET9300Utilities.ET9300Project.ESI
{
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeSlotsSlotGroupData
    {
        private NameType[] nameField;

        private object itemField;

        private ItemChoiceType7 itemElementNameField;

        private string slotGroupField;

        /// <remarks/>
        [XmlElement("Name")]
        public NameType[] Name
        {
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
        [XmlElement("Image16x14", typeof(string))]
        [XmlElement("ImageData16x14", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("ImageFile16x14", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public ItemChoiceType7 ItemElementName
        {
            get
            {
                return this.itemElementNameField;
            }
            set
            {
                this.itemElementNameField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string SlotGroup
        {
            get
            {
                return this.slotGroupField;
            }
            set
            {
                this.slotGroupField = value;
            }
        }
    }
}
