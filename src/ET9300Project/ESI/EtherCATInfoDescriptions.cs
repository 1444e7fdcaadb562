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
    public partial class EtherCATInfoDescriptions
    {
        private EtherCATInfoDescriptionsGroup[] groupsField;

        private EtherCATInfoDescriptionsScaling[] scalingsField;

        private EtherCATInfoDescriptionsDevice[] devicesField;

        private EtherCATInfoDescriptionsModule[] modulesField;

        /// <remarks/>
        [XmlArrayItem("Group", IsNullable = false)]
        public EtherCATInfoDescriptionsGroup[] Groups
        {
            get
            {
                return this.groupsField;
            }
            set
            {
                this.groupsField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItem("Scaling", IsNullable = false)]
        public EtherCATInfoDescriptionsScaling[] Scalings
        {
            get
            {
                return this.scalingsField;
            }
            set
            {
                this.scalingsField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItem("Device", IsNullable = false)]
        public EtherCATInfoDescriptionsDevice[] Devices
        {
            get
            {
                return this.devicesField;
            }
            set
            {
                this.devicesField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItem("Module", IsNullable = false)]
        public EtherCATInfoDescriptionsModule[] Modules
        {
            get
            {
                return this.modulesField;
            }
            set
            {
                this.modulesField = value;
            }
        }
    }
}
