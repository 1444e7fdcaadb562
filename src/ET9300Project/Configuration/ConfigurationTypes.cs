using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace ET9300Utilities.ET9300Project.Configuration
{
    /// <summary>
    /// A setting of a configuration: &lt;Setting CodeDefine=".." Value=".."&gt;&lt;Flags Visible=".."/&gt;&lt;/Setting&gt;
    /// </summary>
    [XmlRoot("Setting")]
    public class SettingType
    {
        public SettingType()
        {
        }

        public SettingType(string codeDefine, string value, SettingTypeFlags flags)
        {
            CodeDefine = codeDefine;
            Value = value;
            Flags = flags;
        }

        [XmlAttribute()]
        public string CodeDefine { get; set; }

        [XmlAttribute()]
        public string Value { get; set; }

        public SettingTypeFlags Flags { get; set; }

        public static SettingType ParseNode(XmlNode node)
        {
            return (SettingType)new XmlSerializer(typeof(SettingType)).Deserialize(new XmlNodeReader(node));
        }
    }

    public class SettingTypeFlags
    {
        /// <summary>
        /// "true" or "1" shows the setting, any other text hides it
        /// </summary>
        [XmlAttribute()]
        public string Visible { get; set; }
    }

    /// <summary>
    /// A file of a configuration, found at Path\Name relative to the configuration file:
    /// &lt;File Name="x.c" Path="files\" Type="source" Version=".."&gt;&lt;Flags ApplFile="true" HwFile="true"/&gt;&lt;/File&gt;
    /// </summary>
    [XmlRoot("File")]
    public class FileType
    {
        [XmlAttribute()]
        public string Name { get; set; }

        [XmlAttribute()]
        public string Path { get; set; }

        [XmlAttribute()]
        public FileTypeType Type { get; set; }

        [XmlAttribute()]
        public string Version { get; set; }

        public FileTypeFlags Flags { get; set; }

        public static FileType ParseNode(XmlNode node)
        {
            return (FileType)new XmlSerializer(typeof(FileType)).Deserialize(new XmlNodeReader(node));
        }
    }

    public enum FileTypeType
    {
        binary,
        header,
        source
    }

    public class FileTypeFlags
    {
        [XmlAttribute()]
        public string ApplFile { get; set; }

        [XmlAttribute()]
        public string HwFile { get; set; }
    }

    /// <summary>
    /// An ESI fragment of a configuration:
    /// &lt;ESI Path="/EtherCATInfo/..."&gt;comment&lt;Value ActiveExpression=".."&gt;xml&lt;/Value&gt;&lt;/ESI&gt;
    /// </summary>
    [XmlRoot("ESI")]
    public class ESIType
    {
        [XmlAttribute()]
        public string Path { get; set; }

        [XmlText()]
        public string[] Text { get; set; }

        [XmlElement("Value")]
        public ESITypeValue[] Value { get; set; }

        public static ESIType ParseNode(XmlNode node)
        {
            return (ESIType)new XmlSerializer(typeof(ESIType)).Deserialize(new XmlNodeReader(node));
        }
    }

    public class ESITypeValue
    {
        [XmlAttribute()]
        public string ActiveExpression { get; set; }

        [XmlAnyElement()]
        public List<XmlNode> Value { get; set; }
    }

    /// <summary>
    /// Output folders of a configuration (relative to the configuration file)
    /// </summary>
    public class OutputType
    {
        [XmlAttribute()]
        public string SourceFolder { get; set; }

        [XmlAttribute()]
        public string ESIFolder { get; set; }
    }

    /// <summary>
    /// Questions and messages while a configuration is applied; the program that shows them hands it in.
    /// </summary>
    public interface IApplyCfgUi
    {
        bool ProceedYesNo(string text);

        void ShowAbortDialog(string text);
    }
}
