/*
 * Wraps a workbook file opened from disk. The constructor opens the file for read and write and
 * loads it; callers then set the font, fetch sheets by index and take the cell styles.
 * SaveMemoryStream writes the workbook to a new rewound stream, and Dispose must follow, because
 * the file stays open until then.
 */
using ClosedXML.Excel;
using Syncfusion.XlsIO;
using System;
using System.IO;

namespace GALREVAN.Framework.BackgroundProcesses.ImportExport
{
    /// <summary>Opens a workbook file, styles its table rows and saves it to memory.</summary>
    public class ExcelFileHandler : IDisposable
    {
        private const string DefaultFontName = "Times New Roman";
        private readonly FileStream _stream;
        private readonly Workbook _workbook;

        public ExcelFileHandler(string path, FileMode mode)
        {
            // This FileStream overload lets others only read the file, so while the handler lives,
            // another open of the same path for writing fails. With FileMode.Open, a missing file
            // throws FileNotFoundException.
            _stream = new FileStream(path, mode, FileAccess.ReadWrite);
            _workbook = new Workbook(_stream);
        }

        public void DefaultConfigureExcel() => _workbook.StandardFont = DefaultFontName;

        public IWorksheet GetWorksheet(int index) => _workbook.GetWorksheet(index);

        /// <summary>
        /// Each call returns a new style with a thin outside border, and the three factories differ
        /// only in horizontal alignment.
        /// </summary>
        public IStyle CreateStyleTableRowLeft() => new CellStyle(XLAlignmentHorizontalValues.Left, XLBorderStyleValues.Thin);

        public IStyle CreateStyleTableRowCenter() => new CellStyle(XLAlignmentHorizontalValues.Center, XLBorderStyleValues.Thin);

        public IStyle CreateStyleTableRowRight() => new CellStyle(XLAlignmentHorizontalValues.Right, XLBorderStyleValues.Thin);

        public MemoryStream SaveMemoryStream()
        {
            var memoryStream = new MemoryStream();
            _workbook.SaveAs(memoryStream);
            // Rewound so that the caller, such as Results.File in Program.cs, reads from the first
            // byte instead of from the end.
            memoryStream.Position = 0;
            return memoryStream;
        }

        public void Dispose()
        {
            // The workbook goes first, then the stream it was loaded from.
            _workbook.Dispose();
            _stream.Dispose();
        }
    }
}
