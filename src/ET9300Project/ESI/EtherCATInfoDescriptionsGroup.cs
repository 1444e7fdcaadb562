using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using ET9300Utilities.ET9300Project.ESI;

namespace ET9300Utilities.ET9300Project.ESI
{
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(AnonymousType = true)]
    public partial class EtherCATInfoDescriptionsGroup : GroupType
    {
        private int sortOrderField;

        private bool sortOrderFieldSpecified;

        private string parentGroupField;

        /// <remarks/>
        [XmlAttribute()]
        public int SortOrder
        {
            get
            {
                return this.sortOrderField;
            }
            set
            {
                this.sortOrderField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public bool SortOrderSpecified
        {
            get
            {
                return this.sortOrderFieldSpecified;
            }
            set
            {
                this.sortOrderFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttribute()]
        public string ParentGroup
        {
            get
            {
                return this.parentGroupField;
            }
            set
            {
                this.parentGroupField = value;
            }
        }
    }
}
