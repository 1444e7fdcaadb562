using System;
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml;
using System.Linq;
using S = DocumentFormat.OpenXml.Spreadsheet;
using W = DocumentFormat.OpenXml.Wordprocessing;

using ET9300Utilities.ApplicationHandler;



namespace ET9300Utilities.ApplicationHandler
{
    /// <summary>
    /// Turns each worksheet of an .xlsx workbook into a DataTable and resolves profiles that
    /// include other profiles, possibly from other workbooks.
    /// </summary>
    public class XlsxParser : RawTableParser
    {
        #region Properties
        public List<DataTable> Tables
        {
            get;
            private set;
        }
        #endregion

        #region Ctor
        /// <summary>
        /// Loads every worksheet; any failure while opening or reading is swallowed, so Tables may
        /// stay null afterwards.
        /// </summary>
        public XlsxParser(string filePath)
        {
            ParseFile(filePath, -1);
        }
        public XlsxParser() :
            base()
        {
        }
        #endregion


        #region ParseFile
        /// <summary>
        /// Loads all or a given worksheet
        /// </summary>
        /// <remarks>
        /// https://msdn.microsoft.com/en-us/library/office/ff478156.aspx
        /// https://stackoverflow.com/questions/20921843/how-to-open-only-a-worksheet-with-open-xml-sdk
        /// https://docs.microsoft.com/en-us/dotnet/api/documentformat.openxml.spreadsheet.hyperlink?view=openxml-2.8.1
        /// </remarks>
        /// <param name="filePath"></param>
        /// <param name="worksheet">0...n worksheet, -1 -> import all worksheets</param>
        private void ParseFile(string filePath, int worksheet)
        {
			// These checks throw before the try block, so a missing file or a non-.xlsx extension
			// reaches the caller before anything is read.
			if (!File.Exists(filePath))
			{
				throw new FileNotFoundException(string.Format("The file '{0}' does not exists", filePath));
			}
			if (Path.GetExtension(filePath).ToLower() != ".xlsx")
			{
				throw new NotSupportedException(string.Format("The file (format) '{0}' is not supported", filePath));
			}

			// Set before parsing so that relative "(FILE:...)" references can be resolved against
			// this file's directory even if reading fails.
			OdFile = filePath;

            try
            {
				// The shared-access flags let the workbook be read while another program still has
				// it open for writing.
				using (FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete | FileShare.Inheritable))
				{
                    using (SpreadsheetDocument document = SpreadsheetDocument.Open(file, false))
				    {
					    WorkbookPart wbPart = document.WorkbookPart;
					    var sheetCollection = wbPart.Workbook.Descendants<Sheet>();

					    Tables = new List<DataTable>();

					    // When a single worksheet is requested, every other sheet gets a null
					    // slot, so Tables indexes still match sheet positions.
					    int worksheetIndex = -1;
					    foreach (Sheet sheet in sheetCollection)
					    {
						    worksheetIndex++;
						    if ((worksheet >= 0) && (worksheetIndex != worksheet))
						    {
							    Tables.Add(null);
							    continue;
						    }
						    try
						    {
							    #region Load all Cells
							    DataTable worksheetData = new DataTable();

							    var workSheet = wbPart.GetPartById(sheet.Id) as WorksheetPart;
							    var sheetData = workSheet.Worksheet.Elements<S.SheetData>().FirstOrDefault();

							    int Columns = 0;
							    // Only rows present in the XML are read; rows missing from the
							    // file are skipped rather than added as empty rows, so table rows
							    // may not line up with sheet row numbers.
							    var theRows = sheetData.Descendants<Row>();
							    int totalRows = theRows.Count();
							    int curRow = 1;
							    if (totalRows > 0)
							    {
								    // Determine the number of Columns: a row reaches as far as the
								    // column of its rightmost stored cell.
								    Func<Row, int> width = x => x.Elements<Cell>().Select(cell => cell.CellReference.Value.TakeWhile(char.IsLetter).Aggregate(0, (n, ch) => n * 26 + char.ToUpper(ch) - 'A' + 1)).DefaultIfEmpty(0).Max();
								    Row theBiggestRow = theRows.FirstOrDefault(x => width(x) > Columns);
								    // Repeats until no row reaches further than the current
								    // maximum, so Columns ends up as the widest row.
								    do
								    {
									    Columns = width(theBiggestRow);
									    theBiggestRow = theRows.FirstOrDefault(x => width(x) > Columns);
								    } while (theBiggestRow != null);
							    }

							    // One more than the widest row; for example, cells only in B and
							    // C give Columns 4 (A..C and one spare empty column).
							    Columns = Columns + 1; // specified in 1 origin system fot iterating with GetExcelColumnName

							    // The column count includes the extra column added above.
							    OdFileHandler.OnNewMessage(MessageType.Info, "Import {0} rows and {1} columns", theRows.Count(), Columns);

							    foreach (Row r in theRows)
							    {
								    var cells = r.Elements<Cell>();
								    DataRow row = new DataRow((uint)Columns);
								    // Cells are looked up by column letter, so missing cells in
								    // the row become empty strings and the row still has Columns
								    // entries.
								    for (int c = 1; c <= Columns; c++)
								    {
									    OdFileHandler.OnParsingProgressChanged(-1, -1, string.Format("Import row {0}/{1} cell {2}/{3}", curRow, totalRows, c, Columns));
									    row[c - 1] = GetCellValue(wbPart, cells, c);
									    // Values made only of tabs, line breaks and spaces are
									    // stored as empty strings.
									    if (StringIsEmpty(row[c - 1]))
									    {
										    row[c - 1] = string.Empty;
									    }
								    }

								    worksheetData.AddRow(row);

								    curRow++;
							    }
							    #endregion

							    // A workbook with a single sheet names the table after the file;
							    // otherwise the sheet name is used.
							    if (sheetCollection.Count() == 1)
							    {
								    worksheetData.Name = Path.GetFileNameWithoutExtension(filePath);
							    }
							    else
							    {
								    worksheetData.Name = (string)sheet.Name;
							    }
							    Tables.Add(worksheetData);
						    }
						    catch
						    {
							    Tables.Add(null);
						    }
					    }
				    }
				}
			}
            catch
            {
                throw;
            }
        }

        private Boolean StringIsEmpty(String input)
        {
            if (string.IsNullOrWhiteSpace(input?.Replace("\t", "").Replace("\r", "").Replace("\n", "")))
            {
                return true;
            }
            return false;
        }





		/// <summary>
		/// Give a SpreadSheet WorkBook and a SharedString ID, return the
		/// SharedStringItem associated with the ID
		/// </summary>
		/// <param name="workbookPart"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		private SharedStringItem GetSharedStringItemById(WorkbookPart workbookPart, int id)
        {
            return workbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(id);
        }

        /// <summary>
        /// Search the row (passed in IEnumerable<Cell>) for a cell that has the same column
        /// letter reference as the functions cellColumnReference
        /// It these ids in the cells, search the overarching class and return the value for that
        /// cell
        /// </summary>
        /// <param name="wbPart"></param>
        /// <param name="theCells"></param>
        /// <param name="cellColumnReference"></param>
        /// <returns></returns>
        private string GetCellValue(WorkbookPart wbPart, IEnumerable<Cell> theCells, string cellColumnReference)
        {
            Cell theCell = null;
            string value = "";
            // Matches the column letters plus a following digit, so a lookup for "A" finds "A5"
            // but not "AB5".
            theCell = theCells.FirstOrDefault(x => x.CellReference.Value.StartsWith(cellColumnReference)
                && x.CellReference.Value.Length > cellColumnReference.Length
                && char.IsDigit(x.CellReference.Value[cellColumnReference.Length]));
            if (theCell != null)
            {
                value = theCell.InnerText;
                if (theCell.CellValue != null)
                {
                    value = theCell.CellValue.InnerText;
                }
            }

            // Handle cell value by the kind of data, if needed
            if (theCell?.DataType != null && theCell.DataType.Value == CellValues.SharedString)
            {
                var stringTable =
                    wbPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                if (stringTable != null)
                {
                    value =
                        stringTable.SharedStringTable.ElementAt(int.Parse(value)).InnerText;
                }
            }
            else if(theCell?.DataType != null && theCell.DataType.Value == CellValues.Boolean)
            {
                if (value == "0")
                {
                    value = "FALSE";
                }
                else
                {
                    value = "TRUE";
                }
            }

            return value;
        }

        /// <summary>
        /// Retrieve the value of a cell, given the cells of a row and the column number
        /// </summary>
        /// <param name="wbPart"></param>
        /// <param name="theCells"></param>
        /// <param name="index">Column number in 1 origin system</param>
        /// <returns></returns>
        private string GetCellValue(WorkbookPart wbPart, IEnumerable<Cell> theCells, int index)
        {
            return GetCellValue(wbPart, theCells, GetExcelColumnName(index));
        }

        /// <summary>
        /// Converts the Excel column number to the corresponding Excel letter notation.
        /// </summary>
        /// <param name="columnNumber">The column number to be converted.</param>
        /// <returns></returns>
        private static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;
            int modulo;

            while (dividend > 0)
            {
                // Subtracting 1 first maps 26 to "Z" rather than a carry, since this numbering has
                // no zero digit.
                modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }
            return columnName;
        }
        #endregion

        #region GetProfileRanges, here for compatibility reasons
        /// <summary>
        /// Creates a profile range collection out of xlsx file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        /// <remarks>
        /// This function ist for compatibility to old ETT version. try to use ProfileRangeCollection instead.
        /// </remarks>
        public static ProfileRangeCollection GetProfileRanges(string file)
        {
            ProfileRangeCollection profileRanges = new ProfileRangeCollection();

            XlsxParser odParser = new XlsxParser(file); //all worksheets
            // Null slots from unreadable sheets are passed into ProfileRangeCollection unchanged.
            foreach (DataTable worksheet in odParser.Tables)
            {
                profileRanges.AddRange(new ProfileRangeCollection(worksheet, false));
            }
            return profileRanges;
        }

        /// <summary>
        /// Creates an object dictionary out of the worksheet
        /// </summary>
        /// <param name="worksheetIndex"></param>
        /// <returns></returns>
        /// <remarks>
        /// This function ist for compatibility to old ETT version. try to use another GetObjectDictionary instead.
        /// </remarks>
        public new ObjectInfoCollection GetObjectDictionary(int worksheetIndex)
        {
            // A negative index is not rejected here.
            if ((Tables == null) || (worksheetIndex >= Tables.Count))
            {
                throw new Exception(string.Format("The worksheet '{0}' not supported (only '{1} worksheets available'", worksheetIndex, Tables?.Count ?? 0));
            }

            return GetObjectDictionary(Tables[worksheetIndex]);
        }

        /// <summary>
        /// Creates a profile range collection out of the worksheet.
        /// </summary>
        /// <param name="worksheetIndex"></param>
        /// <returns></returns>
        /// <remarks>
        /// This function ist for compatibility to old ETT version. try to use another ProfileRangeCollection instead.
        /// </remarks>
        public ProfileRangeCollection GetProfileRanges(int worksheetIndex)
        {
            if ((Tables == null) || (worksheetIndex >= Tables.Count))
            {
                throw new Exception(string.Format("The worksheet '{0}' not supported (only '{1} worksheet(s) available'", worksheetIndex, Tables?.Count ?? 0));
            }

            return new ProfileRangeCollection(Tables[worksheetIndex], false);
        }

        /// <summary>
        /// Returns the object dictionary of the first worksheet
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static ObjectInfoCollection ParseOdFile(string file)
        {
            return ParseOdFile(file, 0);
        }
        /// <summary>
        /// Returns the object dictionary of the given worksheet
        /// </summary>
        /// <param name="file"></param>
        /// <param name="worksheet"></param>
        /// <returns></returns>
        public static ObjectInfoCollection ParseOdFile(string file, int worksheet)
        {
            // Worksheets other than the requested one are null, yet its index still matches its
            // position in the workbook.
            XlsxParser odParser = new XlsxParser();
            odParser.ParseFile(file, worksheet);
            return odParser.GetObjectDictionary(worksheet);
        }
        #endregion

        #region GetReferencedObjectDictionary
        /// <summary>
        /// Get the object dictionary referenced by OdParser, if the ParserOd file contains hte OD reference
        /// </summary>
        /// <param name="ParentProfile"></param>
        /// <returns></returns>
        public new ObjectInfoCollection GetReferencedObjectDictionary(ProfileRange ParentProfile)
        {
            return GetReferencedObjectDictionary(ParentProfile, null);
        }

        private ObjectInfoCollection GetReferencedObjectDictionary(ProfileRange ParentProfile, List<String> referenceStack)
        {
            if (ParentProfile == null)
            {
                throw new ArgumentNullException("'ParentProfile' shall not be null");
            }

            // A profile with no reference includes nothing, which ends the recursion.
            if (String.IsNullOrEmpty(ParentProfile.ReferenceOD))
            {
                return new ObjectInfoCollection();
            }

            // The stack holds the profiles already followed; once it has more than three entries
            // the chain is rejected, which also stops reference cycles between profiles.
            if ((referenceStack != null) &&
                (referenceStack.Count > 3))
            {
                throw new Exception("Too much object dictionaries are referenced (max. 3).");
            }

            String Reference = ParentProfile.ReferenceOD;
            String file = String.Empty;
            OdFileHandler.OnNewMessage(String.Format("Include '{0}'.", ParentProfile.ReferenceOD));

            // Syntax is "Device.Module.Sub (FILE:path)"; the path is cut after "(FILE:", ")" is
            // removed, and the text before it is the profile id. The match ignores case.
            if (ParentProfile.ReferenceOD.ToUpper().Contains("(FILE:"))
            {
                file = ParentProfile.ReferenceOD.Substring(ParentProfile.ReferenceOD.ToUpper().IndexOf("(FILE:") + 6).Replace(")", string.Empty).Trim();
                Reference = ParentProfile.ReferenceOD.Substring(0, ParentProfile.ReferenceOD.ToUpper().IndexOf("(FILE:")).Trim();

                // Convert relative path to a full path name
                if (!Path.IsPathRooted(file))
                {
                    // Relative paths are resolved against the directory of the workbook that holds
                    // the reference.
                    file = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(OdFile), file));
                }
            }

            String[] odParts = Reference.Split('.');



            UInt16 DeviceProfile = 0;
            UInt16 ModuleProfile = 0;
            UInt16 ModuleSubProfile = 0;

            if (odParts.Length == 0)
            {
                throw new Exception(String.Format("{0} invalid Reference OD Syntax '{1}' (expect \"[DeviceProfile].[ModuleProfile].[SubModuleProfile]\"", ParentProfile.ProfileIdString, ParentProfile.ReferenceOD));
            }

            // Module and sub-profile parts may be omitted and then stay 0; "5001" means 5001.0.0.
            if (!UInt16.TryParse(odParts[0], out DeviceProfile))
            {
                throw new Exception(String.Format("{0} invalid Reference OD, failed to convert DeviceProfile to UINT16 ('{1}')", ParentProfile.ProfileIdString, odParts[0]));
            }

            if ((odParts.Length > 1) &&
                (!UInt16.TryParse(odParts[1], out ModuleProfile)))
            {
                throw new Exception(String.Format("{0} invalid Reference OD, failed to convert ModuleProfile to UINT16 ('{1}')", ParentProfile.ProfileIdString, odParts[1]));
            }

            if ((odParts.Length > 2) &&
                (!UInt16.TryParse(odParts[2], out ModuleSubProfile)))
            {
                throw new Exception(String.Format("{0} invalid Reference OD, failed to convert SubModuleProfile  to UINT16 ('{1}')", ParentProfile.ProfileIdString, odParts[2]));
            }

            // Prevent Endless loop
            if ((ParentProfile.DeviceProfile == DeviceProfile) &&
                (ParentProfile.ModuleProfile == ModuleProfile) &&
                (ParentProfile.ModuleSubProfile == ModuleSubProfile))
            {
                throw new Exception(String.Format("{0} invalid Reference OD, the profile reference itself.", ParentProfile.ProfileIdString));
            }

            return GetReferencedObjectDictionary(file, DeviceProfile, ModuleProfile, ModuleSubProfile, referenceStack);
        }

        private ObjectInfoCollection GetReferencedObjectDictionary(String file, UInt16 DeviceProfile, UInt16 ModuleProfile, UInt16 ModuleSubProfile, List<String> IncludeStack)
        {
            // find the object dictionary in the conrent file or in more from reference OD
            if (String.IsNullOrEmpty(file) || (file == OdFile))
            {
                if (IncludeStack == null)
                {
                    IncludeStack = new List<string>();
                }

                ProfileRange curProfile;
                if (TryToGetProfile(out curProfile, DeviceProfile, ModuleProfile, ModuleSubProfile))
                {
                    IncludeStack.Add(curProfile.ProfileIdString);

                    // Resolves the found profile's own reference first, then merges its objects
                    // below this profile's objects.
                    ObjectInfoCollection includedOD = GetReferencedObjectDictionary(curProfile, IncludeStack);
                    ObjectInfoCollection currOD = GetObjectDictionary(curProfile);

                    OdFileHandler.OnNewMessage(String.Format("The included Profile '{0}.{1}.{2}' contains {3} Object(s).", DeviceProfile, ModuleProfile, ModuleSubProfile, currOD.Count));

                    foreach (ObjectInfo oi in includedOD)
                    {
                        // When both define an index, the including profile's object is kept and
                        // the included one is dropped with a warning.
                        if (currOD.Contains(oi.Index))
                        {
                            OdFileHandler.OnNewMessage(MessageType.Warning, "Profile '" + curProfile.ProfileIdString + "' : included object 0x" + oi.Index.ToString("X") + " is overwritten.");
                        }
                        else
                        {
                            currOD.Add(oi);
                        }
                    }

                    return currOD;
                }
                else
                {
                    String strIncludeStackStr = String.Empty;
                    foreach (String strIncludeFile in IncludeStack)
                    {
                        strIncludeStackStr += strIncludeFile + " -> ";
                    }

                    // The message lists the include chain that led here, for example "5001.0.0 ->
                    // 5001.1.0".
                    throw new Exception(String.Format("Profile {0}{1}.{2}.{3} not found", strIncludeStackStr, DeviceProfile, ModuleProfile, ModuleSubProfile));
                }
            }

            if (!File.Exists(file))
            {
                throw new FileNotFoundException("The file '" + file + "' does not exists.");
            }

            OdFileHandler.OnNewMessage("Open xlsx file '" + file + "'");
            XlsxParser odParser = new XlsxParser(file);
            // The new parser has that file as its own OdFile, so the equality check sends the
            // search to its tables and nested relative paths resolve from its directory.
            return odParser.GetReferencedObjectDictionary(file, DeviceProfile, ModuleProfile, ModuleSubProfile, IncludeStack);
        }

        /// <summary>
        /// Returns the first match across worksheets in sheet order; later matching profiles are
        /// ignored.
        /// </summary>
        private bool TryToGetProfile(out ProfileRange range, UInt16 DeviceProfile, UInt16 ModuleProfile, UInt16 ModuleSubProfile)
        {

            for (int wsIndex = 0; wsIndex < Tables.Count; wsIndex++)
            {
                ProfileRangeCollection profileRanges = GetProfileRanges(wsIndex);
                for (int i = 0; i < profileRanges.Count; i++)
                {
                    if ((profileRanges[i].DeviceProfile == DeviceProfile) &&
                        (profileRanges[i].ModuleProfile == ModuleProfile) &&
                        (profileRanges[i].ModuleSubProfile == ModuleSubProfile))
                    {
                        range = profileRanges[i];
                        return true;
                    }
                }
            }

            range = null;
            return false;
        }
        #endregion
    }
}
