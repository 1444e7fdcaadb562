/*
 * Builds, merges and updates EtherCAT slave information (ESI) XML for a slave project. The private
 * CreateESIXmlDoc fills an EtherCATInfo object model from the project's slave settings and object
 * dictionary. When user fragments are present, it serializes the model to a DOM, lets each
 * fragment edit it and parses it back. It then serializes the model into an XmlDocument, which
 * CreateDeviceDescription writes as indented XML. The UpdateEsiFile overloads load an existing
 * file and rebuild one device's profile, PDOs, process data SyncManagers, dictionary and slots,
 * and for an application also its modules, using the XmlNode builders CreatePdoElements,
 * CreatePdSmElements and CreateModuleElement. CombineEsiFiles merges several files into the first,
 * and the static conversion helpers read the "0x" and "#x" hex notations used throughout.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Linq;
using ET9300Utilities.ApplicationHandler;

namespace ET9300Utilities.ET9300Project.ESI
{
    /// <summary>
    /// The only instance state is the ProgressChanged event. The generation, update and merge
    /// builders and the conversion helpers are static and work only on their arguments and the
    /// project they are given, so no other field links one call to the next.
    /// </summary>
    public class EsiGenerator : AdminInstanceCheck
    {
        /// <summary>
        /// Raised through OnProcessChanged with 0 for both numeric arguments and a text. In the
        /// shown code only the private CreateDeviceDescription overload raises it, and it does so
        /// with the target file name before the document is built.
        /// </summary>
        public event ProgressUpdateHandler ProgressChanged;

        /// <summary>
        /// Deserializes ESI text into the object model and includes the nested types, so that
        /// nested element classes are known to the serializer. Any parse failure is rethrown
        /// wrapped in one exception type, with the original kept as the inner exception.
        /// </summary>
        static public EtherCATInfo LoadEsiText(string filecontent)
        {
            XmlSerializer ser = new XmlSerializer(typeof(EtherCATInfo), typeof(EtherCATInfo).GetNestedTypes());
            EtherCATInfo data = null;
            // The text is read straight from memory by the serializer. A root element that does
            // not match the EtherCATInfo type makes Deserialize throw, and the catch below turns
            // that into the wrapped exception, so callers see a single exception type for any
            // parse problem.
            using (TextReader reader = new StringReader(filecontent))
            {
                try
                {
                    data = (EtherCATInfo)ser.Deserialize(reader);
                }
                catch(Exception ex)
                {
                    throw new Exception("Failed to parse ESI string", ex);
                }
                finally
                {
                    if (reader!=null)
                    {
                        reader.Close();
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Builds the complete ESI document for the one device of the project. It starts from the
        /// slave settings and the object dictionary, then applies the user ESI fragments, and then
        /// adds the DC op modes, slots and modules. The result is reparsed into an XmlDocument and
        /// the root attributes are set.
        /// </summary>
        private XmlDocument CreateESIXmlDoc(SlaveProject project)
        {
            // The check runs before the version test and before any setting is read, because every
            // later step dereferences project and its SlaveSettings collection many times.
            if (project==null)
            {
                throw new ArgumentNullException("the slave project shall not be null");
            }

            {
                // The extra braces limit checkver to this block. Version compares component by
                // component, so a project version of "5.10" or "5.11" is rejected, while "5.12" or
                // "6.0" continues.
                Version checkver;
                // Projects whose version parses as 5.11 or lower are rejected. A version string
                // that does not parse passes this check.
                if (Version.TryParse(project.Version, out checkver) && checkver <= Version.Parse("5.11"))
                { 
                    throw new NotSupportedException(string.Format("Not supported by the current project based on SSC {0}, update the project.",project.Version));
                }
            }

            // The dictionary is fetched once and reused by the profile, PDO, SyncManager, CoE
            // flag, slot and module steps below. Several of those steps test it for null and then
            // write nothing for their part.
            ObjectInfoCollection od=project.GetObjectDictionary();
            // xdoc is loaded at most twice: once when user fragments are applied and once for the
            // final serialization. Each LoadXml replaces the whole previous content, so only the
            // last load is returned.
            XmlDocument xdoc = new XmlDocument();
            EtherCATInfo esiobject=new EtherCATInfo();
            // Only the CoE branch of the mailbox section assigns this flag, and its value ends up
            // solely in the CoE PdoAssign attribute of the device.
            bool bUsePdoAssignCommand=false;
            // Set when a slot built from object 0xF030 allows module ident 0, and cleared again
            // when an application module already has ident 0. Only when it is still set after the
            // module loop is the generated Empty module appended to the module list.
            bool bAddEmptyModule=false;
            esiobject.Vendor = new EtherCATInfoVendor();
            // ESI hex notation uses the "#x" prefix, so settings written with "0x" are converted.
            // For example "0x1234" becomes "#x1234".
            esiobject.Vendor.Id = project.SlaveSettings[SettingNames.VendorID].Value.Replace("0x", "#x"); ;
            // The vendor image setting holds hex text that StringToByteArray turns into one byte
            // per two characters, unswapped, in the given order. When the setting is absent or
            // empty, no image element is written for the vendor.
            if (project.SlaveSettings.Contains(SettingNames.VendorImage) && !string.IsNullOrEmpty(project.SlaveSettings[SettingNames.VendorImage].Value))
            {
                esiobject.Vendor.ItemElementName = ImageChoice.ImageData16x14;
                esiobject.Vendor.Item = StringToByteArray(project.SlaveSettings[SettingNames.VendorImage].Value,false);
            }
            // NameType.CreateBasicName wraps the plain setting text into the name type. Unlike the
            // image settings, the vendor name is not tested for presence or emptiness.
            esiobject.Vendor.Name=NameType.CreateBasicName(project.SlaveSettings[SettingNames.VendorName].Value);
            esiobject.Descriptions = new EtherCATInfoDescriptions();
            // Exactly one group and one device are written, so every later step that reads
            // Devices[0] or Groups[0] refers to these two entries.
            esiobject.Descriptions.Groups = new EtherCATInfoDescriptionsGroup[1];
            esiobject.Descriptions.Groups[0] = new EtherCATInfoDescriptionsGroup();
            if (project.SlaveSettings.Contains(SettingNames.GroupImage) && !string.IsNullOrEmpty(project.SlaveSettings[SettingNames.GroupImage].Value))
            {
                esiobject.Descriptions.Groups[0].ItemElementName= ImageChoice.ImageData16x14;
                esiobject.Descriptions.Groups[0].Item = StringToByteArray(project.SlaveSettings[SettingNames.GroupImage].Value,false);
            }
            // Fallback name used when the GroupName setting is missing or empty. The same string
            // also serves as the group Type and as the device GroupType, and those must match for
            // the device to belong to the group.
            string groupname= "SscDevice";
            // The group name reads FormattedValue as a string. A formatted value that is not a
            // string gives null through the as cast and therefore falls back to "SscDevice", the
            // same as an empty value.
            if (project.SlaveSettings.Contains(SettingNames.GroupName) && !string.IsNullOrEmpty(project.SlaveSettings[SettingNames.GroupName].FormattedValue as string))
            {
                groupname = project.SlaveSettings[SettingNames.GroupName].FormattedValue as string;
            }
            esiobject.Descriptions.Groups[0].Name = NameType.CreateBasicName(groupname);
            esiobject.Descriptions.Groups[0].Type = groupname;
            esiobject.Descriptions.Devices = new EtherCATInfoDescriptionsDevice[1];
            EtherCATInfoDescriptionsDevice devicedesc = new EtherCATInfoDescriptionsDevice();
            
            // Physics is a fixed string for every generated device and is not taken from any
            // setting.
            devicedesc.Physics = "YY";
            devicedesc.Type = new DeviceTypeType();
            
            // Product code and revision number get the same "0x" to "#x" replacement as the vendor
            // id. A value already written with "#x", or in decimal, passes through unchanged.
            devicedesc.Type.ProductCode = project.SlaveSettings[SettingNames.ProductCode].Value.Replace("0x", "#x");
            devicedesc.Type.RevisionNo = project.SlaveSettings[SettingNames.RevisionNumber].Value.Replace("0x", "#x");
            // The device name setting becomes both the Type element text and the Name element, so
            // changing the setting changes both places of the output.
            devicedesc.Type.Value = project.SlaveSettings[SettingNames.DeviceName].Value;
            devicedesc.Name = NameType.CreateBasicName(project.SlaveSettings[SettingNames.DeviceName].Value);

            devicedesc.Info = new InfoType();
            devicedesc.Info.StateMachine = new InfoTypeStateMachine();
            devicedesc.Info.StateMachine.Timeout = new InfoTypeStateMachineTimeout();
            // GetInt32 reads these timeouts as hex. A null value gives -1 and an empty value gives
            // 0.
            devicedesc.Info.StateMachine.Timeout.PreopTimeout = GetInt32(project.SlaveSettings[SettingNames.PreopTimeout].Value);
            devicedesc.Info.StateMachine.Timeout.SafeopOpTimeout = GetInt32(project.SlaveSettings[SettingNames.SafeopOpTimeout].Value);
            // The timeouts for the transitions back to Init and back to SafeOp are fixed numbers.
            // Only the PreOp and SafeOp-to-Op timeouts come from the settings.
            devicedesc.Info.StateMachine.Timeout.BackToInitTimeout = 5000;
            devicedesc.Info.StateMachine.Timeout.BackToSafeopTimeout =  200;
            // Each cast of FormattedValue to bool or ushort in this method unboxes the stored
            // value, so the setting must hold exactly that boxed type or the cast throws
            // InvalidCastException. The mailbox timeouts are written only for mailbox devices and
            // use fixed values.
            if ((bool)project.SlaveSettings[SettingNames.MailboxSupported].FormattedValue)
            {
                devicedesc.Info.Mailbox = new InfoTypeMailbox();
                devicedesc.Info.Mailbox.Timeout = new InfoTypeMailboxTimeout();
                devicedesc.Info.Mailbox.Timeout.RequestTimeout = 100;
                devicedesc.Info.Mailbox.Timeout.ResponseTimeout = 2000;
            }
            // XmlSerializer writes an optional value-type member only when its matching Specified
            // property is true. Every Specified flag set in this method is what makes the
            // corresponding attribute appear in the output, even when its value is false.
            if ((bool)project.SlaveSettings[SettingNames.ExplicitDeviceId].FormattedValue)
            {
                devicedesc.Info.IdentificationReg134 = true;
                devicedesc.Info.IdentificationReg134Specified = true;
            }

            // The <SSC> and <TwinCAT> blocks below are collected here and written together as the
            // VendorSpecific children of Info. If neither block is produced, no VendorSpecific
            // element is written.
            List<XmlElement> addInfo = new List<XmlElement>();
            // codec owns the SSC element that is later added to addInfo. The element stays owned
            // by this separate document and is stored as it is in VendorSpecific.Any.
            XmlDocument codec = new XmlDocument();
            StringBuilder sb = new StringBuilder();
            if (project.SlaveSettings.Contains(AdditionalSettingNames.AdditonalInfoAddCodeConfigToEsi) && 
                (bool)project.SlaveSettings[AdditionalSettingNames.AdditonalInfoAddCodeConfigToEsi].FormattedValue)
            {
                // The settings block is built as raw text and later parsed with LoadXml.
                sb.Append("<Settings>");
                // Settings are visited in collection order, and only those whose Flags.bEvaluate
                // is Tristate.True are written, so the Setting entries follow the order of the
                // project settings.
                foreach (SlaveSetting setting in project.SlaveSettings)
                {
                    if (setting.Flags.bEvaluate==Tristate.True)
                    {
                        // Settings of the Code and CodeBlock value types are never written to the
                        // Settings block.
                        if (setting.SettingType==SettingValueType.Code || setting.SettingType==SettingValueType.CodeBlock)
                        {
                            continue;
                        }
                        // Values that contain a quote or an angle bracket are skipped. Inserted as
                        // they are, they would break the attribute text or the markup and make
                        // LoadXml throw.
                        if (setting.Value.Contains("\"") || setting.Value.Contains("<") || setting.Value.Contains(">"))
                        {
                            continue;
                        }
                        // Only the ampersand is escaped. For example a value "a&b" is written as
                        // Value="a&amp;b". The setting name is inserted without escaping, so it
                        // has to be valid attribute text already.
                        sb.AppendFormat("<Setting Name=\"{0}\" Value=\"{1}\"/>", setting.Name, setting.Value.Replace("&", "&amp;"));
                    }
                }
                sb.Append("</Settings>");
                
            }
            // The trace file reference needs the setting to exist and be true, and the source
            // output directory to be non-empty. Otherwise it is skipped without any log entry.
            if (project.SlaveSettings.Contains(AdditionalSettingNames.AdditonalInfoAddTraceFileReferenceToEsi) && 
                (bool)project.SlaveSettings[AdditionalSettingNames.AdditonalInfoAddTraceFileReferenceToEsi].FormattedValue &&
                !string.IsNullOrEmpty(project.SourceCodeOutputDir))
            {
                // The trace file reference is added only when TraceInfo.xml already exists in the
                // source output directory.
                string filepath = Path.Combine(project.SourceCodeOutputDir,"TraceInfo.xml");
                if (File.Exists(filepath))
                {
                    // The full combined path is written, not a relative one, with the ampersand
                    // escaped the same way as the setting values.
                    sb. AppendFormat("<TraceFile Path=\"{0}\"/>", filepath.Replace("&", "&amp;") );
                }
            }
            // The <SSC> wrapper is added only when at least one of the two blocks above wrote
            // content. With no content, nothing is loaded.
            if (sb.Length >0)
            {
                sb.Insert(0, "<SSC>");
                sb.Append("</SSC>");
                // LoadXml parses the assembled text in one step. When the settings option is on
                // but no setting qualifies, the bare Settings tags still make sb non-empty, so an
                // SSC element holding an empty Settings element is produced.
                codec.LoadXml(sb.ToString());
                addInfo.Add(codec.DocumentElement);
            }


            // The alternative SyncManager mappings are written only when the test application and
            // mailbox support are both enabled. Without a mailbox, the TwinCAT block is left out.
            if ((bool)project.SlaveSettings[SettingNames.TestApplication].FormattedValue &&
                (bool)project.SlaveSettings[SettingNames.MailboxSupported].FormattedValue)
            {
                XmlDocument applinfo=new XmlDocument();
                // Code accumulates the mappings. Each string.Format call puts the text built so
                // far in front and the new AlternativeSmMapping after it, so the mappings appear
                // in the order of these statements.
                string Code = string.Empty;
                // Fixed SyncManager numbers 2 and 3 for the process data mappings of the test
                // application. These match the mailbox SyncManagers occupying 0 and 1.
                int outsm = 2;
                int insm = 3;

                // The mappings that use PDOs are written only when both the maximum output size
                // and the maximum input size are non-zero. The "No Pd" mapping is always written.
                bool bPdoDefined = ((ushort)project.SlaveSettings[SettingNames.MaxPdOutSize].FormattedValue > 0) &&
                                    ((ushort)project.SlaveSettings[SettingNames.MaxPdInSize].FormattedValue > 0);

                if (bPdoDefined)
                {
                    // The default mapping places RxPdo 0x1601 on the output SyncManager and TxPdo
                    // 0x1A00 on the input SyncManager. The Input Only and Output Only mappings
                    // that follow leave the other SyncManager empty.
                    Code = string.Format("{0}<AlternativeSmMapping Default=\"1\"><Name>Standard io</Name><Sm No=\"{1}\"><Pdo>#x1601</Pdo></Sm><Sm No=\"{2}\"><Pdo>#x1a00</Pdo></Sm></AlternativeSmMapping>", Code, outsm, insm);
                    Code = string.Format("{0}<AlternativeSmMapping><Name>Input Only</Name><Sm No=\"{1}\"/><Sm No=\"{2}\"><Pdo>#x1a00</Pdo></Sm></AlternativeSmMapping>", Code, outsm, insm);
                    Code = string.Format("{0}<AlternativeSmMapping><Name>Output Only</Name><Sm No=\"{1}\"><Pdo>#x1601</Pdo></Sm><Sm No=\"{2}\"/></AlternativeSmMapping>", Code, outsm, insm);
                    // The two DC variants add TxPdo 0x1AFF to the input SyncManager and name their
                    // op mode as Sync0 or Sync0Sync1. These names match the op modes written later
                    // for the test application, so the two parts must be changed together.
                    Code = string.Format("{0}<AlternativeSmMapping DcOpMode=\"Sync0\"><Name>Enhanced Sycn0 Info</Name><Sm No=\"{1}\"><Pdo>#x1601</Pdo></Sm><Sm No=\"{2}\"><Pdo>#x1a00</Pdo><Pdo>#x1aff</Pdo></Sm></AlternativeSmMapping>", Code, outsm, insm);
                    Code = string.Format("{0}<AlternativeSmMapping DcOpMode=\"Sync0Sync1\"><Name>Enhanced Sycn0/Sync1 Info</Name><Sm No=\"{1}\"><Pdo>#x1601</Pdo></Sm><Sm No=\"{2}\"><Pdo>#x1a00</Pdo><Pdo>#x1aff</Pdo></Sm></AlternativeSmMapping>", Code, outsm, insm);
                }
                // The "No Pd" mapping ties to the NoDC op mode and leaves both SyncManagers empty.
                // It is written even when both maximum sizes are 0, so the TwinCAT block is never
                // empty.
                Code = string.Format("{0}<AlternativeSmMapping DcOpMode=\"NoDC\"><Name>No Pd</Name><Sm No=\"{1}\"/><Sm No=\"{2}\"/></AlternativeSmMapping>", Code, outsm, insm);
                // Wrapping the mappings in one TwinCAT element gives LoadXml a single root, and
                // that root is the element added to addInfo.
                applinfo.LoadXml(string.Format("<TwinCAT>{0}</TwinCAT>", Code));
                addInfo.Add(applinfo.DocumentElement);
            }

            // addInfo can hold the SSC element, the TwinCAT element, both or neither. When both
            // exist, SSC comes before TwinCAT because it was added first.
            if (addInfo.Count > 0)
            {
                devicedesc.Info.VendorSpecific = new VendorSpecificType();
                devicedesc.Info.VendorSpecific.Any = addInfo.ToArray();
            }

            // GroupType must equal the group's Type text, which is why both take the same
            // groupname value.
            devicedesc.GroupType = groupname;
            
            devicedesc.Profile = new DeviceTypeProfile[1];
            // CreateProfileElement may return null. The CoE branch below creates an empty profile
            // in that case, so that the dictionary and diagnosis elements still have a parent.
            devicedesc.Profile[0] = DeviceTypeProfile.CreateProfileElement(od,(uint)project.SlaveSettings[SettingNames.DeviceProfile0x1000].FormattedValue);
            if ((bool)project.SlaveSettings[SettingNames.CoeSupported].FormattedValue &&
                (bool)project.SlaveSettings[SettingNames.MailboxSupported].FormattedValue)
            {
                if (devicedesc.Profile[0] == null)
                {
                    devicedesc.Profile[0] = new DeviceTypeProfile();
                }
                // CreateDictionary builds the dictionary element from od. The diagnostic element
                // is null unless diagnosis is supported, and then no Diagnostic element is
                // written.
                devicedesc.Profile[0].ObjectDictionary = DictionaryType.CreateDictionary(od);
                devicedesc.Profile[0].Diagnostic=CreateDiagnosticElement(project);
            }


            // Set only when one or two process data SyncManagers are copied into Sm. It decides
            // below whether the Outputs and Inputs FMMUs exist.
            bool bAddPdoSm=false;
            // With a mailbox, the array has four slots: index 0 and 1 hold the mailbox
            // SyncManagers and index 2 and 3 hold the process data SyncManagers. Without a
            // mailbox, the array is replaced by a two-slot array and the process data starts at
            // index 0.
            devicedesc.Sm = new DeviceTypeSM[4]; // Maximum of four SyncManager (two for the mailbox and two for the process data
            // smidx is the next free slot of Sm. The process data SyncManagers are written from
            // this position onward.
            int smidx=0;
            // The preferred start addresses of the output and input process data SyncManagers.
            // They are read from the settings and handed to CreatePdSmElements, which may reuse or
            // override them.
            List<int> DefaultPdSmAdressList=new List<int>();
            // The default start for process data SyncManagers when no mailbox occupies memory. In
            // CreatePdSmElements, any address below 0x1000 is raised to 0x1000.
            ushort nextFreeAddress=0x1000;

            // Order matters here. Item 0 is the preferred output address and item 1 is the
            // preferred input address, matching how CreatePdSmElements reads the list.
            DefaultPdSmAdressList.Add((ushort)project.SlaveSettings[SettingNames.OutPdSmAddress].FormattedValue);
            DefaultPdSmAdressList.Add((ushort)project.SlaveSettings[SettingNames.InPdSmAddress].FormattedValue);

            if ((bool)project.SlaveSettings[SettingNames.MailboxSupported].FormattedValue)
            {
                // The mailbox SyncManagers use fixed control bytes and are always enabled. The
                // write mailbox MBoxOut comes first and the read mailbox MBoxIn second, the same
                // order the update methods expect when they scan Sm elements.
                devicedesc.Sm[0] = new DeviceTypeSM();
                devicedesc.Sm[0].ControlByte = "#x26";
                devicedesc.Sm[0].Value = "MBoxOut";
                // Both mailbox SyncManagers share the default, minimum and maximum sizes. Sizes
                // and addresses are written as "#x" hex, for example 128 becomes "#x80".
                devicedesc.Sm[0].DefaultSize = string.Format("#x{0:X}", (ushort)project.SlaveSettings[SettingNames.DefMbxSize].FormattedValue);
                devicedesc.Sm[0].StartAddress = string.Format("#x{0:X}", (ushort)project.SlaveSettings[SettingNames.DefMbxWriteAddress].FormattedValue);
                devicedesc.Sm[0].MinSize = string.Format("#x{0:X}", (ushort)project.SlaveSettings[SettingNames.MinMbxSize].FormattedValue);
                devicedesc.Sm[0].MaxSize = string.Format("#x{0:X}", (ushort)project.SlaveSettings[SettingNames.MaxMbxSize].FormattedValue);
                devicedesc.Sm[0].Enable = "1";

                devicedesc.Sm[1] = new DeviceTypeSM();
                devicedesc.Sm[1].ControlByte = "#x22";
                devicedesc.Sm[1].Value = "MBoxIn";
                devicedesc.Sm[1].DefaultSize = string.Format("#x{0:X}", (ushort)project.SlaveSettings[SettingNames.DefMbxSize].FormattedValue);
                devicedesc.Sm[1].StartAddress = string.Format("#x{0:X}", (ushort)project.SlaveSettings[SettingNames.DefMbxReadAddress].FormattedValue);
                devicedesc.Sm[1].MinSize = string.Format("#x{0:X}", (ushort)project.SlaveSettings[SettingNames.MinMbxSize].FormattedValue);
                devicedesc.Sm[1].MaxSize = string.Format("#x{0:X}", (ushort)project.SlaveSettings[SettingNames.MaxMbxSize].FormattedValue);
                devicedesc.Sm[1].Enable = "1";
                // The process data may start only after the read mailbox at its maximum size. For
                // example, 0x1080 + 0x80 gives 0x1100. Convert.ToUInt16 throws OverflowException
                // when the sum exceeds 0xFFFF.
                nextFreeAddress = Convert.ToUInt16((ushort)project.SlaveSettings[SettingNames.DefMbxReadAddress].FormattedValue + (ushort)project.SlaveSettings[SettingNames.MaxMbxSize].FormattedValue);
                // smidx 2 makes the process data SyncManagers follow the two mailbox SyncManagers
                // directly in the array.
                smidx=2;
            }
            else
            {
                // In this array the process data SyncManagers take slots 0 and 1. Slots that no
                // SyncManager fills stay null.
                devicedesc.Sm = new DeviceTypeSM[2];
            }

            {
                List<XmlNode> pdsmlist = null;
                // The application takes precedence over the plain object dictionary as the source
                // for the process data sizes.
                if (project.Application != null)
                {
                    // Both calls pass the same start address and the same preferred addresses. The
                    // returned elements carry Outputs or Inputs as their text and are converted
                    // one by one below.
                    pdsmlist = CreatePdSmElements(project.Application, nextFreeAddress,DefaultPdSmAdressList);
                }
                else if (od != null)
                {
                    pdsmlist = CreatePdSmElements(od, nextFreeAddress,DefaultPdSmAdressList);
                }
                if (pdsmlist == null || pdsmlist.Count == 0)
                {
                    // Missing process data SyncManagers only produce a log entry. Generation
                    // continues, bAddPdoSm stays false, and the Sm slots after the mailbox stay
                    // null.
                    Logger.Instance.AppendToLogger("No Process data SyncManager defined.");
                }
                else if (pdsmlist.Count > 2)
                {
                    // With more than two elements nothing is copied and bAddPdoSm stays false.
                    // CreatePdSmElements as shown returns at most two elements, output first.
                    Logger.Instance.AppendToLogger(LogLevel.WARNING, "Only two process SyncManager shall be defined for the process data (the default process data SyncManager will be added).");
                }
                else
                {
                    // The SyncManager elements are placed right after the mailbox SyncManagers,
                    // because smidx is 2 with a mailbox and 0 without one.
                    for (int idx = 0; idx < pdsmlist.Count; idx++)
                    {
                        // CreateSmElement converts each XmlNode into the serializable SyncManager
                        // type. The output element is copied before the input element because
                        // CreatePdSmElements returns them in that order.
                        devicedesc.Sm[smidx] = DeviceTypeSM.CreateSmElement(pdsmlist[idx]);
                        smidx++;
                    }
                    bAddPdoSm = true;
                }
            }

            {
                // There are three FMMUs when both a mailbox and process data exist: Outputs,
                // Inputs and MBoxState. Without a mailbox there is one fewer, and without process
                // data SyncManagers there are two fewer. When the count is 0 or less, no FMMU is
                // written.
                int fmmuNum = 3;

                if (!(bool)project.SlaveSettings[SettingNames.MailboxSupported].FormattedValue)
                {
                    fmmuNum -= 1;
                }
                if (!bAddPdoSm)
                {
                    fmmuNum -= 2;
                }
                if (fmmuNum > 0)
                {
                    // Worked cases: a mailbox with process data gives three FMMUs, Outputs, Inputs
                    // and MBoxState. Process data without a mailbox gives two, Outputs and Inputs.
                    // A mailbox without process data gives one, MBoxState, at index 0.
                    devicedesc.Fmmu = new DeviceTypeFmmu[fmmuNum];
                    if (bAddPdoSm)
                    {
                        devicedesc.Fmmu[0] = new DeviceTypeFmmu();
                        devicedesc.Fmmu[0].Value = "Outputs";
                        devicedesc.Fmmu[1] = new DeviceTypeFmmu();
                        devicedesc.Fmmu[1].Value = "Inputs";
                    }

                    if ((bool)project.SlaveSettings[SettingNames.MailboxSupported].FormattedValue)
                    {
                        // MBoxState is always the last FMMU. This keeps Outputs and Inputs at
                        // index 0 and 1 when they are present.
                        devicedesc.Fmmu[devicedesc.Fmmu.Length - 1] = new DeviceTypeFmmu();
                        devicedesc.Fmmu[devicedesc.Fmmu.Length - 1].Value = "MBoxState";
                    }
                }
            }

            #region process data project specific

            if (od != null)
            {
                // PdoType.CreatePdoElements builds the serializable RxPdo objects from od. It is a
                // different builder from the XmlNode-based CreatePdoElements of this class, which
                // the update methods use.
                List<PdoType> RxPdoList = PdoType.CreatePdoElements(od, "RxPdo");
                if ((bool)project.SlaveSettings[SettingNames.CoeSupported].FormattedValue)
                {
                    // With CoE every RxPdo is written, including those without a SyncManager
                    // assignment.
                    devicedesc.RxPdo = RxPdoList.ToArray();
                }
                else
                {
                    // Without CoE, a master cannot read the assignment at run time, so only PDOs
                    // with a fixed SyncManager assignment are written.
                    devicedesc.RxPdo = RxPdoList.Where(x => x.SmSpecified).ToArray();
                }
            }
            if (od != null)
            {
                // TxPdos follow the same rule as RxPdos: all of them with CoE, and only those with
                // SmSpecified without it.
                List<PdoType> TxPdoList = PdoType.CreatePdoElements(od, "TxPdo");
                if ((bool)project.SlaveSettings[SettingNames.CoeSupported].FormattedValue)
                {
                    devicedesc.TxPdo = TxPdoList.ToArray();
                }
                else
                {
                    devicedesc.TxPdo = TxPdoList.Where(x => x.SmSpecified).ToArray();
                }
            }
            #endregion

            if ((bool)project.SlaveSettings[SettingNames.MailboxSupported].FormattedValue)
            {
                // DataLinkLayer is always true for a mailbox device. Each protocol element below
                // is created empty and only marks that protocol as supported.
                devicedesc.Mailbox = new DeviceTypeMailbox();
                devicedesc.Mailbox.DataLinkLayer = true;
                if ((bool)project.SlaveSettings[SettingNames.AoeSupported].FormattedValue)
                {
                    devicedesc.Mailbox.AoE = new DeviceTypeMailboxAoE();
                }
                if ((bool)project.SlaveSettings[SettingNames.EoeSupported].FormattedValue)
                {
                    devicedesc.Mailbox.EoE = new DeviceTypeMailboxEoE();
                }
                if ((bool)project.SlaveSettings[SettingNames.CoeSupported].FormattedValue)
                {
                    devicedesc.Mailbox.CoE = new DeviceTypeMailboxCoE();
                    // With CoE, SdoInfo is always declared, while complete access and segmented
                    // SDO follow their settings. Each value is paired with its Specified flag so
                    // that the serializer writes it even when it is false.
                    devicedesc.Mailbox.CoE.SdoInfo = true;
                    devicedesc.Mailbox.CoE.SdoInfoSpecified = true;
                    devicedesc.Mailbox.CoE.CompleteAccess = (bool)project.SlaveSettings[SettingNames.CoeCompleteAccessSupported].FormattedValue;
                    devicedesc.Mailbox.CoE.CompleteAccessSpecified = true;
                    devicedesc.Mailbox.CoE.SegmentedSdo = (bool)project.SlaveSettings[SettingNames.CoeSegmentedSupported].FormattedValue;
                    devicedesc.Mailbox.CoE.SegmentedSdoSpecified = true;
                    if ((bool)project.SlaveSettings[SettingNames.DiagnosisSupported].FormattedValue)
                    {
                        devicedesc.Mailbox.CoE.DiagHistory = true;
                        devicedesc.Mailbox.CoE.DiagHistorySpecified = true;
                    }
                    // PdoAssign and PdoConfig take their value from the application when one
                    // exists, otherwise from the object dictionary. If neither exists, the value
                    // is false.
                    bUsePdoAssignCommand = false;
                    if (project.Application != null)
                    {
                        bUsePdoAssignCommand = project.Application.PdoAssignRequired;
                    }
                    else if (od != null)
                    {
                        bUsePdoAssignCommand = od.PdoAssignRequired;
                    }
                    devicedesc.Mailbox.CoE.PdoAssign = bUsePdoAssignCommand;
                    devicedesc.Mailbox.CoE.PdoAssignSpecified = true;
                    // PdoConfig starts as false and is then overwritten by the application value
                    // or the dictionary value, with the same precedence as PdoAssign.
                    devicedesc.Mailbox.CoE.PdoConfig = false;
                    if (project.Application != null)
                    {
                        devicedesc.Mailbox.CoE.PdoConfig = project.Application.PdoConfigRequired;
                    }
                    else if (od != null)
                    {
                        devicedesc.Mailbox.CoE.PdoConfig = od.PdoConfigRequired;
                    }
                    devicedesc.Mailbox.CoE.PdoConfigSpecified = true;
                }
                if ((bool)project.SlaveSettings[SettingNames.FoeSupported].FormattedValue)
                {
                    devicedesc.Mailbox.FoE = new DeviceTypeMailboxFoE();
                }
                if ((bool)project.SlaveSettings[SettingNames.SoeSupported].FormattedValue)
                {
                    devicedesc.Mailbox.SoE = new DeviceTypeMailboxSoE();
                }
                if ((bool)project.SlaveSettings[SettingNames.VoeSupported].FormattedValue)
                {
                    devicedesc.Mailbox.VoE = new DeviceTypeMailboxVoE();
                }
            }
            // An Eeprom element is written for every device, with or without a mailbox.
            devicedesc.Eeprom = new DeviceTypeEeprom();
            // The EEPROM item count depends on the boot state setting. There are three items with
            // boot state support (ByteSize, ConfigData, BootStrap) and two without it.
            if ((bool)project.SlaveSettings[SettingNames.BootStateSupported].FormattedValue)
            {
                devicedesc.Eeprom.ItemsElementName = new ItemsChoiceType3[3];
                
            }
            else
            {
                devicedesc.Eeprom.ItemsElementName = new ItemsChoiceType3[2];
            }
            // The serializer pairs Items[i] with ItemsElementName[i] to choose the element name.
            // Both arrays must have the same length, and each position must be filled in both.
            devicedesc.Eeprom.Items = new object[devicedesc.Eeprom.ItemsElementName.Length];
            devicedesc.Eeprom.ItemsElementName[0] = ItemsChoiceType3.ByteSize;
            // Convert.ToInt32 accepts any convertible boxed number, so the EEPROM size setting may
            // be stored as any integer type. ConfigData is stored as the setting's formatted value
            // without conversion.
            devicedesc.Eeprom.Items[0] = Convert.ToInt32(project.SlaveSettings[SettingNames.EepromSize].FormattedValue); 
            devicedesc.Eeprom.ItemsElementName[1] = ItemsChoiceType3.ConfigData;
            devicedesc.Eeprom.Items[1] = project.SlaveSettings[SettingNames.EscConfigData].FormattedValue; 
            if (devicedesc.Eeprom.ItemsElementName.Length>2)
            {
                devicedesc.Eeprom.ItemsElementName[2] = ItemsChoiceType3.BootStrap;
                List<byte> bBootStrapConfig = new List<byte>();
                // The BootStrap data is 8 bytes: write mailbox address, mailbox size, read mailbox
                // address, mailbox size. Each value is 16 bits in BitConverter byte order, which
                // is little-endian on the usual platforms. For example, address 0x1000 gives the
                // bytes 00 10.
                bBootStrapConfig.AddRange(BitConverter.GetBytes((ushort)project.SlaveSettings[SettingNames.DefMbxWriteAddress].FormattedValue));
                bBootStrapConfig.AddRange(BitConverter.GetBytes((ushort)project.SlaveSettings[SettingNames.DefMbxSize].FormattedValue));
                bBootStrapConfig.AddRange(BitConverter.GetBytes((ushort)project.SlaveSettings[SettingNames.DefMbxReadAddress].FormattedValue));
                bBootStrapConfig.AddRange(BitConverter.GetBytes((ushort)project.SlaveSettings[SettingNames.DefMbxSize].FormattedValue)); 
                // Worked example: a write mailbox at 0x1000, size 0x80 and a read mailbox at
                // 0x1080 give the bytes 00 10 80 00 80 10 80 00.
                devicedesc.Eeprom.Items[2] = bBootStrapConfig.ToArray();
            }

            if (project.SlaveSettings.Contains(SettingNames.DeviceImage) && !string.IsNullOrEmpty(project.SlaveSettings[SettingNames.DeviceImage].Value))
            {
                devicedesc.ItemElementName = ItemChoiceType8.ImageData16x14;
                // The device image uses the same unswapped hex-to-byte conversion as the vendor
                // and group images.
                devicedesc.Item = StringToByteArray(project.SlaveSettings[SettingNames.DeviceImage].Value,false);
            }

            if ((bool)project.SlaveSettings[SettingNames.DcSupported].FormattedValue)
            {
                // Dc is only an empty marker at this point. The op modes are filled after the
                // fragment step, either for the test application or as the default pair.
                devicedesc.Dc = new DeviceTypeDC();
            }

            // From here on the device lives inside esiobject. After a fragment round trip,
            // devicedesc no longer refers to the device in the new model, which is why the later
            // steps go through esiobject.Descriptions.Devices[0].
            esiobject.Descriptions.Devices[0] = devicedesc;

            // Fragments are applied at the XML level. The object model is serialized, each user
            // fragment edits the DOM, and the result is parsed back. This lets the later steps
            // keep working on the object model with the fragment changes included.
            if (project.EsiFragments!=null && project.EsiFragments.Count > 0)
            {
                // check whether user has selected a fragment
                if (project.EsiFragments.FirstOrDefault(x => x.bUserFragment) != null)
                {// user has selected, update the device with the fragment

                    // The serializer is given the nested types, the same as in LoadEsiText, so the
                    // text it writes can be read back by LoadEsiText.
                    XmlSerializer xEtherCATInfoSer = new XmlSerializer(esiobject.GetType(), esiobject.GetType().GetNestedTypes());
                    using (MemoryStream s = new MemoryStream())
                    {
                        xEtherCATInfoSer.Serialize(s, esiobject);
                        // Serialize leaves the stream positioned at its end. Resetting Position
                        // lets the reader see the whole document.
                        s.Position = 0;
                        using (StreamReader reader = new StreamReader(s))
                        {
                            string content = reader.ReadToEnd();
                            xdoc.LoadXml(content);

                        }
                    }

                    foreach (EsiFragment fragment in project.EsiFragments.Where(x=>x.bUserFragment))
                    {
                        // Fragments run in collection order on the same DOM, so a later fragment
                        // sees the edits of an earlier one. Fragments whose bUserFragment is false
                        // are skipped.
                        fragment.AddDeviceFragment(xdoc.DocumentElement,project);
                    }

                    // The edited DOM is parsed into a new object model. A fragment that leaves
                    // text the serializer cannot read makes LoadEsiText throw its wrapped
                    // exception, which ends generation before any file is written.
                    esiobject = LoadEsiText(xdoc.OuterXml);

                }
            }

            // The test application gets its own set of op modes. There are three of them, plus a
            // fourth sub-cycle mode when the AL event setting is enabled. The array size must
            // match the number of entries filled below.
            if ((bool)project.SlaveSettings[SettingNames.TestApplication].FormattedValue && (bool)project.SlaveSettings[SettingNames.DcSupported].FormattedValue)
            {
                // The test application needs a Dc element to hold its op modes, so one is created
                // when it is missing after the fragment step.
                if (esiobject.Descriptions.Devices[0].Dc==null)
                {
                    esiobject.Descriptions.Devices[0].Dc = new DeviceTypeDC();
                }

                if ((bool) project.SlaveSettings[SettingNames.AlEventEnabled].FormattedValue)
                {
                    // The array length fixes how many op modes are written: 4 with AL events
                    // enabled, 3 otherwise. Every slot is filled below, so no null entry remains.
                    esiobject.Descriptions.Devices[0].Dc.OpMode=new DeviceTypeDCOpMode[4];
                }
                else
                {
                    esiobject.Descriptions.Devices[0].Dc.OpMode = new DeviceTypeDCOpMode[3];
                }

                // first DC mode is NoDC
                esiobject.Descriptions.Devices[0].Dc.OpMode[0] = new DeviceTypeDCOpMode();
                esiobject.Descriptions.Devices[0].Dc.OpMode[0].Name = "NoDC";
                esiobject.Descriptions.Devices[0].Dc.OpMode[0].Desc = "NoDC";
                esiobject.Descriptions.Devices[0].Dc.OpMode[0].AssignActivate = "#x0";

                // second DC mode is DCSync0
                esiobject.Descriptions.Devices[0].Dc.OpMode[1] = new DeviceTypeDCOpMode();
                esiobject.Descriptions.Devices[0].Dc.OpMode[1].Name = "Sync0";
                esiobject.Descriptions.Devices[0].Dc.OpMode[1].Desc = "Sync0";
                // In the Sync0 mode both cycle times have Factor 1 and Value 0. The
                // FactorSpecified flags make the serializer write the Factor attribute.
                esiobject.Descriptions.Devices[0].Dc.OpMode[1].AssignActivate = "#x0300";
                esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync0 = new DeviceTypeDCOpModeCycleTimeSync0();
                esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync0.Factor = 1;
                esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync0.FactorSpecified = true;
                esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync0.Value = 0;
                esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync1 = new DeviceTypeDCOpModeCycleTimeSync1();
                esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync1.Factor = 1;
                esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync1.FactorSpecified = true;
                esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync1.Value = 0;

                // third DC mode is DCSync0Sync1
                esiobject.Descriptions.Devices[0].Dc.OpMode[2] = new DeviceTypeDCOpMode();
                esiobject.Descriptions.Devices[0].Dc.OpMode[2].Name = "Sync0Sync1";
                esiobject.Descriptions.Devices[0].Dc.OpMode[2].Desc = "Sync0Sync1";
                esiobject.Descriptions.Devices[0].Dc.OpMode[2].AssignActivate = "#x0700";
                esiobject.Descriptions.Devices[0].Dc.OpMode[2].CycleTimeSync0 = new DeviceTypeDCOpModeCycleTimeSync0();
                esiobject.Descriptions.Devices[0].Dc.OpMode[2].CycleTimeSync0.Factor = 1;
                esiobject.Descriptions.Devices[0].Dc.OpMode[2].CycleTimeSync0.FactorSpecified = true;
                esiobject.Descriptions.Devices[0].Dc.OpMode[2].CycleTimeSync0.Value = 0;
                esiobject.Descriptions.Devices[0].Dc.OpMode[2].CycleTimeSync1 = new DeviceTypeDCOpModeCycleTimeSync1();
                esiobject.Descriptions.Devices[0].Dc.OpMode[2].CycleTimeSync1.Factor = 1;
                esiobject.Descriptions.Devices[0].Dc.OpMode[2].CycleTimeSync1.FactorSpecified = true;
                esiobject.Descriptions.Devices[0].Dc.OpMode[2].CycleTimeSync1.Value = 0;
                // Only the Sync0Sync1 mode carries a Sync1 shift time element, with its Input
                // attribute set to true.
                esiobject.Descriptions.Devices[0].Dc.OpMode[2].ShiftTimeSync1=new DeviceTypeDCOpModeShiftTimeSync1();
                esiobject.Descriptions.Devices[0].Dc.OpMode[2].ShiftTimeSync1.Input=true;
                esiobject.Descriptions.Devices[0].Dc.OpMode[2].ShiftTimeSync1.InputSpecified = true;


                if ((bool)project.SlaveSettings[SettingNames.AlEventEnabled].FormattedValue)
                {
                    // fourth DC mode is DCSync0Sync1 in SubCycle Mode
                    esiobject.Descriptions.Devices[0].Dc.OpMode[3] = new DeviceTypeDCOpMode();
                    esiobject.Descriptions.Devices[0].Dc.OpMode[3].Name = "SubCycleSync0Sync1";
                    esiobject.Descriptions.Devices[0].Dc.OpMode[3].Desc = "SubCycleSync0Sync1 (bit7 only to distinguish Sync modes)";
                    esiobject.Descriptions.Devices[0].Dc.OpMode[3].AssignActivate = "#x8700";
                    esiobject.Descriptions.Devices[0].Dc.OpMode[3].CycleTimeSync0 = new DeviceTypeDCOpModeCycleTimeSync0();
                    // The sub-cycle mode uses Factor -2 for Sync0 and 2 for Sync1 instead of the 1
                    // used by the other modes. Its cycle time values are 0 like the others.
                    esiobject.Descriptions.Devices[0].Dc.OpMode[3].CycleTimeSync0.Factor = -2;
                    esiobject.Descriptions.Devices[0].Dc.OpMode[3].CycleTimeSync0.FactorSpecified = true;
                    esiobject.Descriptions.Devices[0].Dc.OpMode[3].CycleTimeSync0.Value = 0;
                    esiobject.Descriptions.Devices[0].Dc.OpMode[3].CycleTimeSync1 = new DeviceTypeDCOpModeCycleTimeSync1();
                    esiobject.Descriptions.Devices[0].Dc.OpMode[3].CycleTimeSync1.Factor = 2;
                    esiobject.Descriptions.Devices[0].Dc.OpMode[3].CycleTimeSync1.FactorSpecified = true;
                    esiobject.Descriptions.Devices[0].Dc.OpMode[3].CycleTimeSync1.Value = 0;

                }

            }
            
            // Default op modes are added only when DC is supported and neither a fragment nor the
            // test application branch has already produced op modes.
            if ((bool)project.SlaveSettings[SettingNames.DcSupported].FormattedValue)
            {
                // Worked cases: DC supported with no test application and no op modes from a
                // fragment gives the two default modes Synchron and DC. With the test application
                // and DC, the array already has three or four entries, so this block writes
                // nothing.
                if (esiobject.Descriptions.Devices[0].Dc ==null ||
                    esiobject.Descriptions.Devices[0].Dc.OpMode==null || 
                    esiobject.Descriptions.Devices[0].Dc.OpMode.Length ==0 
                    )
                {
                    if (esiobject.Descriptions.Devices[0].Dc == null)
                    {
                        esiobject.Descriptions.Devices[0].Dc = new DeviceTypeDC();
                    }
                    esiobject.Descriptions.Devices[0].Dc.OpMode = new DeviceTypeDCOpMode[2];
                    // first DC mode is SM-Synchron
                    esiobject.Descriptions.Devices[0].Dc.OpMode[0] = new DeviceTypeDCOpMode();
                    esiobject.Descriptions.Devices[0].Dc.OpMode[0].Name = "Synchron";
                    esiobject.Descriptions.Devices[0].Dc.OpMode[0].Desc = "SM-Synchron";
                    esiobject.Descriptions.Devices[0].Dc.OpMode[0].AssignActivate = "#x0";

                    // second DC mode is DC-Synchron
                    esiobject.Descriptions.Devices[0].Dc.OpMode[1] = new DeviceTypeDCOpMode();
                    esiobject.Descriptions.Devices[0].Dc.OpMode[1].Name = "DC";
                    esiobject.Descriptions.Devices[0].Dc.OpMode[1].Desc = "DC-Synchron";
                    // "#x300" here and "#x0300" in the test application's Sync0 mode are the same
                    // number, written without and with the leading zero.
                    esiobject.Descriptions.Devices[0].Dc.OpMode[1].AssignActivate = "#x300";
                    esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync0 = new DeviceTypeDCOpModeCycleTimeSync0();
                    esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync0.Factor = 1;
                    esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync0.FactorSpecified = true;
                    esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync0.Value = 0;
                    esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync1 = new DeviceTypeDCOpModeCycleTimeSync1();
                    esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync1.Factor = 1;
                    esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync1.FactorSpecified = true;
                    esiobject.Descriptions.Devices[0].Dc.OpMode[1].CycleTimeSync1.Value = 0;

                }
            }

            // The CiA402 sample has fixed slots and modules. Otherwise, slots are built from
            // object 0xF030 when the dictionary contains it.
            if ((bool?)project.SlaveSettings[SettingNames.Cia402SampleApplication]?.FormattedValue == true)
            {// CiA402 sample application
                // CreateSlotElement parses the literal Slots XML: SlotIndexIncrement #x800,
                // SlotPdoIncrement 16 and two axis slots with the same three module idents. The
                // first slot is required with exactly one instance and the third ident as default.
                // The second slot is optional and has no default ident.
                esiobject.Descriptions.Devices[0].Slots = DeviceTypeSlots.CreateSlotElement(
                    "<Slots SlotIndexIncrement=\"#x800\" SlotPdoIncrement=\"16\">" +
                    "<Slot MinInstances=\"1\" MaxInstances=\"1\">" +
                    "<Name>Axis 0</Name><ModuleIdent Default=\"0\">#x119800</ModuleIdent><ModuleIdent Default=\"0\">#x219800</ModuleIdent><ModuleIdent Default=\"1\">#x319800</ModuleIdent></Slot>" +
                    "<Slot MinInstances=\"0\" MaxInstances=\"1\"><Name>Axis 1</Name><ModuleIdent Default=\"0\">#x119800</ModuleIdent><ModuleIdent Default=\"0\">#x219800</ModuleIdent><ModuleIdent Default=\"0\">#x319800</ModuleIdent></Slot>" +
                    "</Slots>"
                    );

                // The CiA402 modules are assigned here and again in the module step below with the
                // same call, so the later assignment is the one that is serialized.
                esiobject.Descriptions.Modules = EtherCATInfoDescriptionsModule.CreateModulesForCia402Sample();
            }
            else
                if (od.Contains(0xF030))
                {
                    // This branch runs for every project without the CiA402 sample and needs od to
                    // be non-null. When the dictionary has no 0xF030 object, Slots is left unset.
                    ObjectInfo OiF030=od[(ushort)0xF030];
                    esiobject.Descriptions.Devices[0].Slots = new DeviceTypeSlots();
                    // If subindex 0 of 0xF030 is writable in PreOp, DownloadModuleIdentList is
                    // declared true. Otherwise the attribute is not written at all.
                    if (OiF030.Si0Flags.HasFlag(EntryFlags.WritePreop))
                    {
                        esiobject.Descriptions.Devices[0].Slots.DownloadModuleIdentList = true;
                        esiobject.Descriptions.Devices[0].Slots.DownloadModuleIdentListSpecified = true;
                    }

                    // The defaults are 0x10 for the slot index increment and 1 for the PDO
                    // increment. A configured increment above 0 replaces them, for example an
                    // object index increment of 0x800 gives SlotIndexIncrement "#x800".
                    ushort SlotIndexIncrement = 0x10;
                    ushort SlotPdoIncrement = 1;
                    if (od.PdoMappingObjectIndexIncrement>0)
                    {
                        SlotPdoIncrement = od.PdoMappingObjectIndexIncrement;
                    }
                    if (od.ObjectIndexIncrement>0)
                    {
                        SlotIndexIncrement = od.ObjectIndexIncrement;
                    }
                    // When no object index increment is configured, the slot index increment is
                    // taken from 0xF000.1. Its value is padded to two bytes and read with the
                    // bytes reversed. For example, "10" becomes "1000", which is read as 0x0010.
                    // An odd-length value such as "A" becomes "0A00", which is read as 0x000A.
                    // Values longer than four characters are ignored.
                    if (od.ObjectIndexIncrement==0 && 
                        od.Contains(0xF000) && od[(ushort)0xF000].Entries.Contains(1))
                    {
                        // DefaultData has to be hex text. ushort.Parse with AllowHexSpecifier
                        // throws FormatException for anything else, which ends generation.
                        string strval = od[(ushort)0xF000].Entries[(ushort)1].DefaultData;
                        if (strval.Length % 2 > 0)
                        {
                            strval=string.Format("0{0}", strval);
                        }
                        strval = strval.PadRight(4, '0');
                        if (strval.Length <= 4)
                        {
                            SlotIndexIncrement = BitConverter.ToUInt16(BitConverter.GetBytes(ushort.Parse(strval, System.Globalization.NumberStyles.AllowHexSpecifier)).Reverse().ToArray(), 0);
                        }
                    }
                    // SlotIndexIncrement can be 0 only when the 0xF000.1 value parses to 0, and
                    // then the attribute is left out.
                    if (SlotIndexIncrement >0)
                    {
                        esiobject.Descriptions.Devices[0].Slots.SlotIndexIncrement = string.Format("#x{0:X}", SlotIndexIncrement);
                    }
                    if (SlotPdoIncrement>0)
                    {
                        esiobject.Descriptions.Devices[0].Slots.SlotPdoIncrement = string.Format("#x{0:X}", SlotPdoIncrement);
                    }
                    // One slot is created for each entry of 0xF030 after subindex 0. A slot that
                    // allows module ident 0 requires an "Empty" module to be added.
                    esiobject.Descriptions.Devices[0].Slots.Slot = new SlotType[OiF030.Entries.NumEntries];
                    for (ushort i=0; i<esiobject.Descriptions.Devices[0].Slots.Slot.Length;i++)
                    {
                        // Slot i is built from 0xF030 subindex i+1, so subindex 0 never becomes a
                        // slot.
                        esiobject.Descriptions.Devices[0].Slots.Slot[i] = new SlotType(OiF030.Entries[(ushort)(i + 1)]);
                        if (esiobject.Descriptions.Devices[0].Slots.Slot[i].ModuleId0Assigned)
                        {
                            bAddEmptyModule=true;
                        }
                    }
                }

            // create the modules:
            if ((bool?)project.SlaveSettings[SettingNames.Cia402SampleApplication]?.FormattedValue == true)
            {// CiA402 sample application
                esiobject.Descriptions.Modules = EtherCATInfoDescriptionsModule.CreateModulesForCia402Sample();
            }
            else if (project.Application != null &&
                    project.Application.ModuleDictionaries != null && project.Application.ModuleDictionaries.Count > 0)
            {
                // Modules are built in the order of the application's module dictionaries, and the
                // Empty module, when it is needed, comes last.
                List<EtherCATInfoDescriptionsModule> moduleList = new List<EtherCATInfoDescriptionsModule>();
             
                for (int modnum = 0; modnum < project.Application.ModuleDictionaries.Count; modnum++)
                {
                    // If the application already defines a module with ident 0, the generated
                    // empty module is dropped to avoid a duplicate ident.
                    if (project.Application.ModuleDictionaries[modnum].ModuleIdent == 0)
                    {
                        bAddEmptyModule = false; 
                    }
                    // PDOs without their own SyncManager are assigned to SM 2 and SM 3 when 0x1C12
                    // and 0x1C13 exist. Otherwise they are assigned to SM 0 and SM 1.
                    moduleList.Add(EtherCATInfoDescriptionsModule.CreateModuleElement(project.Application.ModuleDictionaries[modnum],
                        od.Contains(0x1C12) ? 2 : 0,
                        od.Contains(0x1C13) ? 3 : 1));
                }
                if (bAddEmptyModule)
                {
                    // Both module builders called in this branch belong to
                    // EtherCATInfoDescriptionsModule. They are not the XmlNode builders of similar
                    // names in this class.
                    moduleList.Add(EtherCATInfoDescriptionsModule.CreateEmptyModuleElement(project.Application));
                }
                esiobject.Descriptions.Modules = moduleList.ToArray();
            }
            // The final serialization replaces whatever the fragment step loaded into xdoc, so the
            // returned document reflects every change made after the fragments.
            XmlSerializer xser = new XmlSerializer(esiobject.GetType(), esiobject.GetType().GetNestedTypes());
            using (MemoryStream s = new MemoryStream())
            {
                xser.Serialize(s, esiobject);
                s.Position = 0;
                using(StreamReader reader=new StreamReader(s))
                {
                    string content = reader.ReadToEnd();
                    xdoc.LoadXml(content);

                }
            }
            // Serialization does not write the schema location or the format version, so both are
            // set on the root element afterwards.
            xdoc.DocumentElement.SetAttribute("noNamespaceSchemaLocation","http://www.w3.org/2001/XMLSchema-instance","EtherCATInfo.xsd");
            // The format version is a fixed value and not taken from the project.
            xdoc.DocumentElement.SetAttribute("Version", "1.6");
            return xdoc;
        }


        /// <summary>
        /// Derives the output path from the project file and forwards to the public overload. The
        /// path is joined with a backslash, so a project file "proj\Dev.esp" gives "proj\Dev.xml".
        /// </summary>
        private void CreateDeviceDescription(SlaveProject project)
        {

            if (project==null)
            {
                throw new ArgumentNullException("Project interface is null");
            }
            // The ESI file is written next to the project file and uses the project file name with
            // an .xml extension.
            string esifilename = Path.GetFileNameWithoutExtension(project.ProjectFile) + ".xml";
            esifilename = Path.GetDirectoryName(project.ProjectFile) + "\\" + esifilename;
            // The progress text is raised before generation, so subscribers see it even when
            // generation then throws.
            OnProcessChanged("Create ESI file :\"" + esifilename+"\"");

            CreateDeviceDescription(project, esifilename);


        }

        /// <summary>
        /// The document is built completely before the file is opened. An exception during
        /// generation therefore leaves an existing file untouched, and only a successful build
        /// makes XmlWriter.Create overwrite the target.
        /// </summary>
        public void CreateDeviceDescription(SlaveProject project, string  esifile)
        {

            if (project == null)
            {
                throw new ArgumentNullException("Project interface is null");
            }
            if (string.IsNullOrEmpty(esifile))
            {
                throw new ArgumentNullException("ESI file shall not be null or empty");
            }
            XmlDocument xesidoc = CreateESIXmlDoc(project);

            XmlWriterSettings xmlsettings = new XmlWriterSettings();
            xmlsettings.Indent = true;
            xmlsettings.IndentChars = "\t";
            xmlsettings.NewLineChars = Environment.NewLine;
            xmlsettings.Encoding = Encoding.UTF8;
            using (XmlWriter xwriter = XmlWriter.Create(esifile, xmlsettings))
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);
                xesidoc.Save(xwriter);
            }

        }

        /// <summary>
        /// The first input file is the base document. Every later file contributes all of its
        /// devices and modules, but only those groups whose Type is not already present. A group
        /// without a Type element is not copied.
        /// </summary>
        static public void CombineEsiFiles(string[] inputfiles, string outputfile)
        {
            if (string.IsNullOrEmpty(outputfile))
            {
                throw new ArgumentNullException("The output file reference shall not be null");
            }
            if (inputfiles == null||inputfiles.Length==0)
            {
                throw new ArgumentNullException("The input files shall not be null or empty");
            }
            XmlDocument xesidoc = new XmlDocument();
            XmlDocument xmldoc = new XmlDocument();
            // The first file is the only document that receives nodes. Everything copied into it
            // is a deep copy made by ImportNode, so the later documents are not changed.
            xesidoc.Load(inputfiles[0]);
           
            for (int fileidx=1; fileidx<inputfiles.Length; fileidx ++)
            {
                // xmldoc is reused for every later file, and Load replaces its previous content
                // each time.
                xmldoc.Load(inputfiles[fileidx]);
                foreach (XmlNode node in xmldoc.SelectNodes("/EtherCATInfo/Descriptions/Devices/Device"))
                {
                    // The base document must already contain a Devices element. Devices are
                    // appended without any duplicate check, so the same device in two files
                    // appears twice in the output.
                    xesidoc.SelectSingleNode("/EtherCATInfo/Descriptions/Devices").AppendChild(xesidoc.ImportNode(node, true));
                }
                foreach (XmlNode node in xmldoc.SelectNodes("/EtherCATInfo/Descriptions/Groups/Group"))
                {
                    XmlNode typeNode = node.SelectSingleNode("Type");
                    if (typeNode != null)
                    {
                        // The Type text is placed inside single quotes in the XPath, so the match
                        // is on exact text. Because the base also holds groups copied from earlier
                        // files, a Type that repeats across later files is copied only once.
                        if (xesidoc.SelectSingleNode(string.Format("/EtherCATInfo/Descriptions/Groups/Group[Type='{0}']", typeNode.InnerText)) == null)
                        {
                            xesidoc.SelectSingleNode("/EtherCATInfo/Descriptions/Groups").AppendChild(xesidoc.ImportNode(node, true));
                        }
                    }

                }

                if(xmldoc.SelectSingleNode("/EtherCATInfo/Descriptions/Modules")!=null)
                {
                    if (xesidoc.SelectSingleNode("/EtherCATInfo/Descriptions/Modules") == null)
                    {
                        // A Modules container is created when the base has none, so that the
                        // modules of later files have a parent.
                        xesidoc.SelectSingleNode("/EtherCATInfo/Descriptions").AppendChild(xesidoc.CreateElement("Modules"));
                    }
                    foreach (XmlNode node in xmldoc.SelectNodes("/EtherCATInfo/Descriptions/Modules/Module"))
                    {
                        xesidoc.SelectSingleNode("/EtherCATInfo/Descriptions/Modules").AppendChild(xesidoc.ImportNode(node, true));
                    }
                }
            }
            // No encoding is set here, unlike in CreateDeviceDescription, so the writer uses the
            // XmlWriterSettings default.
            XmlWriterSettings xmlsettings = new XmlWriterSettings();
            xmlsettings.Indent = true;
            xmlsettings.IndentChars = "\t";
            xmlsettings.NewLineChars = Environment.NewLine;

            using (XmlWriter xwriter = XmlWriter.Create(outputfile, xmlsettings))
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);
                xesidoc.Save(xwriter);
            }
        }

        #region Create Offline Dictionary

        /// <summary>
        /// Passes an empty comment, which the full overload treats as no comment.
        /// </summary>
        static public void CreateOfflineDictionary(string file, ObjectInfoCollection objectlist, bool bReducedOd)
        {
            CreateOfflineDictionary(file, string.Empty,objectlist, bReducedOd);
        }

        /// <summary>
        /// Writes an EtherCATDict document that holds the dictionary of the given list. The schema
        /// location attribute is added only for a full dictionary, not for a reduced one.
        /// </summary>
        static public void CreateOfflineDictionary(string file, string comment, ObjectInfoCollection objectlist,bool bReducedOd)
        {
            string xsischema = "http://www.w3.org/2001/XMLSchema-instance";
            string nsstring = "http://www.w3.org/2000/xmlns/";

            XmlDocument xmldoctument=new XmlDocument();
            // The declaration carries only the version, with no encoding or standalone attribute.
            XmlDeclaration xmldeclaration=xmldoctument.CreateXmlDeclaration("1.0", null, null);
            xmldoctument.AppendChild(xmldeclaration);
            xmldoctument.AppendChild(xmldoctument.CreateElement("EtherCATDict"));
            // The xmlns:xsi declaration is created in the reserved xmlns namespace so that the xsi
            // prefix used by the schema location attribute resolves.
            XmlAttribute attr = xmldoctument.CreateAttribute("xmlns:xsi", nsstring);
            attr.Value = xsischema;
            xmldoctument.DocumentElement.SetAttributeNode(attr);
            if (!bReducedOd)
            {
                attr = xmldoctument.CreateAttribute("xsi:noNamespaceSchemaLocation", xsischema);
                attr.Value = Path.GetFileName("EtherCATDict.xsd");
            }
            xmldoctument.DocumentElement.Attributes.Append(attr);
            attr = xmldoctument.CreateAttribute("Version");
            // The dictionary format version is a fixed value.
            attr.Value = "0.0.9";
            xmldoctument.DocumentElement.Attributes.Append(attr);
            if (!string.IsNullOrEmpty(comment))
            {
                xmldoctument.DocumentElement.AppendChild(xmldoctument.CreateComment(comment));
            }
            // objectlist builds the dictionary node in its own document, so it is imported before
            // it is appended. The first argument passes the reduced flag through.
            xmldoctument.DocumentElement.AppendChild(xmldoctument.ImportNode(objectlist.CreateOfflineDictionary(bReducedOd,false),true));
            // Save overwrites the target file with the default settings of XmlDocument.Save.
            xmldoctument.Save(file);
        }

        /// <summary>
        /// Builds a Module element for one module dictionary. The result is null when the
        /// dictionary has no ModuleIdent. The Profile element is added only when it has content.
        /// </summary>
        static public XmlNode CreateModuleElement(ObjectInfoCollection   objectlist, int OutputSm, int InputSm  )
        {
            XmlElement moduleNode;
            XmlDocument moduleDoc;
            XmlElement typeElement;
            string typename;
            // ModuleIdent is nullable, and a module dictionary without an ident yields no Module
            // element at all.
            if (objectlist.ModuleIdent == null)
            {
                return null;
            }

            moduleDoc = new XmlDocument();
            // The dictionary name is used both as the Type text and as the Name element.
            typename = objectlist.Name;
            moduleNode = moduleDoc.CreateElement("Module");
            // ModuleIdent
            typeElement = moduleDoc.CreateElement("Type");
            typeElement.Attributes.Append(moduleDoc.CreateAttribute("ModuleIdent"));
            // The ident is written as eight uppercase hex digits, for example 0x1000 becomes
            // "#x00001000".
            typeElement.Attributes["ModuleIdent"].Value = string.Format("#x{0:X08}", objectlist.ModuleIdent);
            typeElement.AppendChild(moduleDoc.CreateTextNode(typename));
            moduleNode.AppendChild(typeElement);

            // ModuleName
            typeElement = moduleDoc.CreateElement("Name");
            typeElement.AppendChild(moduleDoc.CreateTextNode(typename));
            moduleNode.AppendChild(typeElement);
            XmlAttribute attr;
            // Output parameter
            List<XmlNode> nodeList=
            CreatePdoElements(objectlist, "RxPdo");
          
            // CreatePdoElements returns nodes owned by its own document, so the Sm attribute is
            // created through node.OwnerDocument and the node is imported into moduleDoc
            // afterwards. A PDO that already has an Sm attribute keeps it.
            if (nodeList != null && nodeList.Count>0)
            {
                foreach (XmlNode node in nodeList)
                {
                    // A PDO that has no SyncManager from a 0x1C1x assignment gets the SyncManager
                    // number passed in for its direction.
                    if (node.Attributes["Sm"]==null)
                    {
                        attr = node.OwnerDocument.CreateAttribute("Sm");
                        attr.Value = OutputSm.ToString();
                        node.Attributes.Append(attr);
                    }
                    moduleNode.AppendChild(moduleDoc.ImportNode(node, true));
                }
            }
            // Input Parameter
            nodeList=
            CreatePdoElements(objectlist, "TxPdo");
            if (nodeList != null && nodeList.Count>0)
            {
                foreach (XmlNode node in nodeList)
                {
                    if (node.Attributes["Sm"]==null)
                    {
                        attr = node.OwnerDocument.CreateAttribute("Sm");
                        attr.Value = InputSm.ToString();
                        node.Attributes.Append(attr);
                    }
                    moduleNode.AppendChild(moduleDoc.ImportNode(node, true));
                }
            }
            
            typeElement = moduleDoc.CreateElement("Profile");

            // ProfileNo and AddInfo are written in decimal, each only when its value is not 0.
            if (objectlist.DeviceProfile != 0)
            {
                XmlNode node = moduleDoc.CreateElement("ProfileNo");
                node.InnerText = string.Format("{0}", objectlist.DeviceProfile);
                typeElement.AppendChild(node);
            }

            if (objectlist.ModuleProfile != 0)
            {
                XmlNode node = moduleDoc.CreateElement("AddInfo");
                node.InnerText = string.Format("{0}", objectlist.ModuleProfile);
                typeElement.AppendChild(node);
            }

            // The module's full dictionary goes into the Profile element. The Profile is dropped
            // again below if it stays empty.
            XmlNode xmlnode = objectlist.CreateOfflineDictionary(false,false);
            if (xmlnode!=null)
            {
                typeElement.AppendChild(moduleDoc.ImportNode(xmlnode, true));
            }
            
            if (typeElement.HasAttributes || typeElement.HasChildNodes)
            {
                moduleNode.AppendChild(typeElement);
            }
            // moduleNode always has the Type and Name children at this point, so it always becomes
            // the document element and the return value is not null on this path.
            if (moduleNode.HasAttributes || moduleNode.HasChildNodes)
            {
                moduleDoc.AppendChild(moduleNode);
            }
            // The returned element is still owned by moduleDoc, so callers import it into their
            // own document before appending it.
            return moduleDoc.DocumentElement;
        }

        /// <summary>
        /// Builds the placeholder module with ident 0 named "Empty", which slots that allow ident 0
        /// can reference. The result is null when there is no application.
        /// </summary>
        static public XmlNode CreateEmptyModuleElement(SlaveApplication appl)
        {
            if (appl==null)
            {
                return null;
            }
            XmlDocument moduleDoc=new XmlDocument();
            string typename = "Empty";
            XmlElement moduleNode=moduleDoc.CreateElement("Module");

            XmlElement typeElement = moduleDoc.CreateElement("Type");
            typeElement.Attributes.Append(moduleDoc.CreateAttribute("ModuleIdent"));
            // The ident is fixed at zero in the same eight-digit format that CreateModuleElement
            // uses.
            typeElement.Attributes["ModuleIdent"].Value = "#x00000000";
            typeElement.AppendChild(moduleDoc.CreateTextNode(typename));
            moduleNode.AppendChild(typeElement);

            typeElement = moduleDoc.CreateElement("Name");
            typeElement.AppendChild(moduleDoc.CreateTextNode(typename));
            moduleNode.AppendChild(typeElement);

            // Unlike CreateModuleElement, the Profile element is appended even when it stays
            // empty, and no PDOs are written for the Empty module.
            typeElement= moduleDoc.CreateElement("Profile");

            if (appl.ObjectDictionary!=null && appl.ObjectDictionary.DeviceProfile != 0)
            {
                XmlNode node = moduleDoc.CreateElement("ProfileNo");
                node.InnerText = string.Format("{0}", appl.ObjectDictionary.DeviceProfile);
                typeElement.AppendChild(node);
            }
            
            moduleNode.AppendChild(typeElement);

            moduleDoc.AppendChild(moduleNode);

            return moduleDoc.DocumentElement;

        }


        /// <summary>
        /// Rewrites the process data, profile and slots of device number devNum, which is 1-based
        /// because it is used in XPath position(). It then replaces or updates the modules, or
        /// removes them when the application has none.
        /// </summary>
        static public void UpdateEsiFile(string esifile, uint devNum, SlaveApplication appl)
        {
            // the esi file shall not be null or empty and the object dictionary shall not be null
            if (appl == null)
            {
                throw new System.ArgumentNullException("appl");
            }

            if (string.IsNullOrEmpty(esifile))
            {
                throw new ArgumentNullException("'esifile' shall reference an existing ESI file.");
            }
            // is the esi file already existing
            if (!File.Exists(esifile))
            {
                throw new FileNotFoundException(" esifile '" + esifile + "' doesn't exists.");
            }

           
            XmlDocument doc = new XmlDocument();
            doc.Load(esifile);
            // The device-level update runs first with the application's own dictionary and already
            // rebuilds the device's process data SyncManagers from that dictionary. When the
            // application has modules, the block below removes those SyncManagers again and
            // rebuilds them from the application.
            UpdateEsiFile(ref doc, devNum, appl.ObjectDictionary, false);

            FileInfo fi = new FileInfo(esifile);
            // The read-only flag is cleared so that XmlWriter.Create can overwrite the file.
            fi.IsReadOnly = false;

            if (appl.ContainsModules)
            {
                XmlNodeList modulenodes;

                // devNum is the 1-based XPath position. The device-level update has already thrown
                // for a missing device, so devnode is found here.
                XmlNode devnode = doc.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device[position()=" + devNum.ToString() + "]");

                // first get the process data sync manager start address and the length
                // and remove the process data sync manager
                List<int> pdoalloc = new List<int>();
                // The new process data SyncManagers start after the highest end address (start
                // plus MaxSize, or plus DefaultSize) of the remaining SyncManagers. The floor is
                // 0x1000.
                ushort nextaddress = 0x1000;
                // The same scan as in the private overload. Process data SyncManagers are removed
                // and their start addresses kept, while the end addresses of the remaining ones
                // can raise nextaddress.
                XmlNodeList smlist = devnode.SelectNodes("Sm");
                List<ushort> SmList = new List<ushort>();
                if (smlist != null)
                {
                    foreach (XmlNode ismnode in smlist)
                    {
                        string sstrval = string.Empty;
                        if (ismnode.SelectSingleNode("text()") != null)
                        {
                            sstrval = ismnode.SelectSingleNode("text()").InnerText;
                        }
                        // A missing StartAddress yields null through the null-conditional, and
                        // GetUint16 turns that into 0.
                        ushort uivaltmp = GetUint16(ismnode.Attributes["StartAddress"]?.Value);
                        // The old process data SyncManagers are removed. Their start addresses are
                        // kept in order, with -1 when none is given, so that the new elements can
                        // reuse them.
                        if (sstrval == "Outputs" || sstrval == "Inputs")
                        {
                            if (ismnode.Attributes["StartAddress"] != null)
                            {
                                pdoalloc.Add(uivaltmp);
                            }
                            else
                            {
                                pdoalloc.Add(-1);
                            }
                            devnode.RemoveChild(ismnode);

                        }
                        else
                        {
                            switch (sstrval)
                            {
                                case "MBoxOut":
                                    SmList.Add(1);
                                    break;
                                case "MBoxIn":
                                    SmList.Add(2);
                                    break;
                            }

                            // get the maximum size
                            if (ismnode.Attributes["MaxSize"] != null)
                            {
                                // For example, MBoxOut at 0x1000 and MBoxIn at 0x1080, both with
                                // MaxSize 0x80, end at 0x1080 and 0x1100, so nextaddress becomes
                                // 0x1100. In the default unchecked context, the ushort addition
                                // wraps past 0xFFFF instead of throwing.
                                uivaltmp += GetUint16(ismnode.Attributes["MaxSize"].Value);
                            }
                            else
                                if (ismnode.Attributes["DefaultSize"] != null)
                            {
                                uivaltmp += GetUint16(ismnode.Attributes["DefaultSize"].Value);
                            }
                            if (nextaddress<uivaltmp)
                            {
                                nextaddress = uivaltmp;
                            } 
                        }

                    }
                }
                
                // New elements are inserted before the first of these elements that exists, so the
                // schema order is kept. If none exists, the document cannot be updated.
                XmlNode nodeonbehind = devnode.SelectSingleNode("RxPdo");
                // XPath element names are case-sensitive, so each lookup in this chain matches
                // only an element spelled exactly as written here.
                if (nodeonbehind == null)
                {
                    nodeonbehind = devnode.SelectSingleNode("TxPdo");
                    if (nodeonbehind == null)
                    {
                        nodeonbehind = devnode.SelectSingleNode("Mailbox");
                        if (nodeonbehind == null)
                        {
                            nodeonbehind = devnode.SelectSingleNode("DC");
                            if (nodeonbehind == null)
                            {
                                nodeonbehind = devnode.SelectSingleNode("Slots");
                                if (nodeonbehind == null)
                                {
                                    nodeonbehind = devnode.SelectSingleNode("ESC");
                                    if (nodeonbehind == null)
                                    {
                                        nodeonbehind = devnode.SelectSingleNode("EEPROM");
                                    }
                                }
                            }

                        }
                    }
                }
                if (nodeonbehind == null)
                {
                    throw new XmlException("Failed to get element following the RxPdo/TxPdo Elements");
                }
                // pdoalloc holds the start addresses of the SyncManagers just removed, output
                // first. CreatePdSmElements reuses the output address unless it is -1, and reuses
                // the input address only when it does not lie below the end of the new output
                // area.
                foreach (XmlNode SmNode in CreatePdSmElements(appl, nextaddress, pdoalloc))
                {
                    switch (SmNode.SelectSingleNode("text()").InnerText)
                    {
                        case "Outputs":
                            SmList.Add(3);
                            break;
                        case "Inputs":
                            SmList.Add(4);
                            break;
                    }
                    // Each element is inserted before the same anchor, so the output SyncManager
                    // stays ahead of the input SyncManager in document order.
                    devnode.InsertBefore(doc.ImportNode(SmNode, true), nodeonbehind);
                }

                // get the module node list
                modulenodes = doc.SelectNodes("/EtherCATInfo/Descriptions/Modules/Module");
                // An ESI without Module elements gets a Modules container if needed, and then one
                // new Module per module dictionary, in dictionary order.
                if (modulenodes.Count == 0)
                {
                    if (doc.SelectSingleNode("/EtherCATInfo/Descriptions/Modules") == null)
                    {
                        doc.SelectSingleNode("/EtherCATInfo/Descriptions").AppendChild(doc.CreateElement("Modules"));
                    }
                    XmlNode moduleslistnode = doc.SelectSingleNode("/EtherCATInfo/Descriptions/Modules");
                    // The default SyncManagers for module PDOs without an assignment depend on the
                    // application's dictionary: 2 and 3 when 0x1C12 and 0x1C13 exist, otherwise 0
                    // and 1.
                    int outsm = appl.ObjectDictionary.Contains(0x1C12) ? 2 : 0;
                    int insm = appl.ObjectDictionary.Contains(0x1C13) ? 3 : 1;
                    foreach (ObjectInfoCollection od in appl.ModuleDictionaries)
                    {
                        moduleslistnode.AppendChild(doc.ImportNode(CreateModuleElement(od, outsm, insm), true));
                    }
                }
                else
                {
                    int outsm = appl.ObjectDictionary.Contains(0x1C12) ? 2 : 0;
                    int insm = appl.ObjectDictionary.Contains(0x1C13) ? 3 : 1;
                    uint modid;
                    List<uint> usedlist = new List<uint>();
                    for (int iidx = 0; iidx < modulenodes.Count; iidx++)
                    {
                        // Existing modules whose ident matches an application module are updated
                        // in place. Application modules without a match are appended afterwards.
                        modid = GetUint32(modulenodes[iidx].SelectSingleNode("Type/@ModuleIdent")?.Value);
                        if (appl.ModuleDictionaries.Contains(modid))
                        {
                            XmlNode tmpmodnode = modulenodes[iidx];
                            // UpdateModuleNode takes the node by ref, so the list item is first
                            // copied into a local. The node itself is edited in place inside the
                            // document.
                            UpdateModuleNode(ref tmpmodnode, appl.ModuleDictionaries[modid], outsm, insm, false);
                            // usedlist remembers which idents were updated so that the loop below
                            // appends only the new modules. Existing modules whose ident is not in
                            // the application are left as they are.
                            usedlist.Add(modid);
                        }
                    }
                    XmlNode parent=doc.SelectSingleNode("/EtherCATInfo/Descriptions/Modules");
                    foreach (ObjectInfoCollection od in appl.ModuleDictionaries)
                    {
                        if (!usedlist.Contains(od.ModuleIdent.Value))
                        {
                            parent.AppendChild(doc.ImportNode(CreateModuleElement(od, outsm, insm), true));
                        }
                    }
                }
            }
            else // remove the entry
            {
                // Without modules in the application, the whole Modules element is removed,
                // including modules that did not come from this application.
                XmlNode moduleslistnode = doc.SelectSingleNode("/EtherCATInfo/Descriptions/Modules");
                if (moduleslistnode != null)
                {
                    doc.SelectSingleNode("/EtherCATInfo/Descriptions")?.RemoveChild(moduleslistnode);
                }
            }

            // The file is rewritten in place with tab indentation, and XmlWriter.Create truncates
            // it first.
            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, IndentChars = "\t", NewLineChars = Environment.NewLine };
            using (XmlWriter writer = XmlWriter.Create(esifile, settings))
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);
                doc.Save(writer);
            }
        }

        /// <summary>
        /// A null objectlist is rejected by the private overload only after the file has been
        /// loaded. The file is written only when that update succeeds.
        /// </summary>
        static public void UpdateEsiFile(string esifile, uint devNum, ObjectInfoCollection objectlist)
        {
            // the esi file shall not be null or empty and the object dictionary shall not be null
            if (string.IsNullOrEmpty(esifile))
            {
                throw new ArgumentNullException("'esifile' shall reference an existing ESI file.");
            }

            // is the esi file already existing
            if (!File.Exists(esifile))
            {
                throw new FileNotFoundException(" esifile '" + esifile + "' doesn't exists.");
            }

           
            XmlDocument doc = new XmlDocument();
            doc.Load(esifile);
            UpdateEsiFile(ref doc,devNum,objectlist,false);

            FileInfo fi = new FileInfo(esifile);
            // The read-only flag is cleared only after the update has succeeded, right before the
            // file is overwritten.
            fi.IsReadOnly = false;

            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, IndentChars = "\t", NewLineChars = Environment.NewLine };
            using (XmlWriter writer = XmlWriter.Create(esifile, settings))
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);
                doc.Save(writer);
            }
        }



        /// <summary>
        /// Updates the profile, PDOs, process data SyncManagers, 0x1C00, the offline dictionary,
        /// the CoE flags and the slots of one device in the loaded document. The offline dictionary
        /// is skipped automatically when the device has no CoE.
        /// </summary>
        static private void UpdateEsiFile(ref XmlDocument xEsiDoc, uint devNum, ObjectInfoCollection objectlist, bool bDonotCreateAnOfflineOD)
        {
            // The check comes first because every step below reads objectlist.
            if (objectlist == null)
            {
                throw new ArgumentNullException("'objectlist' shall not be null.");
            }

            // delete all Device Profile, RXPdo,TXPdo and Dictionary elements
            XmlNode devChild = xEsiDoc.SelectSingleNode("/EtherCATInfo/Descriptions/Devices/Device[position()=" + devNum.ToString() + "]");
            if (devChild == null)
            {
                throw new XmlException("Failed to get device description number '" + devNum.ToString() + "'");
            }
            if (!bDonotCreateAnOfflineOD)
            {
                // The flag can only be turned on here. A caller passing true always suppresses the
                // dictionary, while false is replaced by whether the device lacks a CoE element.
                bDonotCreateAnOfflineOD = devChild.SelectSingleNode("Mailbox/CoE") == null;
            }


            XmlNode deviceProfile;

            // only update the profile if the device supports CoE
            if (devChild.SelectSingleNode("Mailbox/CoE") != null)
            {
                // The old profile children are removed before new ones are written, so repeated
                // updates do not accumulate ProfileNo, AddInfo, ChannelInfo or ChannelCount
                // entries.
                deviceProfile = devChild.SelectSingleNode("Profile");

                if (deviceProfile != null)
                {
                    // devicetype profilechannel and device profile type
                    XmlNodeList modnodeList = deviceProfile.SelectNodes("ChannelInfo");
                    if (modnodeList != null)
                    {
                        for (int iidx = 0; iidx < modnodeList.Count; iidx++)
                        {
                            deviceProfile.RemoveChild(modnodeList[iidx]);
                        }
                    }
                    modnodeList = deviceProfile.SelectNodes("ProfileNo");
                    if (modnodeList != null)
                    {
                        for (int iidx = 0; iidx < modnodeList.Count; iidx++)
                        {
                            deviceProfile.RemoveChild(modnodeList[iidx]);
                        }
                    }
                    modnodeList = deviceProfile.SelectNodes("AddInfo");
                    if (modnodeList != null)
                    {
                        for (int iidx = 0; iidx < modnodeList.Count; iidx++)
                        {
                            deviceProfile.RemoveChild(modnodeList[iidx]);
                        }
                    }

                    // old device profile description
                    modnodeList = deviceProfile.SelectNodes("ChannelCount");
                    if (modnodeList != null)
                    {
                        for (int iidx = 0; iidx < modnodeList.Count; iidx++)
                        {
                            deviceProfile.RemoveChild(modnodeList[iidx]);
                        }
                    }

                    //  create new profile description
                    uint profileandadd = objectlist.DeviceProfile;
                    // The null-conditional guards only a null objectlist, which was already
                    // rejected. The branches below test oiF010 for null before using it.
                    ObjectInfo oiF010 = objectlist?[(ushort)0xF010];

                    // if the device profile 1000 is defined use it instead
                    if (objectlist.Contains(0x1000))
                    {
                        // The default data of 0x1000 is stored byte-swapped, so it is swapped back
                        // before it is split into its parts. The low 16 bits give the profile
                        // number and the high 16 bits give the additional information. For
                        // example, 0x00020191 gives profile 401 and additional information 2.
                        profileandadd = BaseDataTypeHandler.uintSwap(uint.Parse(objectlist[(ushort)0x1000].Entries[(ushort)0].DefaultData, System.Globalization.NumberStyles.AllowHexSpecifier));
                    }

                    ushort profileno = (ushort)((profileandadd & 0xFFFF));
                    ushort addinfo = (ushort)((profileandadd >> 16) & 0xFFFF);
                    // Profile numbers 0 and 0xFFFF write no profile elements, so the Profile
                    // element keeps only its other children.
                    if (profileno > 0 && profileno != 0xffff)
                    {
                        // When 0xF010 has no subindex with data, one plain ProfileNo is written.
                        // Otherwise one ChannelInfo is written per 0xF010 subindex.
                        if (oiF010 == null || oiF010.Entries.FirstOrDefault(x=>x.Subindex>0 && !string.IsNullOrEmpty(x.DefaultData)) == null)
                        {
                            // create the Profile
                            XmlNode eleNode = xEsiDoc.CreateElement("ProfileNo");
                            eleNode.InnerText = profileno.ToString();
                            deviceProfile.AppendChild(eleNode);
                            if (addinfo != 0xFFFF)
                            {
                                // For profile 0x1389, which is 5001 in decimal, an additional
                                // information of 0 is left out. Every other profile writes AddInfo
                                // unless it is 0xFFFF.
                                if (profileno != 0x1389 || addinfo != 0)
                                {
                                    eleNode = xEsiDoc.CreateElement("AddInfo");
                                    eleNode.InnerText = addinfo.ToString();
                                    deviceProfile.AppendChild(eleNode);
                                }
                            }
                            // ChannelCount 0 is written when 0xF010 exists but no subindex carries
                            // data and subindex 0 holds 0 as its default value.
                            if (oiF010 != null && Convert.ToUInt32(oiF010.Entries[(ushort)0].DefaultValue) == 0)
                            {
                                eleNode = xEsiDoc.CreateElement("ChannelCount");
                                eleNode.InnerText = "0";
                                deviceProfile.AppendChild(eleNode);
                            }

                        }
                        else
                        {
                            // create a sub element for each channel
                            foreach (EntryInfo entry in oiF010.Entries)
                            {
                                if (entry.Subindex == 0)
                                {
                                    continue;
                                }
                                // A channel without default data falls back to the additional
                                // information of 0x1000, or to 0 when that is 0xFFFF.
                                ushort channelno = addinfo != 0xFFFF ? addinfo : (ushort)0;

                                if (!string.IsNullOrEmpty(entry.DefaultData))
                                {
                                    string strval = BaseDataTypeHandler.GetDataSscSyntax(entry.DataTypeId, entry.DefaultData);
                                    uint addinfoswapped;
                                    if (strval.StartsWith("0x"))
                                    {
                                        // Example: a channel default that reads "0x00000192" gives
                                        // channel number 402 from its low 16 bits. Text without
                                        // the "0x" prefix is parsed as decimal by uint.Parse.
                                        addinfoswapped = uint.Parse(strval.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
                                    }
                                    else
                                    {
                                        addinfoswapped = uint.Parse(strval);
                                    }
                                    channelno = (ushort)((addinfoswapped) & 0xFFFF);
                                }
                                // create the sub element
                                XmlNode subNode = xEsiDoc.CreateElement("ChannelInfo");
                                XmlNode newNode = xEsiDoc.CreateElement("ProfileNo");
                                newNode.InnerText = profileno.ToString();
                                subNode.AppendChild(newNode);
                                newNode = xEsiDoc.CreateElement("AddInfo");
                                newNode.InnerText = channelno.ToString();
                                subNode.AppendChild(newNode);
                                deviceProfile.AppendChild(subNode);
                            }
                        }
                    }
                }
            }


            #region PdMapping
            XmlNodeList devChildList;
            // All old RxPdo and TxPdo elements of the device are removed before the new ones are
            // inserted, so the result depends only on objectlist.
            devChildList = devChild.SelectNodes("RxPdo");
            if (devChildList != null)
            {
                foreach (XmlNode node in devChildList)
                {
                    devChild.RemoveChild(node);
                }
            }
            devChildList = devChild.SelectNodes("TxPdo");
            if (devChildList != null)
            {
                foreach (XmlNode node in devChildList)
                {
                    devChild.RemoveChild(node);
                }
            }

            // The PDOs must come before Mailbox, Dc, Slots, ESC or Eeprom, in that order of
            // preference.
            XmlNode nodeonbehind = null;
            nodeonbehind = devChild.SelectSingleNode("Mailbox");
            if (nodeonbehind == null)
            {
                nodeonbehind = devChild.SelectSingleNode("Dc");
                if (nodeonbehind == null)
                {
                    nodeonbehind = devChild.SelectSingleNode("Slots");
                    if (nodeonbehind == null)
                    {
                        nodeonbehind = devChild.SelectSingleNode("ESC");
                        if (nodeonbehind == null)
                        {
                            nodeonbehind = devChild.SelectSingleNode("Eeprom");
                        }
                    }
                }
            }
            if (nodeonbehind == null)
            {
                // When none of these elements exists, the method throws after the old PDOs were
                // removed from the in-memory document. The file is not written in that case,
                // because the callers save only after this method returns.
                throw new XmlException("Failed to get element following the RxPdo/TxPdo Elements");
            }


            List<XmlNode> pdMappingnodeList;
            // RxPdos are inserted before TxPdos, each before the same anchor, so the document
            // order is all RxPdos in dictionary order and then all TxPdos.
            pdMappingnodeList = CreatePdoElements(objectlist, "RxPdo");
            if (pdMappingnodeList != null)
            {
                foreach (XmlNode node in pdMappingnodeList)
                {
                    devChild.InsertBefore(xEsiDoc.ImportNode(node, true), nodeonbehind);
                }
            }
            pdMappingnodeList = CreatePdoElements(objectlist, "TxPdo");
            if (pdMappingnodeList != null)
            {
                foreach (XmlNode node in pdMappingnodeList)
                {
                    devChild.InsertBefore(xEsiDoc.ImportNode(node, true), nodeonbehind);
                }
            }

            #endregion

            #region PDO Sync Manager

            // remove the process data sync manager and get the allocation
            List<int> pdoalloc = new List<int>();
            // The same address scan as in the application overload: the floor is 0x1000, and each
            // remaining SyncManager's start plus MaxSize, or plus DefaultSize when MaxSize is
            // absent, can raise it.
            ushort nextaddress = 0x1000;
            XmlNodeList IXmlnodeList = devChild.SelectNodes("Sm");
            List<ushort> SmList = new List<ushort>();

            if (IXmlnodeList != null)
            {
                foreach (XmlNode node in IXmlnodeList)
                {
                    string sstrval = string.Empty;
                    if (node.SelectSingleNode("text()") != null)
                    {
                        sstrval = node.SelectSingleNode("text()").InnerText;
                    }
                    ushort uivaltmp = GetUint16(node.Attributes["StartAddress"]?.Value);
                    if (sstrval == "Outputs" || sstrval == "Inputs")
                    {
                        if (node.Attributes["StartAddress"] != null)
                        {
                            pdoalloc.Add(uivaltmp);
                        }
                        else
                        {
                            pdoalloc.Add(-1);
                        }
                        devChild.RemoveChild(node);

                    }
                    else
                    {
                        switch (sstrval)
                        {
                            case "MBoxOut":
                                SmList.Add(1);
                                break;
                            case "MBoxIn":
                                SmList.Add(2);
                                break;
                        }
                        // get the maximum size
                        if (node.Attributes["MaxSize"] != null)
                        {
                            uivaltmp += GetUint16(node.Attributes["MaxSize"].Value);
                        }
                        else if (node.Attributes["DefaultSize"] != null)
                        {
                            uivaltmp += GetUint16(node.Attributes["DefaultSize"].Value);
                        }
                        if (nextaddress < uivaltmp)
                        {
                            nextaddress = uivaltmp;
                        }

                    }
                }

            }
            XmlNode followingNode;
            // When the dictionary has PDOs, the anchor is the first RxPdo or TxPdo inserted above,
            // which puts the SyncManagers in front of the PDOs.
            followingNode = devChild.SelectSingleNode("RxPdo");
            if (followingNode == null)
            {
                followingNode = devChild.SelectSingleNode("TxPdo");
                if (followingNode == null)
                {
                    followingNode = devChild.SelectSingleNode("Mailbox");
                    if (followingNode == null)
                    {
                        followingNode = devChild.SelectSingleNode("DC");
                        if (followingNode == null)
                        {
                            followingNode = devChild.SelectSingleNode("Slots");
                            if (followingNode == null)
                            {
                                followingNode = devChild.SelectSingleNode("ESC");
                                if (followingNode == null)
                                {
                                    followingNode = devChild.SelectSingleNode("EEPROM");
                                }
                            }
                        }

                    }
                }
            }
            if (followingNode == null)
            {
                throw new XmlException("Failed to get element following the RxPdo/TxPdo Elements");
            }
            // For example, removed Outputs at 0x1100 and Inputs at 0x1180 give pdoalloc [0x1100,
            // 0x1180]. The output reuses 0x1100, and the input keeps 0x1180 only if that is not
            // below the output end.
            List<XmlNode> smList = CreatePdSmElements(objectlist, nextaddress, pdoalloc);
            if (smList != null)
            {
                foreach (XmlNode node in smList)
                {
                    switch (node.SelectSingleNode("text()").InnerText)
                    {
                        case "Outputs":
                            SmList.Add(3);
                            break;
                        case "Inputs":
                            SmList.Add(4);
                            break;
                    }
                    devChild.InsertBefore(xEsiDoc.ImportNode(node, true), followingNode);
                }
            }
            // The SyncManager types are written to 0x1C00 in the order the SyncManagers appear: 1
            // for MBoxOut, 2 for MBoxIn, 3 for Outputs and 4 for Inputs. Each is written as
            // two-digit hex, for example "03". Missing subindices are created as read-only UINT8
            // entries.
            if (objectlist.Contains(0x1c00))
            {
                for (int iidx = 0; iidx < SmList.Count; iidx++)
                {
                    if (objectlist[(ushort)0x1c00].Entries.Contains((ushort)(iidx + 1)))
                    {
                        // This edits the in-memory dictionary that the caller passed in, so the
                        // caller's objectlist keeps the new 0x1C00 values after the method
                        // returns.
                        objectlist[(ushort)0x1c00].Entries[(ushort)(iidx + 1)].DefaultData = SmList[iidx].ToString("x02");
                    }
                    else
                    {
                        objectlist[(ushort)0x1c00].AddEntry(new EntryInfo(objectlist[(ushort)0x1c00],(byte)(iidx + 1), null, "UINT8", EntryFlags.ReadPreop | EntryFlags.ReadSafeop | EntryFlags.ReadOp, SmList[iidx].ToString("x02")));
                    }
                }
            }


            // The dictionary is exported after the 0x1C00 update, so the Dictionary element
            // contains the SyncManager types just computed. Moving this block before that update
            // would export the previous values.
            if (!bDonotCreateAnOfflineOD)
            {
                deviceProfile = devChild.SelectSingleNode("Profile");
                if (deviceProfile != null)
                {
                    if (deviceProfile.SelectSingleNode("Dictionary") != null)
                    {
                        deviceProfile.RemoveChild(deviceProfile.SelectSingleNode("Dictionary"));
                    }
                    if (deviceProfile.SelectSingleNode("DiagFile") != null)
                    {
                        nodeonbehind = deviceProfile.SelectSingleNode("DiagFile");
                    }
                    else if (deviceProfile.SelectSingleNode("DiagMessages") != null)
                    {
                        nodeonbehind = deviceProfile.SelectSingleNode("DiagMessages");
                    }
                    else
                    {
                        nodeonbehind = deviceProfile.SelectSingleNode("VendorSpecific");
                    }
                    // The dictionary must come before DiagFile or DiagMessages when present.
                    // Otherwise it is inserted before the profile's VendorSpecific element, or
                    // appended.
                    XmlNode newNode = xEsiDoc.ImportNode(objectlist.CreateOfflineDictionary(false,false), true);
                    if (nodeonbehind == null)
                    {
                        deviceProfile.AppendChild(newNode);
                    }
                    else
                    {
                        deviceProfile.InsertBefore(newNode, nodeonbehind);
                    }
                }
            }

            // An existing PdoAssign attribute is always overwritten. A missing one is added only
            // when assignment is required and the device has a CoE element, so an absent attribute
            // is never added as false.
            if (devChild.SelectSingleNode("Mailbox/CoE/@PdoAssign") != null)
            {

                if (objectlist.PdoAssignRequired)
                {
                    devChild.SelectSingleNode("Mailbox/CoE/@PdoAssign").Value = "true";
                }
                else
                {
                    devChild.SelectSingleNode("Mailbox/CoE/@PdoAssign").Value = "false";
                }
            }
            else
            {
                if (objectlist.PdoAssignRequired && devChild.SelectSingleNode("Mailbox/CoE") != null)
                {
                    XmlAttribute newNode = xEsiDoc.CreateAttribute("PdoAssign");
                    newNode.Value = "true";
                    devChild.SelectSingleNode("Mailbox/CoE").Attributes.Append(newNode);
                }

            }

            // we have Rxpdo or TxPdo objects the PdoConfig flag is probably required
            bool bPdoConfigRequired = objectlist.FirstOrDefault(oi => ((oi.Index >= 6656 && oi.Index <= 7167)) ||
                ((oi.Index >= 5632) && oi.Index <= 6143)) != null;
            // The ranges are written in decimal: 6656 to 7167 is 0x1A00 to 0x1BFF and 5632 to 6143
            // is 0x1600 to 0x17FF. Any TxPdo or RxPdo mapping object makes PdoConfig a candidate,
            // and the loop below can then clear it.
            if (bPdoConfigRequired)
            {
                // check all Rx and Tx Pdo objects whether they are not fixed
                // if one entry is not writable no PdoConfig flag will be required
                foreach (ObjectInfo oi in objectlist)
                {
                    if (((oi.Index >= 6656 && oi.Index <= 7167)) ||
                        ((oi.Index >= 5632) && oi.Index <= 6143))
                    {
                        // HasFlag with the combined mask is true only when all six read and write
                        // flags are set, so that first test holds for every entry lacking any one
                        // of them. Subindex 0 entries are checked as well.
                        foreach (EntryInfo ei in oi.Entries)
                        {
                            // A single mapping entry with no write access in any state makes the
                            // mapping fixed, so PdoConfig is cleared.
                            if (!ei.Flags.HasFlag(EntryFlags.ReadPreop | EntryFlags.ReadSafeop | EntryFlags.ReadOp | EntryFlags.WritePreop | EntryFlags.WriteSafeop | EntryFlags.WriteOp) &&
                                !ei.Flags.HasFlag(EntryFlags.WritePreop) &&
                                !ei.Flags.HasFlag(EntryFlags.WriteSafeop) &&
                                !ei.Flags.HasFlag(EntryFlags.WriteOp))
                            {
                                bPdoConfigRequired = false;
                                break;
                            }
                        }
                    }
                    if (!bPdoConfigRequired)
                    {
                        break;
                    }
                }
            }
            if (devChild.SelectSingleNode("Mailbox/CoE/@PdoConfig") != null)
            {
                if (bPdoConfigRequired)
                {
                    devChild.SelectSingleNode("Mailbox/CoE/@PdoConfig").Value = "true";
                }
                else
                {
                    devChild.SelectSingleNode("Mailbox/CoE/@PdoConfig").Value = "false";
                }
            }
            else
            {
                if (bPdoConfigRequired && devChild.SelectSingleNode("Mailbox/CoE") != null)
                {
                    XmlAttribute newNode = xEsiDoc.CreateAttribute("PdoConfig");
                    newNode.Value = "true";
                    devChild.SelectSingleNode("Mailbox/CoE").Attributes.Append(newNode);
                }
            }
            #endregion

            // Slots
            if (objectlist.Contains(0xF030))
            {
                // A Slots element is created when missing, before the first of ESC, Eeprom,
                // ImageData16x14 or VendorSpecific that exists, or appended when none of them
                // exists.
                if (devChild.SelectSingleNode("Slots") == null)
                {
                    nodeonbehind = devChild.SelectSingleNode("ESC");
                    if (nodeonbehind == null)
                    {
                        nodeonbehind = devChild.SelectSingleNode("Eeprom");
                        if (nodeonbehind == null)
                        {
                            nodeonbehind = devChild.SelectSingleNode("ImageData16x14");
                            if (nodeonbehind == null)
                            {
                                nodeonbehind = devChild.SelectSingleNode("VendorSpecific");
                            }
                        }
                    }
                    if (nodeonbehind == null)
                    {
                        devChild.AppendChild(xEsiDoc.CreateElement("Slots"));
                    }
                    else
                    {
                        devChild.InsertBefore(xEsiDoc.CreateElement("Slots"), nodeonbehind);
                    }
                }
                XmlNode slotsele = devChild.SelectSingleNode("Slots");

                // All old Slot children are removed. The Slots element and its attributes are kept
                // and updated below.
                while (slotsele.SelectSingleNode("Slot") != null)
                {
                    slotsele.RemoveChild(slotsele.SelectSingleNode("Slot"));
                }
                {
                    ObjectInfo OiF030 = objectlist[(ushort)0xF030];
                    XmlAttribute xmlattr = slotsele.Attributes["DownloadModuleIdentList"];
                    if (OiF030.Si0Flags.HasFlag(EntryFlags.WritePreop))
                    {
                        if (xmlattr == null)
                        {
                            if (slotsele.Attributes.Count > 0)
                            {
                                // A new DownloadModuleIdentList attribute is inserted as the first
                                // attribute of Slots when other attributes already exist.
                                xmlattr = slotsele.Attributes.InsertBefore(xEsiDoc.CreateAttribute("DownloadModuleIdentList"), slotsele.Attributes[0]);
                            }
                            else
                            {
                                xmlattr = slotsele.Attributes.Append(xEsiDoc.CreateAttribute("DownloadModuleIdentList"));
                            }
                        }
                        xmlattr.Value = "true";
                    }
                    else
                    {
                        if (xmlattr != null)
                        {
                            xmlattr.Value = "false";
                        }
                    }

                    // Unlike CreateESIXmlDoc, there is no fallback to 0xF000.1 here, so without
                    // configured increments the defaults 0x10 and 1 are written.
                    ushort SlotIndexIncrement = 0x10;
                    ushort SlotPdoIncrement = 1;
                    if (objectlist.PdoMappingObjectIndexIncrement > 0)
                    {
                        SlotPdoIncrement = objectlist.PdoMappingObjectIndexIncrement;
                    }
                    if (objectlist.ObjectIndexIncrement > 0)
                    {
                        SlotIndexIncrement = objectlist.ObjectIndexIncrement;
                    }
                    xmlattr = slotsele.Attributes["SlotPdoIncrement"];
                    if (SlotPdoIncrement > 0)
                    {
                        if (xmlattr == null)
                        {
                            xmlattr = slotsele.Attributes.Append(xEsiDoc.CreateAttribute("SlotPdoIncrement"));
                        }
                        xmlattr.Value = string.Format("#x{0:X}", SlotPdoIncrement);
                    }
                    else
                    {
                        if (xmlattr != null)
                        {
                            xmlattr.Value = "0";
                        }
                    }
                    xmlattr = slotsele.Attributes["SlotIndexIncrement"];
                    if (SlotIndexIncrement > 0)
                    {
                        if (xmlattr == null)
                        {
                            xmlattr = slotsele.Attributes.Append(xEsiDoc.CreateAttribute("SlotIndexIncrement"));
                        }
                        xmlattr.Value = string.Format("#x{0:X}", SlotIndexIncrement);
                    }
                    else
                    {
                        if (xmlattr != null)
                        {
                            xmlattr.Value = "0";
                        }
                    }

                    // One serializer and one scratch document are reused for all slots. Each
                    // LoadXml replaces the scratch content before the slot is imported.
                    XmlSerializer serSlot = new XmlSerializer(typeof(SlotType), typeof(SlotType).GetNestedTypes());
                    XmlDocument xmldoctmp = new XmlDocument();

                    for (ushort iidx = 0; iidx < OiF030.Entries.NumEntries; iidx++)
                    {
                        SlotType slot = new SlotType(OiF030.Entries[(ushort)(iidx + 1)]);
                        using (MemoryStream memstr = new MemoryStream())
                        {
                            serSlot.Serialize(memstr, slot);
                            memstr.Position = 0;
                            using (StreamReader reader = new StreamReader(memstr))
                            {
                                xmldoctmp.LoadXml(reader.ReadToEnd());
                            }
                            // The xsi/xsd namespace declarations that the serializer adds are
                            // removed before each slot is imported into the ESI.
                            if (xmldoctmp.DocumentElement.HasAttribute("xmlns:xsi"))
                            {
                                xmldoctmp.DocumentElement.Attributes.Remove(xmldoctmp.DocumentElement.Attributes["xmlns:xsi"]);
                            }
                            if (xmldoctmp.DocumentElement.HasAttribute("xmlns:xsd"))
                            {
                                xmldoctmp.DocumentElement.Attributes.Remove(xmldoctmp.DocumentElement.Attributes["xmlns:xsd"]);
                            }
                            slotsele.AppendChild(xEsiDoc.ImportNode(xmldoctmp.DocumentElement, true));
                        }

                    }
                }
            }
            else
            {
                // A dictionary without 0xF030 removes any existing Slots element of the device.
                if (devChild.SelectSingleNode("Slots") != null)
                {
                    devChild.RemoveChild(devChild.SelectSingleNode("Slots"));
                }
            }
        }


        /// <summary>
        /// Updates one existing Module element in place. The profile number is replaced, the PDOs
        /// are rebuilt with the given default SyncManagers, and the offline dictionary is rebuilt
        /// unless it is suppressed.
        /// </summary>
        static private void UpdateModuleNode(ref XmlNode xModule, ObjectInfoCollection ModuleOd, int outsm, int insm, bool bDonotCreateAnOfflineOD)
        {
            // Both arguments are checked before the module node is touched, so a rejected call
            // leaves the document unchanged.
            if (ModuleOd == null)
            {
                throw new ArgumentNullException("'ModuleOd' shall not be null.");
            }
            if (xModule == null)
            {
                throw new ArgumentNullException("'xModule' shall not be null.");
            }
            // Only ChannelInfo and ProfileNo are removed from a module's profile. AddInfo and the
            // other children stay.
            XmlNode deviceProfile = xModule.SelectSingleNode("Profile");
            if (deviceProfile != null)
            {
                // get all device types to delete
                XmlNodeList templist = deviceProfile.SelectNodes("ChannelInfo");
                if (templist != null)
                {
                    for (int iidx = 0; iidx < templist.Count; iidx++)
                    {
                        deviceProfile.RemoveChild(templist[iidx]);
                    }
                }
                templist = deviceProfile.SelectNodes("ProfileNo");
                if (templist != null)
                {
                    for (int iidx = 0; iidx < templist.Count; iidx++)
                    {
                        deviceProfile.RemoveChild(templist[iidx]);
                    }
                }
                XmlNode profilenodeonbehind;
                if (deviceProfile.SelectSingleNode("DiagFile") != null)
                {
                    profilenodeonbehind = deviceProfile.SelectSingleNode("DiagFile");
                }
                else if (deviceProfile.SelectSingleNode("DiagMessages") != null)
                {
                    profilenodeonbehind = deviceProfile.SelectSingleNode("DiagMessages");
                }
                else
                {
                    profilenodeonbehind = xModule.SelectSingleNode("VendorSpecific");
                }

                // When DeviceProfile is 0, no profile number is written and the profile keeps only
                // the children that were not removed.
                if (ModuleOd.DeviceProfile != 0)
                {
                    XmlNode newNode = xModule.OwnerDocument.CreateElement("ProfileNo");
                    newNode.InnerText = ModuleOd.DeviceProfile.ToString();
                    // When a module profile is given and is not 0 or 0xFFFF, the profile number
                    // goes into a ChannelInfo together with AddInfo. Otherwise it is written as a
                    // plain ProfileNo.
                    if (ModuleOd.ModuleProfile != 0 && ModuleOd.ModuleProfile != 0xFFFF)
                    {
                        XmlNode channelInfoNode = xModule.OwnerDocument.CreateElement("ChannelInfo");
                        channelInfoNode.AppendChild(newNode);
                        newNode = xModule.OwnerDocument.CreateElement("AddInfo");
                        newNode.InnerText = ModuleOd.ModuleProfile.ToString();
                        channelInfoNode.AppendChild(newNode);
                        // The ChannelInfo is appended at the end of the profile, while a plain
                        // ProfileNo is inserted before the diagnosis element when the profile has
                        // one.
                        deviceProfile.AppendChild(channelInfoNode);
                    }
                    else
                    {
                        if (profilenodeonbehind == null)
                        {
                            deviceProfile.AppendChild(newNode);
                        }
                        else
                        {
                            deviceProfile.InsertBefore(newNode, profilenodeonbehind);
                        }
                    }
                }
            }
            #region PdMapping
            XmlNodeList modnodeList = xModule.SelectNodes("RxPdo");
            if (modnodeList != null)
            {
                foreach (XmlNode node in modnodeList)
                {
                    xModule.RemoveChild(node);
                }
            }
            modnodeList = xModule.SelectNodes("TxPdo");
            if (modnodeList != null)
            {
                foreach (XmlNode node in modnodeList)
                {
                    xModule.RemoveChild(node);
                }
            }

            // Module PDOs are inserted before Mailbox, then Profile, then DcOpModeName, whichever
            // is found first, or appended when none exists.
            XmlNode nodeonbehind = xModule.SelectSingleNode("Mailbox");
            if (nodeonbehind == null)
            {
                nodeonbehind = xModule.SelectSingleNode("Profile");
                if (nodeonbehind == null)
                {
                    nodeonbehind = xModule.SelectSingleNode("DcOpModeName");
                } 
            }

            
            List<XmlNode> pdMappingnodeList=CreatePdoElements(ModuleOd, "RxPdo");
            if (pdMappingnodeList != null)
            {
                foreach (XmlNode node in pdMappingnodeList)
                {
                    // A PDO without an assignment in 0x1C10 to 0x1C1F gets the default SyncManager
                    // for its direction.
                    if (node.Attributes["Sm"]==null)
                    {
                        XmlAttribute attr = node.OwnerDocument.CreateAttribute("Sm");
                        attr.Value = outsm.ToString();
                        node.Attributes.Append(attr);
                    }
                    if (nodeonbehind == null)
                    {
                        xModule.AppendChild(xModule.OwnerDocument.ImportNode(node, true));
                    }
                    else
                    {
                        xModule.InsertBefore(xModule.OwnerDocument.ImportNode(node, true), nodeonbehind);
                    }
                }
            }
            pdMappingnodeList = CreatePdoElements(ModuleOd, "TxPdo");
            if (pdMappingnodeList != null)
            {
                foreach (XmlNode node in pdMappingnodeList)
                {
                    if (node.Attributes["Sm"]==null)
                    {
                        XmlAttribute attr = node.OwnerDocument.CreateAttribute("Sm");
                        attr.Value = insm.ToString();
                        node.Attributes.Append(attr);
                    }
                    if (nodeonbehind == null)
                    {
                        xModule.AppendChild(xModule.OwnerDocument.ImportNode(node, true));
                    }
                    else
                    {
                        xModule.InsertBefore(xModule.OwnerDocument.ImportNode(node, true), nodeonbehind);
                    }
                }
            }

            #endregion
         


            // The module dictionary is replaced unless suppressed. UpdateEsiFile passes false, so
            // the modules it updates always get a fresh dictionary.
            if (!bDonotCreateAnOfflineOD)
            {

                deviceProfile = xModule.SelectSingleNode("Profile");
                if (deviceProfile != null)
                {
                    if (deviceProfile.SelectSingleNode("Dictionary") != null)
                    {
                        deviceProfile.RemoveChild(deviceProfile.SelectSingleNode("Dictionary"));
                    }
                    if (deviceProfile.SelectSingleNode("DiagFile") != null)
                    {
                        nodeonbehind = deviceProfile.SelectSingleNode("DiagFile");
                    }
                    else if (deviceProfile.SelectSingleNode("DiagMessages") != null)
                    {
                        nodeonbehind = deviceProfile.SelectSingleNode("DiagMessages");
                    }
                    else
                    {
                        nodeonbehind = xModule.SelectSingleNode("VendorSpecific");
                    }
                    XmlNode newNode = xModule.OwnerDocument.ImportNode(ModuleOd.CreateOfflineDictionary(false,false),  true);
                    if (nodeonbehind == null)
                    {
                        deviceProfile.AppendChild(newNode);
                    }
                    else
                    {
                        deviceProfile.InsertBefore(newNode, nodeonbehind);
                    }
                }
            }
        }

        /// <summary>
        /// Builds RxPdo elements from 0x1600–0x17FF or TxPdo elements from 0x1A00–0x1BFF. Any other
        /// rxtxPdo value returns an empty list.
        /// </summary>
        static public List<XmlNode> CreatePdoElements(ObjectInfoCollection objectlist, string rxtxPdo)
        {
            List<XmlNode> retlist = new List<XmlNode>();

            int startidx;
            int endidx;
            if (rxtxPdo == "RxPdo")
            {
                startidx = 0x1600;
                endidx = 0x17ff;
            }
            else
            {
                if (rxtxPdo == "TxPdo")
                {
                    startidx = 0x1A00;
                    endidx = 0x1bff;
                }
                else
                {
                    return retlist;
                }
            }
            XmlDocument xdoc = new XmlDocument();
            // Objects are visited in the collection's order, and each mapping object in the range
            // becomes one element in that order.
            foreach (ObjectInfo Oi in objectlist)
            {
                if (Oi.Index >= startidx && Oi.Index <= endidx)
                {
                    // create the pdomapping element
                    XmlNode node = xdoc.CreateElement(rxtxPdo);

                    XmlAttribute attr = xdoc.CreateAttribute("Mandatory");
                    // First() needs at least one entry and throws InvalidOperationException for an
                    // object without entries. When the first entry is not subindex 0, the PDO is
                    // written as mandatory and fixed.
                    EntryInfo entrysi0 = Oi.Entries.First();
                    // A PDO is optional only if its subindex 0 is marked optional. It is
                    // configurable (Fixed=false) only if subindex 0 is writable in PreOp.
                    if (entrysi0.Subindex == 0 && entrysi0.Required == EntryRequired.o)
                    {
                        attr.Value = "false";
                    }
                    else
                    {
                        attr.Value = "true";
                    }
                    node.Attributes.Append(attr);

                    // fixed pdo
                    attr = xdoc.CreateAttribute("Fixed");
                    if (entrysi0.Subindex == 0 && entrysi0.Flags.HasFlag(EntryFlags.WritePreop))
                    {
                        attr.Value = "false";
                    }
                    else
                    {
                        attr.Value = "true";
                    }
                    node.Attributes.Append(attr);

                    // GetAssignedSm returns the assignment offset, so a PDO listed in 0x1C13 gives
                    // Sm="3". A result of -1 leaves the attribute out, so that module callers can
                    // add their default.
                    int smref = GetAssignedSm(Oi.Index, objectlist);
                    if (smref >= 0)
                    {
                        attr = xdoc.CreateAttribute("Sm");
                        attr.Value = smref.ToString();
                        node.Attributes.Append(attr);
                    }

                    // write index tag
                    XmlNode tmpNode = xdoc.CreateElement("Index");
                    // Index is uppercase hex with "#x", for example 0x1A00 gives "#x1A00".
                    // DependOnSlot is added when the object reports that it requires an index
                    // increment.
                    tmpNode.InnerText = "#x" + Oi.Index.ToString("X");
                    if (Oi.IndexIncrementRequired)
                    {
                        XmlAttribute xmlattr = xdoc.CreateAttribute("DependOnSlot");
                        xmlattr.Value = "true";
                        tmpNode.Attributes.Append(xmlattr);
                    }
                    node.AppendChild(tmpNode);

                    // write name tag
                    tmpNode = xdoc.CreateElement("Name");
                    if (!string.IsNullOrEmpty(Oi.Name))
                    {
                        tmpNode.InnerText = Oi.Name;
                    }
                    else
                    {
                        // Without a name, the PDO is named by its index in "0x" notation, for
                        // example "0x1A00", not in the "#x" form used for Index.
                        tmpNode.InnerText = "0x" + Oi.Index.ToString("X");
                    }
                    node.AppendChild(tmpNode);

                    foreach (EntryInfo entry in Oi.Entries)
                    {
                        // Subindex 0 is skipped, so only subindices 1 and up become Entry
                        // elements.
                        if (entry.Subindex == 0)
                        {
                            continue;
                        }
                        XmlNode entryNode = xdoc.CreateElement("Entry");

                        XmlElement Commentnode = null;

                        // index subindex and bitlen of the used entry
                        uint intval = 0;
                        ushort mappedIdx = 0;
                        ushort mappedSubIdx = 0;
                        ushort bitlen = 0;
                        string refName = string.Empty;
                        string datatype = string.Empty;
                        bool bindexrequired = false;
                        // evaluate the entry

                        if (!string.IsNullOrEmpty(entry.DefaultData))
                        {
                            // Text with a "0x" prefix is parsed as hex, anything else as decimal,
                            // and both give the packed mapping value.
                            string strval = BaseDataTypeHandler.GetDataSscSyntax(entry.DataTypeId, entry.DefaultData);
                            if (strval.StartsWith("0x"))
                            {
                                intval = uint.Parse(strval.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
                            }
                            else
                            {
                                intval = uint.Parse(strval);
                            }
                        }
                        if (intval != 0)
                        {
                            // A mapping entry packs index, subindex and bit length. For example,
                            // 0x60000120 gives index 0x6000, subindex 1 and 32 bits. A value of 0
                            // results in a padding entry with index #x0.
                            mappedIdx = (ushort)((intval >> 16) & 0xffff);
                            mappedSubIdx = (ushort)((intval >> 8) & 0xff);
                            bitlen = (ushort)((intval >> 0) & 0xff);
                            // When the mapped object and entry exist, they give the name and data
                            // type. A missing entry or a missing non-zero index adds a Comment
                            // instead and leaves Name and DataType out.
                            if (objectlist.Contains(mappedIdx))
                            {
                                ObjectInfo assignedOi = objectlist[mappedIdx];
                                if (assignedOi.IndexIncrementRequired)
                                {
                                    bindexrequired = true;
                                }
                                if (assignedOi.Entries.Contains(mappedSubIdx))
                                {
                                    EntryInfo assignedEi = assignedOi.Entries[mappedSubIdx];

                                    // When subindex 0 itself is mapped, the name of the object is
                                    // used instead of the name of the entry.
                                    if (assignedEi.Subindex == 0)
                                    {
                                        refName = assignedOi.Name;
                                    }
                                    else
                                    {
                                        refName = assignedEi.Name;
                                    }
                                    datatype = BaseDataTypeHandler.CreateESISyntax(assignedEi);
                                }
                                else
                                {
                                    Commentnode = xdoc.CreateElement("Comment");
                                    Commentnode.InnerText = string.Format("Referenced object entry '0x{0:X}.{1}' is missing in the OD", mappedIdx, mappedSubIdx);
                                }
                            }
                            else
                            {
                                if (mappedIdx > 0)
                                {
                                    Commentnode = xdoc.CreateElement("Comment");
                                    Commentnode.InnerText = string.Format("Referenced object '0x{0:X}' is missing in the OD", mappedIdx);
                                }

                            }
                        }



                        // mapped index 
                        tmpNode = xdoc.CreateElement("Index");
                        // For example, 0x00000008 gives Index #x0, SubIndex 0 and BitLen 8 with no
                        // Name or DataType, unless the dictionary contains index 0. An entry
                        // without default data gives a 0-bit entry.
                        tmpNode.InnerText = "#x" + mappedIdx.ToString("X");
                        if (bindexrequired)
                        {
                            XmlAttribute xmlattr = xdoc.CreateAttribute("DependOnSlot");
                            xmlattr.Value = "true";
                            tmpNode.Attributes.Append(xmlattr);
                        }
                        entryNode.AppendChild(tmpNode);
                        // mapped subindex
                        tmpNode = xdoc.CreateElement("SubIndex");
                        tmpNode.InnerText = mappedSubIdx.ToString();
                        entryNode.AppendChild(tmpNode);
                        // bitlength
                        tmpNode = xdoc.CreateElement("BitLen");
                        tmpNode.InnerText = bitlen.ToString();
                        entryNode.AppendChild(tmpNode);
                        if (!string.IsNullOrEmpty(refName))
                        {
                            // name
                            tmpNode = xdoc.CreateElement("Name");
                            tmpNode.InnerText = refName.ToString();
                            entryNode.AppendChild(tmpNode);
                        }
                        if (!string.IsNullOrEmpty(datatype))
                        {
                            // type
                            tmpNode = xdoc.CreateElement("DataType");
                            tmpNode.InnerText = datatype.ToString();
                            entryNode.AppendChild(tmpNode);
                        }
                        if (Commentnode != null)
                        {
                            entryNode.AppendChild(Commentnode);
                        }
                        node.AppendChild(entryNode);
                    }
                    retlist.Add(node);
                }
            }
            return retlist;
        }
        /// <summary>
        /// Returns up to two SyncManager elements, output first and then input. Each one is added
        /// only when its length could be read from 0x1C12/0x1C10 or 0x1C13/0x1C11. The source must
        /// be an ObjectInfoCollection or a SlaveApplication.
        /// </summary>
        static public List<XmlNode> CreatePdSmElements( object source, ushort nextFreeAddress, List<int> DefaultPdSmAdressList = null)
        {
            // The source is tested with as for both types, so null or any other type throws
            // ArgumentException.
            ObjectInfoCollection objectList = source as ObjectInfoCollection;
            SlaveApplication appl = source as SlaveApplication;
            if (objectList==null && appl==null)
            {
                throw new ArgumentException("The source parameter shall either be an 'ObjectInfoCollection' or an 'SlaveApplication'");
            }

            List<XmlNode> retList = new List<XmlNode>();
            XmlDocument doc = new XmlDocument();
            ushort curaddress = nextFreeAddress;
            // bits stays -1 when no assignment or mapping object is found, and then no element is
            // added for that direction.
            int  bits = -1;

            // first create a syncmanger for the process data out
            XmlNode smNode = doc.CreateElement("Sm");
            XmlAttribute attr = doc.CreateAttribute("StartAddress");
            XmlText textNode =null;
            // Item 0 of the preferred list replaces the computed start unless it is negative.
            // UpdateEsiFile stores -1 for a removed SyncManager that had no StartAddress.
            if (DefaultPdSmAdressList!=null && DefaultPdSmAdressList.Count>=1 && DefaultPdSmAdressList[0]>=0)
            {
                curaddress = (ushort)DefaultPdSmAdressList[0];
            }
            // Process data SyncManagers are never placed below 0x1000.
            if (curaddress < 0x1000)
            {
                curaddress = 0x1000;
            }
            attr.Value = "#x" + curaddress.ToString("X");
            smNode.Attributes.Append(attr);
            attr = doc.CreateAttribute("ControlByte");
            // The output and input SyncManagers use fixed control bytes, #x64 for the output and
            // #x20 for the input.
            attr.Value = "#x64";
            smNode.Attributes.Append(attr);
            if (appl != null)
            {
                if (appl.ObjectDictionary.Contains(0x1C12))
                {
                    // An application's length is preferred over a plain dictionary, and within
                    // each source 0x1C12 is used before 0x1C10.
                    bits = appl.GetProcessDataLength(0x1C12);
                }
                else if ( appl.ObjectDictionary.Contains(0x1C10))
                {
                    bits = appl.GetProcessDataLength(0x1C10);
                }
            }
            else if (objectList != null)
            {
                if (objectList.Contains(0x1C12))
                {
                    bits = objectList.GetProcessDataLength(0x1C12);
                }
                else if(objectList.Contains(0x1C10))
                {
                    bits = objectList.GetProcessDataLength(0x1C10);
                }
            }
            if (bits >= 0)
            {

                attr = doc.CreateAttribute("DefaultSize");
                attr.Value = bits.ToString();
                smNode.Attributes.Append(attr);
                attr = doc.CreateAttribute("Enable");
                // A length of 0 still writes the SyncManager, but with Enable="0".
                if (bits == 0)
                {
                    attr.Value = "0";
                }
                else
                {
                    attr.Value = "1";
                }
                smNode.Attributes.Append(attr);
                textNode = doc.CreateTextNode("Outputs");
                smNode.AppendChild(textNode);
                retList.Add(smNode);

            }

            if (bits >= 0)
            {
                // Room for three buffers is reserved behind the output SyncManager. For example, 4
                // at 0x1000 gives 0x100C, and the 8-byte alignment below then moves the input to
                // 0x1010.
                curaddress += (ushort)(bits * 3);
                bits = -1;
            }

            // then create a syncmanger for the process data in byte boundary
            if (DefaultPdSmAdressList!=null && DefaultPdSmAdressList.Count>=2 && DefaultPdSmAdressList[1]>= curaddress)
            {
                // For example, an output at 0x1100 with length 0x10 ends at 0x1130. A preferred
                // input at 0x1180 is used, while 0x1120 is ignored and 0x1130 is kept because it
                // is already a multiple of 8.
                curaddress = (ushort)DefaultPdSmAdressList[1];
            }
            else if (curaddress % 8 > 0)
            {
                // Rounds up to the next multiple of 8, for example 0x100C becomes 0x1010 and
                // 0x1011 becomes 0x1018.
                curaddress = (ushort)(((curaddress / 8) + 1) * 8);
            }

           

            smNode = doc.CreateElement("Sm");
            attr = doc.CreateAttribute("StartAddress");
            // The input element is always created, but it is added to the list only when a length
            // was found.
            attr.Value = "#x" + curaddress.ToString("X");
            smNode.Attributes.Append(attr);
            attr = doc.CreateAttribute("ControlByte");
            attr.Value = "#x20";
            smNode.Attributes.Append(attr);
            if (appl != null)
            {
                if (appl.ObjectDictionary.Contains(0x1C13))
                {
                    bits = appl.GetProcessDataLength(0x1C13);
                }
                else if(appl.ObjectDictionary.Contains(0x1C11))
                {
                    bits = appl.GetProcessDataLength(0x1C11);
                }
            } else if (objectList!=null)
            {
                if (objectList.Contains(0x1C13))
                {
                    bits = objectList.GetProcessDataLength(0x1C13);
                }
                else if( objectList.Contains(0x1C11))
                {
                    bits = objectList.GetProcessDataLength(0x1C11);
                }
            }
            if (bits >= 0)
            {
               attr = doc.CreateAttribute("DefaultSize");
               attr.Value = bits.ToString();
               smNode.Attributes.Append(attr);
               attr = doc.CreateAttribute("Enable");
               if (bits == 0)
               {
                   attr.Value = "0";
               }
               else
               {
                   attr.Value = "1";
               }
               smNode.Attributes.Append(attr);
                textNode = doc.CreateTextNode("Inputs");
                smNode.AppendChild(textNode);
                retList.Add(smNode);
            }
             
            return retList;
        }


        #endregion

        #region Helper static functions

        /// <summary>
        /// searches the PDO assignment objects 0x1C10 to 0x1C1F for the PDO
        /// and returns the sync manager if found or -1
        /// </summary>
        /// <param name="PdoIdx"></param>
        /// <param name="od"></param>
        /// <returns></returns>
        static private int GetAssignedSm(ushort PdoIdx, ObjectInfoCollection od)
        {
            // Returns the assignment object offset from 0x1C10, so a PDO listed in 0x1C12 gives 2.
            // An entry that cannot be parsed is skipped, because assignedindex stays 0.
            foreach (ObjectInfo inf in od)
            {
                // Every entry of each assignment object is compared, including subindex 0, and the
                // first match in collection order wins.
                if (inf.Index >= 0x1C10 && inf.Index <= 0x1c1f)
                {
                    foreach (EntryInfo einf in inf.Entries)
                    {
                        ushort assignedindex = 0;
                        try
                        {
                            if (string.IsNullOrEmpty(einf.DefaultData))
                            {
                                continue;
                            }
                            string parsestr = BaseDataTypeHandler.GetDataSscSyntax(einf.DataTypeId, einf.DefaultData);
                            if (parsestr.StartsWith("0x"))
                            {
                                assignedindex = ushort.Parse(parsestr.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
                            }
                            else
                            {
                                // Text without the prefix is also read as hex, so "1A00" gives
                                // 0x1A00, unlike the decimal fallback in CreatePdoElements.
                                assignedindex = ushort.Parse(parsestr, System.Globalization.NumberStyles.AllowHexSpecifier);
                            }
                        }
                        catch
                        {
                            // this shouldn't happen, we just ignore the exception
                        }

                        if (assignedindex == PdoIdx)
                        {
                            return inf.Index - 0x1c10;
                        }
                    }
                }
            }
            return -1;
        }

        private void OnProcessChanged(string Text)
        {
            // Without subscribers nothing happens, and the two numeric arguments are always 0.
            if (ProgressChanged != null)
            {
                ProgressChanged(0, 0, Text);
            }
        }


        /// <summary>
        /// creates the diagnosis messages element
        /// </summary>
        /// <returns></returns>
        private DiagnosticsType[] CreateDiagnosticElement(SlaveProject project)
        {
            DiagnosticsType[] node = new DiagnosticsType[1];
            
            // Without diagnosis support, the result is null so that no Diagnostic element is
            // written.
            if (!(bool)project.SlaveSettings[SettingNames.DiagnosisSupported].FormattedValue)
            {
                return null;
            }
            node[0] = new DiagnosticsType();
            // Eight fixed messages are written, each with a "#x" hex TextId. The %d placeholders
            // in the texts are written unchanged.
            node[0].DiagMessage = new DiagnosticsTypeDiagMessage[8];
            node[0].DiagMessage[0] = new DiagnosticsTypeDiagMessage();
            node[0].DiagMessage[0].TextId = "#x1";
            node[0].DiagMessage[0].MessageText = NameType.CreateBasicName("State change Request From: %d To:%d");

            node[0].DiagMessage[1] = new DiagnosticsTypeDiagMessage();
            node[0].DiagMessage[1].TextId = "#x2";
            node[0].DiagMessage[1].MessageText = NameType.CreateBasicName("%d");

            node[0].DiagMessage[2] = new DiagnosticsTypeDiagMessage();
            node[0].DiagMessage[2].TextId = "#xF";
            node[0].DiagMessage[2].MessageText = NameType.CreateBasicName("Calculate bus cycle time failed (Local timer too slow)");

            node[0].DiagMessage[3] = new DiagnosticsTypeDiagMessage();
            node[0].DiagMessage[3].TextId = "#x11";
            node[0].DiagMessage[3].MessageText = NameType.CreateBasicName("Sync Manager %d invalid address (%d)");

            node[0].DiagMessage[4] = new DiagnosticsTypeDiagMessage();
            node[0].DiagMessage[4].TextId = "#x12";
            node[0].DiagMessage[4].MessageText = NameType.CreateBasicName("Sync Manager %d invalid size (%d)");

            node[0].DiagMessage[5] = new DiagnosticsTypeDiagMessage();
            node[0].DiagMessage[5].TextId = "#x13";
            node[0].DiagMessage[5].MessageText = NameType.CreateBasicName("Sync Manager %d invalid settings (%d)");

            node[0].DiagMessage[6] = new DiagnosticsTypeDiagMessage();
            node[0].DiagMessage[6].TextId = "#x20";
            node[0].DiagMessage[6].MessageText = NameType.CreateBasicName("DC activation register is invalid");

            node[0].DiagMessage[7] = new DiagnosticsTypeDiagMessage();
            node[0].DiagMessage[7].TextId = "#x21";
            node[0].DiagMessage[7].MessageText = NameType.CreateBasicName("Configured SyncType (0x1C32.1 or 0x1C33.1) not supported. Check DC registers and supported SyncTypes (0x1C32.4 and 0x1C33.4)");
            return node;
        }
        #endregion

        #region handle Conversion

        /// <summary>
        /// Leading and trailing blanks are removed, then "0x" or "#x" selects hex and anything else
        /// decimal, so "#x1A" gives 26 and " 42 " gives 42. The prefix test is case-sensitive, so
        /// "0X1A" goes to the decimal parse and fails.
        /// </summary>
        public static bool TryGetUint32(string str, out uint val)
        {
            if (string.IsNullOrEmpty(str))
            {
                val = 0;
                return false;
            }
            str = str.Trim();
            if (str.StartsWith("0x"))
            {
                return uint.TryParse(str.Substring(2), NumberStyles.HexNumber, null, out val);
            }
            else
                if (str.StartsWith("#x"))
            {
                return uint.TryParse(str.Substring(2), NumberStyles.HexNumber, null, out val);
            }
            return uint.TryParse(str, out val);
        }

        /// <summary>
        /// Same rules as TryGetUint32 with a 16-bit result, so "0x10000" returns false because it
        /// does not fit.
        /// </summary>
        public static bool TryGetUint16(string str, out ushort val)
        {
            if (string.IsNullOrEmpty(str))
            {
                val = 0;
                return false;
            }
            str = str.Trim();
            if (str.StartsWith("0x"))
            {
                return ushort.TryParse(str.Substring(2), NumberStyles.HexNumber, null, out val);
            }
            else
                if (str.StartsWith("#x"))
            {
                return ushort.TryParse(str.Substring(2), NumberStyles.HexNumber, null, out val);
            }
            return ushort.TryParse(str, out val);
        }
        /// <summary>
        /// An empty or unparsable value gives 0, because TryParse sets the result to 0 on failure.
        /// Unlike TryGetUint16, the input is not trimmed.
        /// </summary>
        public static ushort GetUint16(string str)
        {
            ushort retval;
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }
            if (str.StartsWith("0x"))
            {
                ushort.TryParse(str.Substring(2), NumberStyles.HexNumber, null, out retval);
            }
            else
                if (str.StartsWith("#x"))
            {
                ushort.TryParse(str.Substring(2), NumberStyles.HexNumber, null, out retval);
            }
            else
            {
                ushort.TryParse(str, out retval);
            }
            return retval;
        }
        /// <summary>
        /// Same prefixes as GetUint16 and also without trimming. Empty, null or unparsable text
        /// gives 0.
        /// </summary>
        public static uint GetUint32(string str)
        {
            uint retval;
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }
            if (str.StartsWith("0x"))
            {
                uint.TryParse(str.Substring(2), NumberStyles.HexNumber, null, out retval);
            }
            else
                if (str.StartsWith("#x"))
            {
                uint.TryParse(str.Substring(2), NumberStyles.HexNumber, null, out retval);
            }
            else
            {
                uint.TryParse(str, out retval);
            }
            return retval;
        }

        /// <summary>
        /// Null gives -1, empty gives 0, and anything else is parsed as hex with every "0x"
        /// removed. For example, "0x64" gives 100.
        /// </summary>
        private static int GetInt32(string hexstring)
        {
            if (hexstring == null)
            {
                return -1;
            }
            if (hexstring == string.Empty)
            {
                return 0;
            }
            if (hexstring.StartsWith("0x"))
            {
                // Replace removes every "0x" in the string, not only the prefix. int.Parse with
                // AllowHexSpecifier reads the digits as a two's-complement value, so "FFFFFFFF"
                // gives -1.
                hexstring = hexstring.Replace("0x", "");
            }

            try
            {
                return int.Parse(hexstring, System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            catch (Exception ex)
            {
                // Parse failures are rethrown wrapped, with the already stripped text in the
                // message.
                throw new Exception("Failed to get dec value from hex string  \"" + hexstring + "\"", ex);
            }
        }

        private static byte[] StringToByteArray(string str, bool swapped)
        {
            // Every two characters form one byte, and an odd trailing character is ignored. When
            // swapped, the byte order is reversed, so "0102" gives 02 01.
            int len = str.Length / 2;
            // For example, "A0B1C2" gives A0 B1 C2 unswapped and C2 B1 A0 swapped. A character
            // that is not hex makes byte.Parse throw FormatException.
            byte[] retval = new byte[len];

            for (int idx = 0; idx < len; idx++)
            {
                if (!swapped)
                {
                    retval[idx] = byte.Parse(str.Substring(2 * idx, 2), NumberStyles.HexNumber);
                }
                else
                {
                    retval[str.Length / 2 - idx - 1] = byte.Parse(str.Substring(2 * idx, 2), NumberStyles.HexNumber);
                }
            }
            return retval;
        }


        public static bool GetBool(string str)
        {
            // Null or empty text is false. "TRUE" and "1" give true, while "yes" or "0" give
            // false.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            str = str.ToLower();
            // The comparison ignores case and accepts only "true" or "1".
            return (str == "true" || str == "1");
        }



        #endregion


    }
}
