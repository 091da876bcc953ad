using System;
using System.IO;
using System.Text.Json;

namespace TellsheetWin {
    public partial class ExcelBridge {
        private static object InsertBarcodesNextTo(JsonElement a) {
            // 在每项所在单元格右侧那一列放图片（条码 + 代码 + 自定义图形）。给了列宽点数时，
            // 把右侧那一列的宽度设为该点数；给了行高点数时，先把各行的行高设为该值。
            string address = Str(a, "address");
            double wPt = DblProp(a, "wPt", 0), hPt = DblProp(a, "hPt", 0), rowHPt = DblProp(a, "rowHeightPt", 0), colWPt = DblProp(a, "colWidthPt", 0);
            bool autoCol = colWPt > 0;
            JsonElement items = Prop(a, "items");
            dynamic range = ResolveRange(address);
            dynamic sh = range.Worksheet;
            int inserted = 0;
            if (items.ValueKind == JsonValueKind.Array) {
                // 先集中设行高/列宽，再往表面贴图片 —— 贴图时单元格就已经是终态。
                if (rowHPt > 0)
                    foreach (JsonElement it in items.EnumerateArray()) range.Cells[IntProp(it, "row") + 1, IntProp(it, "col") + 1].EntireRow.RowHeight = rowHPt;
                if (autoCol)
                    foreach (JsonElement it in items.EnumerateArray()) {
                        dynamic col = range.Cells[IntProp(it, "row") + 1, IntProp(it, "col") + 2].EntireColumn;
                        double curW = (double)col.Width; // 点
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
                            // 放在单元格右侧那一列里，水平居中，并在行内垂直居中。
                            left = (double)cell.Left + (double)cell.Width + Math.Max(0, (colWPt - wPt) / 2);
                            top = (double)cell.Top + Math.Max(0, ((double)cell.Height - hPt) / 2);
                        } else {
                            // 紧贴单元格右侧，靠近顶端。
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
