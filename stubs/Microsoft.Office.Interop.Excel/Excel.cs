// Stand-in for Excel's COM interop assembly (Microsoft.Office.Interop.Excel), which no package registry
// serves and whose host program, Excel, can't run here. It holds only the members ExcelParser calls;
// nothing implements them, a program that has Excel hands in the real interop assembly instead.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    public interface Application
    {
        bool Visible { get; set; }
        Workbook ActiveWorkbook { get; }
        Workbooks Workbooks { get; }
        void Quit();
    }

    public interface Workbooks
    {
        Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword,
            object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter,
            object AddToMru, object Local, object CorruptLoad);
    }

    public interface Workbook
    {
        string FullName { get; }
        Sheets Worksheets { get; }
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }

    public interface Sheets : IEnumerable
    {
    }

    public interface Worksheet
    {
        string Name { get; }
        Range UsedRange { get; }
    }

    public interface Range
    {
        object Value2 { get; }
    }

    public enum XlPlatform
    {
        xlWindows = 2
    }
}
