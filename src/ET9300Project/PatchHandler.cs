using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace ET9300Utilities.ET9300Project
{
    /// <summary>
    /// Utility class to create a new Slave file collection by applying the given patch file to
    /// the any source code file in the source file collection.
    /// </summary>
    public static class PatchHandler
    {
        /// <summary>
        /// Creates a new <see cref="SlaveFileCollection"/> by applying the patch file to
        /// the given <see cref="SlaveFileCollection"/>.
        /// </summary>
        /// <param name="files">The source <see cref="SlaveFileCollection"/> containing file containing <see cref="SlaveFileType"/></param>
        /// <returns>A <see cref="SlaveFileCollection"/> with patched file content.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="files"/> is null.</exception>
        /// <exception cref="ArgumentException">Thrown if <paramref name="files"/> doesn't contain a <see cref="SlaveFileType"/> file.</exception>
        /// <exception cref="Exception">Thrown if one ort more exceptions occur while creating the new <see cref="SlaveFileCollection"/>.
        /// See InnerException for detailed description.</exception>
        /// <exception cref="NotSupportedException">Thrown if the any source code file was already patched.</exception>
        public static SlaveFileCollection CreatePatchedFiles(SlaveFileCollection files)
        {
            SlaveFileCollection patchedfiles = new SlaveFileCollection();
            bool patched = false;
            string msg = "patch file structure not supported.";
            if (files == null)
            {
                throw new ArgumentNullException("File collection shall not be null");
            }
            if (files.PatchFile == null)
            {
                throw new ArgumentException("No patch file included in the slave file collection");
            }
            // A patch whose content is not a string array or is empty returns the input collection
            // itself, not a copy.
            string[] content = files.PatchFile.Content as string[];
            if (content == null || content.Length == 0)
            {
                return files;
            }


            //regex for file
            Regex fileregex = new Regex(@"(diff -Nup A/(?<file>.+\.[ch]) )|(Index: (?<file>.+\.[ch]))");
            string curfile = string.Empty;
            List<string> curpatchparts = new List<string>();

            foreach (string line in content)
            {
                string curline = line;
                if (curline.StartsWith("---"))
                {
                    // "--- path" becomes "Index: path" so the unified-diff old-file line matches
                    // the Index branch of the regex.
                    curline = curline.Replace("---", "Index:");
                }
                else if (curline.StartsWith("+++"))
                {
                    //ignore those entries
                    continue;
                }
                if (fileregex.IsMatch(curline))
                {
                    //apply patch to the old file
                    if (!string.IsNullOrEmpty(curfile))//do not try to patch file if no source file is previously set
                    {
                        try
                        {
                            // The previous file's hunks are applied when the next header is seen,
                            // so each file's lines are collected before patching.
                            string[] patchedcontent = CreatePatchedFileContent(curfile, files[curfile].Content as string[], curpatchparts.ToArray());
                            if (patchedcontent.Length > 0)
                            {
                                patchedfiles.Add(new SlaveFile(files[curfile], patchedcontent));
                                curfile = string.Empty;
                                curpatchparts.Clear();
                                patched = true;
                            }
                            else
                            {
                                // On empty output the original copy is kept, but curpatchparts is
                                // not cleared, so those hunks are also passed to the next file.
                                patchedfiles.Add(files[curfile].Copy()); //maintain original in the file collection.
                                msg = "Failed to create patched file content for at least one source file";
                                Logger.Instance.AppendToLogger(LogLevel.ERROR, String.Format("Failed to patch file \"{0}\" new file content is empty", curfile));
                            }
                        }
                        catch (Exception e)
                        {
                            msg = "Serious error :" + e.Message;
                            Logger.Instance.AppendToLogger(String.Format("Failed to patch file \"{0}\"", curfile), e);
                        }
                    }
                    curfile = fileregex.Match(curline).Groups["file"].Value;
                    if ( !String.IsNullOrEmpty(curfile) ) 
                    {
                        // Only the file name is kept, so a directory in the patch header is
                        // ignored and files are looked up by name alone.
                        curfile = Path.GetFileName(curfile);
                    }
                    //get source file code for the old file
                    if (!files.Contains(curfile))
                    {
                        // An unknown or non-source target aborts the whole patch with an
                        // exception, unlike patch failures, which are only logged.
                        throw new Exception("File \"" + curfile + "\" doesn't exists in slave file collection.");
                    }
                    if (!(files[curfile].Content is string[]))
                    {
                        throw new Exception("File \"" + curfile + "\" doesn't is not source file.");
                    }
                }
                else
                {
                    curpatchparts.Add(curline);
                }
            }
            // check if the last file is not treatened before the end and then apply it
            if (!String.IsNullOrEmpty(curfile) && curpatchparts.Count > 0)
            {
                try
                {
                    string[] patchedcontent = CreatePatchedFileContent(curfile, files[curfile].Content as string[], curpatchparts.ToArray());
                    if (patchedcontent.Length > 0)
                    {
                        patchedfiles.Add(new SlaveFile(files[curfile], patchedcontent));
                        curfile = string.Empty;
                        curpatchparts.Clear();
                        patched = true;
                    }
                    else
                    {
                        patchedfiles.Add(files[curfile].Copy()); //maintain original in the file collection.
                        msg = "Failed to create patched file content for at least one source file";
                        Logger.Instance.AppendToLogger(LogLevel.ERROR, String.Format("Failed to patch file \"{0}\" new file content is empty", curfile));
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.AppendToLogger(String.Format("Failed to patch file \"{0}\"", curfile), e);
                    msg = "Serious error :" + e.Message;
                }
                
            }

            // Throws unless at least one file was patched successfully; partial failures with one
            // success still return a collection.
            if (!patched)
            {
                throw new Exception("Failed to apply patch, " + msg);
            }
            // Unpatched files are carried over as the same objects, while the patch file itself is
            // left out of the result.
            foreach (SlaveFile file in files) 
            {
                if (!patchedfiles.Contains(file.Name) && file.FileType != SlaveFileType.patch)
                {
                    patchedfiles.Add(file);
                }
            }
            return patchedfiles;
        }

        /// <summary>
        /// Applies hunk lines in order to a copy of srccontent; i is the current zero-based
        /// position in the growing list, and only the new-file start of each @@ header is used.
        /// </summary>
        private static string[] CreatePatchedFileContent(String filename, string[] srccontent, string[] patchcommands)
        {
            if (srccontent == null)
            {
                throw new ArgumentNullException("srccontent shall not be null");
            }
            if (patchcommands == null)
            {
                throw new ArgumentNullException("patchcommands shall not be null");
            }
            //Create a generic list for supporting multiple insert, delete and so on.
            List<string> newcontent = new List<string>(srccontent);

            //regex for line position
            Regex lineref = new Regex(@"@@ (?:-[0-9]+,[0-9]+) \+(?<startindex>[0-9]+),(?<length>[0-9]+) @@");

            int i = 0;
            int startindex = -1;
            //length is not supported
            for (int j = 0; j < patchcommands.Length; j++)
            {
                
                if (patchcommands[j].StartsWith("@@"))
                {
                    if (lineref.IsMatch(patchcommands[j]))
                    {
                        //new line info available = "saveguard"
                        startindex = Convert.ToInt32(lineref.Match(patchcommands[j]).Groups["startindex"].Value);
                        Convert.ToInt32(lineref.Match(patchcommands[j]).Groups["length"].Value);
                        // Compared against the content as patched so far.
                        if (startindex > newcontent.Count)
                        {
                            throw new Exception(string.Format("Referenced line {0} does not exist in source file.", startindex));
                        }
                        //if this is the first commando then check if this file was already patched, 
                        //if so the file version is already increased.
                        if (i == 0)
                        {
                            // Only on the first hunk, lines before it are scanned for a "\version"
                            // tag and the first one found gets ".1" appended, e.g. "\version 5.12"
                            // becomes "5.12.1".
                            for (; i < startindex - 1; i++)
                            {
                                if (Regex.IsMatch(newcontent[i], @"\\version (?<version>[0-9\.]+)"))
                                {
                                    Version val = Version.Parse(Regex.Match(newcontent[i], @"\\version (?<version>[0-9\.]+)").Groups["version"].Value);

                                    // A third version component greater than zero counts as a
                                    // previous patch, so a file is patched at most once.
                                    if (val.Build > 0 /* this should only be increased if the file was patched */   )
                                    {
                                        throw new NotSupportedException(string.Format("The file '{0}' was already patched.", filename));
                                    }
                                    // Trim also removes the line's indentation before the suffix
                                    // is appended.
                                    newcontent[i] = newcontent[i].Trim() + ".1"; //increase version number!
                                    //parsing version of the source file successfully done!
                                    break;
                                }
                            }
                        }
                        // Hunk line numbers are one-based, so @@ +12 positions i at index 11.
                        i = startindex - 1; //line referenzes start with "1" not with "0" index #") :(".
                    }
                }
                else 
                {
                    if (startindex > 0)
                    {
                        //only apply line changes if line number where already provided (otherwise the versionnumber will be modified)
                        if (patchcommands[j].StartsWith("-"))    //delete line at index "i" if the line is equal to the shown line
                        {
                            // A removed line must equal the current line exactly, including
                            // whitespace; i stays put because the next line moves up into this
                            // index.
                            if ( !patchcommands[j].Substring(1).Equals(newcontent[i]) ) 
                            {
                                throw new Exception(string.Format("The line to remove '{0}' is not defined in the source file at line {1}", newcontent[i], i));
                            }
                            newcontent.RemoveAt(i);
                        }
                        else if (patchcommands[j].StartsWith("+"))    //insert line at index "i"
                        {
                            newcontent.Insert(i, patchcommands[j].Substring(1));
                            // Moving past each inserted line keeps consecutive "+" lines in patch
                            // order.
                            i++; //increase "i" (otherwise the multiple inserted lines are shown in reverse order)
                        }
                        else if (patchcommands[j].StartsWith(" "))   //sanitycheck: equal line
                        {
                            if (!patchcommands[j].Substring(1).Equals(newcontent[i]))
                            {
                                throw new Exception(string.Format("The expected equal line '{0}' is not defined in the source file at line {1}", newcontent[i], i));
                            }
                            i++; //increase "i", because we move forward to the next line
                        }
                        else
                        {
                            throw new Exception(string.Format("Unknown patch line '{0}', expect '+', '-', ' ' or '@'", patchcommands[j]));
                        }
                    }
                    else
                    {
                        throw new Exception("No line reference found");
                    }
                }
            }
            return newcontent.ToArray();
        }
    }
}
