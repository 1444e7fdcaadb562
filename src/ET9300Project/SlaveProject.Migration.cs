/*
 * Brings an older settings set up to this project's version by chaining version-to-version
 * migration steps, and keeps the application-derived entries in the project's file list in step
 * with Application. Both RunSettingsMigration overloads first build a working copy of the source
 * settings. They walk SettingsMigration from the source version until a step ends at this.Version,
 * applying each step's XML "new" and "delete" entries to that copy. They then copy values and
 * flags onto the settings in _SlaveSettings that have the same name. A MigrationResult carries
 * back whether either interface changed, how many steps ran, and the info text gathered from the
 * steps. ReloadApplicationFiles and RemoveCurrentApplicationFiles add or drop the files that
 * belong to Application.
 */
using ET9300Utilities;
using ET9300Utilities.ApplicationHandler;
using ET9300Utilities.ET9300Project.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ET9300Utilities.ET9300Project.GenericSettingOption;


namespace ET9300Utilities.ET9300Project
{
    public partial class SlaveProject : AdminInstanceCheck, IDisposable
    {
        #region methods
        /// <summary>
        /// Migrates from another project's settings. The result starts as a failure whose text says
        /// the migration is not defined, and it only turns into a success once at least one step in
        /// the chain has run. On success this project also takes over the source project's
        /// ProjectFile.
        /// </summary>
        internal MigrationResult RunSettingsMigration(SlaveProject srcProject)
        {
            MigrationResult OperationResult = new MigrationResult();

            OperationResult.ApplInterfaceChanged = false;
            OperationResult.HwInterfaceChanged = false;
            OperationResult.succeed = false;
            // This text is what the caller gets when the versions are equal or no chain is
            // defined, because that path never touches ResultText again.
            OperationResult.ResultText = "Settings adaption from " + srcProject.Version + " to " + this.Version +
                                         " not defined.";

            string sInfoText = string.Empty;
            // The settings are copied into a separate list, so the Add and RemoveAt calls below
            // never change srcProject.SlaveSettings.
            SlaveSetting[] srcSettingList = new SlaveSetting[srcProject.SlaveSettings.Count];
            srcProject.SlaveSettings.CopyTo(srcSettingList, 0);
            List<SlaveSetting> migrationSlaveSettings = srcSettingList.ToList();

            OperationResult.Steps = 0;
            // Equal versions take the else branch. That branch logs a warning and returns succeed
            // = false even though nothing needed to change.
            if ((srcProject.Version != this.Version) && (SettingsMigration.IsMigrationDefined(srcProject.Version, this.Version)))
            {
                SettingMigration currentMigration = null;
                // Each pass of the do-loop runs one step. The for-loop rescans SettingsMigration
                // from index 0 and breaks after the first match. Example: source 5.10, target
                // 5.12, with entries 5.10->5.11 and 5.11->5.12. Pass one picks the first entry,
                // pass two picks the second, and its To equals Version, so the loop ends with
                // Steps = 2.
                do
                {
                    for (int i = 0; i < SettingsMigration.Count; i++)
                    {
                        // Before the first step is chosen, only entries whose From equals the
                        // source version get past this guard. After that, every entry is tested
                        // against the previous step's To.
                        if ((currentMigration != null) || (SettingsMigration[i].From.Equals(srcProject.Version)))
                        {
                            //if migration not initialized and src version found
                            //or if next migration to migrate found
                            if ((currentMigration == null &&
                                 SettingsMigration[i].From.Equals(srcProject.Version))
                                || (currentMigration.To.Equals(SettingsMigration[i].From)))
                            {
                                currentMigration = SettingsMigration[i];
                                bool bMigrationValid = false;
                                //save all changes in settings and application interface
                                if (!OperationResult.HwInterfaceChanged && SettingsMigration[i].HwInterfaceChanged)
                                {
                                    OperationResult.HwInterfaceChanged = true;
                                }
                                if (!OperationResult.ApplInterfaceChanged && SettingsMigration[i].ApplInterfaceChanged)
                                {
                                    OperationResult.ApplInterfaceChanged = true;
                                }
                                if (!String.IsNullOrEmpty(SettingsMigration[i].InfoText))
                                {
                                    // Each step's text is appended under its own "From -> To"
                                    // heading, so the final text lists the steps in the order they
                                    // ran.
                                    sInfoText += (Environment.NewLine + SettingsMigration[i].From +
                                                  " -> " + SettingsMigration[i].To + Environment.NewLine +
                                                  SettingsMigration[i].InfoText);
                                }

                                if (currentMigration.SettingsNode != null)
                                {
                                    // Any child node that lacks CodeDefine or Type, has a Type
                                    // other than "new" or "delete", or is a "new" without a name
                                    // or value leaves bMigrationValid false. That stops the step
                                    // and fails the whole migration.
                                    foreach (XmlNode SettingNode in currentMigration.SettingsNode.ChildNodes)
                                    {
                                        bMigrationValid = false;

                                        XmlAttribute xmlAtt = null;

                                        xmlAtt = SettingNode.Attributes["CodeDefine"];
                                        if (xmlAtt != null)
                                        {
                                            string sDefine = xmlAtt.Value;
                                            xmlAtt = SettingNode.Attributes["Type"];
                                            if (xmlAtt != null)
                                            {
                                                if (xmlAtt.Value.Equals("new"))
                                                {
                                                    // The new setting is built from the XML node, and
                                                    // its value is calculated against the source
                                                    // project's defines, not against the working list.
                                                    // Settings added by earlier steps therefore don't
                                                    // feed into this calculation.
                                                    SlaveSetting NewSetting = new SlaveSetting(null, SettingNode);
                                                    NewSetting.CalculateValue(null, srcProject.SlaveSettings.DefineCollection, true);

                                                    // A new setting is added without checking for an
                                                    // existing setting of the same name, so the working
                                                    // list can end up holding duplicates.
                                                    if (!string.IsNullOrEmpty(NewSetting.Name) && (NewSetting.Value != null))
                                                    {
                                                        migrationSlaveSettings.Add(NewSetting);
                                                        bMigrationValid = true;
                                                    }
                                                }
                                                else if (xmlAtt.Value.Equals("delete"))
                                                {
                                                    // Only the first setting whose Name equals the
                                                    // CodeDefine value is removed. A name that isn't
                                                    // found still counts as a valid entry.
                                                    int iDeleteIndex = -1;
                                                    for (int s = 0; s < migrationSlaveSettings.Count; s++)
                                                    {
                                                        if (migrationSlaveSettings[s].Name.Equals(sDefine))
                                                        {
                                                            iDeleteIndex = s;
                                                            break;
                                                        }
                                                    }
                                                    if (iDeleteIndex >= 0)
                                                    {
                                                        migrationSlaveSettings.RemoveAt(iDeleteIndex);
                                                    }

                                                    bMigrationValid = true;
                                                }
                                            }
                                        }
                                        if (!bMigrationValid)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // A step with no SettingsNode changes no settings but still
                                    // counts as valid, so it is applied and counted in Steps.
                                    bMigrationValid = true;
                                }
                                if (!bMigrationValid)
                                {
                                    // Failing here returns before the apply phase. Earlier steps
                                    // have only touched the working list, so _SlaveSettings is
                                    // left unchanged.
                                    OperationResult.succeed = false;
                                    OperationResult.ResultText = ("Setting adaption invalid ( " + currentMigration.From + " to " + currentMigration.To + " )");
                                    return OperationResult;
                                }
                                // After each step the result holds the info text gathered so far.
                                // The initial "not defined" message is gone from this point on.
                                OperationResult.succeed = true;
                                OperationResult.ResultText = sInfoText;
                                OperationResult.Steps++;
                                break;
                            }
                        }
                    }
                } while (!currentMigration.To.Equals(this.Version));

                // Apply phase. Only working settings whose names also exist in _SlaveSettings are
                // copied. Any other name, including names added by "new" entries that this version
                // doesn't define, is skipped.
                foreach (SlaveSetting migrationSetting in migrationSlaveSettings)
                {
                    try
                    {
                        if (_SlaveSettings.Contains(migrationSetting.Name))
                        {
                            // Read-only settings keep their default value list. Every matched
                            // setting gets the migrated value either way.
                            if (_SlaveSettings[migrationSetting.Name].Flags.bReadOnly != Tristate.True)
                            {
                                _SlaveSettings[migrationSetting.Name].ClearDefaultValueList();
                            }
                            _SlaveSettings[migrationSetting.Name].Value = migrationSetting.Value;

                            // The flags are read into a local, changed, and assigned back through
                            // the indexer's Flags setter.
                            SettingFlags f = _SlaveSettings[migrationSetting.Name].Flags;

                            //Set visibility of setting
                            if (migrationSetting.Flags.bVisible != Tristate.Undefined)
                            {
                                // This overload takes over only visibility, and only when the
                                // migrated setting defines it. The target keeps its own readonly,
                                // advanced and evaluate flags.
                                f.bVisible = migrationSetting.Flags.bVisible;
                            }
                            _SlaveSettings[migrationSetting.Name].Flags = f;
                        }
                    }
                    catch (KeyNotFoundException) // in case the setting is not found we have nothing to do in this implementation.
                    {
                        Logger.Instance.AppendToLogger(LogLevel.WARNING,
                            "Migration warning: (" + srcProject.Version + " to " + this.Version + ")\n\"" + migrationSetting.Name +
                            "\" not defined in new setting list");

                    }
                }

                _ProjectFile = srcProject.ProjectFile;

                OperationResult.succeed = true;
                // If no step supplied info text, ResultText stays empty, because the step loop
                // already replaced the "not defined" message with the empty sInfoText.
                if (!String.IsNullOrEmpty(sInfoText))
                {
                    OperationResult.ResultText = sInfoText;
                }

                //reset project save flag
                if (_isSaved)
                {
                    // A project that was saved is marked unsaved so the migrated values get
                    // written. A project that was already unsaved is left as it is.
                    ProjectSaved = false;
                }
            }
            else
            {
                // Nothing in this path sets ResultText, so the caller still sees the "not defined"
                // text from the start of the method.
                Logger.Instance.AppendToLogger(LogLevel.WARNING,
                    "Migration from " + srcProject.Version + " to " + this.Version + " not defined.");
            }

            return OperationResult;
        }

        /// <summary>
        /// Migrates from a stored configuration. The working collection is built from
        /// configuration.Setting, and the source version comes from configuration.SSCVersion.
        /// Unlike the project overload, it rejects duplicate new settings, copies all four flags,
        /// and leaves _ProjectFile unchanged.
        /// </summary>
        private MigrationResult RunSettingsMigration(ConfigurationType configuration)
        {
            MigrationResult OperationResult = new MigrationResult();

            OperationResult.ApplInterfaceChanged = false;
            OperationResult.HwInterfaceChanged = false;
            OperationResult.succeed = false;

            string sInfoText = string.Empty;
            SlaveSettingCollection migrationSlaveSettings = new SlaveSettingCollection(configuration.Setting);

            // Without a source version there is nothing to start the chain from, so the method
            // fails with the "unknown version" text before any step is looked up.
            if (String.IsNullOrEmpty(configuration.SSCVersion))
            {
                OperationResult.ResultText = string.Format("Settings adaption from \"unknown version\" to {0} not defined", this.Version);
                return OperationResult;
            }

            OperationResult.ResultText = string.Format("Settings adaption from {0} to {1} not defined",
                                                       configuration.SSCVersion,
                                         this.Version);
                                          
            OperationResult.Steps = 0;
            if ((configuration.SSCVersion != this.Version) && (SettingsMigration.IsMigrationDefined(configuration.SSCVersion, this.Version)))
            {
                SettingMigration currentMigration = null;
                // The configuration object is logged through its string form, together with both
                // versions.
                Logger.Instance.AppendToLogger("{0} | adapt settings from {1} to {2}.", configuration, configuration.SSCVersion, Version);
                
                // The step chaining works the same way as in the project overload: one matching
                // step per pass, until a step's To equals Version.
                do
                {
                    for (int i = 0; i < SettingsMigration.Count; i++)
                    {
                        if ((currentMigration != null) || (SettingsMigration[i].From.Equals(configuration.SSCVersion)))
                        {
                            //if migration not initialized and src version found
                            //or if next migration to migrate found
                            if ((currentMigration == null && SettingsMigration[i].From.Equals(configuration.SSCVersion))
                                || (currentMigration.To.Equals(SettingsMigration[i].From)))
                            {
                                currentMigration = SettingsMigration[i];
                                bool bMigrationValid = false;
                                //save all changes in settings and application interface
                                if (!OperationResult.HwInterfaceChanged && SettingsMigration[i].HwInterfaceChanged)
                                {
                                    OperationResult.HwInterfaceChanged = true;
                                }
                                
                                if (!OperationResult.ApplInterfaceChanged && SettingsMigration[i].ApplInterfaceChanged)
                                {
                                    OperationResult.ApplInterfaceChanged = true;
                                }
                                if (!String.IsNullOrEmpty(SettingsMigration[i].InfoText))
                                {
                                    // As in the project overload, each step starts on a new line.
                                    sInfoText += (Environment.NewLine + SettingsMigration[i].From + " -> " + SettingsMigration[i].To + Environment.NewLine + SettingsMigration[i].InfoText);
                                }

                                if (currentMigration.SettingsNode != null)
                                {
                                    foreach (XmlNode SettingNode in currentMigration.SettingsNode.ChildNodes)
                                    {
                                        bMigrationValid = false;

                                        XmlAttribute xmlAtt = null;

                                        xmlAtt = SettingNode.Attributes["CodeDefine"];
                                        if (xmlAtt != null)
                                        {
                                            string sDefine = xmlAtt.Value;
                                            xmlAtt = SettingNode.Attributes["Type"];
                                            if (xmlAtt != null)
                                            {
                                                if (xmlAtt.Value.Equals("new"))
                                                {
                                                    SlaveSetting newSetting = new SlaveSetting(null, SettingNode);
                                                    // Values are calculated against the working
                                                    // collection's defines, so settings added by earlier
                                                    // "new" entries can be referenced.
                                                    newSetting.CalculateValue(null, migrationSlaveSettings.DefineCollection, true);

                                                    if (!string.IsNullOrEmpty(newSetting.Name) && (newSetting.Value != null))
                                                    {
                                                        // A "new" entry whose name already exists in the
                                                        // working collection fails the whole migration at
                                                        // once. The message formats the setting object
                                                        // itself.
                                                        if (migrationSlaveSettings.Contains(newSetting.Name))
                                                        {
                                                            OperationResult.ResultText = string.Format("Failed to migrate configuration to current SSC version ({0}), the setting '{1}' is already defined in the current SSC", this.Version, newSetting);
                                                            OperationResult.succeed = false;
                                                            return OperationResult;
                                                        }

                                                        migrationSlaveSettings.Add(newSetting);
                                                        bMigrationValid = true;
                                                    }
                                                }
                                                else if (xmlAtt.Value.Equals("delete"))
                                                {
                                                    // A "delete" entry is accepted but removes nothing
                                                    // from the working collection. The named setting is
                                                    // still applied below if the target defines that
                                                    // name.
                                                    bMigrationValid = true;
                                                }
                                            }
                                        }
                                        if (!bMigrationValid)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    bMigrationValid = true;
                                }
                                if (!bMigrationValid)
                                {
                                    OperationResult.succeed = false;
                                    // Returning here skips the apply phase, so _SlaveSettings is
                                    // not touched by a failed chain.
                                    OperationResult.ResultText = "Setting adaption invalid ( " + currentMigration.From + " to " + currentMigration.To + " )";
                                    return OperationResult;
                                }

                                // The same per-step bookkeeping as the project overload:
                                // ResultText is replaced by the info text gathered so far, and
                                // Steps grows by one.
                                OperationResult.succeed = true;
                                OperationResult.ResultText = sInfoText;
                                OperationResult.Steps++;
                                break;
                            }
                        }
                    }
                } while (!currentMigration.To.Equals(Version));

                // Only names found in _SlaveSettings are applied. Values always replace the
                // target's values, and the default value list is kept only for read-only targets.
                foreach (SlaveSetting migrationSetting in migrationSlaveSettings)
                {
                    try
                    {
                        if (_SlaveSettings.Contains(migrationSetting.Name))
                        {
                            if (_SlaveSettings[migrationSetting.Name].Flags.bReadOnly != Tristate.True)
                            {
                                _SlaveSettings[migrationSetting.Name].ClearDefaultValueList();
                            }

                            _SlaveSettings[migrationSetting.Name].Value = migrationSetting.Value;

                            SettingFlags flags = SlaveSettings[migrationSetting.Name].Flags;

                            // Each of the four flags is copied only when the migrated setting
                            // defines it. Example: a migrated setting with bReadOnly = True and
                            // all other flags Undefined changes only the target's read-only flag.
                            if (migrationSetting.Flags.bAdvanced != Tristate.Undefined)
                            {
                                flags.bAdvanced = migrationSetting.Flags.bAdvanced;
                            }
                            if (migrationSetting.Flags.bEvaluate != Tristate.Undefined)
                            {
                                flags.bEvaluate = migrationSetting.Flags.bEvaluate;
                            }
                            if (migrationSetting.Flags.bReadOnly != Tristate.Undefined)
                            {
                                flags.bReadOnly = migrationSetting.Flags.bReadOnly;
                            }
                            if (migrationSetting.Flags.bVisible != Tristate.Undefined)
                            {
                                flags.bVisible = migrationSetting.Flags.bVisible;
                            }

                            SlaveSettings[migrationSetting.Name].Flags = flags;
                        }
                    }
                    catch (KeyNotFoundException) // in case the setting is not found we have nothing to do in this implementation.
                    {
                        // A missing key is logged as a warning and the loop carries on with the
                        // next setting, so one unknown name doesn't stop the others from being
                        // applied.
                        Logger.Instance.AppendToLogger(LogLevel.WARNING, 
                            "Migration warning: ({0} to {1})\n\"{2}\" not defined in new setting list", configuration.SSCVersion, this.Version, migrationSetting.Name);
                    }
                }

                // Reaching this point means every step was valid. ResultText keeps the gathered
                // info text, which is empty when no step supplied any.
                OperationResult.succeed = true;
                if (!String.IsNullOrEmpty(sInfoText))
                {
                    OperationResult.ResultText = sInfoText;
                }

                //reset project save flag
                if (_isSaved)
                {
                    ProjectSaved = false;
                }
            }
            else
            {
                // This covers both equal versions and versions with no defined chain, and it
                // returns the "not defined" result with succeed = false.
                Logger.Instance.AppendToLogger(LogLevel.WARNING, "Migration from {0} to {1} not defined", configuration.SSCVersion, this.Version);
            }

            return OperationResult;
        }
        
        /// <summary>
        /// Creates the file entries for Application and adds them to SlaveFiles. With
        /// overwriteApplfiles false, only names not already listed are added, so existing entries
        /// are kept. Any exception is logged rather than rethrown, and files added before the
        /// failure stay in the list.
        /// </summary>
        private void ReloadApplicationFiles(bool overwriteApplfiles)
        {
            if (Application == null) return;

            try
            {
                SlaveFile[] applfiles = SlaveFile.CreateApplicationSlaveFiles(Application);

                foreach (SlaveFile file in applfiles)
                {
                    if (overwriteApplfiles || !SlaveFiles.Contains(file.Name))
                    {
                        SlaveFiles.Add(file, true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Instance.AppendToLogger(SscModule.EPLANNER, new System.Exception("Failed to create application files", ex));
            }
        }

        /// <summary>
        /// The application's .h/.c pair is kept only when IgnoreApplicationName matches
        /// Application.Name. The object-dictionary header and each module dictionary header are
        /// removed whatever the ignore name is. Each removal is guarded by Contains, so names that
        /// are not listed are skipped.
        /// </summary>
        private void RemoveCurrentApplicationFiles(string IgnoreApplicationName)
        {
            if (Application != null)
            {
                // ignore the application specified by ignoreApplicationName - as this method is called by the application project when the application
                // name hes been changed but the files have not yet been created. -> not saved project behavior
                if (string.IsNullOrEmpty(IgnoreApplicationName) || (IgnoreApplicationName != Application.Name))
                {
                    if (SlaveFiles.Contains(Application.ApplicationFileName + ".h"))
                    {
                        SlaveFiles.Remove(Application.ApplicationFileName + ".h");
                    }
                    if (SlaveFiles.Contains(Application.ApplicationFileName + ".c"))
                    {
                        SlaveFiles.Remove(Application.ApplicationFileName + ".c");
                    }
                }

                if (SlaveFiles.Contains(Application.ApplicationOdFileName + ".h"))
                {
                    SlaveFiles.Remove(Application.ApplicationOdFileName + ".h");
                }
                // Module dictionary headers are only looked up when the application reports
                // modules. Each one is named from the module's OdFileName plus ".h".
                if (Application.ContainsModules)
                {
                    foreach (ObjectInfoCollection objDict in Application.ModuleDictionaries)
                    {
                        if (SlaveFiles.Contains(objDict.OdFileName + ".h"))
                        {
                            SlaveFiles.Remove(objDict.OdFileName + ".h");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new array of the 15 fixed values on each call, so a caller can change its copy
        /// without affecting later calls.
        /// </summary>
        public static ushort[] GetDefaultSscObjects()
        {
            return new ushort[] {0x1000, 0x1001, 0x1008, 0x1009, 0x100a, 0x1010, 0x1011, 0x1018, 0x10f0, 0x10f1,
                                                       0x10f3, 0x10f8, 0x1c00, 0x1c32, 0x1c33};
        }
        #endregion
    }
}
