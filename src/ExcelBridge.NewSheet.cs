using System.Text.Json;

namespace TellsheetWin;

public partial class ExcelBridge
{
    /// <summary>
    /// Writes the next grid to one brand-new worksheet, added after the last sheet, and switches to it.
    /// Cell formulas and the number format go in as a single grid assignment, starting at A1.
    /// Args: baseName, next = object[,] of formulas or null-for-empty-cell, numberFormat optional.
    /// Returns the actual sheet name.
    /// </summary>
    private static object? WriteToNewSheet(JsonElement a)
    {
        string baseName = Str(a, "baseName");
        string? numberFormat = StrOrNull(a, "numberFormat");
        object[,] next = To2D(Prop(a, "next"), out int newRows, out int newCols);

        dynamic sheets = App.ActiveWorkbook.Worksheets;
        var taken = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        // Excel sheet collections are 1-based, so the loop runs from 1 to Count inclusive.
        for (int i = 1; i <= (int)sheets.Count; i++)
            taken.Add((string)sheets[i].Name);
        // Names are collected before the add, so the new sheet's default name cannot clash with
        // the chosen one.
        string name = UniqueName(SanitizeSheetName(baseName), taken);
        // Count is read again here so the sheet lands after whatever is currently last.
        dynamic newWs = sheets.Add(After: sheets[(int)sheets.Count]);
        newWs.Name = name;
        // An empty grid leaves the sheet blank, because Range needs at least one cell.
        if (newRows > 0 && newCols > 0)
        {
            dynamic block = newWs.Range[newWs.Cells[1, 1],
                                        newWs.Cells[newRows, newCols]];
            // One Value2 assignment writes the whole block in a single call rather than cell by
            // cell.
            block.Value2 = next;
            if (!string.IsNullOrEmpty(numberFormat)) block.NumberFormat = numberFormat;
        }
        newWs.Activate();
        return name;
    }
}
