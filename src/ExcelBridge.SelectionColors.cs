/*
 * Builds a snapshot of the current Excel selection: its address, its size, its cell values from
 * ReadGrid, and two grids of hex colour strings (cell fill and font colour) that are indexed by
 * row and then by column, matching the shape of the values.
 */
using System.Collections.Generic;

namespace TellsheetWin
{
    public partial class ExcelBridge
    {
        // Excel's Interior.ColorIndex returns XlColorIndexNone for cells
        // without a fill; those are reported as an empty string. Font colours
        // are always converted from the cell's .Color value.
        private static object ReadSelectionColors()
        {
            dynamic sel = App.Selection;
            int rows = (int)sel.Rows.Count;
            int cols = (int)sel.Columns.Count;
            var fills = new List<List<string>>(rows);
            var fonts = new List<List<string>>(rows);
            // Range.Cells indexes are 1-based and relative to the selection's top-left cell, so a
            // 2x3 selection fills fills[0][2] from sel.Cells[1,3].
            for (int i = 1; i <= rows; i++)
            {
                var fillRow = new List<string>(cols);
                var fontRow = new List<string>(cols);
                for (int j = 1; j <= cols; j++)
                {
                    dynamic cell = sel.Cells[i, j];
                    dynamic interior = cell.Interior;
                    fillRow.Add((int)interior.ColorIndex != XlColorIndexNone ? OleToHex(interior.Color) : "");
                    fontRow.Add(OleToHex(cell.Font.Color));
                }
                fills.Add(fillRow);
                fonts.Add(fontRow);
            }
            string address = (string)sel.Address;
            // The lowercase property names become the keys of the returned object.
            return new
            {
                address = address,
                rows = rows,
                cols = cols,
                values = ReadGrid(sel),
                fills = fills,
                fonts = fonts
            };
        }
    }
}
