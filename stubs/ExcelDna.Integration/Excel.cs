// Stand-in for Excel itself, a host program that cannot run here: one application with one
// workbook of worksheets and their cells in memory, and a main window for the task pane. It
// serves the members that the add-in's bridge calls late-bound, behaving as Excel does where the
// add-in relies on it, and a few that the host (the example and the tests) calls to select, fill
// and merge cells as a user would. Colours are OLE BGR integers, as in Excel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ExcelDna.Integration.CustomUI;

namespace ExcelDna.Integration.Excel
{
    public sealed class ExcelApplication
    {
        private Form? _window;

        private ExcelApplication() { ActiveWorkbook = new Workbook(); }

        /// <summary>The Excel that ExcelDnaUtil.Application returns.</summary>
        public static ExcelApplication Current { get; private set; } = new ExcelApplication();

        /// <summary>Starts afresh with one empty workbook holding Sheet1.</summary>
        public static ExcelApplication Start() => Current = new ExcelApplication();

        public Workbook ActiveWorkbook { get; }
        public Worksheet ActiveSheet => ActiveWorkbook.ActiveSheet;
        public Range Selection => ActiveSheet.Selection;
        public bool DisplayAlerts { get; set; } = true;
        public List<CustomTaskPane> TaskPanes { get; } = new List<CustomTaskPane>();

        /// <summary>Excel's main window, in which task panes dock.</summary>
        public Form Window => _window ??= new Form { Text = "Excel (stand-in)", Width = 1000, Height = 700 };

        internal bool WindowHasHandle => _window?.IsHandleCreated == true;

        /// <summary>A range by address, sheet-qualified ("'My Sheet'!A1:B2") or on the active sheet.</summary>
        public RangeIndex Range => new RangeIndex((address, _) =>
        {
            string text = (string)address;
            int bang = text.LastIndexOf('!');
            Worksheet sheet = bang < 0 ? ActiveSheet
                : ActiveWorkbook.Worksheets[text.Substring(0, bang).Trim().Trim('\'').Replace("''", "'")];
            return sheet.Range[text.Substring(bang + 1)];
        });
    }

    public sealed class Workbook
    {
        internal readonly List<Worksheet> Sheets = new List<Worksheet>();

        internal Workbook()
        {
            Worksheets = new Worksheets(this);
            Worksheets.Add();
        }

        public Worksheets Worksheets { get; }
        public Worksheet ActiveSheet { get; internal set; } = null!;

        internal int VisibleCount => Sheets.Count(s => s.Visible == Worksheet.XlSheetVisible);
        internal bool Taken(string name) => Sheets.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public sealed class Worksheets
    {
        private readonly Workbook _book;
        private int _added;

        internal Worksheets(Workbook book) { _book = book; }

        public int Count => _book.Sheets.Count;
        public Worksheet this[int index] => _book.Sheets[index - 1];
        /// <summary>
        /// A missing sheet name raises an ArgumentException in this stub, unlike Excel, which
        /// raises a COMException ("Subscript out of range").
        /// </summary>
        public Worksheet this[string name] =>
            _book.Sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException($"Subscript out of range: there is no sheet named '{name}'.");

        /// <summary>Adds SheetN before or after a sheet, or before the active one, and activates it.</summary>
        public Worksheet Add(object? Before = null, object? After = null)
        {
            string name;
            do name = "Sheet" + ++_added; while (_book.Taken(name));
            var sheet = new Worksheet(_book, name);
            Insert(sheet, Before, After);
            return sheet;
        }

        internal void Insert(Worksheet sheet, object? before, object? after)
        {
            int at = before is Worksheet b ? _book.Sheets.IndexOf(b)
                : after is Worksheet a ? _book.Sheets.IndexOf(a) + 1
                : Math.Max(0, _book.Sheets.IndexOf(_book.ActiveSheet));
            _book.Sheets.Insert(at, sheet);
            _book.ActiveSheet = sheet;
        }
    }

    public sealed class Worksheet
    {
        internal const int XlSheetVisible = -1, MaxRows = 1048576, MaxColumns = 16384;

        internal readonly Dictionary<(int Row, int Column), Cell> Store = new Dictionary<(int Row, int Column), Cell>();
        internal readonly Dictionary<int, double> RowHeights = new Dictionary<int, double>();
        internal readonly Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();
        internal readonly List<Range> Merges = new List<Range>();
        private readonly Workbook _book;
        private string _name;
        private int _visible = XlSheetVisible;

        internal Worksheet(Workbook book, string name)
        {
            _book = book;
            _name = name;
            Selection = Cells[1, 1];
        }

        /// <summary>Excel refuses an empty name, one over 31 characters, one with : \ / ? * [ ] and one already taken.</summary>
        public string Name
        {
            get => _name;
            set
            {
                // This stub accepts a name that begins or ends with an apostrophe, unlike Excel,
                // which refuses it.
                if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(@":\/?*[]".ToCharArray()) >= 0
                    || (!string.Equals(value, _name, StringComparison.OrdinalIgnoreCase) && _book.Taken(value)))
                    throw new ArgumentException($"Excel refuses the sheet name '{value}'.");
                _name = value;
            }
        }

        /// <summary>-1 visible, 0 hidden, 2 very hidden; the active or last visible sheet cannot be hidden.</summary>
        public int Visible
        {
            get => _visible;
            set
            {
                if (value != XlSheetVisible && value != 0 && value != 2)
                    throw new ArgumentException($"{value} is not a sheet visibility.");
                // This stub throws when the active sheet is hidden, unlike Excel, which hides it
                // and activates another visible sheet; only hiding the last visible sheet fails in
                // Excel.
                if (value != XlSheetVisible && _visible == XlSheetVisible && (_book.ActiveSheet == this || _book.VisibleCount == 1))
                    throw new InvalidOperationException("Excel cannot hide the active sheet or the last visible sheet.");
                _visible = value;
            }
        }

        public int Index => _book.Sheets.IndexOf(this) + 1;
        public Range Cells => new Range(this, 1, 1, MaxRows, MaxColumns);
        public Lines Columns => Cells.Columns;
        public Hyperlinks Hyperlinks { get; } = new Hyperlinks();
        public Shapes Shapes { get; } = new Shapes();
        public Range Selection { get; internal set; }

        /// <summary>Range["A1:B2"] or Range[cell, cell].</summary>
        public RangeIndex Range => new RangeIndex((first, second) =>
            second == null ? ExcelDna.Integration.Excel.Range.Parse(this, (string)first) : ((Range)first).Span((Range)second));

        /// <summary>The block from the first cell that holds anything to the last; A1 on an empty sheet.</summary>
        public Range UsedRange => Store.Count == 0
            ? Cells[1, 1]
            : new Range(this, Store.Keys.Min(k => k.Row), Store.Keys.Min(k => k.Column), Store.Keys.Max(k => k.Row), Store.Keys.Max(k => k.Column));

        public void Activate() => _book.ActiveSheet = this;

        public void Delete()
        {
            // The sheet goes at once whatever DisplayAlerts holds, unlike Excel, which asks the
            // user to confirm the deletion while DisplayAlerts is true.
            if (_visible == XlSheetVisible && _book.VisibleCount == 1)
                throw new InvalidOperationException("A workbook must contain at least one visible worksheet.");
            int at = _book.Sheets.IndexOf(this);
            _book.Sheets.Remove(this);
            if (_book.ActiveSheet == this)
                _book.ActiveSheet = _book.Sheets.Skip(at).Concat(_book.Sheets.Take(at).Reverse()).First(s => s._visible == XlSheetVisible);
        }

        /// <summary>Copies the sheet, cells, merges and sizes, as "Name (2)"; the copy becomes active.</summary>
        public void Copy(object? Before = null, object? After = null)
        {
            // With neither Before nor After the copy lands before the active sheet here, unlike
            // Excel, which puts it in a new workbook. Hyperlinks and pictures are not copied in
            // this stub, though Excel copies them.
            string name = _name;
            for (int n = 2; _book.Taken(name); n++)
            {
                string suffix = $" ({n})";
                name = (_name.Length + suffix.Length > 31 ? _name.Substring(0, 31 - suffix.Length) : _name) + suffix;
            }
            var copy = new Worksheet(_book, name);
            foreach (var entry in Store) copy.Store[entry.Key] = entry.Value.Clone();
            foreach (var entry in RowHeights) copy.RowHeights[entry.Key] = entry.Value;
            foreach (var entry in ColumnWidths) copy.ColumnWidths[entry.Key] = entry.Value;
            copy.Merges.AddRange(Merges.Select(m => new Range(copy, m.Row, m.Column, m.LastRow, m.LastColumn)));
            _book.Worksheets.Insert(copy, Before, After);
        }

        internal Range? MergeAt(int row, int column) => Merges.FirstOrDefault(m => m.Contains(row, column));
    }

    /// <summary>What one cell holds: its value and its format.</summary>
    internal sealed class Cell
    {
        public object? Value;
        public string NumberFormat = "General";
        public int? Fill;
        public int FontColor;
        public bool Bold;
        public double Size = 11;

        public Cell Clone() => (Cell)MemberwiseClone();
    }

    /// <summary>Excel's parameterised properties (Range[..], Resize[..]) as an indexer over a function.</summary>
    public sealed class RangeIndex
    {
        private readonly Func<object, object?, Range> _get;

        internal RangeIndex(Func<object, object?, Range> get) { _get = get; }

        public Range this[object first] => _get(first, null);
        public Range this[object first, object second] => _get(first, second);
    }

    /// <summary>A range's Rows or Columns.</summary>
    public sealed class Lines
    {
        private readonly Range _range;
        private readonly bool _rows;

        internal Lines(Range range, bool rows) { _range = range; _rows = rows; }

        public int Count => _rows ? _range.LastRow - _range.Row + 1 : _range.LastColumn - _range.Column + 1;

        public Range this[int index] => _rows
            ? new Range(_range.Worksheet, _range.Row + index - 1, _range.Column, _range.Row + index - 1, _range.LastColumn)
            : new Range(_range.Worksheet, _range.Row, _range.Column + index - 1, _range.LastRow, _range.Column + index - 1);
    }

    public sealed class Range
    {
        private const double StandardHeight = 15, StandardWidth = 8.43, PointsPerCharacter = 48 / StandardWidth;
        private static readonly Regex A1 = new Regex(@"^\$?([A-Z]{1,3})\$?(\d+)(?::\$?([A-Z]{1,3})\$?(\d+))?$", RegexOptions.IgnoreCase);

        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            Worksheet = sheet;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        public Worksheet Worksheet { get; }
        public int Row { get; }
        public int Column { get; }
        internal int LastRow { get; }
        internal int LastColumn { get; }

        public string Address => Row == LastRow && Column == LastColumn
            ? CellAddress(Row, Column)
            : CellAddress(Row, Column) + ":" + CellAddress(LastRow, LastColumn);

        public Lines Rows => new Lines(this, true);
        public Lines Columns => new Lines(this, false);
        public Range Cells => this;

        /// <summary>Cells[r, c], 1-based from this range's top-left cell.</summary>
        public Range this[int row, int column] =>
            new Range(Worksheet, Row + row - 1, Column + column - 1, Row + row - 1, Column + column - 1);

        /// <summary>
        /// Both sizes must be given in this stub; a missing column count fails on the unboxing
        /// cast, unlike Excel, which keeps the range's current size for an omitted argument.
        /// </summary>
        public RangeIndex Resize => new RangeIndex((rows, columns) =>
            new Range(Worksheet, Row, Column, Row + (int)rows - 1, Column + (int)columns! - 1));

        public Range EntireRow => new Range(Worksheet, Row, 1, LastRow, Worksheet.MaxColumns);
        public Range EntireColumn => new Range(Worksheet, 1, Column, Worksheet.MaxRows, LastColumn);

        /// <summary>A scalar for one cell, else a 1-based object[,]; set from a 2-D array or a scalar.</summary>
        public object? Value2
        {
            get => Grid(cell => cell?.Value);
            set
            {
                // An array smaller than the range leaves the remaining cells as they were here,
                // unlike Excel, which fills them with #N/A. A one-dimensional array reaches Put
                // whole and fails, whereas Excel writes it across a row.
                if (value is Array array && array.Rank == 2)
                {
                    for (int r = 0; r < array.GetLength(0) && Row + r <= LastRow; r++)
                        for (int c = 0; c < array.GetLength(1) && Column + c <= LastColumn; c++)
                            Put(Row + r, Column + c, array.GetValue(array.GetLowerBound(0) + r, array.GetLowerBound(1) + c));
                }
                else
                {
                    foreach (var (r, c) in Positions()) Put(r, c, value);
                }
            }
        }

        /// <summary>Each cell's contents as text, as Excel shows them in the formula bar.</summary>
        public object? Formula => Grid(cell => cell?.Value switch
        {
            null => "",
            bool b => b ? "TRUE" : "FALSE",
            double d => d.ToString(CultureInfo.InvariantCulture),
            var v => v.ToString(),
        });

        public string NumberFormat
        {
            // The top-left cell's format is returned even when the cells differ, unlike Excel,
            // which gives null for a mixed range.
            get => Peek(Row, Column)?.NumberFormat ?? "General";
            set { foreach (var (r, c) in Positions()) At(r, c).NumberFormat = value; }
        }

        public Interior Interior => new Interior(this);
        public Font Font => new Font(this);

        /// <summary>True when every cell is merged, false when none is, null when some are.</summary>
        public object? MergeCells
        {
            get
            {
                var merged = Positions().Select(p => Worksheet.MergeAt(p.Row, p.Column) != null).Distinct().ToList();
                return merged.Count == 1 ? merged[0] : null;
            }
        }

        public Range MergeArea => Worksheet.MergeAt(Row, Column) ?? this[1, 1];

        /// <summary>Merges the range, keeping only the top-left value, as Excel does.</summary>
        public void Merge()
        {
            UnMerge();
            foreach (var (r, c) in Positions().Skip(1)) Put(r, c, null);
            Worksheet.Merges.Add(this);
        }

        public void UnMerge() => Worksheet.Merges.RemoveAll(m =>
            m.Row <= LastRow && Row <= m.LastRow && m.Column <= LastColumn && Column <= m.LastColumn);

        /// <summary>Selects the range, on its sheet, which becomes active.</summary>
        public void Select()
        {
            Worksheet.Activate();
            Worksheet.Selection = this;
        }

        public void ClearContents()
        {
            foreach (var entry in Worksheet.Store.Where(e => Contains(e.Key.Row, e.Key.Column))) entry.Value.Value = null;
        }

        public double RowHeight
        {
            // Only the first row's height (and below, the first column's width) is read, unlike
            // Excel, which gives null when the rows or columns differ.
            get => Worksheet.RowHeights.TryGetValue(Row, out var height) ? height : StandardHeight;
            set { for (int r = Row; r <= LastRow; r++) Worksheet.RowHeights[r] = value; }
        }

        /// <summary>In characters of the standard font; Width is the same in points.</summary>
        public double ColumnWidth
        {
            get => Worksheet.ColumnWidths.TryGetValue(Column, out var width) ? width : StandardWidth;
            set { for (int c = Column; c <= LastColumn; c++) Worksheet.ColumnWidths[c] = value; }
        }

        public double Left => Sum(Worksheet.ColumnWidths, StandardWidth, 1, Column - 1) * PointsPerCharacter;
        public double Top => Sum(Worksheet.RowHeights, StandardHeight, 1, Row - 1);
        public double Width => Sum(Worksheet.ColumnWidths, StandardWidth, Column, LastColumn) * PointsPerCharacter;
        public double Height => Sum(Worksheet.RowHeights, StandardHeight, Row, LastRow);

        internal static Range Parse(Worksheet sheet, string address)
        {
            // Only single cells and cell-to-cell blocks parse here: whole columns or rows ("A:A",
            // "1:1") are refused, unlike Excel, and row 0 or a column past the sheet's last one is
            // not checked, which Excel rejects.
            var m = A1.Match(address.Trim());
            if (!m.Success) throw new ArgumentException($"'{address}' is not a range address.");
            Range Corner(int group) => sheet.Cells[int.Parse(m.Groups[group + 1].Value), ColumnNumber(m.Groups[group].Value)];
            return m.Groups[3].Success ? Corner(1).Span(Corner(3)) : Corner(1);
        }

        /// <summary>The block that spans both ranges.</summary>
        internal Range Span(Range other) => new Range(Worksheet, Math.Min(Row, other.Row), Math.Min(Column, other.Column),
            Math.Max(LastRow, other.LastRow), Math.Max(LastColumn, other.LastColumn));

        internal bool Contains(int row, int column) => row >= Row && row <= LastRow && column >= Column && column <= LastColumn;

        internal IEnumerable<(int Row, int Column)> Positions()
        {
            for (int r = Row; r <= LastRow; r++)
                for (int c = Column; c <= LastColumn; c++)
                    yield return (r, c);
        }

        internal Cell? Peek(int row, int column) => Worksheet.Store.TryGetValue((row, column), out var cell) ? cell : null;

        internal Cell At(int row, int column)
        {
            if (!Worksheet.Store.TryGetValue((row, column), out var cell)) Worksheet.Store[(row, column)] = cell = new Cell();
            return cell;
        }

        private object? Grid(Func<Cell?, object?> read)
        {
            if (Row == LastRow && Column == LastColumn) return read(Peek(Row, Column));
            var grid = Array.CreateInstance(typeof(object), new[] { LastRow - Row + 1, LastColumn - Column + 1 }, new[] { 1, 1 });
            foreach (var (r, c) in Positions()) grid.SetValue(read(Peek(r, c)), r - Row + 1, c - Column + 1);
            return grid;
        }

        /// <summary>Stores a value as Excel does: numbers as doubles, an empty string as an empty cell,
        /// an error (COM's VT_ERROR) as its int code, which Value2 gives back.</summary>
        private void Put(int row, int column, object? value)
        {
            // A DateTime fails the conversion here, unlike Excel, which stores it as a serial
            // number. A string starting with "=" is kept as text, unlike Excel, which enters it as
            // a formula.
            value = value switch
            {
                null => null,
                string s => s.Length == 0 ? null : s,
                bool => value,
                System.Runtime.InteropServices.ErrorWrapper error => error.ErrorCode,
                _ => Convert.ToDouble(value, CultureInfo.InvariantCulture),
            };
            if (value != null || Peek(row, column) != null) At(row, column).Value = value;
        }

        private static double Sum(Dictionary<int, double> sizes, double standard, int from, int to) =>
            (to - from + 1) * standard + sizes.Where(e => e.Key >= from && e.Key <= to).Sum(e => e.Value - standard);

        private static int ColumnNumber(string letters) =>
            letters.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);

        private static string CellAddress(int row, int column)
        {
            string letters = "";
            for (int n = column; n > 0; n = (n - 1) / 26) letters = (char)('A' + (n - 1) % 26) + letters;
            return "$" + letters + "$" + row;
        }
    }

    public sealed class Interior
    {
        private const int XlColorIndexNone = -4142, White = 0xFFFFFF;

        // Excel's default 56-colour palette, as RGB; ColorIndex is the 1-based index of the nearest.
        private static readonly int[] Palette =
        {
            0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF, 0x00FFFF, 0x800000, 0x008000,
            0x000080, 0x808000, 0x800080, 0x008080, 0xC0C0C0, 0x808080, 0x9999FF, 0x993366, 0xFFFFCC, 0xCCFFFF,
            0x660066, 0xFF8080, 0x0066CC, 0xCCCCFF, 0x000080, 0xFF00FF, 0xFFFF00, 0x00FFFF, 0x800080, 0x800000,
            0x008080, 0x0000FF, 0x00CCFF, 0xCCFFFF, 0xCCFFCC, 0xFFFF99, 0x99CCFF, 0xFF99CC, 0xCC99FF, 0xFFCC99,
            0x3366FF, 0x33CCCC, 0x99CC00, 0xFFCC00, 0xFF9900, 0xFF6600, 0x666699, 0x969696, 0x003366, 0x339966,
            0x003300, 0x333300, 0x993300, 0x993366, 0x333399, 0x333333,
        };

        private readonly Range _range;

        internal Interior(Range range) { _range = range; }

        /// <summary>The fill as an OLE BGR colour; white where the cell is unfilled.</summary>
        public int Color
        {
            // The top-left cell's fill is reported for the whole range, unlike Excel, which gives
            // null when the cells' fills differ.
            get => _range.Peek(_range.Row, _range.Column)?.Fill ?? White;
            set { foreach (var (r, c) in _range.Positions()) _range.At(r, c).Fill = value; }
        }

        public int ColorIndex
        {
            get
            {
                int? fill = _range.Peek(_range.Row, _range.Column)?.Fill;
                if (fill == null) return XlColorIndexNone;
                int bgr = fill.Value;
                int Distance(int rgb) => Square((rgb >> 16) - (bgr & 0xFF)) + Square(((rgb >> 8) & 0xFF) - ((bgr >> 8) & 0xFF)) + Square((rgb & 0xFF) - (bgr >> 16));
                return Array.IndexOf(Palette, Palette.OrderBy(Distance).First()) + 1;
            }
        }

        private static int Square(int n) => n * n;
    }

    public sealed class Font
    {
        private readonly Range _range;

        internal Font(Range range) { _range = range; }

        private Cell? First => _range.Peek(_range.Row, _range.Column);

        /// <summary>
        /// The font getters below read only the top-left cell, unlike Excel, which gives null for a
        /// range whose cells differ.
        /// </summary>
        public int Color
        {
            get => First?.FontColor ?? 0;
            set { foreach (var (r, c) in _range.Positions()) _range.At(r, c).FontColor = value; }
        }

        public bool Bold
        {
            get => First?.Bold ?? false;
            set { foreach (var (r, c) in _range.Positions()) _range.At(r, c).Bold = value; }
        }

        public double Size
        {
            get => First?.Size ?? 11;
            set { foreach (var (r, c) in _range.Positions()) _range.At(r, c).Size = value; }
        }
    }

    public sealed class Hyperlink
    {
        internal Hyperlink(string anchor, string address, string subAddress, string screenTip, string textToDisplay)
        {
            Anchor = anchor;
            Address = address;
            SubAddress = subAddress;
            ScreenTip = screenTip;
            TextToDisplay = textToDisplay;
        }

        /// <summary>The address of the cell the link sits in.</summary>
        public string Anchor { get; }
        public string Address { get; }
        public string SubAddress { get; }
        public string ScreenTip { get; }
        public string TextToDisplay { get; }
    }

    public sealed class Hyperlinks
    {
        private readonly List<Hyperlink> _links = new List<Hyperlink>();

        public int Count => _links.Count;
        public Hyperlink this[int index] => _links[index - 1];

        /// <summary>Links the anchor cell, whose text becomes TextToDisplay.</summary>
        public Hyperlink Add(object Anchor, string Address, string SubAddress = "", string ScreenTip = "", string TextToDisplay = "")
        {
            var anchor = (Range)Anchor;
            if (TextToDisplay.Length > 0) anchor.Value2 = TextToDisplay;
            var link = new Hyperlink(anchor.Address, Address, SubAddress, ScreenTip, TextToDisplay);
            _links.Add(link);
            return link;
        }
    }

    /// <summary>A picture on the sheet's surface: its image bytes and its place in points.</summary>
    public sealed class Picture
    {
        internal Picture(byte[] image, double left, double top, double width, double height)
        {
            Image = image;
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public byte[] Image { get; }
        public double Left { get; }
        public double Top { get; }
        public double Width { get; }
        public double Height { get; }
    }

    public sealed class Shapes
    {
        private readonly List<Picture> _pictures = new List<Picture>();

        public int Count => _pictures.Count;
        public Picture this[int index] => _pictures[index - 1];

        /// <summary>Embeds the picture file, read now, so the caller may delete it right after.</summary>
        public Picture AddPicture(string Filename, int LinkToFile, int SaveWithDocument, double Left, double Top, double Width, double Height)
        {
            // LinkToFile and SaveWithDocument are ignored and the file is always embedded. The
            // sizes are stored as given, unlike Excel, which keeps the image's own size when -1 is
            // passed.
            var picture = new Picture(File.ReadAllBytes(Filename), Left, Top, Width, Height);
            _pictures.Add(picture);
            return picture;
        }
    }
}
