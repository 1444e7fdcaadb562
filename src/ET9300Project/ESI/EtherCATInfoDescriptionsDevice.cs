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
    public partial class EtherCATInfoDescriptionsDevice : DeviceType
    {


        private bool invisibleField;

        private bool invisibleFieldSpecified;

        private string physicsField;

        private string crc32Field;

        /// <remarks/>
        [XmlAttribute()]
        public bool Invisible
        {
            get
            {
                return this.invisibleField;
            }
            set
            {
                this.invisibleField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public bool InvisibleSpecified
        {
            get
            {
                return this.invisibleFieldSpecified;
            }
            set
            {
                this.invisibleFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string Physics
        {
            get
            {
                return this.physicsField;
            }
            set
            {
                this.physicsField = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string Crc32
        {
            get
            {
                return this.crc32Field;
            }
            set
            {
                this.crc32Field = value;
            }
        }
    }
}
