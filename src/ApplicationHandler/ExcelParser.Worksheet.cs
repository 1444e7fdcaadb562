using Microsoft.Office.Interop.Excel;

namespace ET9300Utilities.ApplicationHandler
{
    public partial class ExcelParser
    {
        /// <summary>
        /// Gets the worksheet with the given index (workbook order, 0 based).
        /// </summary>
        public Worksheet GetWorksheet(int worksheetIndex)
        {
            int idx = 0;
            foreach (Worksheet wsheet in _Workbook.Worksheets)
            {
                if (idx++ == worksheetIndex)
                    return wsheet;
            }
            throw new System.ArgumentOutOfRangeException("worksheetIndex", string.Format("The worksheet '{0}' is not available", worksheetIndex));
        }

        /// <summary>
        /// Reads the used range of the worksheet (1 based row and column values) into a DataTable.
        /// </summary>
        public DataTable GetRawData(Worksheet worksheet)
        {
            _wsRangeData = worksheet.UsedRange.Value2 as object[,];
            DataTable dt = GetRawData(_wsRangeData);
            if (dt != null)
                dt.Name = worksheet.Name;
            return dt;
        }
    }
}
