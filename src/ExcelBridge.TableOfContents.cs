using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace TellsheetWin
{
    public partial class ExcelBridge
    {
        // Adds a contents tab at the front of the active workbook. It lists every entry of "links" by index
        // and name, links each name to its "ref" target, and returns the new tab's name.
        private static object WriteTableOfContents(JsonElement a)
        {
            string title = Str(a, "title");
            string baseName = Str(a, "baseName");
            List<JsonElement> links = Prop(a, "links") is JsonElement lv && lv.ValueKind == JsonValueKind.Array
                ? lv.EnumerateArray().ToList()
                : new List<JsonElement>();

            dynamic sheets = App.ActiveWorkbook.Worksheets;

            // The new tab's name must not clash with any sheet already in the workbook; Excel
            // compares sheet names without regard to case.
            var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Excel collections are 1-based, so the loop runs from 1 through Count inclusive.
            for (int i = 1; i <= (int)sheets.Count; i++) taken.Add((string)sheets[i].Name);

            string tocName = UniqueName(SanitizeSheetName(baseName), taken);
            // Adding before sheet 1 puts the tab first; it is added only after the taken names are
            // collected, so its default name is not among them.
            dynamic first = sheets.Add(Before: sheets[1]);
            first.Name = tocName;

            // The first two rows are the title and the column headers, and then there is one row
            // per link, so three links need five rows.
            int rows = 2 + links.Count;
            var data = new object[rows, 2];
            data[0, 0] = title;
            data[0, 1] = "";
            data[1, 0] = "#";
            data[1, 1] = "Sheet";
            for (int i = 0; i < links.Count; i++)
            {
                data[2 + i, 0] = IntProp(links[i], "index", 0);
                data[2 + i, 1] = Str(links[i], "name");
            }
            // The whole block is written in a single Value2 assignment rather than cell by cell.
            first.Range[first.Cells[1, 1], first.Cells[rows, 2]].Value2 = data;

            first.Cells[1, 1].Font.Bold = true;
            first.Cells[1, 1].Font.Size = 14;
            first.Range[first.Cells[2, 1], first.Cells[2, 2]].Font.Bold = true;

            for (int i = 0; i < links.Count; i++)
            {
                string name = Str(links[i], "name");
                string target = Str(links[i], "ref");
                // Row 3 + i matches data row 2 + i, because the array is 0-based and sheet rows
                // are 1-based.
                first.Hyperlinks.Add(first.Cells[3 + i, 2], "", target, "Go to " + name, name);
            }

            first.Columns[1].ColumnWidth = 28;
            first.Columns[2].ColumnWidth = 40;
            first.Activate();

            return tocName;
        }
    }
}
