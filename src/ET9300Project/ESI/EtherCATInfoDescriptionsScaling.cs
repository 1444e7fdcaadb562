using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using ET9300Utilities.ET9300Project.ESI;

namespace ET9300Utilities.ET9300Project.ESI
{
    [Serializable()]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public partial class EtherCATInfoDescriptionsScaling
    {

        private string nameField;

        private UnitTypeType unitField;

        private string minValueField;

        private string maxValueField;

        private string zeroPointField;

        private bool unsignedField;

        private string[] itemsField;

        private ItemsChoiceType[] itemsElementNameField;

        public EtherCATInfoDescriptionsScaling()
        {
            unsignedField = false;
        }

        public string Name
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

        public UnitTypeType Unit
        {
            get
            {
                return this.unitField;
            }
            set
            {
                this.unitField = value;
            }
        }

        public string MinValue
        {
            get
            {
                return this.minValueField;
            }
            set
            {
                this.minValueField = value;
            }
        }

        public string MaxValue
        {
            get
            {
                return this.maxValueField;
            }
            set
            {
                this.maxValueField = value;
            }
        }

        public string ZeroPoint
        {
            get
            {
                return this.zeroPointField;
            }
            set
            {
                this.zeroPointField = value;
            }
        }

        [DefaultValue(false)]
        public bool Unsigned
        {
            get
            {
                return this.unsignedField;
            }
            set
            {
                this.unsignedField = value;
            }
        }
        [XmlElement("Denominator", typeof(string))]
        [XmlElement("Numerator", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public string[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }

        /// <remarks/>
        [XmlElement("ItemsElementName")]
        [XmlIgnore()]
        public ItemsChoiceType[] ItemsElementName
        {
            get
            {
                return this.itemsElementNameField;
            }
            set
            {
                this.itemsElementNameField = value;
            }
        }
    }
}
