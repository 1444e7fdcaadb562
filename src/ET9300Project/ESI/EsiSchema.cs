/*
 * XmlSerializer-mapped classes for an EtherCATInfo document, plus a few factories that fill them
 * from an ObjectInfoCollection or from existing XML nodes. The profile, dictionary, PDO and slot
 * factories turn the application's object dictionary into ESI parts: numbers are split into
 * Profile fields, dictionary and PDO content is produced as XML elsewhere and wrapped or
 * deserialized here, and 0xF030 entries become Slot elements. Image and EEPROM members use the
 * XmlChoiceIdentifier pattern, where a value and a choice enum must be set together. Optional
 * value-type members use the XxxSpecified pattern.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ET9300Utilities.ApplicationHandler;

namespace ET9300Utilities.ET9300Project.ESI
{
    // The EtherCATInfo (ESI) elements the ESI generator writes with XmlSerializer. Element and attribute
    // names follow the ESI; parts the tool only passes on are kept as XML (XmlAnyElement).

    [Serializable()]
    [XmlRoot("EtherCATInfo")]
    public partial class EtherCATInfo
    {
        /// <summary>
        /// With no XmlElement attribute the element name is the property name, and a null value is
        /// left out when written.
        /// </summary>
        public EtherCATInfoVendor Vendor { get; set; }

        public EtherCATInfoDescriptions Descriptions { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class EtherCATInfoVendor
    {
        public string Id { get; set; }

        [XmlElement("Name")]
        public NameType[] Name { get; set; }

        /// <summary>
        /// The serializer takes the element name from ItemElementName, so both must be set
        /// together, and Item's type must fit the choice (string for the two image names, byte[]
        /// for ImageData16x14, written as hex text); a mismatch makes serialization fail. On
        /// reading, ItemElementName is set to the element found.
        /// </summary>
        [XmlElement("Image16x14", typeof(string))]
        [XmlElement("ImageData16x14", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("ImageFile16x14", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item { get; set; }

        /// <summary>
        /// Only the selector for Item and never written itself; its member names must equal the
        /// element names.
        /// </summary>
        [XmlIgnore()]
        public ImageChoice ItemElementName { get; set; }

        /// <summary>
        /// Unknown child elements read here are written back unchanged.
        /// </summary>
        [XmlAnyElement()]
        public XmlElement[] Any { get; set; }
    }

    /// <summary>
    /// A text with its language: &lt;Name LcId="1033"&gt;text&lt;/Name&gt;
    /// </summary>
    [Serializable()]
    public partial class NameType
    {
        [XmlAttribute()]
        public string LcId { get; set; }

        [XmlText()]
        public string Value { get; set; }

        /// <summary>
        /// The English (LcId 1033) text
        /// </summary>
        public static NameType[] CreateBasicName(string text)
        {
            // Returns a new one-element array each call, e.g. "Slot 2" gives <Name
            // LcId="1033">Slot 2</Name>.
            return new[] { new NameType() { LcId = "1033", Value = text } };
        }
    }

    [Serializable()]
    public partial class VendorSpecificType
    {
        [XmlAnyElement()]
        public XmlElement[] Any { get; set; }
    }

    [Serializable()]
    public partial class UnitTypeType
    {
    }

    [Serializable()]
    public partial class ModuleType
    {
        public ModuleTypeType Type { get; set; }

        [XmlElement("Name")]
        public NameType[] Name { get; set; }

        [XmlElement("RxPdo")]
        public PdoType[] RxPdo { get; set; }

        [XmlElement("TxPdo")]
        public PdoType[] TxPdo { get; set; }

        /// <summary>
        /// A module carries a single Profile, unlike DeviceType, which carries an array.
        /// </summary>
        public DeviceTypeProfile Profile { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class ModuleTypeType
    {
        [XmlAttribute()]
        public string ModuleIdent { get; set; }

        [XmlText()]
        public string Value { get; set; }
    }

    [Serializable()]
    public partial class DeviceType
    {
        public DeviceTypeType Type { get; set; }

        [XmlElement("Name")]
        public NameType[] Name { get; set; }

        public InfoType Info { get; set; }

        public string GroupType { get; set; }

        /// <summary>
        /// An array with XmlElement is written as repeated Profile elements without a wrapper
        /// element; the same holds for Fmmu, Sm, RxPdo and TxPdo below.
        /// </summary>
        [XmlElement("Profile")]
        public DeviceTypeProfile[] Profile { get; set; }

        [XmlElement("Fmmu")]
        public DeviceTypeFmmu[] Fmmu { get; set; }

        [XmlElement("Sm")]
        public DeviceTypeSM[] Sm { get; set; }

        [XmlElement("RxPdo")]
        public PdoType[] RxPdo { get; set; }

        [XmlElement("TxPdo")]
        public PdoType[] TxPdo { get; set; }

        public DeviceTypeMailbox Mailbox { get; set; }

        public DeviceTypeDC Dc { get; set; }

        public DeviceTypeSlots Slots { get; set; }

        public DeviceTypeEeprom Eeprom { get; set; }

        [XmlElement("Image16x14", typeof(string))]
        [XmlElement("ImageData16x14", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("ImageFile16x14", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item { get; set; }

        /// <summary>
        /// Selector for Item, same pairing rule as in EtherCATInfoVendor.
        /// </summary>
        [XmlIgnore()]
        public ItemChoiceType8 ItemElementName { get; set; }

        /// <summary>
        /// Further elements and attributes, e.g. added by ESI fragments
        /// </summary>
        [XmlAnyElement()]
        public XmlElement[] Any { get; set; }

        /// <summary>
        /// Collects attributes with no matching property, so they survive a read and write.
        /// </summary>
        [XmlAnyAttribute()]
        public XmlAttribute[] AnyAttr { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeType
    {
        [XmlAttribute()]
        public string ProductCode { get; set; }

        [XmlAttribute()]
        public string RevisionNo { get; set; }

        [XmlText()]
        public string Value { get; set; }
    }

    [Serializable()]
    public partial class InfoType
    {
        public InfoTypeStateMachine StateMachine { get; set; }

        public InfoTypeMailbox Mailbox { get; set; }

        public bool IdentificationReg134 { get; set; }

        /// <summary>
        /// IdentificationReg134 is written only while this is true; reading sets it true when the
        /// element is present.
        /// </summary>
        [XmlIgnore()]
        public bool IdentificationReg134Specified { get; set; }

        public VendorSpecificType VendorSpecific { get; set; }

        [XmlAnyElement()]
        public XmlElement[] Any { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class InfoTypeStateMachine
    {
        public InfoTypeStateMachineTimeout Timeout { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class InfoTypeStateMachineTimeout
    {
        /// <summary>
        /// Plain ints without a Specified partner are always written, as 0 when never set.
        /// </summary>
        public int PreopTimeout { get; set; }

        public int SafeopOpTimeout { get; set; }

        public int BackToInitTimeout { get; set; }

        public int BackToSafeopTimeout { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class InfoTypeMailbox
    {
        public InfoTypeMailboxTimeout Timeout { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class InfoTypeMailboxTimeout
    {
        public int RequestTimeout { get; set; }

        public int ResponseTimeout { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeProfile
    {
        public string ProfileNo { get; set; }

        public string AddInfo { get; set; }

        /// <summary>
        /// The element is named "Dictionary" although the property is ObjectDictionary.
        /// </summary>
        [XmlElement("Dictionary")]
        public DictionaryType ObjectDictionary { get; set; }

        [XmlElement("DiagMessages")]
        public DiagnosticsType[] Diagnostic { get; set; }

        /// <summary>
        /// Profile of the device: the low word of the device type (0x1000) is the profile number, the high
        /// word its additional information; null without a profile number.
        /// </summary>
        public static DeviceTypeProfile CreateProfileElement(ObjectInfoCollection od, uint deviceProfile)
        {
            // Example: 0x00020192 gives ProfileNo "402" (low word 0x0192) and AddInfo "2";
            // 0x00050000 has low word 0 and gives null, so no Profile is written despite its high
            // word.
            if ((deviceProfile & 0xFFFF) == 0)
                return null;
            DeviceTypeProfile profile = new DeviceTypeProfile() { ProfileNo = (deviceProfile & 0xFFFF).ToString() };
            // Without a high word AddInfo stays null and its element is omitted.
            if ((deviceProfile >> 16) != 0)
                profile.AddInfo = (deviceProfile >> 16).ToString();
            return profile;
        }
    }

    /// <summary>
    /// The object dictionary (DataTypes and Objects), kept as the XML the dictionary writes
    /// </summary>
    [Serializable()]
    public partial class DictionaryType
    {
        [XmlAnyElement()]
        public XmlElement[] Any { get; set; }

        public static DictionaryType CreateDictionary(ObjectInfoCollection od)
        {
            List<XmlElement> elements = new List<XmlElement>();
            // Only element children are kept, because Any holds XmlElement; text, comments and
            // whitespace of the returned node are dropped.
            foreach (XmlNode node in od.CreateOfflineDictionary(false, false).ChildNodes)
            {
                if (node is XmlElement element)
                    elements.Add(element);
            }
            return new DictionaryType() { Any = elements.ToArray() };
        }
    }

    [Serializable()]
    public partial class DiagnosticsType
    {
        [XmlElement("DiagMessage")]
        public DiagnosticsTypeDiagMessage[] DiagMessage { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DiagnosticsTypeDiagMessage
    {
        public string TextId { get; set; }

        [XmlElement("MessageText")]
        public NameType[] MessageText { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    [XmlRoot("Sm")]
    public partial class DeviceTypeSM
    {
        /// <summary>
        /// Attributes are strings, so values are written exactly as given and omitted when null.
        /// </summary>
        [XmlAttribute()]
        public string MinSize { get; set; }

        [XmlAttribute()]
        public string MaxSize { get; set; }

        [XmlAttribute()]
        public string DefaultSize { get; set; }

        [XmlAttribute()]
        public string StartAddress { get; set; }

        [XmlAttribute()]
        public string ControlByte { get; set; }

        [XmlAttribute()]
        public string Enable { get; set; }

        [XmlText()]
        public string Value { get; set; }

        /// <summary>
        /// Reads an "Sm" element
        /// </summary>
        public static DeviceTypeSM CreateSmElement(XmlNode node)
        {
            // The node must be an "Sm" element to match the XmlRoot, otherwise deserialization
            // fails.
            return (DeviceTypeSM)new XmlSerializer(typeof(DeviceTypeSM)).Deserialize(new XmlNodeReader(node));
        }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeFmmu
    {
        [XmlText()]
        public string Value { get; set; }
    }

    /// <summary>
    /// A PDO (RxPdo or TxPdo element); its Index, Name and Entry elements are kept as XML
    /// </summary>
    [Serializable()]
    public partial class PdoType
    {
        [XmlAttribute()]
        public string Fixed { get; set; }

        [XmlAttribute()]
        public string Mandatory { get; set; }

        /// <summary>
        /// Written only while SmSpecified is true; reading sets SmSpecified when the attribute is
        /// present.
        /// </summary>
        [XmlAttribute()]
        public int Sm { get; set; }

        [XmlIgnore()]
        public bool SmSpecified { get; set; }

        [XmlAnyElement()]
        public XmlElement[] Any { get; set; }

        /// <summary>
        /// The PDOs of the mapping objects 0x1600-0x17FF ("RxPdo") or 0x1A00-0x1BFF ("TxPdo")
        /// </summary>
        public static List<PdoType> CreatePdoElements(ObjectInfoCollection od, string elementName)
        {
            // The root override lets one PdoType class read both "RxPdo" and "TxPdo" nodes; a node
            // with another name would fail to deserialize.
            XmlSerializer serializer = new XmlSerializer(typeof(PdoType), new XmlRootAttribute(elementName));
            List<PdoType> retVal = new List<PdoType>();
            // Each node keeps its order; its Index, Name and Entry children end up in Any.
            foreach (XmlNode node in EsiGenerator.CreatePdoElements(od, elementName))
                retVal.Add((PdoType)serializer.Deserialize(new XmlNodeReader(node)));
            return retVal;
        }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeMailbox
    {
        /// <summary>
        /// A bool without a Specified partner is always written, "false" included.
        /// </summary>
        [XmlAttribute()]
        public bool DataLinkLayer { get; set; }

        /// <summary>
        /// The empty protocol classes are written as empty elements when set, which marks the
        /// protocol as present; null leaves them out.
        /// </summary>
        public DeviceTypeMailboxAoE AoE { get; set; }

        public DeviceTypeMailboxEoE EoE { get; set; }

        public DeviceTypeMailboxCoE CoE { get; set; }

        public DeviceTypeMailboxFoE FoE { get; set; }

        public DeviceTypeMailboxSoE SoE { get; set; }

        public DeviceTypeMailboxVoE VoE { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeMailboxAoE
    {
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeMailboxEoE
    {
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeMailboxFoE
    {
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeMailboxSoE
    {
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeMailboxVoE
    {
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeMailboxCoE
    {
        /// <summary>
        /// Each CoE flag is written only while its Specified partner is true, so unset flags stay
        /// absent rather than "false".
        /// </summary>
        [XmlAttribute()]
        public bool SdoInfo { get; set; }

        [XmlIgnore()]
        public bool SdoInfoSpecified { get; set; }

        [XmlAttribute()]
        public bool PdoAssign { get; set; }

        [XmlIgnore()]
        public bool PdoAssignSpecified { get; set; }

        [XmlAttribute()]
        public bool PdoConfig { get; set; }

        [XmlIgnore()]
        public bool PdoConfigSpecified { get; set; }

        [XmlAttribute()]
        public bool CompleteAccess { get; set; }

        [XmlIgnore()]
        public bool CompleteAccessSpecified { get; set; }

        [XmlAttribute()]
        public bool SegmentedSdo { get; set; }

        [XmlIgnore()]
        public bool SegmentedSdoSpecified { get; set; }

        [XmlAttribute()]
        public bool DiagHistory { get; set; }

        [XmlIgnore()]
        public bool DiagHistorySpecified { get; set; }

        [XmlAnyAttribute()]
        public XmlAttribute[] AnyAttr { get; set; }
    }

    [Serializable()]
    public partial class EepromType
    {
        /// <summary>
        /// Items and ItemsElementName are parallel arrays: entry i of ItemsElementName names the
        /// element of Items[i] and must fit its type (byte[] as hex for BootStrap and ConfigData,
        /// int for ByteSize).
        /// </summary>
        [XmlElement("BootStrap", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("ByteSize", typeof(int))]
        [XmlElement("ConfigData", typeof(byte[]), DataType = "hexBinary")]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items { get; set; }

        [XmlIgnore()]
        public ItemsChoiceType3[] ItemsElementName { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeDC
    {
        [XmlElement("OpMode")]
        public DeviceTypeDCOpMode[] OpMode { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeDCOpMode
    {
        public string Name { get; set; }

        public string Desc { get; set; }

        public string AssignActivate { get; set; }

        public DeviceTypeDCOpModeCycleTimeSync0 CycleTimeSync0 { get; set; }

        public DeviceTypeDCOpModeCycleTimeSync1 CycleTimeSync1 { get; set; }

        public DeviceTypeDCOpModeShiftTimeSync1 ShiftTimeSync1 { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeDCOpModeCycleTimeSync0
    {
        /// <summary>
        /// Factor is written only while FactorSpecified is true; Value is the element text.
        /// </summary>
        [XmlAttribute()]
        public int Factor { get; set; }

        [XmlIgnore()]
        public bool FactorSpecified { get; set; }

        [XmlText()]
        public int Value { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeDCOpModeCycleTimeSync1
    {
        [XmlAttribute()]
        public int Factor { get; set; }

        [XmlIgnore()]
        public bool FactorSpecified { get; set; }

        [XmlText()]
        public int Value { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class DeviceTypeDCOpModeShiftTimeSync1
    {
        /// <summary>
        /// Input is written only while InputSpecified is true.
        /// </summary>
        [XmlAttribute()]
        public bool Input { get; set; }

        [XmlIgnore()]
        public bool InputSpecified { get; set; }
    }

    /// <summary>
    /// A module slot: &lt;Slot MinInstances=".." MaxInstances=".."&gt;&lt;Name/&gt;&lt;ModuleIdent Default="1"&gt;#x..&lt;/ModuleIdent&gt;&lt;/Slot&gt;
    /// </summary>
    [Serializable()]
    [XmlRoot("Slot")]
    public partial class SlotType
    {
        [XmlElement("Name")]
        public NameType[] Name { get; set; }

        /// <summary>
        /// Several idents may be listed; the one with Default="1" is the slot's preset.
        /// </summary>
        [XmlElement("ModuleIdent")]
        public SlotTypeModuleIdent[] ModuleIdent { get; set; }

        [XmlAttribute()]
        public string MinInstances { get; set; }

        [XmlAttribute()]
        public string MaxInstances { get; set; }

        /// <summary>
        /// The slot holds no module by default (its module ident is 0)
        /// </summary>
        [XmlIgnore()]
        public bool ModuleId0Assigned { get; private set; }

        /// <summary>
        /// Required by XmlSerializer, which needs a parameterless constructor to read Slot
        /// elements.
        /// </summary>
        public SlotType()
        {
        }

        /// <summary>
        /// The slot of an entry of 0xF030 (configured module ident list): the entry's default module
        /// is the slot's default module.
        /// </summary>
        public SlotType(EntryInfo f030Entry)
        {
            if (f030Entry == null)
                throw new ArgumentNullException("f030Entry");
            // Only a boxed uint is used; null or a value of another boxed type (e.g. an int) falls
            // back to 0.
            uint ident = (f030Entry.DefaultValue as uint?) ?? 0;
            // Example: default 0 marks the slot as empty by default; 0x1234 does not.
            ModuleId0Assigned = ident == 0;
            // Unnamed entries are called by subindex, e.g. subindex 3 gives "Slot 3".
            Name = NameType.CreateBasicName(f030Entry.IsNameDefined ? f030Entry.Name : string.Format("Slot {0}", f030Entry.Subindex));
            MinInstances = "1";
            MaxInstances = "1";
            // X8 gives eight hex digits, e.g. 0x1234 becomes "#x00001234", and that ident is the
            // slot's default.
            ModuleIdent = new[] { new SlotTypeModuleIdent() { Default = "1", Value = string.Format("#x{0:X8}", ident) } };
        }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public partial class SlotTypeModuleIdent
    {
        [XmlAttribute()]
        public string Default { get; set; }

        [XmlText()]
        public string Value { get; set; }
    }

    /// <summary>
    /// Member names must match the XmlElement names on Item exactly, as the serializer maps them by
    /// name.
    /// </summary>
    [Serializable()]
    [XmlType(IncludeInSchema = false)]
    public enum ImageChoice
    {
        Image16x14,
        ImageData16x14,
        ImageFile16x14
    }

    [Serializable()]
    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType7
    {
        Image16x14,
        ImageData16x14,
        ImageFile16x14
    }

    [Serializable()]
    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType8
    {
        Image16x14,
        ImageData16x14,
        ImageFile16x14
    }

    [Serializable()]
    [XmlType(IncludeInSchema = false)]
    public enum ItemsChoiceType
    {
        Denominator,
        Numerator
    }

    /// <summary>
    /// Selector values for EepromType.Items; names must match its XmlElement names.
    /// </summary>
    [Serializable()]
    [XmlType(IncludeInSchema = false)]
    public enum ItemsChoiceType3
    {
        BootStrap,
        ByteSize,
        ConfigData
    }

    /// <summary>
    /// What identifies the module in a slot
    /// </summary>
    [Serializable()]
    [XmlType(AnonymousType = true)]
    public enum DeviceTypeSlotsIdentifyModuleBy
    {
        /// <summary>
        /// Written as the member name, so the XML text is "ModuleIdent" or "ModuleName".
        /// </summary>
        ModuleIdent,
        ModuleName
    }
}
