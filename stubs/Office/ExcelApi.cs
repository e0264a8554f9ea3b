// Stand-in for Microsoft Excel driven through NetOffice (NetOffice.ExcelApi), which can't be had here.
// It reads an .xlsx itself (sheets, used ranges, column widths, row heights, drawing shapes) and PrintOut
// sends a page for the sheet, sized by its PageSetup, to the default printer. Chart sheets count among Sheets
// but not among Worksheets, as in Excel. Legacy .xls isn't read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using NetOffice.ExcelApi.Enums;

namespace NetOffice.ExcelApi.Enums
{
    /// <summary>
    /// Only A3 and A4 paper are defined here, while Excel's XlPaperSize has many more sizes.
    /// </summary>
    public enum XlPaperSize { xlPaperA3 = 8, xlPaperA4 = 9 }
    public enum XlPageOrientation { xlPortrait = 1, xlLandscape = 2 }
}

namespace NetOffice.ExcelApi
{
    public class Application : IDisposable
    {
        public bool DisplayAlerts { get; set; }
        public bool Visible { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
        /// <summary>
        /// Quit here only forgets the open workbooks, whereas Excel's Quit ends the Excel process.
        /// </summary>
        public void Quit() { Workbooks.Clear(); }
        public void Dispose() { Quit(); }
    }

    public class Workbooks : List<Workbook>
    {
        public Workbook Open(string fileName)
        {
            var book = new Workbook(fileName);
            Add(book);
            return book;
        }
    }

    public class Workbook
    {
        static readonly XNamespace S = Worksheet.S;
        readonly OneBasedList<Worksheet> _sheets = new OneBasedList<Worksheet>();
        // Every sheet, chart sheets too; a chart sheet stands here by its part name, and nothing prints it.
        readonly OneBasedList<object> _allSheets = new OneBasedList<object>();

        internal Workbook(string fileName)
        {
            var package = new OfficePackage(fileName);
            Dictionary<string, string> targets = package.Relationships("xl/workbook.xml");
            foreach (XElement sheet in package.Part("xl/workbook.xml").Descendants(S + "sheet"))
            {
                string part = targets[(string)sheet.Attribute(OfficePackage.R + "id")];
                if (part.StartsWith("xl/chartsheets/"))
                {
                    _allSheets.Add(part);
                    continue;
                }
                _sheets.Add(new Worksheet(package, part, System.IO.Path.GetFileName(fileName), (string)sheet.Attribute("name")));
                _allSheets.Add(_sheets[_sheets.Count]);
            }
        }

        public OneBasedList<object> Sheets { get { return _allSheets; } }
        public OneBasedList<Worksheet> Worksheets { get { return _sheets; } }
    }

    public class Worksheet
    {
        internal static readonly XNamespace S = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        static readonly XNamespace Xdr = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";
        readonly string _fileName, _name;
        readonly Dictionary<int, double> _columnWidths = new Dictionary<int, double>(), _rowHeights = new Dictionary<int, double>();
        readonly double _defaultColumnWidth = 48, _defaultRowHeight = 15;
        readonly Range _usedRange;

        internal Worksheet(OfficePackage package, string part, string fileName, string name)
        {
            _fileName = fileName;
            _name = name;
            XDocument xml = package.Part(part);
            XElement format = xml.Descendants(S + "sheetFormatPr").FirstOrDefault();
            if (format?.Attribute("defaultColWidth") != null) _defaultColumnWidth = pixels((double)format.Attribute("defaultColWidth")) * 0.75;
            if (format?.Attribute("defaultRowHeight") != null) _defaultRowHeight = (double)format.Attribute("defaultRowHeight");
            foreach (XElement col in xml.Descendants(S + "col"))
                for (int c = (int)col.Attribute("min"); c <= (int)col.Attribute("max"); c++)
                    _columnWidths[c] = pixels((double)col.Attribute("width")) * 0.75;
            foreach (XElement row in xml.Descendants(S + "row").Where(r => r.Attribute("ht") != null))
                _rowHeights[(int)row.Attribute("r")] = (double)row.Attribute("ht");

            string dimension = (string)xml.Descendants(S + "dimension").FirstOrDefault()?.Attribute("ref");
            var cells = (dimension != null ? dimension.Split(':') : xml.Descendants(S + "c").Select(c => (string)c.Attribute("r")))
                .Select(cell).ToList();
            _usedRange = cells.Count == 0 ? new Range(this, 1, 1, 1, 1)
                : new Range(this, cells.Min(c => c.Item1), cells.Min(c => c.Item2), cells.Max(c => c.Item1), cells.Max(c => c.Item2));

            XElement drawing = xml.Descendants(S + "drawing").FirstOrDefault();
            if (drawing == null) return;
            string drawingPart = package.Relationships(part)[(string)drawing.Attribute(OfficePackage.R + "id")];
            foreach (XElement anchor in package.Part(drawingPart).Root.Elements())
            {
                XElement from = anchor.Element(Xdr + "from"), to = anchor.Element(Xdr + "to"), ext = anchor.Element(Xdr + "ext");
                XElement pos = anchor.Element(Xdr + "pos");
                double left = from != null ? offset(from, "col", columnLeft) : (long)pos.Attribute("x") / 12700.0;
                double top = from != null ? offset(from, "row", rowTop) : (long)pos.Attribute("y") / 12700.0;
                var shape = new Shape { Left = (float)left, Top = (float)top };
                shape.Width = (float)(to != null ? offset(to, "col", columnLeft) - left : (long)ext.Attribute("cx") / 12700.0);
                shape.Height = (float)(to != null ? offset(to, "row", rowTop) - top : (long)ext.Attribute("cy") / 12700.0);
                Shapes.Add(shape);
            }
        }

        // A width in characters of the default font as Excel shows it in pixels (7 pixels a digit).
        static int pixels(double characters)
        {
            return (int)Math.Round(characters * 7);
        }

        // A drawing marker (zero-based column or row, offset in EMU) in points.
        static double offset(XElement marker, string axis, Func<int, double> start)
        {
            return start((int)marker.Element(Xdr + axis) + 1) + (long)marker.Element(Xdr + axis + "Off") / 12700.0;
        }

        static Tuple<int, int> cell(string reference)
        {
            Match m = Regex.Match(reference, "^([A-Z]+)([0-9]+)$");
            int column = m.Groups[1].Value.Aggregate(0, (n, c) => n * 26 + c - 'A' + 1);
            return Tuple.Create(int.Parse(m.Groups[2].Value), column);
        }

        internal double columnLeft(int column)
        {
            return Enumerable.Range(1, column - 1).Sum(c => _columnWidths.TryGetValue(c, out double w) ? w : _defaultColumnWidth);
        }

        internal double rowTop(int row)
        {
            return Enumerable.Range(1, row - 1).Sum(r => _rowHeights.TryGetValue(r, out double h) ? h : _defaultRowHeight);
        }

        /// <summary>
        /// Selecting does nothing here, whereas in Excel it makes the sheet the active one.
        /// </summary>
        public void Select(bool replace) { }
        public Range UsedRange { get { return _usedRange; } }
        public Cells Cells { get { return new Cells(this); } }
        public OneBasedList<Shape> Shapes { get; } = new OneBasedList<Shape>();
        public PageSetup PageSetup { get; } = new PageSetup();

        /// <summary>
        /// Only Range arguments work here: a string address such as "A1", which Excel accepts,
        /// throws InvalidCastException on the cast.
        /// </summary>
        public Range get_Range(object cell1, object cell2)
        {
            Range a = (Range)cell1, b = (Range)cell2;
            return new Range(this, Math.Min(a.Row, b.Row), Math.Min(a.Column, b.Column), Math.Max(a.LastRow, b.LastRow), Math.Max(a.LastColumn, b.LastColumn));
        }

        /// <summary>
        /// Prints one page carrying the file and sheet names, whatever the sheet holds, and any
        /// paper but A3 counts as A4. Excel prints the sheet's contents over as many pages as they
        /// need.
        /// </summary>
        public void PrintOut()
        {
            bool a3 = PageSetup.PaperSize == XlPaperSize.xlPaperA3, landscape = PageSetup.Orientation == XlPageOrientation.xlLandscape;
            float shortSide = a3 ? 842 : 595, longSide = a3 ? 1191 : 842;
            var page = new PrintPage { Width = landscape ? longSide : shortSide, Height = landscape ? shortSide : longSide };
            page.Lines.Add(_fileName);
            page.Lines.Add(_name);
            PrintSystem.Print(PrintSystem.DefaultPrinter, new List<PrintPage> { page });
        }
    }

    public class Cells
    {
        readonly Worksheet _sheet;
        internal Cells(Worksheet sheet) { _sheet = sheet; }
        public Range this[int row, int column] { get { return new Range(_sheet, row, column, row, column); } }
    }

    public class Range
    {
        readonly Worksheet _sheet;
        internal readonly int Row, Column, LastRow, LastColumn;
        readonly string _countBy;

        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn, string countBy = "")
        {
            _sheet = sheet;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
            _countBy = countBy;
        }

        public Range Rows { get { return new Range(_sheet, Row, Column, LastRow, LastColumn, "rows"); } }
        public Range Columns { get { return new Range(_sheet, Row, Column, LastRow, LastColumn, "columns"); } }

        public int Count
        {
            get
            {
                int rows = LastRow - Row + 1, columns = LastColumn - Column + 1;
                return _countBy == "rows" ? rows : _countBy == "columns" ? columns : rows * columns;
            }
        }

        public object Width { get { return _sheet.columnLeft(LastColumn + 1) - _sheet.columnLeft(Column); } }
        public object Height { get { return _sheet.rowTop(LastRow + 1) - _sheet.rowTop(Row); } }
    }

    public class Shape
    {
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }

    public class PageSetup
    {
        public XlPaperSize PaperSize { get; set; } = XlPaperSize.xlPaperA4;
        public XlPageOrientation Orientation { get; set; } = XlPageOrientation.xlPortrait;
    }
}

namespace LateBindingApi.Core
{
    // NetOffice's factory: loads the Office type information once before use; the stand-ins need none.
    public static class Factory
    {
        public static void Initialize() { }
    }
}
