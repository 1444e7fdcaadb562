/*
 * Turns a slave project's settings and its parsed application into generated slave source files,
 * an ESI device description and, when enabled, an EEPROM header. ParseApplicationFiles strips the
 * default SSC objects from a parsed application and auto-creates its PDO mapping and SyncManager
 * assignment objects. UpdateApplicationRelatedProjectSettings then brings the sample-application
 * switches, process data sizes, device profile and device name in line with whether an application
 * is loaded. CreateNewSourceFiles drives CodeGenerator and, for EEPROM content, writes a temporary
 * ESI through CreateDeviceDescription, converts it with EsiSiiHandler and deletes it again.
 * Progress from both generators is forwarded through gen_ProgressChanged while they run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ET9300Utilities.ApplicationHandler;
using ET9300Utilities.ET9300Project.ESI;
using System.Globalization;
using ET9300Utilities.ET9300Project.GenericSettingOption;

namespace ET9300Utilities.ET9300Project
{
    public static class SlaveProjectGlobalOptions
    {
        /// <summary>
        /// Built on every read from the per-user application data folder plus a fixed subfolder;
        /// the folder is not created here.
        /// </summary>
        public static string LocalProgramFolder
        {
            get
            {
                return Path.Combine(
                      Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                      @"Privalix Automation GmbH & Co. KG\ET9300 Tool");
            }
        }

    }
    /// <summary> Represents an EtherCAT slave project file.</summary>
    public partial class SlaveProject : AdminInstanceCheck, IDisposable
    {
        #region [Private Methods]

        private void UpdateApplicationRelatedProjectSettings()
        {
            Tristate readOnlyvalue = Tristate.False;
            // Every switch handled below gets this read-only state, so they are locked exactly
            // while an application is loaded; their values are forced to "0" in both cases.
            readOnlyvalue = Application != null ? Tristate.True : Tristate.False;


            if (SlaveSettings.Contains(SettingNames.TestApplication))
            {
                SlaveSettings[SettingNames.TestApplication].Value = "0";

                // The flags are copied out, changed and assigned back as a whole; if SettingFlags
                // is a value type, changing only the local copy would not reach the setting.
                SettingFlags testApplicationFlags = SlaveSettings[SettingNames.TestApplication].Flags;
                testApplicationFlags.bReadOnly = readOnlyvalue;
                SlaveSettings[SettingNames.TestApplication].Flags = testApplicationFlags;
            }

            if (SlaveSettings.Contains(SettingNames.TestApplicationReducedMemory))
            {
                SlaveSettings[SettingNames.TestApplicationReducedMemory].Value = "0";

                SettingFlags testApplicationFlags = SlaveSettings[SettingNames.TestApplicationReducedMemory].Flags;
                testApplicationFlags.bReadOnly = readOnlyvalue;
                SlaveSettings[SettingNames.TestApplicationReducedMemory].Flags = testApplicationFlags;
            }
            if (SlaveSettings.Contains(SettingNames.El9800Application))
            {
                SlaveSettings[SettingNames.El9800Application].Value = "0";

                SettingFlags testApplicationFlags = SlaveSettings[SettingNames.El9800Application].Flags;
                testApplicationFlags.bReadOnly = readOnlyvalue;
                SlaveSettings[SettingNames.El9800Application].Flags = testApplicationFlags;
            }

            if (SlaveSettings.Contains(SettingNames.Cia402SampleApplication))
            {
                SlaveSettings[SettingNames.Cia402SampleApplication].Value = "0";

                SettingFlags testApplicationFlags = SlaveSettings[SettingNames.Cia402SampleApplication].Flags;
                testApplicationFlags.bReadOnly = readOnlyvalue;
                SlaveSettings[SettingNames.Cia402SampleApplication].Flags = testApplicationFlags;
            }

            if (SlaveSettings.Contains(SettingNames.BootloaderSample))
            {
                SlaveSettings[SettingNames.BootloaderSample].Value = "0";

                SettingFlags testApplicationFlags = SlaveSettings[SettingNames.BootloaderSample].Flags;
                testApplicationFlags.bReadOnly = readOnlyvalue;
                SlaveSettings[SettingNames.BootloaderSample].Flags = testApplicationFlags;
            }

            // Looked up by a literal name rather than a SettingNames member, but treated the same
            // as the other sample switches.
            if (SlaveSettings.Contains("CiA402_DEVICE"))
            {
                SlaveSettings["CiA402_DEVICE"].Value = "0";

                SettingFlags testApplicationFlags = SlaveSettings["CiA402_DEVICE"].Flags;
                testApplicationFlags.bReadOnly = readOnlyvalue;
                SlaveSettings["CiA402_DEVICE"].Flags = testApplicationFlags;
            }

            if (SlaveSettings.Contains(SettingNames.SampleApplication))
            {
                SlaveSettings[SettingNames.SampleApplication].Value = "0";

                SettingFlags testApplicationFlags = SlaveSettings[SettingNames.SampleApplication].Flags;
                testApplicationFlags.bReadOnly = readOnlyvalue;
                SlaveSettings[SettingNames.SampleApplication].Flags = testApplicationFlags;
            }
            if (SlaveSettings.Contains(SettingNames.SampleApplicationInterface))
            {
                SlaveSettings[SettingNames.SampleApplicationInterface].Value = "0";

                SettingFlags testApplicationFlags = SlaveSettings[SettingNames.SampleApplicationInterface].Flags;
                testApplicationFlags.bReadOnly = readOnlyvalue;
                SlaveSettings[SettingNames.SampleApplicationInterface].Flags = testApplicationFlags;
            }
            // Without an application the setting is emptied.
            if (SlaveSettings.Contains(SettingNames.ApplicationFile))
            {
                // With an application file name of "MyApp" the value becomes #include "MyApp.h";
                // without an application it is empty.
                SlaveSettings[SettingNames.ApplicationFile].Value = Application != null ? string.Format("#include \"{0}.h\"", Application.ApplicationFileName) : string.Empty;

                SettingFlags testApplicationFlags = SlaveSettings[SettingNames.ApplicationFile].Flags;
                testApplicationFlags.bReadOnly = readOnlyvalue;
                SlaveSettings[SettingNames.ApplicationFile].Flags = testApplicationFlags;
            }

            if (Application != null)
            {
                // Rounds the length of the objects assigned through 0x1C12 (SyncManager 2,
                // outputs) up to a multiple of 4, e.g. 5 gives (5 + 3) / 4 * 4 = 8 and 8 stays 8.
                // Convert.ToUInt16 throws OverflowException if the result exceeds 65535.
                ushort length = Convert.ToUInt16((Application.GetProcessDataLength(0x1C12) + 3) / 4 * 4);
                // The setting only grows: a configured size larger than the application needs is
                // kept. It is reset to zero only when the length is 0 and the dictionary has no
                // 0x1C12 object at all.
                if ((ushort)SlaveSettings[SettingNames.MaxPdOutSize].FormattedValue < length)
                {
                    SlaveSettings[SettingNames.MaxPdOutSize].Value = string.Format("0x{0:X}", length);
                }
                else if (length == 0 && !Application.ObjectDictionary.Contains(0x1C12))
                {
                    SlaveSettings[SettingNames.MaxPdOutSize].Value = "0x0000";
                }
                // Same rounding and rules for the inputs, taken from 0x1C13 (SyncManager 3).
                length = Convert.ToUInt16((Application.GetProcessDataLength(0x1C13) + 3) / 4 * 4);
                if ((ushort)SlaveSettings[SettingNames.MaxPdInSize].FormattedValue < length)
                {
                    SlaveSettings[SettingNames.MaxPdInSize].Value = string.Format("0x{0:X}", length);
                }
                else if (length == 0 && !Application.ObjectDictionary.Contains(0x1C13))
                {
                    SlaveSettings[SettingNames.MaxPdInSize].Value = "0x0000";
                }

                // Only object 0x1000 (device type) is handled in this loop; any other default SSC
                // object index passes through without effect.
                foreach(ushort objectIndex in GetDefaultSscObjects())
                {
                    try
                    {
                        // The device type value packs the module profile into the high 16 bits and
                        // the device profile into the low 16 bits; UInt16.MaxValue counts as unset
                        // and becomes 0. E.g. module profile 0 and device profile 0x192 give
                        // "0x00000192".
                        if (objectIndex == 0x1000)
                        {
                            //update profile numbers
                            SlaveSettings[SettingNames.DeviceProfile0x1000].Value = string.Format(
                                "0x{0:X4}{1:X4}",
                                (Application.ObjectDictionary.ModuleProfile == UInt16.MaxValue ? 0 : Application.ObjectDictionary.ModuleProfile),
                                (Application.ObjectDictionary.DeviceProfile == UInt16.MaxValue ? 0 : Application.ObjectDictionary.DeviceProfile)
                                );
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged per object as a warning, so the loop and the rest of
                        // the update still run.
                        Logger.Instance.AppendToLogger(LogLevel.Warning, string.Format("Failed to apply setting for object 0x{0:X} : {1}", objectIndex, ex.Message));
                    }
                }
                SlaveSettings[SettingNames.DeviceName].Value = Application.Name;
            }
            else
            {
                // Without an application the device name and both process data sizes are reset to
                // fixed defaults, discarding values set earlier.
                SlaveSettings[SettingNames.DeviceName].Value = "SSC-Device";
                SlaveSettings[SettingNames.MaxPdInSize].Value = "0x0044";
                SlaveSettings[SettingNames.MaxPdOutSize].Value = "0x0044";

            }
        }


        #endregion

        #region [Public Methodes]

        /// <summary>
        /// Parses application files and creates a slave application
        /// </summary>
        /// <param name="files">The test device application files.</param>
        /// <returns>The slave application.</returns>
        public SlaveApplication ParseApplicationFiles(string[] files)
        {
            // The application is built from all given files together; the steps below then edit
            // its dictionaries in place before it is returned.
            SlaveApplication app = new SlaveApplication( ApplicationLogger.Instance,files);

            //remove default ssc objects since they are directly defined in ssc
            foreach(ushort objectIndex in GetDefaultSscObjects())
            {
                // A null ObjectDictionary is treated as not containing the object, so no removal
                // is tried.
                if(app.ObjectDictionary?.Contains(objectIndex) ?? false)
                {
                    Logger.Instance.AppendToLogger("The object 0x{0:X} is a default SSC object and will be ignored (defined in the application)", objectIndex);
                    app.ObjectDictionary.Remove(objectIndex);
                }
                if(app.ModuleDictionaries != null)
                {
                    // Each module dictionary is checked separately, so an object present in
                    // several places is logged and removed once per place.
                    for(int i = 0; i< app.ModuleDictionaries.Count; i++)
                    {
                        if(app.ModuleDictionaries[i].Contains(objectIndex))
                        {
                            Logger.Instance.AppendToLogger("The object 0x{0:X} is a default SSC object and will be ignored (defined in the application)", objectIndex);
                            app.ModuleDictionaries[i].Remove(objectIndex);
                        }
                    }
                }
            }

            // The alignment is only logged when it differs from 1 byte.
            ushort minMappingAlignment = GetExpectedPdoMappingAlignment();
            if(minMappingAlignment != 1)
            {
                Logger.Instance.AppendToLogger("PDO Mapping objects are aligned to {0}Byte (set due to '{1}' and 'ESC_xxBIT_ACCESS')",minMappingAlignment, SettingNames.CheckSmParamAlignment);
            }

            // Runs after the default objects are removed, so the generated mapping objects are
            // built from the application's own objects with the alignment found above; SyncManager
            // assignment objects are created next.
            app.AutoCreatePdoMappingObjects(ApplicationLogger.Instance, false, minMappingAlignment);
            app.AutoCreateSmAssignObjects(ApplicationLogger.Instance, false);

            
            return app;
        }


        public SlaveApplication ParseApplicationFile(string file)
        {
            // Wraps the single file in a one-element array and parses it like several files.
            return ParseApplicationFiles(new string[] { file});
        }

        /// <summary>Creates new header and c file in the specified folder based on the settings mentioned in the settings file</summary>
        /// <remarks>these files are normally the cfg files needed for the specific device</remarks>
        public SlaveFileCollection CreateNewSourceFiles()
        {
            SlaveFileCollection files = null;

            CodeGenerator gen = new CodeGenerator();
            try
            {
                // The handler is removed in the finally block, so a failing generation still
                // leaves no subscription on the generator.
                gen.ProgressChanged += new ProgressUpdateHandler(gen_ProgressChanged);
                files = gen.CreateNewSourceFiles(this);
            }
            finally
            {
                // Unsubscribing with a new delegate instance works because delegates compare equal
                // by target and method.
                gen.ProgressChanged -= new ProgressUpdateHandler(gen_ProgressChanged);
            }
            return files;
        }

        public void CreateNewSourceFiles(string outfolder)
        {
            CreateNewSourceFiles(outfolder, false);
        }

        /// <summary>
        /// With rawfile set the slave files are written unchanged; otherwise they go through the
        /// code generator with the evaluated settings. The configuration source file and the
        /// optional EEPROM header are written in both cases.
        /// </summary>
        public void CreateNewSourceFiles(string outfolder, bool rawfile)
        {
            CodeGenerator gen = new CodeGenerator();

            //Progress
            gen.ProgressChanged += new ProgressUpdateHandler(gen_ProgressChanged);

            //Erzeugen der Header und C Files im angegebenen Ordner
            ET9300Project.SlaveSettingCollection evaluateSettings = new ET9300Project.SlaveSettingCollection();
            // Only settings whose bEvaluate flag is exactly Tristate.True are handed to
            // GenerateCode; False and any other state are left out.
            for (int i = 0; i < _SlaveSettings.Count; i++)
            {
                if (_SlaveSettings[i].Flags.bEvaluate == Tristate.True)
                {
                    evaluateSettings.Add(_SlaveSettings[i]);
                }
            }

            if (rawfile)
            {
                for (int i = 0; i < _SlaveFiles.Count; i++)
                {
                    _SlaveFiles[i].CreateLocalFile(outfolder);
                }
            }
            else
            {
                gen.GenerateCode(_SlaveFiles, evaluateSettings, outfolder, _Options);
            }

            // Unlike GenerateCode this receives the full settings collection, not just the
            // evaluated ones.
            gen.CreateSlaveCfgSourceFile(_SlaveSettings, null, outfolder, false, this.Version);

            // Stays empty when EEPROM content is disabled; File.Exists returns false for an empty
            // path, so the whole EEPROM block below is then skipped.
            string eepromDescFile = string.Empty;
            if (CodeGenerator.EvaluateBooleanExpression(null, ET9300Project.SettingNames.CreateEepromContent, SlaveSettings))
            {
                // The ESI is written to a temporary file only as input for the EEPROM conversion
                // and is deleted at the end of the block.
                eepromDescFile = System.IO.Path.GetTempPath() + "\\" + "EcatSlaveESI.xml";
                CreateDeviceDescription(eepromDescFile);
            }

            //check for eeprom content file
            if (System.IO.File.Exists(eepromDescFile))
            {
                Logger.Instance.AppendToLogger("Create header file for EEPORM content");
                try
                {
                    List<DeviceDescription> deviceDesc = EsiSiiHandler.GetDeviceDescriptions(eepromDescFile);
                    byte[] eepromData = null;
                    // A missing or empty description list leaves eepromData null, which leads to
                    // the "device description empty" warning further down.
                    if (deviceDesc == null || deviceDesc.Count == 0)
                    {
                        Logger.Instance.AppendToLogger(LogLevel.Warning, "The generated ESI file \"" + eepromDescFile + "\" doesn't contain a device description");
                    }
                    else
                    {

                        if (deviceDesc.Count > 1)
                        {
                            Logger.Instance.AppendToLogger(LogLevel.Warning, "The generated ESI file \"" + eepromDescFile + "\" contains multiple device description (the first one will be used).");
                        }
                        try
                        {
                            // Only the first device description is converted; the EepromEmulation
                            // setting's formatted value is cast to bool and passed along.
                            eepromData = EsiSiiHandler.GetEEPROMContent(deviceDesc[0], (bool)SlaveSettings[SettingNames.EepromEmulation].FormattedValue);
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.AppendToLogger(LogLevel.Warning, string.Format("Create EEPROM data failed. {0}", ex.Message));
                        }
                    }
                    if (eepromData != null)
                    {
                        int eepromSize = 0;
                        // The size is parsed as hexadecimal after removing "0x", e.g. "0x800"
                        // gives 2048; a value that does not parse throws and ends up in the outer
                        // catch.
                        eepromSize = int.Parse(SlaveSettings[SettingNames.EepromSize].Value.Replace("0x", ""), NumberStyles.AllowHexSpecifier);

                        //write array and comment to C-File
                        EsiSiiHandler.CreateSscEepromHeader(eepromData, System.IO.Path.Combine(outfolder, "eeprom.h"), eepromSize,
                            "/*" + Environment.NewLine + "The EEPROM data is created based on the information in the file \""
                            + eepromDescFile + "\"" + Environment.NewLine + "*/");
                        Logger.Instance.AppendToLogger(LogLevel.Info, "Create header file for EEPORM content finished");
                    }
                    else
                    {
                        Logger.Instance.AppendToLogger(LogLevel.Warning, "Create header file for EEPORM content failed (device description empty)");
                    }
                }
                catch
                {
                    // Any exception in the EEPROM block, including the size parsing, is reduced to
                    // this one warning so source generation still counts as finished.
                    Logger.Instance.AppendToLogger(LogLevel.Warning, "Create header file for EEPORM content failed.");
                }

                //delete temporary eeprom description
                try
                {
                    // A failed delete is ignored; the temporary file may then remain in the temp
                    // folder.
                    System.IO.File.Delete(eepromDescFile);
                }
                catch
                {

                }
            }

            gen.ProgressChanged -= new ProgressUpdateHandler(gen_ProgressChanged);
        }
        /// <summary>
        /// Shared by CodeGenerator and EsiGenerator to pass their progress on through this
        /// project's own progress event.
        /// </summary>
        void gen_ProgressChanged(int CurVal, int maximum, string Text)
        {
            OnProgressChanged(CurVal, maximum, Text);
        }




        /// <summary>Erzeugt aus dem aktuellen Slave Projekt eine EtherCAT Slave Information (ESI) </summary>
        /// <param name="esiFile">Output file</param>
        public void CreateDeviceDescription(string esiFile)
        {
            // Also called by CreateNewSourceFiles to write the temporary ESI for the EEPROM
            // header, so its progress appears in the same event.
            EsiGenerator gen = new EsiGenerator();
            gen.ProgressChanged += new ProgressUpdateHandler(gen_ProgressChanged);
            gen.CreateDeviceDescription(this, esiFile);
            gen.ProgressChanged -= new ProgressUpdateHandler(gen_ProgressChanged);
        }

        #endregion

        #region [Static Methode]

        /// <summary>
        /// Both paths must be absolute, since new Uri throws UriFormatException for a relative
        /// string. E.g. from C:\proj\a.esp to C:\proj\src\b.c the relative URI is "src/b.c", which
        /// becomes src\b.c.
        /// </summary>
        private static string MakeRelativePath(string fromPath, string toPath)
        {
            if (String.IsNullOrEmpty(fromPath)) throw new ArgumentNullException("fromPath");
            if (String.IsNullOrEmpty(toPath)) throw new ArgumentNullException("toPath");

            Uri fromUri = new Uri(fromPath);
            Uri toUri = new Uri(toPath);

            // Paths with different URI schemes cannot be related, so the target is returned
            // unchanged.
            if (fromUri.Scheme != toUri.Scheme) { return toPath; } // path can't be made relative.

            // Unescaping turns encoded characters such as %20 back into spaces so the result is a
            // plain path.
            String relativePath = Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString());
            if (toUri.Scheme.ToUpperInvariant() == "FILE")
            {
                relativePath = relativePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            }

            return relativePath;
        }

        private string MakeAbsolutePath(string fromPath, string toPath)
        {
            if (String.IsNullOrEmpty(fromPath)) throw new ArgumentNullException("fromPath");
            if (String.IsNullOrEmpty(toPath)) throw new ArgumentNullException("toPath");

            // One leading backslash is dropped, so "\src\b.c" is treated as relative to fromPath
            // instead of as rooted at the drive.
            if (toPath.StartsWith(@"\"))
            {
                toPath = toPath.Substring(1);
            }
            if (!System.IO.Path.IsPathRooted(toPath))
            {
                // fromPath is treated as a directory here: "C:\proj" and "src\b.c" give
                // C:\proj\src\b.c, with ".." parts resolved by GetFullPath; rooted paths are
                // returned as they are.
                toPath = Path.GetFullPath(Path.Combine(fromPath, toPath));
            }
            return toPath;


        }

        #endregion
    }
}
