/*
 * Builds and writes the project XML file for a SlaveProject, keeps the project's unsaved flag in
 * step with setting and file change events, and imports a configuration into the project.
 * Importing runs in a fixed order: version checks, then settings (copied directly when the SSC
 * version matches, migrated otherwise), then the patch file, output folders, application file,
 * extra source files, additional objects and ESI fragments. At each stage an error is logged and
 * skipped, put to the optional IApplyCfgUi, turned into a false return or thrown, depending on the
 * ignore flags and on whether a UI is given. ESI fragments are merged through AddESIFragment and
 * IsFragmentEqual. AdaptProject uses the same merge when it carries user fragments, user files and
 * the application over from another project.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using ET9300Utilities.ApplicationHandler;
using ET9300Utilities.SystemFunctions;
using ET9300Utilities.ET9300Project.GenericSettingOption;

namespace ET9300Utilities.ET9300Project
{
    public partial class SlaveProject : AdminInstanceCheck, IDisposable
    {
        /// <summary>
        /// Builds the project XML in memory and writes it to dstfile. When bCfgfile is true it
        /// returns false before building anything, so everything below runs with bCfgfile false. On
        /// success it returns true. Any element that fails to build raises an XmlException, which
        /// reaches the caller before the file is written.
        /// </summary>
        private bool CreateConfiguratorFile(string dstfile, bool bCfgfile, ET9300Utilities.ET9300Project.Configuration.ConfigurationCollection configurations)
        {
            // Everything is assembled on this one document, and its WriteConfiguratorFile call at
            // the end does the saving.
            ConfigXmlDoc xmlDoc = new ConfigXmlDoc();

            XmlDeclaration xmldecl;
            // Only the XML version is given; encoding and standalone are left out of the
            // declaration.
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", null, null);
            xmlDoc.AppendChild(xmldecl);

            XmlElement rootNode = null;
            if (bCfgfile)
            {
                return false;
    
            }

            // only project (*.xsc) file no configurator
            rootNode = xmlDoc.CreateElement("SlaveConfiguratorProject");
            {
                XmlAttribute attribute;
                XmlNode newnode;
                // ToolVersion and SSCVersion are always written. The two output folder attributes
                // below appear only when non-empty, so an empty directory is left out rather than
                // written as an empty attribute.
                attribute = xmlDoc.CreateAttribute("ToolVersion");
                attribute.Value = AssemblyInfo.AssemblyVersionString;
                rootNode.Attributes.Append(attribute);

                attribute = xmlDoc.CreateAttribute("SSCVersion");
                attribute.Value = _BasicSscVersion;
                rootNode.Attributes.Append(attribute);

                if (!string.IsNullOrEmpty(this._SourceCodeOutputDir))
                {
                    attribute = xmlDoc.CreateAttribute("SourceCodeOutputDir");
                    attribute.Value = this._SourceCodeOutputDir;
                    rootNode.Attributes.Append(attribute);
                }

                if (!string.IsNullOrEmpty(this.EsiOutputDir))
                {
                    attribute = xmlDoc.CreateAttribute("EsiOutputDir");
                    attribute.Value = this.EsiOutputDir;
                    rootNode.Attributes.Append(attribute);
                }

                // The root is attached once its attributes are set; the child sections are then
                // appended to it in the order they appear in the file.
                xmlDoc.AppendChild(rootNode);

                // Collects the paths written as SettingNode elements. It serves as the duplicate
                // check in the first branch and as the emptiness test that decides whether
                // SettingNodes is valid.
                List<string> NodeNames = new List<string>();

                // SettingNodes
                newnode = xmlDoc.CreateNode(XmlNodeType.Element, "SettingNodes", null);
                // Without group infos, node paths come from the settings themselves: each distinct
                // NodePath yields one SettingNode, in the order first seen. For example, settings
                // with paths A, B, A produce nodes A and B.
                if (_SettingGroupInfos == null || _SettingGroupInfos.Count == 0)
                {
                    foreach (SlaveSetting setting in this._SlaveSettings)
                    {
                        if (!NodeNames.Contains(setting.NodePath))
                        {
                            NodeNames.Add(setting.NodePath);
                            XmlNode tmpnode = xmlDoc.CreateNode(XmlNodeType.Element, "SettingNode", null);
                            attribute = xmlDoc.CreateAttribute("Path");
                            attribute.Value = setting.NodePath;
                            tmpnode.Attributes.Append(attribute);
                            attribute = xmlDoc.CreateAttribute("ControlType");
                            attribute.Value = "SettingControl";
                            tmpnode.Attributes.Append(attribute);
                            newnode.AppendChild(tmpnode);
                        }
                    }
                }
                else
                {
                    // With group infos, each info gives one SettingNode that also carries an
                    // Advanced attribute; here NodeNames only counts entries and no duplicate
                    // check is made.
                    foreach (SettingGroupInfo info in _SettingGroupInfos)
                    {
                        NodeNames.Add(info.Path);
                        XmlNode tmpnode = xmlDoc.CreateNode(XmlNodeType.Element, "SettingNode", null);
                        attribute = xmlDoc.CreateAttribute("Path");
                        attribute.Value = info.Path;
                        tmpnode.Attributes.Append(attribute);
                        attribute = xmlDoc.CreateAttribute("ControlType");
                        attribute.Value = "SettingControl";
                        tmpnode.Attributes.Append(attribute);
                        attribute = xmlDoc.CreateAttribute("Advanced");
                        attribute.Value = info.Advanced.ToString();
                        tmpnode.Attributes.Append(attribute);
                        newnode.AppendChild(tmpnode);
                    }
                }
                // An empty list means neither source produced a path, for example when there are
                // no group infos and no settings. In that case the file is rejected rather than
                // written without SettingNodes.
                if (NodeNames.Count > 0)
                {
                    rootNode.AppendChild(newnode);
                }
                else
                {
                    throw new XmlException("Failed to create \"Setting Node\" element");
                }
                // Settings
                newnode = xmlDoc.CreateNode(XmlNodeType.Element, "Settings", null);
                rootNode.AppendChild(newnode);
                // Each setting appends its own element under Settings and receives bCfgfile to
                // decide what it writes; a false return from any one setting stops the whole file.
                foreach (SlaveSetting setting in this._SlaveSettings)
                {
                    if (!setting.CreateXmlElemet(newnode, bCfgfile))
                    {
                        throw new XmlException("Failed to create \"Setting\" element");
                    }
                }

                if (bCfgfile && this.SettingsMigration != null)
                {
                    newnode = xmlDoc.CreateNode(XmlNodeType.Element, "Migrations", null);
                    rootNode.AppendChild(newnode);
                    foreach (SettingMigration migration in this.SettingsMigration)
                    {
                        if (!migration.CreateXmlElemet(newnode))
                        {
                            throw new XmlException("Failed to create \"Migration\" element");
                        }
                    }
                }


                // Conflicts
                newnode = xmlDoc.CreateNode(XmlNodeType.Element, "SettingConflicts", null);
                rootNode.AppendChild(newnode);
                // Conflicts are written the same way; the SettingConflicts element is present even
                // when the collection is empty.
                foreach (SettingsConflict st in this._SettingConflicts)
                {
                    if (!st.CreateXmlElemet(newnode))
                    {
                        throw new XmlException("Failed to create \"Conflict\" element");
                    }
                }

                // Configurations
                if (bCfgfile)
                {
                    newnode = xmlDoc.CreateNode(XmlNodeType.Element, "Configurations", null);
                    if (!string.IsNullOrEmpty(this._PredefConfigSscVersion))
                    {
                        attribute = xmlDoc.CreateAttribute("MinSSCVersion");
                        attribute.Value = this._PredefConfigSscVersion;
                        newnode.Attributes.Append(attribute);
                    }

                    rootNode.AppendChild(newnode);
                    foreach (ET9300Utilities.ET9300Project.Configuration.ConfigurationType cfg in configurations)
                    {
                        // Only configurations whose VendorID equals one of these two values and
                        // that list no files are written; all others are left out without a
                        // message.
                        if (cfg.VendorID == 0x00000002 || cfg.VendorID == 0xe0000002)
                        {
                            if (cfg.File == null || cfg.File.Count == 0)
                            {
                                try
                                {
                                    // The namespace declarations and the Version attribute from
                                    // the configuration's own serialisation are stripped before
                                    // import; the null-conditional covers a node that has no
                                    // attributes.
                                    XmlNode tmpnode =cfg.CreateXmlNode();
                                    // Remove unnecessary attributes
                                    if (tmpnode.Attributes?["xmlns:xsi"] != null)
                                    {
                                        tmpnode.Attributes.Remove(tmpnode.Attributes["xmlns:xsi"]);
                                    }
                                    if (tmpnode.Attributes?["xmlns:xsd"] != null)
                                    {
                                        tmpnode.Attributes.Remove(tmpnode.Attributes["xmlns:xsd"]);
                                    }
                                    if (tmpnode.Attributes?["Version"] != null)
                                    {
                                        tmpnode.Attributes.Remove(tmpnode.Attributes["Version"]);
                                    }
                                    // ImportNode makes a deep copy owned by xmlDoc, which
                                    // AppendChild needs for a node built by another document.
                                    newnode.AppendChild(xmlDoc.ImportNode(tmpnode, true));
                                }
                                catch (Exception e)
                                {
                                    throw new XmlException("Failed to create \"Configuration\" element",e);
                                }
                            }
                        }
                    }
                }

                // Application
                if (!bCfgfile && this.Application != null)
                {
                    // Application data is written only for the project file; the element from
                    // CreateXmlElement is imported deep into this document.
                    rootNode.AppendChild(xmlDoc.ImportNode(Application.CreateXmlElement(), true));
                }

                // Additional Objects
                if (_AdditionalObjects != null && this._AdditionalObjects.Count > 0)
                {
                    XmlNode node = xmlDoc.CreateElement("AdditionalObjects");
                    node.AppendChild(xmlDoc.ImportNode(this._AdditionalObjects.CreateOfflineDictionary(false,true),true));
                    rootNode.AppendChild(node);
                }

                // Each ESI fragment appends its own element directly to the root, between
                // AdditionalObjects and Files.
                foreach (var esfrag in _EsiFragments)
                {
                    esfrag.CreateXmlElement(rootNode);
                }

                // Files
                newnode = xmlDoc.CreateNode(XmlNodeType.Element, "Files", null);
                rootNode.AppendChild(newnode);

                // Files
                foreach (SlaveFile file in _SlaveFiles)
                {
                    // Files that the application reports as object header files are skipped
                    // without calling CreateXmlElement; with no Application, every file is
                    // written. The second argument is true because bCfgfile is false on this path.
                    if (!(Application?.IsObjectHeaderFile(file.Name)??false) && !file.CreateXmlElement(newnode,!bCfgfile))
                    {
                        throw new XmlException("Failed to create \"File\" element");
                    }                 
                }
            }

            // Write File
            xmlDoc.WriteConfiguratorFile(dstfile);

            return true;
        }

        /// <summary>
        /// Reacts only to a change of Value on a SlaveSetting: it marks the project unsaved,
        /// recalculates the other settings and raises a Settings change so listeners can refresh.
        /// </summary>
        private void Setting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is SlaveSetting && e.PropertyName.Equals("Value"))
            {
                if (this.ProjectSaved)
                {
                    this.ProjectSaved = false;
                }

                // Every setting except the sender, matched by Name, is recalculated when it is
                // read-only, when no Options exist, or when DependentSettingChangeBehaviour is
                // ApplyAll. Under any other behaviour, only read-only settings follow the change.
                for (int i=0;i<this._SlaveSettings.Count;i++)
                {
                    if (!(((SlaveSetting)sender).Name == SlaveSettings[i].Name))
                    {
                        if (SlaveSettings[i].Flags.bReadOnly == Tristate.True || this.Options == null || this.Options.DependentSettingChangeBehaviour == DependentSettingChange.ApplyAll)
                        {
                            this._SlaveSettings[i].CalculateValue(null, this._SlaveSettings.DefineCollection, true);
                        }
                    }
                }
                this.OnPropertyChanged("Settings");
            }
        }
        /// <summary>
        /// Any property change on a file marks the project unsaved; only a Content change on a
        /// SlaveFile is also reported as reloaded on the status line.
        /// </summary>
        private void File_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SlaveFile file = sender as SlaveFile;
            if (file != null && e.PropertyName.Equals("Content"))
            {
                Logger.Instance.UpdateStatus($"{file.Name} reloaded");
            }
            this.ProjectSaved = false;
        }

        /// <summary>
        /// Any change to the file collection, whether an add, a removal or anything else, marks the
        /// project unsaved.
        /// </summary>
        private void _SlaveFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.ProjectSaved = false;
        }


        /// <summary>
        /// Overload without UI that treats patch errors separately: IgnorePatchError lets a patch
        /// with a mismatched version be skipped while other errors still fail.
        /// </summary>
        public bool ApplyConfiguration(ET9300Utilities.ET9300Project.Configuration.ConfigurationType configuration, bool IgnoreErrors, bool IgnorePatchError, bool AllowToImportThirdpartyFiles)
        {
            return ApplyConfiguration(configuration, null, IgnoreErrors, IgnorePatchError, AllowToImportThirdpartyFiles);
        }

        /// <summary>
        /// Overload without UI in which a patch version mismatch is not ignored on its own; only
        /// IgnoreErrors decides.
        /// </summary>
        public bool ApplyConfiguration(ET9300Utilities.ET9300Project.Configuration.ConfigurationType configuration, bool IgnoreErrors, bool AllowToImportThirdpartyFiles)
        {
            return ApplyConfiguration(configuration, null, IgnoreErrors, false, AllowToImportThirdpartyFiles);
        }

        /// <summary>
        /// UI-driven overload: decisions otherwise governed by the ignore flags are put to gui
        /// instead, and third-party files are imported only after the user confirms.
        /// </summary>
        public bool ApplyConfiguration(ET9300Utilities.ET9300Project.Configuration.ConfigurationType configuration, ET9300Utilities.ET9300Project.Configuration.IApplyCfgUi gui)
        {
            return ApplyConfiguration(configuration, gui, false, false, false);
        }


        /// <summary>
        /// Applies the stages in a fixed order and changes the project as it goes, so a later false
        /// return or exception leaves the earlier stages applied. It returns false when
        /// configuration is null, when the user declines a prompt, or when an error that is not
        /// ignored occurs without UI; some failures throw instead, as noted below.
        /// </summary>
        private bool ApplyConfiguration(ET9300Utilities.ET9300Project.Configuration.ConfigurationType configuration, ET9300Utilities.ET9300Project.Configuration.IApplyCfgUi gui,bool IgnoreErrors,bool IgnorePatchError, bool AllowToImportThirdpartyFiles)
        {
            bool bSSCEqual = true;
            string absolutepath = string.Empty;

            if (configuration == null)
            {
                return false;
            }

            // With gui set, both ignore flags are forced off, so the UI's answers replace them.
            if (gui != null)
            {
                IgnoreErrors = false;
                IgnorePatchError = false;
            }



            // A configuration without an SSC version cannot be compared and is rejected with an
            // exception, even when errors are ignored.
            if (string.IsNullOrEmpty(configuration.SSCVersion))
            {
                throw new System.Exception(string.Format("Configuration '{0}' can't be applied because no SSC version is defined in the configuration", configuration));
            }

            // Rejects a configuration older than the project's minimum predefined SSC version. The
            // versions are compared as strings with String.CompareTo. With no minimum set, the
            // null-conditional yields null, the comparison is false and the check is skipped. With
            // IgnoreErrors, the mismatch is only logged and applying continues.
            if (this.PredefConfigSscVersion?.CompareTo(configuration.SSCVersion) > 0)
            {
                if (IgnoreErrors)
                {
                    Logger.Instance.AppendToLogger(LogLevel.Warning, "(Ignored Error) Ignored Configuration '{0}' can't be applied because only SSC Version '{1}' is support (required '{2}' or later)", configuration, configuration.SSCVersion , this.PredefConfigSscVersion);
                }
                else
                {
                    throw new System.Exception(string.Format("Configuration '{0}' can't be applied because only SSC Version '{1}' is support (required '{2}' or later)", configuration, configuration.SSCVersion, this.PredefConfigSscVersion));
                }
            }

            // The checks above never prompt the UI: their failures throw, unless IgnoreErrors
            // covers the minimum-version check.
            Logger.Instance.AppendToLogger("Apply configuration '{0}'", configuration);


            // Exact string equality with the project Version decides the settings path. Equal
            // versions copy values directly; different ones run the settings migration instead.
            // The same flag also gates the patch stage below.
            bSSCEqual = this.Version.Equals(configuration.SSCVersion);
            // Settings

            if (configuration.Setting != null && configuration.Setting.Count > 0)
            {
                // Run Setting Migration to update if needed
                if (!bSSCEqual)
                {
                    //Run Migration
                    MigrationResult result = this.RunSettingsMigration(configuration);
                    // A failed migration is logged as a warning or an error, then the UI decides.
                    // Without UI, the method returns false unless IgnoreErrors is set, in which
                    // case it goes on to the later stages.
                    if (!result.succeed)
                    {
                        // The message is framed with newlines for the dialog, and the newlines are
                        // removed again for the log so the entry stays on one line.
                        string msg = string.Format("Migration from SSC version (V.{0}) to project version (V.{1}) failed. {2}{3}{2}", configuration.SSCVersion, this.Version, Environment.NewLine, result.ResultText);
                        if (IgnoreErrors)
                        {
                            Logger.Instance.AppendToLogger(LogLevel.Warning,string.Format("(Ignored Error) {0}", msg.Replace(Environment.NewLine, "")));
                        }
                        else
                        {
                            Logger.Instance.AppendToLogger(LogLevel.Error, msg.Replace(Environment.NewLine, ""));
                        }
                        if (gui != null)
                        {
                            if (!gui.ProceedYesNo(msg + "Proceed?"))
                            {
                                return false;
                            }
                            else
                            {
                                Logger.Instance.AppendToLogger("Error ignored by user");
                            }
                        }
                        else if (!IgnoreErrors)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // A successful migration that changed the application or hardware
                        // interface matters only when the project references an application or
                        // hardware file. In that case the summary is logged as a warning and
                        // confirmation is needed, which without UI only IgnoreErrors gives.
                        // Otherwise the summary is logged at verbose level.
                        if (result.ApplInterfaceChanged || result.HwInterfaceChanged)
                        {        
                            // bAbort is true when the ApplicationFile or HardwareFile setting has
                            // a non-empty string as its FormattedValue; a value that is not a
                            // string counts as empty through the as cast.
                            bool bAbort = ((!string.IsNullOrEmpty(this._SlaveSettings[SettingNames.ApplicationFile].FormattedValue as string)) || (!string.IsNullOrEmpty(this._SlaveSettings[SettingNames.HardwareFile].FormattedValue as string)));
                            System.Text.StringBuilder sb = new System.Text.StringBuilder();
                            sb.AppendLine("Changed interfaces:");
                            if (result.ApplInterfaceChanged)
                            {
                                sb.AppendLine("- Application Interface");
                            }
                            if (result.HwInterfaceChanged)
                            {
                                sb.AppendLine("- Hardware Interface");
                            }

                            if (!string.IsNullOrEmpty(result.ResultText))
                            {
                                sb.AppendFormat ("INFO:{0}{1}{0}{0}",Environment.NewLine, result.ResultText);
                            }
                            if (bAbort)
                            {
                                Logger.Instance.AppendToLogger(LogLevel.Warning, sb);
                                // The question is appended after logging, so the log entry holds
                                // only the summary.
                                sb.AppendLine("Proceed anyway?");
                                if (gui == null)
                                {
                                    if (!IgnoreErrors)
                                    {
                                        return false;
                                    }
                                }
                                else if (!gui.ProceedYesNo(sb.ToString()))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                Logger.Instance.AppendToLogger(LogLevel.Verbose, sb);
                            }
                        }
                    }
                }
                else
                {
                    // Same-version path: each configuration setting is matched by CodeDefine.
                    // Matches receive their value and visibility; names the project lacks are
                    // collected and reported afterwards.
                    Logger.Instance.AppendToLogger("'{0}' | Update settings", configuration);

                    List<ET9300Utilities.ET9300Project.Configuration.SettingType> NotFound = new List<ET9300Utilities.ET9300Project.Configuration.SettingType>();
                    for (int i = 0; i < configuration.Setting.Count; i++)
                    {
                        // SlaveSettings.Contains looks the setting up by CodeDefine, the same key
                        // later used to index _SlaveSettings.
                        if (SlaveSettings.Contains(configuration.Setting[i].CodeDefine))
                        {
                            //copy only the value since flags sometimes have different content
                            // only copy value if sscversion is equal to avoid explosion 
                            if (bSSCEqual && configuration.Setting[i].Value != null)
                            {
                                // Only the value is copied, and a null value in the configuration
                                // leaves the project's value as it is. For settings that are not
                                // read-only, the default value list is cleared after the copy.
                                this._SlaveSettings[configuration.Setting[i].CodeDefine].Value = configuration.Setting[i].Value;
                                if (this._SlaveSettings[configuration.Setting[i].CodeDefine].Flags.bReadOnly != Tristate.True)
                                {
                                    this._SlaveSettings[configuration.Setting[i].CodeDefine].ClearDefaultValueList();
                                }
                            }
                            // fix for false visibility definition of read only settings
                            SettingFlags flags = this._SlaveSettings[configuration.Setting[i].CodeDefine].Flags;
                            // The configuration's Visible flag overrides the project's.
                            // Lower-cased "true" or "1" sets it; any other non-empty text, such as
                            // "0" or "no", clears it. An absent or empty flag keeps the current
                            // visibility.
                            if (configuration.Setting[i].Flags != null && !string.IsNullOrEmpty(configuration.Setting[i].Flags.Visible))
                            {
                                string visible = configuration.Setting[i].Flags.Visible.ToLower();
                                if (visible == "true" || visible == "1")
                                {
                                    flags.bVisible = Tristate.True;
                                }
                                else
                                {
                                    flags.bVisible = Tristate.False;
                                }
                            }
                            // The flags are read, changed and then assigned back through the Flags
                            // property so the setting receives them; the assignment runs even when
                            // nothing changed.
                            this._SlaveSettings[configuration.Setting[i].CodeDefine].Flags = flags;
                            continue;
                        }
                        NotFound.Add(configuration.Setting[i]);
                    }

                    // Unknown settings fail the import only after all matching ones have been
                    // applied, and each missing name is also logged as a warning. Without UI the
                    // method returns false unless IgnoreErrors is set; with UI the user decides.
                    if (NotFound.Count > 0)
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        sb.AppendLine("Setting(s): ");
                        foreach (ET9300Utilities.ET9300Project.Configuration.SettingType setting in NotFound)
                        {
                            Logger.Instance.AppendToLogger(LogLevel.Warning, "'{1}' | Setting '{0}' not found in the project", setting.CodeDefine, configuration);
                            sb.AppendFormat(" - \"{0}\"{1}", setting.CodeDefine, Environment.NewLine);
                        }
                        sb.AppendFormat(" not found in project settings.{0}", Environment.NewLine);
                        if (gui == null)
                        {
                            if (!IgnoreErrors)
                            {
                                return false;
                            }
                        }
                        else if (!gui.ProceedYesNo(sb.ToString() + "Proceed?"))
                        {
                            return false;
                        }
                    }
                }
            }


            // Patch File
            if (!string.IsNullOrEmpty(configuration.Patch))
            {
                // A patch is loaded only when the SSC versions match. On a mismatch without UI,
                // either ignore flag turns it into a warning and the patch is skipped; otherwise
                // an exception is thrown. With UI, the user can go on without the patch, or
                // cancel, which logs an error and returns false.
                if (!bSSCEqual)
                {
                    if (gui == null)
                    {
                        if (IgnoreErrors || IgnorePatchError)
                        {
                            Logger.Instance.AppendToLogger(LogLevel.Warning, "(Ignored Error) Patch file cannot applied because configuration version ({0}) not match current SSC version ({1}).", configuration.SSCVersion, this.Version);
                        }
                        else
                        {
                            throw new System.Exception(string.Format("Patch file cannot applied because configuration version ({0}) not match current SSC version ({1}).", configuration.SSCVersion, this.Version));
                        }
                    }
                    else if (!gui.ProceedYesNo(string.Format("Patch file cannot applied because configuration version ({0}) not match current SSC version ({1}).{2}Proceed without applying the patch?", configuration.SSCVersion, this.Version,Environment.NewLine)))
                    {
                        Logger.Instance.AppendToLogger(LogLevel.Error, "Patch file cannot applied because configuration version ({0}) not match current SSC version ({1}).", configuration.SSCVersion, this.Version);
                        return false;
                    }
                }
                else
                {
                    Logger.Instance.AppendToLogger("'{0}' | Load patch", configuration);
                    try
                    {
                        // The Patch reference is resolved against the folder of the configuration
                        // file. If resolution throws, the path becomes empty, so the File.Exists
                        // test below treats it as missing.
                        string dummy = configuration.Patch;
                        try
                        {
                            dummy = ET9300Utilities.SystemFunctions.Path.GetAbsoluteFilePath(System.IO.Path.GetDirectoryName(configuration.ConfigurationFile), dummy,string.Empty,string.Empty);
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to get absolute file reference 'Patch : {0}' | {1}", configuration.Patch, e.Message);
                            dummy = string.Empty;
                        }

                        // A missing patch file ends the method with false, unless IgnoreErrors is
                        // set (without UI) or the user chooses to proceed.
                        if (!File.Exists(dummy))
                        {
                            if (gui == null)
                            {
                                if (IgnoreErrors)
                                {
                                    Logger.Instance.AppendToLogger(LogLevel.Warning, "(Ignored Error) Failed to get reference to patch file '{0}'", configuration.Patch);
                                }
                                else
                                {
                                    Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to get reference to patch file '{0}'", configuration.Patch);
                                }
                                if (!IgnoreErrors)
                                {
                                    return false;
                                }
                            }
                            else if (!gui.ProceedYesNo(string.Format("Failed to get reference to patch file '{0}'.{1}Proceed without applying the patch file?", configuration.Patch, Environment.NewLine)))
                            {
                                return false;
                            }
                        }
                        // Checked again because the missing-file case above may have been allowed
                        // to continue.
                        if (File.Exists(dummy))
                        {
                            // An existing patch file gets the new content, without asking when
                            // there is no UI and after confirmation when there is one; declining
                            // keeps the old content. When there is no patch file yet, a new
                            // SlaveFile with FileType patch is added.
                            if (this._SlaveFiles.PatchFile != null)
                            {
                                if (gui == null || gui.ProceedYesNo(string.Format("Overwrite the existing patch file?")))
                                {
                                    this._SlaveFiles.PatchFile.ReadFileContent(dummy);
                                }
                            }
                            else
                            {
                                SlaveFile file = new SlaveFile(dummy, true) { FileType = SlaveFileType.patch };
                                this._SlaveFiles.Add(file);
                            }
                        }

                    }
                    catch (System.Exception e)
                    {
                        // Any exception in the patch stage, including one from reading the file,
                        // is logged and rethrown as FileLoadException with the original as its
                        // inner exception, whatever the ignore flags.
                        Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to apply patch file :" + e.Message);
                        throw new FileLoadException("Failed to apply patch file.",e);
                    }
                }
            }

            // Output Dirs
            if (configuration.Output != null)
            {
                // Source
                if (! string.IsNullOrEmpty(configuration.Output.SourceFolder))
                {
                    
                    // Output folders are resolved relative to the configuration file's folder. A
                    // resolution error is logged and the folder is set to an empty string, which
                    // clears any earlier value. An empty entry in the configuration leaves the
                    // current folder unchanged.
                    try
                    {
                        absolutepath = ET9300Utilities.SystemFunctions.Path.GetAbsolutePath(System.IO.Path.GetDirectoryName(configuration.ConfigurationFile), configuration.Output.SourceFolder);
                    }
                    catch (System.Exception e)
                    {
                        Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to get absolute directory path from : {0}' | {1}", configuration.Output.SourceFolder ,e.Message);
                        absolutepath = string.Empty;
                    }
                    this.SourceCodeOutputDir = absolutepath;
                }
                if (!string.IsNullOrEmpty(configuration.Output.ESIFolder))
                {
                    
                    try
                    {
                        absolutepath = ET9300Utilities.SystemFunctions.Path.GetAbsolutePath(System.IO.Path.GetDirectoryName(configuration.ConfigurationFile), configuration.Output.ESIFolder);
                    }
                    catch (System.Exception e)
                    {
                        Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to get absolute directory path from : {0}' | {1}", configuration.Output.ESIFolder, e.Message);
                        absolutepath = string.Empty;
                    }

                    this.EsiOutputDir = absolutepath;
                }
            }




            // Application File
            if (!string.IsNullOrEmpty(configuration.ApplicationFile))
            {
                string appfilename = configuration.ApplicationFile;
                // A relative application path is combined with the configuration file's folder and
                // normalised; for example, ..\app next to C:\cfg\a.xml resolves to C:\app. Rooted
                // paths are used as given.
                if (!System.IO.Path.IsPathRooted(appfilename))
                {
                    appfilename = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(configuration.ConfigurationFile), appfilename));
                }
                // Without UI, a missing application file throws FileNotFoundException unless
                // IgnoreErrors is set, in which case the stage is skipped. With UI, the user sees
                // an abort dialog and the method returns false.
                if (!File.Exists(appfilename))
                {
                    string message = string.Format("The application file '{0}' doesn't exists.", appfilename);
                    if (IgnoreErrors)
                    {
                        Logger.Instance.AppendToLogger(LogLevel.Warning, "(Ignored Error) {0}", message);
                    }
                    else
                    {
                        Logger.Instance.AppendToLogger(LogLevel.Error, message);
                    }
                    if (gui == null)
                    {
                        if (!IgnoreErrors)
                        {
                            throw new FileNotFoundException(message);
                        }
                    }
                    else
                    {
                        gui.ShowAbortDialog(message);
                        return false;
                    }
                }
                else
                {
                    Logger.Instance.AppendToLogger("'{0}' | Import Application  '{1}'", configuration, appfilename);
                    bool Err = false;
                    ApplicationLogger logger = new ApplicationLogger();
                    SlaveApplication app;

                    // Parse errors do not throw here: they are logged and leave app null, which
                    // counts as a validation failure below.
                    try
                    {
                        app = ParseApplicationFile(appfilename);

                    }
                    catch(Exception e)
                    {
                        Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to parse '{0}' ({1})", appfilename,e.Message);
                        app = null;
                    }

                    try
                    {
                        if (app != null)
                        {
                            // ValidateObjects reports its problems through the local
                            // ApplicationLogger, and a false result marks the import as failed.
                            if (!app.ValidateObjects(true, logger))
                            {
                                Err = true;
                            }
                        }
                        else
                        {
                            Err = true;
                        }

                        // With IgnoreErrors, the parsed application is assigned even when
                        // validation failed, and app may then be null.
                        if (!Err || IgnoreErrors)
                        {
                            this.Application = app;
                        }

                    }
                    catch (System.Exception e)
                    {
                        // An exception during validation or assignment is logged. Without UI, a
                        // new Exception carrying the message is thrown unless errors are ignored;
                        // with UI, an abort dialog ends the method with false.
                        string Message = string.Format("Failed to import '{0}'. {1}", appfilename, e.Message);
                        if (IgnoreErrors)
                        {
                            Logger.Instance.AppendToLogger(LogLevel.Warning, "(Ignored Error) {0}", Message);
                        }
                        else
                        {
                            Logger.Instance.AppendToLogger(LogLevel.Error, Message);
                        }
                        if (gui == null)
                        {
                            if (!IgnoreErrors)
                            {
                                throw new System.Exception(Message);
                            }
                        }
                        else
                        {
                            gui.ShowAbortDialog(Message);
                            return false;
                        }
                    }
                    // A validation failure that was not ignored returns false; Application was not
                    // assigned in that case.
                    if (Err && !IgnoreErrors)
                    {
                        return false;
                    }

                }
            }
            // Addition Slave files
            if (configuration.File != null)
            {
                // Third-party files need consent. With UI, the user must confirm or the method
                // returns false. Without UI, AllowToImportThirdpartyFiles must be set; otherwise
                // the files are skipped with a warning and the remaining stages still run.
                bool bcontinue = true;
                if (gui != null)
                {
                    if (!gui.ProceedYesNo("External files need to be added to activate the configuration." + Environment.NewLine + "Do you want to proceed?" + Environment.NewLine + Environment.NewLine + "NOTE:" + Environment.NewLine + "These files are not covered by the license from Privalix Automation GmbH & Co. KG."))
                    {
                        return false;
                    }
                }
                else if (!AllowToImportThirdpartyFiles)
                {
                    Logger.Instance.AppendToLogger(LogLevel.Warning, "Skip to import additional source files due to configuration settings");
                    bcontinue = false;
                }
                if (bcontinue)
                {
                    try
                    {
                        foreach (SlaveFile file in configuration.GetSlaveFiles())
                        {
                            // Name clashes without UI: an existing file flagged UserFile is
                            // removed and replaced by the new one, while any other existing file
                            // wins and the new one is skipped. With UI, the user can only skip the
                            // new file or cancel the whole method.
                            if (this._SlaveFiles.Contains(file.Name))
                            {
                                if (gui == null)
                                {
                                    if (this._SlaveFiles[file.Name].Flags.HasFlag(FileFlags.UserFile) )
                                    {
                                        Logger.Instance.AppendToLogger("The existing file '{0}' will be overwritten.", file.Name);
                                        this._SlaveFiles.Remove(file.Name);
                                    }
                                    else
                                    {
                                        Logger.Instance.AppendToLogger(LogLevel.Warning, "The file '{0}' already exists, the new file will not be imported.", file.Name);
                                        continue;
                                    }
                                }
                                else if (!gui.ProceedYesNo("A file with the same name (" + file.Name + ") already exists in Project. Proceed ? (The New file will be skipped.)"))
                                {
                                    return false;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // Added only when there was no clash, or after the clashing user file
                            // was removed.
                            this._SlaveFiles.Add(file);


                        }
                    }
                    catch (System.Exception e)
                    {
                        // An exception while reading or adding files is logged as a warning when
                        // ignored; otherwise the same exception is rethrown. Files added before
                        // the failure stay in the project.
                        if (IgnoreErrors)
                        {
                            Logger.Instance.AppendToLogger(LogLevel.Warning, "(Ignored Error) Failed to Import slave files, {0}", e.Message);
                        }
                        else
                        {
                            throw e;
                        }
                    }
                }
            }

            // Obligatory Objects
            if (configuration.AdditionalObjects != null)
            {
                // The configuration's object collection replaces the project's rather than being
                // merged; a null collection keeps the existing one.
                this._AdditionalObjects = configuration.AdditionalObjects;
            }

            // ESI Fragement
            if (configuration.ESI != null)
            {
                // The configuration's own settings are wrapped in a separate
                // SlaveSettingCollection and handed to each fragment, so fragments are built from
                // the configuration's values.
                SlaveSettingCollection cfgsettings = new SlaveSettingCollection(configuration.Setting);
                try
                {
                    foreach (ET9300Utilities.ET9300Project.Configuration.ESIType esi in configuration.ESI)
                    {
                        AddESIFragment(new EsiFragment(esi, cfgsettings));
                    }
                }
                catch (System.Exception e)
                {
                    // A failure stops further fragments from being added, but those added earlier
                    // stay. It is logged, then rethrown without UI unless ignored, or put to the
                    // user with UI.
                    if (IgnoreErrors)
                    {
                        Logger.Instance.AppendToLogger(LogLevel.Warning, "(Ignored Error) Failed to add configuration ESI fragment");
                    }
                    else
                    {
                        Logger.Instance.AppendToLogger(LogLevel.Error, "Failed to add configuration ESI fragment");
                    }
                    if (gui == null)
                    {
                        if (!IgnoreErrors)
                        {
                            throw e;
                        }
                    }
                    else if (!gui.ProceedYesNo(string.Format("Failed to add configuration ESI fragment, Proceed?")))
                    {
                        return false;
                    }
                }
            }
           
            return true;
        }


        /// <summary>
        /// Merges a fragment into _EsiFragments. Each existing fragment with the same Path is
        /// compared on the first XmlValue of its first FragmentValue. The first equal one that is
        /// not a user fragment is replaced and the search stops. If nothing is replaced, the
        /// fragment is appended, so equal user fragments are kept and the new one sits beside them.
        /// </summary>
        private void AddESIFragment(EsiFragment fragment)
        {
            bool replaced = false;
            for (int i = 0; i < this._EsiFragments.Count; i++)
            {
                if (this._EsiFragments[i].Path == fragment.Path)
                {
                    // A same-path fragment without any XML value cannot be compared, so the method
                    // logs and throws XmlException for either side. Fragments with a different
                    // Path are not checked.
                    if(this._EsiFragments[i].FragmentValues.Count == 0 || this._EsiFragments[i].FragmentValues[0].XmlValues.Count == 0)
                    {
                        Logger.Instance.AppendToLogger(LogLevel.Error, "ESI fragment " + this._EsiFragments[i].Path + "doesn't include Xml values");
                        throw new XmlException("ESI fragment " + this._EsiFragments[i].Path + "doesn't include Xml values");
                    }
                    if (fragment.FragmentValues.Count == 0 || fragment.FragmentValues[0].XmlValues.Count == 0)
                    {
                        Logger.Instance.AppendToLogger(LogLevel.Error, "ESI fragment " + fragment.Path + "doesn't include Xml values");
                        throw new XmlException("ESI fragment " + fragment.Path + "doesn't include Xml values");
                    }

                    // Example: an existing non-user fragment at path P whose first node is an Sm
                    // element with text A is replaced by a new one at P with the same Sm text; a
                    // new one whose Sm text is B is appended as a second fragment at P.
                    if (IsFragmentEqual(this._EsiFragments[i].FragmentValues[0].XmlValues[0], fragment.FragmentValues[0].XmlValues[0]))
                    {
                        // A user fragment is never replaced here; the scan goes on looking for a
                        // later equal non-user fragment at the same path.
                        if(_EsiFragments[i].bUserFragment)
                        {
                            continue;
                        }
                        else
                        {
                            this._EsiFragments[i] = fragment;
                            replaced = true;
                            break;
                        }
                    }
                }
            }
            // replaced is still false when no fragment shares the path, when none is equal, or
            // when every equal one is a user fragment.
            if (!replaced)
            {
                this._EsiFragments.Add(fragment);
            }
        }

        /// <summary>
        /// Decides whether two fragment nodes stand for the same ESI entry, and a null on either
        /// side gives false. Names must match. Sm and Fmmu nodes must also have identical inner
        /// text. Object and DataType nodes are never equal, so such fragments are always appended.
        /// Any other pair with the same name counts as equal.
        /// </summary>
        private bool IsFragmentEqual(XmlNode xCurNode, XmlNode xNewNode)
        {
            if (xCurNode == null || xNewNode == null)
            {
                return false;
            }
            if (xCurNode.Name == xNewNode.Name)
            {
                if (xCurNode.Name == "Sm")
                {
                    return (xCurNode.InnerText == xNewNode.InnerText);
                }
                if (xCurNode.Name == "Fmmu")
                {
                    return (xCurNode.InnerText == xNewNode.InnerText);
                }

                if (xCurNode.Name == "Object")
                {
                    return false;
                }
                if (xCurNode.Name == "DataType")
                {
                    return false;
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Gets the Alignment for PDO mapping entries
        /// </summary>
        /// <returns>The alignment. 1=byte, 2=word, 4=long</returns>
        public UInt16 GetExpectedPdoMappingAlignment()
        {
            // Default value
            bool dummy = false;
            // bool.Equals(object) is true only for a boxed bool of the same value, so this returns
            // 1 only when CheckSmParamAlignment's FormattedValue is exactly false. A missing
            // setting gives null through ?. and falls through. This lookup is outside the try, so
            // an exception from it propagates.
            if (dummy.Equals( this.SlaveSettings[SettingNames.CheckSmParamAlignment]?.FormattedValue))
            {
                return 1;
            }

            // The 32-bit check comes first, so with both access settings true the result is 4;
            // with only Esc16BitAccess true it is 2. Exceptions from these lookups are swallowed
            // and give the default of 1.
            try
            {
                // Alignment 32Bit
                dummy = true;
                if (dummy.Equals(this.SlaveSettings[SettingNames.Esc32BitAccess]?.FormattedValue))
                {
                    return 4;
                }

                // Alignment 16Bit
                dummy = true;
                if (dummy.Equals(this.SlaveSettings[SettingNames.Esc16BitAccess]?.FormattedValue))
                {
                    return 2;
                }
            }
            catch
            {
            }
            return 1;
        }

        /// <summary>
        /// Adapts the project.
        /// </summary>
        /// <param name="currentproject">The currentproject.</param>
        /// <returns></returns>
        public MigrationResult AdaptProject(SlaveProject currentproject)
        {
            // The fields are set one by one to a failure state, so a null currentproject returns
            // succeed false with ResultText "Failed" and zero steps.
            MigrationResult result;
            result.succeed = false;
            result.Steps = 0;
            result.ResultText = "Failed";
            result.HwInterfaceChanged = false;
            result.ApplInterfaceChanged = false;
            if (currentproject == null)
            {
                return result;
            }
            Logger.Instance.UpdateStatus("Adapt Settings to new SSC version");
            // Settings are migrated first, with currentproject as the argument. A failed migration
            // returns at once, before fragments, files or the application are carried over.
            result = this.RunSettingsMigration(currentproject);
            if(!result.succeed)
            {
                Logger.Instance.UpdateStatus("Adapt settings to new project failed. Update project abort");
                return result;
                
            }
            Logger.Instance.UpdateStatus("Adapt user specific ESI fragments");
            // User ESI fragments go through AddESIFragment, so they can replace equal non-user
            // fragments of this project, and a fragment without XML values makes this throw
            // XmlException.
            foreach (var esi in currentproject.EsiFragments)
            {
                if (esi.bUserFragment)
                {
                    this.AddESIFragment(esi);
                }
            }
            Logger.Instance.UpdateStatus("Get user specific files");
            // Only files flagged UserFile are carried over. If this project already has a file
            // with that name, its own file is kept and the clash is reported on the status line.
            foreach (var file in currentproject.SlaveFiles)
            {
                if (file.Flags.HasFlag(FileFlags.UserFile))
                {
                    if (this.SlaveFiles.Contains(file.Name))
                    {
                        Logger.Instance.UpdateStatus("File \""+file.Name+"\" can not be added to new project. File with same name already exists");
                        continue;
                    }
                    this._SlaveFiles.Add(file);
                }
            }
            // The application of currentproject is assigned to this project without any check,
            // even when it is null.
            this.Application = currentproject.Application;
            Logger.Instance.UpdateStatus("Adaption successful");
            // On success, the returned result is the migration's, so its Steps, ResultText and
            // interface flags describe that run.
            return result;
        }

    }
}
