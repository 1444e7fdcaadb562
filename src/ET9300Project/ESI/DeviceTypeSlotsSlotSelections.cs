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
    public partial class DeviceTypeSlotsSlotSelections
    {
        private NameType nameField;

        private string[] moduleIdentField;

        public NameType Name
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
        [XmlElement("ModuleIdent")]
        public string[] ModuleIdent
        {
            get
            {
                return this.moduleIdentField;
            }
            set
            {
                this.moduleIdentField = value;
            }
        }
    }
}
