/*
 * Generates slave source files by resolving C preprocessor conditions in template files against a
 * collection of settings. GenerateCode optionally patches the inputs, passes them through
 * CreateNewSourceFiles, then writes text content line by line and binary content as bytes into the
 * output folder. While a text file is evaluated, #if lines go to HandleIfBlock and
 * CODE_INSERT_START markers go to HandleCodeBlock. The two call each other and return the index of
 * the last line consumed, or -1 to abort. ComputeCompilerCommand classifies each condition through
 * EvaluateExpression, and CreateSlaveCfgSourceFile separately builds ecat_def.h from an embedded
 * template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace ET9300Utilities.ET9300Project
{
    public class AdminInstanceCheck
    {
        public AdminInstanceCheck()
        {
        }
    }

    /// <summary>
    /// AssemblyInfo
    /// </summary>
    public class AssemblyInfo
    {
        /// <summary>
        /// AssemblyVersionString
        /// </summary>
        public static string AssemblyVersionString => AssemblyVersion.ToString();

        /// <summary>
        /// AssemblyVersion
        /// </summary>
        public static System.Version AssemblyVersion => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// Get Product Assembly
        /// </summary>        
        public static string AssemblyProduct
        {
            get
            {
                // Only the product attribute declared on the assembly running this code is read;
                // without one, an empty string is returned rather than null.
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }
    }

    public class CodeGenerator : AdminInstanceCheck
    {
        /// <summary>
        /// Resolved from Logger.Instance on each access, so no logger reference is stored in the
        /// generator.
        /// </summary>
        private static Logger logger => Logger.Instance;

        public event ET9300Utilities.ET9300Project.ProgressUpdateHandler ProgressChanged;

        #region Constructors

        public CodeGenerator()
        {
        }

        #endregion

        #region Code Generation

        private bool GenerateCode(SlaveProject project, string outputfolder)
        {
            // Unpacks the project into its files, settings and options for the overload below.
            return GenerateCode(project.SlaveFiles, project.SlaveSettings, outputfolder, project.Options);
        }

        /// <summary>
        /// Returns true only when every evaluated file was written. A folder that cannot be created
        /// throws, with the original exception as the inner exception. A failed write of a single
        /// file is logged and turns the result false without stopping the remaining files.
        /// </summary>
        internal bool GenerateCode(ET9300Utilities.ET9300Project.SlaveFileCollection InputFiles, ET9300Utilities.ET9300Project.SlaveSettingCollection ConfigDefines, string OutputFolder, Options options)
        {
            bool retValue = true;

            if (!Directory.Exists(OutputFolder))
            {
                try
                {
                    Directory.CreateDirectory(OutputFolder);
                }
                catch (Exception e)
                {
                    throw new Exception("create source files output folder failed", e);
                }
            }

            // Checked again after creation; if the folder is still missing, the else branch logs
            // and returns false.
            if (Directory.Exists(OutputFolder))
            {
                ET9300Utilities.ET9300Project.SlaveFileCollection EvaluatedFileCollection = null;
                // When a patch file is present, the patched copies produced by PatchHandler are
                // evaluated instead of the input files.
                if (InputFiles.PatchFile != null)
                {
                    EvaluatedFileCollection = CreateNewSourceFiles(PatchHandler.CreatePatchedFiles(InputFiles), ConfigDefines, options);
                }
                else
                {
                    EvaluatedFileCollection = CreateNewSourceFiles(InputFiles, ConfigDefines, options);
                }

                // A null collection, returned when there are no settings, or an empty one writes
                // nothing and leaves the result true.
                if ((EvaluatedFileCollection != null) && (EvaluatedFileCollection.Count > 0))
                {
                    foreach (ET9300Utilities.ET9300Project.SlaveFile file in EvaluatedFileCollection)
                    {
                        bool bWritten = true;
                        // Text content goes through WriteNewFile and binary content is written
                        // unchanged; content of any other type is neither written nor counted as a
                        // failure. File names are appended to the folder with a backslash
                        // separator.
                        if (file.Content is string[])
                        {
                            bWritten = WriteNewFile(OutputFolder + "\\" + file.Name, (string[])file.Content);
                            if (bWritten)
                                logger.AppendToLogger(SscModule.Codegenerator, "\"" + file.Name + "\" : new file written");
                        }
                        else if (file.Content is byte[])
                        {
                            try
                            {
                                File.WriteAllBytes(OutputFolder + "\\" + file.Name, (byte[])file.Content);
                            }
                            catch (Exception)
                            {
                                bWritten = false;
                                logger.AppendToLogger(SscModule.Codegenerator, "\"" + file.Name + "\" :  failed to create binary file");
                            }
                        }
                        if (!bWritten)
                            retValue = false;
                    }
                }
            }
            else
            {
                logger.AppendToLogger(SscModule.Codegenerator, "--> Output folder don't exits and create output folder failed => Create new files abort");
                retValue = false;
            }
            return retValue;
        }

        #endregion

        #region New File management

        internal ET9300Utilities.ET9300Project.SlaveFileCollection CreateNewSourceFiles(ET9300Utilities.ET9300Project.SlaveProject project)
        {
            // Evaluates the project's files without writing them, returning the same collection
            // GenerateCode would write.
            return CreateNewSourceFiles(project.SlaveFiles, project.SlaveSettings, project.Options);
        }

        /// <summary>
        /// Returns null when the settings are null or empty. Otherwise each input file is skipped,
        /// copied unchanged, or replaced by a copy whose lines are filtered by the settings. Files
        /// are copied unchanged when they hold binary content, are user files, or are text files
        /// whose evaluation aborted. A file whose content is neither a string array nor a byte
        /// array is left out of the result.
        /// </summary>
        private ET9300Utilities.ET9300Project.SlaveFileCollection CreateNewSourceFiles(ET9300Utilities.ET9300Project.SlaveFileCollection InputFiles, ET9300Utilities.ET9300Project.SlaveSettingCollection ConfigDefines, Options options)
        {
            ET9300Utilities.ET9300Project.SlaveFileCollection EvaluatedFileCollection = new ET9300Utilities.ET9300Project.SlaveFileCollection();
            // The product name prefixes the deletion comments inserted when AddDeleteComment is
            // set.
            string toolstring = AssemblyInfo.AssemblyProduct;

            if ((ConfigDefines != null) && (ConfigDefines.Count > 0))
            {
                EvaluatedFileCollection.Clear();
                foreach (ET9300Utilities.ET9300Project.SlaveFile file in InputFiles)
                {
                    // The activation expression is normalized with all whitespace removed, so "FOO
                    // && BAR" is evaluated as "FOO&&BAR". Only an inactive result skips the file,
                    // so unknown or failing expressions keep it.
                    if (!file.ActiveExpression.Equals(string.Empty))
                    {
                        if (ComputeCompilerCommand(NormalizeLine(file.ActiveExpression, true, true), ConfigDefines) == SrcCodeType.inactive)
                        {
                            logger.AppendToLogger(SscModule.Codegenerator, "\"" + file.Name + "\" :  skipped (" + file.ActiveExpression + ")");
                            continue;
                        }
                    }

                    // The name match is exact and case-sensitive; ecat_def.h is produced from the
                    // settings by CreateSlaveCfgSourceFile instead.
                    if (file.Name.Equals("ecat_def.h"))
                    {
                        //do not create this file now
                        continue;
                    }

                    SlaveFile framed_file = file;
                    if (file.Content is byte[])
                    {
                        EvaluatedFileCollection.Add(framed_file);
                        continue;
                    }

                    List<string> lOut = new List<string>();
                    if (options != null)
                    {
                        if (options.DumpFileEvaluationProgress)
                            logger.AppendToLogger(SscModule.Codegenerator, "\"" + file.Name + "\" : start evaluate file ");
                    }
                    List<string> NewFile = new List<string>();
                    bool isOK = true;
                    if (framed_file.Content is String[])
                    {
                        // Files flagged as user files keep their text untouched.
                        if (framed_file.Flags.HasFlag(FileFlags.UserFile))
                        {
                            EvaluatedFileCollection.Add(framed_file);
                            if (options != null)
                            {
                                if (options.DumpFileEvaluationProgress)
                                    logger.AppendToLogger(SscModule.Codegenerator, "\"" + file.Name + "\" : was not evaluated (user file)");
                            }
                            continue;
                        }

                        // The lines are cloned because HandleIfBlock may rewrite an #elif to #if
                        // inside the array it is given; the clone keeps the file's stored content
                        // unchanged.
                        string[] OrigFile = (string[])((string[])framed_file.Content).Clone();
                        // Each handler returns the index of the last line it consumed, so the
                        // loop's increment resumes right after a whole #if block or code insert
                        // block. A negative index means an unexpected condition was met.
                        for (int ii = 0; ii < OrigFile.Length; ii++)
                        {
                            if (NormalizeLine(OrigFile[ii], true, false).Contains("#if"))
                            {
                                // The top level starts as unmanaged, which is neither active nor
                                // inactive, so the header is evaluated and its lines are kept or
                                // dropped by its own result.
                                ii = HandleIfBlock(ref NewFile, SrcCodeType.unmanaged, OrigFile, ii, ConfigDefines, options, toolstring);
                            }
                            else if (OrigFile[ii].Contains(@"/*CODE_INSERT_START"))
                            {
                                ii = HandleCodeBlock(ref NewFile, SrcCodeType.unmanaged, OrigFile, ii, ConfigDefines, options, toolstring);
                            }
                            else
                                NewFile.Add(OrigFile[ii]);
                            if (ii < 0)
                            {
                                isOK = false;
                                break;
                            }
                        }

                        // An aborted evaluation keeps the original, unevaluated file, so the
                        // output still contains every file.
                        if (isOK)
                            EvaluatedFileCollection.Add(new SlaveFile(framed_file, NewFile.ToArray()));
                        else
                        {
                            EvaluatedFileCollection.Add(framed_file);
                        }
                        if (options != null)
                        {
                            if (options.DumpFileEvaluationProgress)
                                logger.AppendToLogger(SscModule.Codegenerator, "\"" + file.Name + "\" : evaluate file finished");
                        }
                    }
                }
            }
            else
            {
                logger.AppendToLogger(SscModule.Codegenerator, "--> Create new files : Code define list is empty!");
                // Null tells GenerateCode there is nothing to write.
                EvaluatedFileCollection = null;
            }
            return EvaluatedFileCollection;
        }

        #endregion

        #region Configurator File Generation

        /// <summary>
        /// creates a slave configurator source code file from the current setting settings
        /// </summary>
        /// <param name="DstDir">destiniation folder the file should be placed</param>
        /// <param name="bSSCFile">destination file format (true ... *.SSC, false ... *.H)</param>
        public void CreateSlaveCfgSourceFile(SlaveProject slaveproject, string DstDir, bool bSSCFile, string SscVersion)
        {
            CreateSlaveCfgSourceFile(slaveproject.SlaveSettings, slaveproject.Conflicts, DstDir, bSSCFile, SscVersion);
        }

        /// <summary>
        /// Builds ecat_def.h in DstDir, overwriting any existing file, in two passes. First, the
        /// embedded template is expanded into outputlines: code insert blocks are resolved, the SSC
        /// version is appended and version defines are added. Then each output line containing
        /// "[Name]" for a setting group is replaced by that group's setting code, and a
        /// "[DefineConflicts]" line is replaced by conflict code. Marker lines themselves are never
        /// written, and conflict code is written only for the *.SSC format with a non-null conflict
        /// list.
        /// </summary>
        public void CreateSlaveCfgSourceFile(SlaveSettingCollection ConfigDefines, SettingsConflictCollection ConflictList, string DstDir, bool bSSCFile, string SscVersion)
        {
            const string NewLineDelimiter = "\r\n";
            string[] strlines = null;

            List<string> outputlines = new List<string>();

            // The file is written in ASCII encoding, with append set to false.
            TextWriter twFile = new StreamWriter(DstDir + "\\ecat_def.h", false, System.Text.Encoding.ASCII);

            bool bContentPlaced = false;
            List<DefineGroup> GroupList = new List<DefineGroup>();
            int GroupIndex = -1;
            string[] ToolVersion = null;
            if (SscVersion != null)
            {
                // For example, "5.12" yields SSC_VERSION_MAJOR 5 and SSC_VERSION_MINOR 12. A
                // single component emits only the major define, and components after the second
                // are ignored.
                ToolVersion = SscVersion.Split(new char[] { '.' });
            }
            else
                ToolVersion = new string[0];
            // The template is split on CRLF only, so its lines must use Windows line endings to be
            // separated.
            strlines = ET9300Utilities.ET9300Project.Properties.Resources.CfgSourceFileStructure.Split(new string[] { NewLineDelimiter }, StringSplitOptions.None);

            for (int ii = 0; ii < strlines.Length; ii++)
            {
                if (strlines[ii].Contains(@"/*CODE_INSERT_START"))
                {
                    // Options are null here, so no deletion comments or progress logs are produced
                    // and the tool string defaults to empty.
                    ii = HandleCodeBlock(ref outputlines, SrcCodeType.unmanaged, strlines, ii, ConfigDefines, null);
                }
                else if (strlines[ii].StartsWith(@"------  SSC version : ") && (SscVersion != null))
                {
                    // The version is appended directly after the template line's label text.
                    outputlines.Add(strlines[ii] + SscVersion);
                }
                else if (strlines[ii].Contains("[VersionDefine]"))
                {
                    //add version information
                    if (ToolVersion.Length >= 1)
                        outputlines.Add("#define SSC_VERSION_MAJOR " + ToolVersion[0]);
                    if (ToolVersion.Length >= 2)
                        outputlines.Add("#define SSC_VERSION_MINOR " + ToolVersion[1]);
                }
                else
                    outputlines.Add(strlines[ii]);
            }


            ///now order the settings and add it to the appropriate line positions
            foreach (SlaveSetting setting in ConfigDefines)
            {
                // Settings without a FileArea have no marker and are not written to the file.
                if (!string.IsNullOrEmpty(setting.FileArea))
                {
                    // Groups are created in the order their FileArea first appears, and settings
                    // keep their collection order within a group.
                    GroupIndex = GetGroupIndex(GroupList, setting.FileArea);
                    if (GroupIndex >= 0)
                    {
                        // The setting is added to the matching group's SettingList through the
                        // array copy, and GroupList is then rebuilt from that array.
                        DefineGroup[] groupArray = GroupList.ToArray();
                        groupArray[GroupIndex].SettingList.Add(setting);
                        GroupList = groupArray.ToList();
                    }
                    else
                    {
                        DefineGroup NewGroup = new DefineGroup(setting.FileArea);
                        NewGroup.SettingList = new List<SlaveSetting>();
                        NewGroup.SettingList.Add(setting);
                        GroupList.Add(NewGroup);
                    }
                }
            }
            ///write the file
            foreach (string line in outputlines)
            {
                // Groups are tried in order for each line. bContentPlaced is reset after every
                // non-matching group, so it is true only when the loop ended on a group marker or
                // the conflict marker. The conflict marker is only checked inside this loop, so it
                // is handled only when at least one group exists.
                foreach (DefineGroup grp in GroupList)
                {
                    if (line.Contains("[" + grp.Name + "]"))
                    {
                        foreach (SlaveSetting item in grp.SettingList)
                        {
                            // Lines of one setting are joined with Environment.NewLine; nothing is
                            // written between consecutive settings here.
                            twFile.Write(string.Join(System.Environment.NewLine, item.CreateSourceCode(bSSCFile)));
                        }
                        bContentPlaced = true;
                        break;
                    }
                    else if (line.Contains("[DefineConflicts]"))
                    {
                        if (bSSCFile && (ConflictList != null))
                        {
                            foreach (var cflicts in ConflictList)
                            {
                                var codelines = cflicts.CreateSourceCode();
                                if (codelines != null)
                                    twFile.Write(string.Join(System.Environment.NewLine, codelines));
                            }
                        }

                        bContentPlaced = true;
                        break;
                    }
                    bContentPlaced = false;
                }

                if (!bContentPlaced)
                {
                    twFile.Write(line + System.Environment.NewLine);
                }
            }
            twFile.Close();
            twFile.Dispose();
        }

        /// <summary>
        /// Linear search with exact, case-sensitive name comparison; returns -1 for a null list or
        /// a name not present.
        /// </summary>
        private int GetGroupIndex(List<DefineGroup> GroupList, string GroupName)
        {
            if (GroupList != null)
            {
                for (int i = 0; i < GroupList.Count; i++)
                {
                    if (GroupList[i].Name.Equals(GroupName))
                        return i;
                }
                return -1;
            }
            else
                return -1;

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Consumes the #if block starting at _CurLine up to its matching #endif. It returns that
        /// #endif's index, the last line index if no #endif follows, or -1 on an unexpected
        /// condition. When a condition resolves to active or inactive, the directives are dropped
        /// and only the taken branch's lines are kept; when it is unknown, every directive and
        /// branch is copied for the C compiler. Under an inactive parent nothing is emitted, but
        /// nested blocks are still walked so the matching #endif is found. Example: with FOO set,
        /// "#if FOO / a / #else / b / #endif" emits only "a".
        /// </summary>
        private int HandleIfBlock(ref List<string> _OutputContent, SrcCodeType _ParentCodeType, string[] Lines, int _CurLine, SlaveSettingCollection ConfigDefines, Options options, string _ParentToolString = "")
        {
            int currentLine = _CurLine;
            string normalizedLine = NormalizeLine(Lines[currentLine], true, false);
            bool bEvalPath = false;
            SrcCodeType NewCodeType = _ParentCodeType;
            int iStartInactiveLine = -1;
            string strNewIfPath = "";
            bool bAddComment = false; ;
            bool bIsCommentBlock = false;
            if (options != null)
                bAddComment = options.AddDeleteComment;
            // Under an inactive parent the header is not evaluated, and NewCodeType stays inactive
            // for the whole block.
            if (_ParentCodeType != SrcCodeType.inactive)
            {
                ///check current header
                NewCodeType = ComputeCompilerCommand(normalizedLine, ConfigDefines);
                // iStartInactiveLine marks where a dropped range starts; it feeds the deletion
                // comment and the log when the range closes.
                if (NewCodeType == SrcCodeType.inactive)
                    iStartInactiveLine = currentLine;
                strNewIfPath = normalizedLine;
            }
            // An unexpected parent aborts only after the header was evaluated; the -1 is passed up
            // through every enclosing handler.
            if (_ParentCodeType == SrcCodeType.unexpected)
                return -1;
            // Only a header that did not resolve to active or inactive is copied, which leaves the
            // decision to the compiler.
            if (_ParentCodeType != SrcCodeType.inactive && NewCodeType != SrcCodeType.active && NewCodeType != SrcCodeType.inactive)
            {
                _OutputContent.Add(Lines[currentLine]);
            }

            while ((!normalizedLine.Contains("#endif") || bIsCommentBlock) && (currentLine < (Lines.Length - 1)))
            {
                // A nested handler that returned -1 ends this block with -1 too.
                if (currentLine != -1)
                {
                    currentLine++;
                    normalizedLine = NormalizeLine(Lines[currentLine], true, false);
                }
                else
                    return -1;
                if (Lines[currentLine].Contains("/*"))
                    bIsCommentBlock = true;
                if (Lines[currentLine].Contains("*/"))
                    bIsCommentBlock = false;

                // A code insert block is resolved with this branch's type, so when the branch is
                // inactive it is not consumed as a block and its lines are dropped here one by
                // one.
                if (Lines[currentLine].Contains(@"/*CODE_INSERT_START"))
                {
                    bIsCommentBlock = false;
                    currentLine = HandleCodeBlock(ref _OutputContent, NewCodeType, Lines, currentLine, ConfigDefines, options, _ParentToolString);
                }
                else if ((normalizedLine.Contains("#if")) && (!bIsCommentBlock))
                {
                    // A nested #if is evaluated with this branch's type and returns at its #endif.
                    currentLine = HandleIfBlock(ref _OutputContent, NewCodeType, Lines, currentLine, ConfigDefines, options, _ParentToolString);
                }
                else if (normalizedLine.Contains("#elif") || (normalizedLine.Contains("#else") && (!bIsCommentBlock)))
                {
                    if (_ParentCodeType != SrcCodeType.inactive)
                    {
                        // bEvalPath is set once a branch has been taken, and from then on every
                        // later branch stays inactive. An unknown header leaves all branches
                        // unevaluated.
                        if ((NewCodeType != SrcCodeType.unknown) && (!bEvalPath))
                        {
                            if (NewCodeType == SrcCodeType.active)
                            {
                                // The branch before this directive was taken, so this and all
                                // later branches are dropped, starting a dropped range here.
                                bEvalPath = true;
                                NewCodeType = SrcCodeType.inactive;
                                iStartInactiveLine = currentLine;
                                if (normalizedLine.Contains("#elif"))
                                    strNewIfPath = normalizedLine;
                                else
                                    strNewIfPath = strNewIfPath + " " + normalizedLine;
                            }
                            else if (NewCodeType == SrcCodeType.inactive)
                            {
                                // After only false branches, each #elif is evaluated. A false
                                // result extends the dropped range, and a true result closes it
                                // and takes this branch. An unknown result turns this #elif into
                                // the first directive left for the compiler.
                                if (normalizedLine.Contains("#elif"))
                                {
                                    NewCodeType = ComputeCompilerCommand(normalizedLine, ConfigDefines);
                                    if (NewCodeType == SrcCodeType.inactive)
                                    {
                                        strNewIfPath = strNewIfPath + " " + normalizedLine;
                                        if (iStartInactiveLine < 0)
                                            iStartInactiveLine = currentLine;
                                    }
                                    else if (NewCodeType == SrcCodeType.active)
                                    {
                                        if (iStartInactiveLine > 0)
                                        {
                                            if (bAddComment)
                                                _OutputContent.Add(@"/*" + _ParentToolString + " :(" + strNewIfPath + ") lines " + iStartInactiveLine.ToString() + " to " + currentLine.ToString() + " deleted*/");
                                            if (options != null)
                                            {
                                                if (options.DumpFileEvaluationProgress)
                                                    logger.AppendToLogger(SscModule.Codegenerator, @"	delete lines " + iStartInactiveLine.ToString() + " to " + currentLine.ToString() + " (" + strNewIfPath + ")");
                                            }

                                            iStartInactiveLine = -1;
                                            strNewIfPath = "";
                                        }
                                    }
                                    else if (NewCodeType == SrcCodeType.unknown)
                                    {
                                        // The #elif is rewritten to #if in this evaluation's copy of the lines,
                                        // because its earlier siblings were removed and an emitted
                                        // #elif would have no opening #if.
                                        Lines[currentLine] = Lines[currentLine].Replace("#elif", "#if");
                                        logger.AppendToLogger(SscModule.Codegenerator, LogLevel.Warning, "Unknown define \"" + normalizedLine + "\"within known #if block");
                                    }
                                }
                                else
                                {
                                    // An #else after only false branches is taken, and any open
                                    // dropped range closes at this line.
                                    NewCodeType = SrcCodeType.active;
                                    if (iStartInactiveLine > 0)
                                    {
                                        if (bAddComment)
                                            _OutputContent.Add(@"/*" + _ParentToolString + " :(" + strNewIfPath + ") lines " + iStartInactiveLine.ToString() + " to " + currentLine.ToString() + " deleted*/");
                                        if (options != null)
                                        {
                                            if (options.DumpFileEvaluationProgress)
                                                logger.AppendToLogger(SscModule.Codegenerator, @"	delete lines " + iStartInactiveLine.ToString() + " to " + currentLine.ToString() + " (" + strNewIfPath + ")");
                                        }
                                        iStartInactiveLine = -1;
                                        strNewIfPath = "";
                                    }
                                }
                            }
                            else
                            {
                                // Reached when the header evaluated as unexpected; the block is
                                // aborted.
                                return -1;
                            }
                        }

                        ///add #elif #else
                        if (NewCodeType != SrcCodeType.active && NewCodeType != SrcCodeType.inactive)
                            _OutputContent.Add(Lines[currentLine]);
                    }
                }
                else if (normalizedLine.Contains("#endif") && (!bIsCommentBlock))
                {
                    if (NewCodeType != SrcCodeType.active && NewCodeType != SrcCodeType.inactive)
                        _OutputContent.Add(Lines[currentLine]);
                    // A dropped range still open at #endif closes here, for example after a taken
                    // #if followed by an #else.
                    if (iStartInactiveLine > 0)
                    {
                        if (bAddComment)
                            _OutputContent.Add(@"/*" + _ParentToolString + " :(" + strNewIfPath + ") lines " + iStartInactiveLine.ToString() + " to " + currentLine.ToString() + " deleted*/");
                        if (options != null)
                        {
                            if (options.DumpFileEvaluationProgress)
                                logger.AppendToLogger(SscModule.Codegenerator, @"	delete lines " + iStartInactiveLine.ToString() + " to " + currentLine.ToString() + " (" + strNewIfPath + ")");
                        }
                        iStartInactiveLine = -1;
                        strNewIfPath = "";
                    }
                }
                else if (NewCodeType != SrcCodeType.inactive)
                    _OutputContent.Add(Lines[currentLine]);
            }
            return currentLine;
        }

        private int HandleCodeBlock(ref List<string> _OutputContent, SrcCodeType _ParentCodeType, string[] Lines, int _CurLine, SlaveSettingCollection ConfigDefines, Options options, string _ParentToolString = "")
        {
            int currentLine = _CurLine;
            Regex myreg = new Regex(@"/\*CODE_INSERT_START \((?<codeblock>.*)\)\*/");
            Match mymatch = myreg.Match(Lines[currentLine], 0);
            SlaveSetting item = null;
            SrcCodeType codeblocktype = SrcCodeType.unknown;
            if (_ParentCodeType == SrcCodeType.inactive)
                return _CurLine;
            if (_ParentCodeType == SrcCodeType.unexpected)
                return -1;
            if (mymatch.Success)
            {
                // Lookup uses the exact name captured between the parentheses; an unknown name
                // counts as empty and keeps the template's default lines.
                if (ConfigDefines.Contains(mymatch.Groups["codeblock"].Value))
                {
                    item = ConfigDefines[mymatch.Groups["codeblock"].Value];
                    if (string.IsNullOrEmpty(item.Value))
                        codeblocktype = SrcCodeType.inactive;
                    else
                        codeblocktype = SrcCodeType.active;
                }
                else
                {
                    codeblocktype = SrcCodeType.inactive;
                }
                if (codeblocktype == SrcCodeType.active)
                {
                    char[] delimiters = new[] { '\n' };
                    // The value is split on line feeds only, so a two-line value inserts two
                    // lines, and any carriage return stays at the end of its line.
                    var newlines = item.Value.Split(delimiters, StringSplitOptions.None);
                    _OutputContent.AddRange(newlines);
                }
                // Skips the start marker.
                currentLine = currentLine + 1;
                // Stops at the end marker or at the last line of the array.
                while (!Lines[currentLine].Contains("/*CODE_INSERT_END*/") && (currentLine < (Lines.Length - 1)))
                {
                    if (codeblocktype != SrcCodeType.active)
                    {
                        if (NormalizeLine(Lines[currentLine], true, true).Contains("#if"))
                        {
                            // Nested #if blocks inside default lines are evaluated under the
                            // enclosing branch's type.
                            currentLine = HandleIfBlock(ref _OutputContent, _ParentCodeType, Lines, currentLine, ConfigDefines, options, _ParentToolString);
                            if (currentLine < 0)
                                return -1;
                        }
                        else
                        {
                            _OutputContent.Add(Lines[currentLine]);
                        }
                    }
                    currentLine++;
                }
            }

            return currentLine;
        }

        /// <summary>
        /// File.WriteAllLines writes UTF-8 without a byte order mark and one line terminator per
        /// entry. Errors are logged with the path and reported as false instead of thrown.
        /// </summary>
        private bool WriteNewFile(string File, string[] Content)
        {
            try
            {
                System.IO.File.WriteAllLines(File, Content);
            }
            catch (Exception e)
            {
                logger.AppendToLogger(SscModule.Codegenerator, "\"" + File + "\" : failed to write file (" + e.Message + ")");
                return false;
            }
            return true;
        }

        private string NormalizeLine(string InLine, bool bDeleteComments, bool bDeleteAllWhitespaces)
        {
            string OutLine = InLine;
            if (bDeleteComments)
            {
                int commentOff;
                commentOff = OutLine.IndexOf(@"//");
                if (commentOff == 0)
                    return string.Empty;
                else if (commentOff > 0)
                    OutLine = OutLine.Substring(0, commentOff);
                if (OutLine.Length == 0)
                    return string.Empty;
                commentOff = OutLine.IndexOf("/*");
                while (commentOff >= 0)
                {
                    int commentEnd = OutLine.IndexOf("*/", commentOff);
                    if (commentEnd > 0)
                        OutLine = OutLine.Substring(0, commentOff) + " " + OutLine.Substring(commentEnd + 2);
                    else
                        OutLine = OutLine.Substring(0, commentOff);
                    commentOff = OutLine.IndexOf("/*");
                }

                commentOff = OutLine.IndexOf("*/");
                if (commentOff >= 0)
                    OutLine = OutLine.Substring(commentOff + 2);
            }

            Regex re = new Regex(@"[ ]{2,}", RegexOptions.None);
            OutLine = re.Replace(OutLine.Replace('\t', ' '), " ");
            if (bDeleteAllWhitespaces)
                OutLine = OutLine.Replace(" ", "");
            return OutLine.Trim();
        }

        private SrcCodeType ComputeCompilerCommand(string NormLine, SlaveSettingCollection ConfigDefines)
        {
            // Stripping "#if" also removes it from inside "#ifdef" and "#ifndef", leaving "def" or
            // "ndef" attached to the define name: such a line is unknown and left to the compiler.
            NormLine = NormLine.Replace("#if", "").Replace("#elif", "");
            try
            {
                // A true or positive integer result is active. Null, returned when a name is not a
                // known define or the expression cannot be computed, is unknown. Any other result,
                // such as false, is inactive.
                var exprVal = EvaluateExpression(null, NormLine, ConfigDefines);
                if (((exprVal is bool) && (bool)exprVal == true) || ((exprVal is Int32) && (int)exprVal > 0))
                    return SrcCodeType.active;
                else if (exprVal == null)
                    return SrcCodeType.unknown;
                else return SrcCodeType.inactive;
            }
            catch (KeyNotFoundException e)
            {
                // A missing key is treated like an unknown define. Any other failure, including a
                // self-referencing define, yields unexpected and aborts the file's evaluation.
                logger.AppendToLogger(SscModule.Codegenerator, LogLevel.Warning, "KeyNotFoundException during evaluate line : \"" + NormLine + "\" " + e.Message);
                return SrcCodeType.unknown;
            }
            catch (Exception ex)
            {
                logger.AppendToLogger(SscModule.Codegenerator, "--> ComputeCompilerCommand: Exception " + ex.Message + Environment.NewLine + " while checking expression : " + NormLine);
                return SrcCodeType.unexpected;
            }
        }

        private bool IsFileSourceFileObsolete(SlaveFile sf)
        {
            if (sf.FileType == SlaveFileType.source && sf.Content is string[])
            {
                bool bActiveCode = false;
                bool bCommentBlock = false;
                string[] lines = (string[])sf.Content;
                foreach (string line in lines)
                {
                    string cleanedLine = NormalizeLine(line, false, false);
                    if (!cleanedLine.StartsWith("//"))
                    {
                        if (cleanedLine.StartsWith("/*"))
                        {
                            if (!cleanedLine.Contains("*/"))
                            {
                                bCommentBlock = true;
                                continue;
                            }
                            else if (cleanedLine.IndexOf("*/") == (cleanedLine.Length - 2))
                            {
                                bCommentBlock = false;
                                continue;
                            }
                            cleanedLine = cleanedLine.Substring(cleanedLine.IndexOf("*/"));
                        }
                        cleanedLine = cleanedLine.Trim();
                        if (cleanedLine.Contains("*/"))
                        {
                            if (cleanedLine.IndexOf("*/") == (cleanedLine.Length - 2))
                            {
                                bCommentBlock = false;
                                continue;
                            }
                            cleanedLine = cleanedLine.Substring(cleanedLine.IndexOf("*/"));
                        }
                        cleanedLine = cleanedLine.Trim();
                        if (!bCommentBlock && !cleanedLine.Equals(string.Empty) && !cleanedLine.StartsWith("#include"))
                        {
                            bActiveCode = true;
                            break;
                        }
                    }
                }
                if (!bActiveCode)
                    logger.AppendToLogger(SscModule.Codegenerator, "\"" + sf.Name + "\" : file is obsolete");
                return !bActiveCode;
            }
            else
                return false;
        }

        private string[] GetIncludedHeaderFiles(SlaveFile PreCompiledSourcefile)
        {
            bool bCommentBlock = false;
            string strInclude = "#include";
            List<string> plList = new List<string>();
            if (!PreCompiledSourcefile.Content.GetType().Equals(typeof(string[])))
                return null;
            string[] CodeLines = (string[])PreCompiledSourcefile.Content;

            foreach (string fileline in CodeLines)
            {
                string cleanedLine = NormalizeLine(fileline, false, false);

                if (!cleanedLine.StartsWith(@"//"))
                {
                    if (cleanedLine.StartsWith(@"/*"))
                    {
                        bCommentBlock = true;
                    }
                    if (cleanedLine.Contains(@"*/") & bCommentBlock)
                    {
                        bCommentBlock = false;
                        if (cleanedLine.IndexOf(@"*/") < (cleanedLine.Length + 2))
                        {
                            cleanedLine = cleanedLine.Substring(cleanedLine.IndexOf(@"*/") + 2).Trim();
                        }
                    }
                    if (!bCommentBlock && cleanedLine.StartsWith(strInclude))
                    {
                        plList.Add(cleanedLine.Substring(cleanedLine.IndexOf(strInclude) + strInclude.Length).Replace(" ", "").Replace("\"", ""));
                    }
                }
            }
            return plList.ToArray();
        }

        #endregion

        #region static methods

        /// <summary>
        /// True only for a boolean true result; null, false or a non-boolean result all give false.
        /// </summary>
        static internal bool EvaluateBooleanExpression(Define TriggerDefine, string expression, DefineCollection settings)
        {
            var Result = EvaluateExpression(TriggerDefine, expression, settings);

            if ((Result != null) && (Result is bool) && (bool)Result == true)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Evaluates the given expression using the define values of the settings
        /// </summary>
        /// <param name="TriggerDefine"></param>
        /// <param name="expression"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        static public bool EvaluateBooleanExpression(Define TriggerDefine, string expression, SlaveSettingCollection settings)
        {
            // Uses the DefineCollection of the settings.
            return EvaluateBooleanExpression(TriggerDefine, expression, settings.DefineCollection);
        }

        static internal object EvaluateExpression(Define TriggerDefine, string expression, SlaveSettingCollection settings)
        {
            return EvaluateExpression(TriggerDefine, expression, settings.DefineCollection);
        }

        /// <summary>
        /// Every name matching the pattern must be a known define, or null is returned. The pattern
        /// is an uppercase letter or underscore followed by at least one letter, digit or
        /// underscore. Each name is replaced in turn by 0 when its value is "0", "0x0" or empty,
        /// and by 1 otherwise, so comparisons see only these two values. Example: FOO="1" and
        /// BAR="0" turn "FOO&amp;&amp;!BAR" into "True AND NOT False" for DataTable.Compute, which
        /// gives true.
        /// </summary>
        static private object EvaluateExpression(Define TriggerDefine, string expression, DefineCollection settings)
        {
            object result = null;
            var regex = new Regex("(?<define>[A-Z_][A-Za-z0-9_]+)");
            string strValue = "1";
            Define item = null;
            foreach (Match match in regex.Matches(expression))
            {
                strValue = "1";
                item = null;
                if (settings.Contains(match.Groups["define"].Value.Trim()))
                {
                    try
                    {
                        item = settings[match.Groups["define"].Value.Trim()];
                    }
                    catch (Exception e)
                    {
                        logger.AppendToLogger(SscModule.Codegenerator, LogLevel.Error, "Failed to get setting \"" + match.Groups["define"].Value + "\"" + e.Message);
                        item = null;
                    }
                }
                else
                    return null;

                if (item != null)
                {
                    // A define whose value leads back to the define that started the evaluation
                    // throws instead of recursing.
                    if (item.Equals(TriggerDefine))
                    {
                        StackOverflowException e = new StackOverflowException("Deadlock. Define value expression link to parent define.");
                        throw e;
                    }

                    // A define without a stored value is calculated from its own definition; the
                    // first such define is passed along as TriggerDefine.
                    if(item.Value == null)
                    {
                        if (TriggerDefine == null)
                            TriggerDefine = item;
                        strValue = item.CalculateValue(TriggerDefine, settings, false);
                    }
                    else
                    {
                        strValue = item.Value;
                    }
                    if (strValue == "0" || strValue == "0x0" || string.IsNullOrEmpty(strValue))
                        strValue = "0";
                    else
                        strValue = "1";

                    // Replaces only the first remaining match; earlier names are already digits,
                    // so this is the current define.
                    expression = regex.Replace(expression, strValue, 1);
                }
                else
                    return null;
            }
            // An empty expression returns null.
            if (!string.IsNullOrEmpty(expression))
            {
                // Logical operators are translated into DataTable syntax (NOT, AND, OR, <>), with
                // 1 and 0 written as True and False. Without such operators the digits stay
                // numeric, and a lone "1" converts to true.
                if (expression.Contains("!") || expression.Contains("&&") || expression.Contains("||"))
                {
                    expression = expression.Replace("1 > 0", "True").Replace("0 > 1", "False").Replace("0 > 0", "False").Replace("1 > 1", "False").Replace("0 != 1", "True");
                    expression = expression.Replace("!=", "<>").Replace("!", " NOT ").Replace("&&", " AND ").Replace("||", " OR ").Replace("1", "True").Replace("0", "False");
                }
                // C equality becomes the DataTable '=' operator.
                expression = expression.Replace("==", "=");
                try
                {
                    // A failed computation or conversion is logged, and null is returned.
                    using (var loDataTable = new System.Data.DataTable())
                    {
                        result = Convert.ToBoolean(loDataTable.Compute(expression, ""));
                        return Convert.ToBoolean(result);
                    }
                }
                catch (Exception ed)
                {
                    logger.AppendToLogger(SscModule.Codegenerator, LogLevel.Error, "Failed to evaluate Expression \"" + expression + "\"" + ed.Message);
                }
            }

            return result;
        }

        #endregion
    }
}
