using System;
using System.Collections.Generic;
using System.Text.Json;

namespace TellsheetWin
{
    // COM automation against the LIVE workbook. Groups are appended as new
    // worksheets after the last one. Requires Excel on this machine (the
    // desktop app is Windows-only anyway).
    public partial class ExcelBridge
    {
        private static object WriteGroupsToSheets(JsonElement groups)
        {
            // Name-collision registry for the whole batch (case-insensitive, as
            // Excel sheet names are). Seed it with EVERY existing worksheet so
            // a new group whose name sanitizes to the same name as an existing
            // sheet gets a distinct name via UniqueName.
            dynamic sheets = App.ActiveWorkbook.Worksheets;
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i <= (int)sheets.Count; i++) existing.Add((string)sheets[i].Name);
            var created = new List<string>();
            dynamic anchor = null; // the first newly created sheet

            // If groups is not a JSON array, nothing is added and an empty list is returned.
            if (groups.ValueKind == JsonValueKind.Array)
            {
                foreach (var g in groups.EnumerateArray())
                {
                    string name = UniqueName(SanitizeSheetName(Str(g, "name")), existing);
                    // Registering the name right away stops a later group in the same batch from
                    // getting the same name.
                    existing.Add(name);
                    // Adding after the current last sheet keeps the groups in input order. The
                    // count is read again on each pass, so it includes sheets added earlier in
                    // this loop.
                    dynamic newWs = sheets.Add(After: sheets[(int)sheets.Count]);
                    newWs.Name = name;
                    int r, c;
                    object[,] arr = To2D(Prop(g, "grid"), out r, out c);
                    // An empty grid still gets its own named sheet. Only the cell write is
                    // skipped, because a range with zero rows or columns cannot be formed.
                    if (r > 0 && c > 0)
                    {
                        // The array goes in with one Value2 assignment instead of a write per
                        // cell. It fills the block from A1 to row r, column c.
                        newWs.Range[newWs.Cells[1, 1], newWs.Cells[r, c]].Value2 = arr;
                    }
                    if (anchor == null) anchor = newWs;
                    created.Add(name);
                }
            }
            // The first newly created sheet becomes the active sheet.
            if (anchor != null) anchor.Activate();
            return created;
        }

    }
}
