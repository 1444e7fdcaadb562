using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using ET9300Utilities.ApplicationHandler;

namespace ET9300Utilities.ET9300Project.ESI
{
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [XmlType(AnonymousType = true)]
    [XmlRoot(ElementName = "Module")]
    public partial class EtherCATInfoDescriptionsModule : ModuleType
    {

        private string crc32Field;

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

        public static EtherCATInfoDescriptionsModule CreateModuleElement(ObjectInfoCollection od, int OutputSm, int InputSm)
        {
            // check input parameters
            if (od == null)
            {
                throw new ArgumentNullException("The object dictionary shall not be null");
            }

            if(!od.ModuleIdent.HasValue)
            {
                throw new ArgumentNullException("The ModuleIdent shall not be null");
            }

            var xModule = EsiGenerator.CreateModuleElement(od, OutputSm, InputSm);
            if (xModule == null)
            {
                // return empty module
                return null;
            }

            return CreateModuleElement(xModule.OuterXml);
        }

        public static EtherCATInfoDescriptionsModule CreateEmptyModuleElement(SlaveApplication appl)
        {
            // check input parameters
            if (appl == null)
            {
                throw new ArgumentNullException("The Salve application shall not be null");
            }

            var xModule = EsiGenerator.CreateEmptyModuleElement(appl);
            if (xModule == null)
            {
                // return empty module
                return null;
            }

            return CreateModuleElement(xModule.OuterXml);
        }

        private static XmlSerializer ModuleSerializer;

        public static EtherCATInfoDescriptionsModule CreateModuleElement(string xmlstring)
        {
            EtherCATInfoDescriptionsModule rxModule = new EtherCATInfoDescriptionsModule();

            if (string.IsNullOrEmpty(xmlstring)) return null;

            XmlSerializer rxSerializer = ModuleSerializer ?? (ModuleSerializer = new XmlSerializer(typeof(EtherCATInfoDescriptionsModule), typeof(EtherCATInfoDescriptionsModule).GetNestedTypes()));

            using (TextReader documentReader = new StringReader(xmlstring))
            {
                try
                {
                    // Fill class with XML values
                    rxModule = (EtherCATInfoDescriptionsModule)rxSerializer.Deserialize(documentReader); 
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to parse module element", ex);
                }
                finally
                {
                    if (documentReader != null)
                        documentReader.Close();
                }
            }

            return rxModule;
        }

        public static EtherCATInfoDescriptionsModule[] CreateModulesForCia402Sample()
        {
            // load document according to CiA402 PDO sample template
            System.Xml.XmlDocument xModules = new System.Xml.XmlDocument();
            xModules.LoadXml(Properties.Resources.Cia402_SampleModules);

            // create modules elements from sample document
            List<EtherCATInfoDescriptionsModule> rxModules = new List<EtherCATInfoDescriptionsModule>();
            if (xModules.DocumentElement.Name == "Modules" && xModules.DocumentElement.ChildNodes != null)
            {
                foreach (System.Xml.XmlNode xModule in xModules.DocumentElement.ChildNodes)
                {
                    rxModules.Add(EtherCATInfoDescriptionsModule.CreateModuleElement(xModule.OuterXml));
                }
            }

            return rxModules.ToArray();
        }
    }
}
