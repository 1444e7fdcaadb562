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
    public partial class DeviceTypeESC
    {

        private string reg0108Field;

        private string reg0400Field;

        private string reg0410Field;

        private string reg0420Field;

        private VendorSpecificType vendorSpecificField;

        /// <remarks/>
        public string Reg0108
        {
            get
            {
                return this.reg0108Field;
            }
            set
            {
                this.reg0108Field = value;
            }
        }

        /// <remarks/>
        public string Reg0400
        {
            get
            {
                return this.reg0400Field;
            }
            set
            {
                this.reg0400Field = value;
            }
        }

        /// <remarks/>
        public string Reg0410
        {
            get
            {
                return this.reg0410Field;
            }
            set
            {
                this.reg0410Field = value;
            }
        }

        /// <remarks/>
        public string Reg0420
        {
            get
            {
                return this.reg0420Field;
            }
            set
            {
                this.reg0420Field = value;
            }
        }

        /// <remarks/>
        public VendorSpecificType VendorSpecific
        {
            get
            {
                return this.vendorSpecificField;
            }
            set
            {
                this.vendorSpecificField = value;
            }
        }
    }

    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeEeprom : EepromType
    {

        private bool assignToPdiField;

        private bool assignToPdiFieldSpecified;

        /// <remarks/>
        [XmlAttribute()]
        public bool AssignToPdi
        {
            get
            {
                return this.assignToPdiField;
            }
            set
            {
                this.assignToPdiField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public bool AssignToPdiSpecified
        {
            get
            {
                return this.assignToPdiFieldSpecified;
            }
            set
            {
                this.assignToPdiFieldSpecified = value;
            }
        }
    }
}
