// Stand-in for Syncfusion XlsIO, which no registry here serves: only the members this project
// calls, doing the work through ClosedXML.
using ClosedXML.Excel;
using System;
using System.IO;

namespace Syncfusion.XlsIO
{
    public interface IStyle
    {
        XLAlignmentHorizontalValues HorizontalAlignment { get; }
        XLBorderStyleValues Borders { get; }
    }

    public record CellStyle(XLAlignmentHorizontalValues HorizontalAlignment, XLBorderStyleValues Borders) : IStyle;

    public interface IRange
    {
        IRange this[string name] { get; }
        double Number { set; }
        string Text { set; }
        IStyle CellStyle { set; }
        void AutofitRows();
    }

    public interface IWorksheet
    {
        IRange Range { get; }
    }

    public class Workbook : IDisposable
    {
        private readonly XLWorkbook _workbook;

        public Workbook(Stream stream)
        {
            _workbook = new XLWorkbook(stream);
        }

        /// <summary>Sets the font of every sheet, for the cells there and the cells written later.</summary>
        public string StandardFont
        {
            set
            {
                foreach (var sheet in _workbook.Worksheets)
                    sheet.Style.Font.FontName = value;
            }
        }

        public IWorksheet GetWorksheet(int index) => new Worksheet(_workbook.Worksheet(index + 1));

        public void SaveAs(Stream stream) => _workbook.SaveAs(stream);

        public void Dispose() => _workbook.Dispose();
    }

    internal class Worksheet : IWorksheet
    {
        private readonly IXLWorksheet _sheet;

        public Worksheet(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public IRange Range => new CellRange(_sheet, null);
    }

    /// <summary>One cell, or with no cell the used range of the sheet.</summary>
    internal class CellRange : IRange
    {
        private readonly IXLWorksheet _sheet;
        private readonly IXLCell _cell;

        public CellRange(IXLWorksheet sheet, IXLCell cell)
        {
            _sheet = sheet;
            _cell = cell;
        }

        public IRange this[string name] => new CellRange(_sheet, _sheet.Cell(name));

        public double Number { set => _cell.Value = value; }

        public string Text { set => _cell.Value = value ?? string.Empty; }

        public IStyle CellStyle
        {
            set
            {
                _cell.Style.Alignment.Horizontal = value.HorizontalAlignment;
                _cell.Style.Border.OutsideBorder = value.Borders;
            }
        }

        /// <summary>
        /// In this stub, every used row of the sheet is fitted, whatever range it is called on,
        /// whereas Syncfusion fits only the rows of the range it is called on.
        /// </summary>
        public void AutofitRows() => _sheet.RowsUsed().AdjustToContents();
    }
}
