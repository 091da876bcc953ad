/*
 * Reads cell values from the active Excel workbook through late-bound COM calls. ReadAllSheets
 * walks the worksheets and returns each non-empty one's name and grid, while ReadRange resolves an
 * address and returns its position and grid.
 */
using System.Collections.Generic;

namespace TellsheetWin
{
    public partial class ExcelBridge
    {
        static object ReadAllSheets()
        {
            dynamic sheets = App.ActiveWorkbook.Worksheets;
            int sheetCount = (int)sheets.Count;

            var result = new List<object>();
            // Excel collections are 1-based, so the loop runs from 1 up to and including Count.
            for (int i = 1; i <= sheetCount; i++)
            {
                dynamic sheet = sheets[i];
                dynamic used = sheet.UsedRange;

                if (used == null)
                    continue;

                int rows = (int)used.Rows.Count;
                int cols = (int)used.Columns.Count;
                // Raw values go to GridFrom together with the row and column counts.
                object values = used.Value2;

                // Skip sheets with no content at all.
                if (rows == 1 && cols == 1 && values == null)
                    continue;

                result.Add(new
                {
                    name = (string)sheet.Name,
                    grid = GridFrom(values, rows, cols)
                });
            }

            return result;
        }

        static object ReadRange(string address)
        {
            dynamic range = ResolveRange(address);
            // Row and Column give the 1-based position of the range's top-left cell.
            return new
            {
                address = (string)range.Address,
                startRow = (int)range.Row,
                startCol = (int)range.Column,
                grid = ReadGrid(range)
            };
        }
    }
}
