using System;
using System.IO;
using System.Text.Json;

namespace TellsheetWin {
    public partial class ExcelBridge {
        private static object InsertBarcodesNextTo(JsonElement a) {
            // Puts a picture (barcode + code + custom graphic) in the column right of each item's cell.
            // Given a column width in points, that column is set to it; given a row height in
            // points, each item's row is first set to it.
            string address = Str(a, "address");
            double wPt = DblProp(a, "wPt", 0), hPt = DblProp(a, "hPt", 0), rowHPt = DblProp(a, "rowHeightPt", 0), colWPt = DblProp(a, "colWidthPt", 0);
            bool autoCol = colWPt > 0;
            JsonElement items = Prop(a, "items");
            dynamic range = ResolveRange(address);
            dynamic sh = range.Worksheet;
            int inserted = 0;
            if (items.ValueKind == JsonValueKind.Array) {
                // Row heights and column widths are all set first, so the cells are final when the pictures go in.
                if (rowHPt > 0)
                    foreach (JsonElement it in items.EnumerateArray()) range.Cells[IntProp(it, "row") + 1, IntProp(it, "col") + 1].EntireRow.RowHeight = rowHPt;
                if (autoCol)
                    foreach (JsonElement it in items.EnumerateArray()) {
                        dynamic col = range.Cells[IntProp(it, "row") + 1, IntProp(it, "col") + 2].EntireColumn;
                        double curW = (double)col.Width; // points
                        // Excel measures Width in points but ColumnWidth in character units, so
                        // their ratio converts points to characters; 7.0 is used only when either
                        // is zero, e.g. a hidden column.
                        double ptPerChar = (double)col.ColumnWidth > 0 && curW > 0 ? curW / (double)col.ColumnWidth : 7.0;
                        // Example: curW 48 and ColumnWidth 8 give 6 points per char, so colWPt 90
                        // sets ColumnWidth 15.
                        col.ColumnWidth = colWPt / ptPerChar;
                    }
                foreach (JsonElement it in items.EnumerateArray()) {
                    int row = IntProp(it, "row"), col = IntProp(it, "col");
                    // A unique temp name per item keeps concurrent or repeated calls from
                    // overwriting each other's file; the finally block removes it even if decoding
                    // or AddPicture throws.
                    string tmp = Path.Combine(Path.GetTempPath(), "tellsheet_bc_" + Guid.NewGuid().ToString("N") + ".png");
                    try {
                        File.WriteAllBytes(tmp, Convert.FromBase64String(Str(it, "base64")));
                        dynamic cell = range.Cells[row + 1, col + 1];
                        double left, top;
                        if (autoCol) {
                            // In the column right of the cell, centred across it and centred down the row.
                            left = (double)cell.Left + (double)cell.Width + Math.Max(0, (colWPt - wPt) / 2);
                            top = (double)cell.Top + Math.Max(0, ((double)cell.Height - hPt) / 2);
                        } else {
                            // Just right of the cell, near its top.
                            left = (double)cell.Left + (double)cell.Width + 3;
                            top = (double)cell.Top + 1;
                        }
                        sh.Shapes.AddPicture(tmp, MsoFalse, MsoTrue, left, top, wPt, hPt);
                        inserted++;
                    } finally { try { if (File.Exists(tmp)) File.Delete(tmp); } catch { } }
                }
            }
            // Items that throw are not counted, and a non-array items value returns zero.
            return inserted;
        }
    }
}
