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
    public partial class DeviceTypeSlotsModulePdoGroup
    {
        private int alignmentField;

        private bool alignmentFieldSpecified;

        private string rxPdoField;

        private string txPdoField;

        private string valueField;

        /// <remarks/>
        [XmlAttribute()]
        public int Alignment
        {
            get
            {
                return this.alignmentField;
            }
            set
            {
                this.alignmentField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public bool AlignmentSpecified
        {
            get
            {
                return this.alignmentFieldSpecified;
            }
            set
            {
                this.alignmentFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string RxPdo
        {
            get
            {
                return this.rxPdoField;
            }
            set
            {
                this.rxPdoField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string TxPdo
        {
            get
            {
                return this.txPdoField;
            }
            set
            {
                this.txPdoField = value;
            }
        }

        /// <remarks/>
        [XmlText()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
