/*
 * Converts between JSON payloads and Excel COM values. A nested JSON array becomes a rectangular
 * object grid, an OLE color becomes a hex string, and the current selection is packaged with its
 * address, size, values and formulas.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace TellsheetWin
{
    public partial class ExcelBridge
    {
        static object[,] To2D(JsonElement grid, out int rows, out int cols)
        {
            // Input that is not an array yields an empty 0x0 grid instead of throwing.
            if (grid.ValueKind != JsonValueKind.Array) { rows = 0; cols = 0; return new object[0, 0]; }
            var rowsArr = new List<JsonElement>();
            foreach (var r in grid.EnumerateArray()) rowsArr.Add(r);
            rows = rowsArr.Count;
            // The first row alone sets the column count, so longer later rows are truncated and
            // shorter ones leave trailing cells null.
            cols = rows > 0 && rowsArr[0].ValueKind == JsonValueKind.Array ? rowsArr[0].GetArrayLength() : 0;
            var result = new object[rows, cols];
            for (int i = 0; i < rows; i++)
            {
                var cells = new List<JsonElement>();
                foreach (var c in rowsArr[i].EnumerateArray()) cells.Add(c);
                for (int j = 0; j < cols && j < cells.Count; j++)
                    result[i, j] = FromJson(cells[j]);
            }
            return result;
        }

        /// <summary>
        /// Every JSON number becomes a double, and null, objects and arrays all map to null.
        /// </summary>
        static object FromJson(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.String => e.GetString(),
            JsonValueKind.Number => e.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null
        };

        static string OleToHex(object oleColor)
        {
            // Excel COM color is BGR OLE integer: 0x00BBGGRR. Convert to #RRGGBB.
            long l = System.Convert.ToInt64(oleColor);
            // For example, 0x00336699 gives r=0x99, g=0x66 and b=0x33, producing "#996633".
            int r = (int)(l & 0xFF);
            int g = (int)((l >> 8) & 0xFF);
            int b = (int)((l >> 16) & 0xFF);
            return $"#{r:X2}{g:X2}{b:X2}";
        }

        static object ReadSelection()
        {
            dynamic sel = App.Selection;
            string addr = (string)sel.Address;
            int rows = (int)sel.Rows.Count;
            int cols = (int)sel.Columns.Count;
            object grid = ReadGrid(sel);
            object formulas = ReadFormulas(sel);
            // The anonymous type's property names become the keys of the returned object.
            return new { address = addr, rows, cols, grid, formulas };
        }
    }
}
