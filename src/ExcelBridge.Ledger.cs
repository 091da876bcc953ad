using System.Collections.Generic;

namespace TellsheetWin
{
    public partial class ExcelBridge
    {
        // Find a sheet anywhere in the active workbook by name.
        static dynamic FindSheet(string name)
        {
            dynamic sheets = App.ActiveWorkbook.Worksheets;
            // Excel collections are 1-based, so the index runs from 1 through Count inclusive.
            for (int i = 1; i <= (int)sheets.Count; i++)
            {
                dynamic ws = sheets[i];
                if ((string)ws.Name == name) return ws;
            }
            return null;
        }

        // Column 1 of the ledger sheet holds one Excel sheet name per row.
        // If the ledger doesn't exist yet, the list is empty.
        static dynamic ReadLedger()
        {
            var names = new List<string>();
            dynamic ledger = FindSheet(LedgerSheet);
            // With no ledger sheet, an empty list comes back rather than null.
            if (ledger == null) return names;

            dynamic used = ledger.UsedRange;
            int rows = (int)used.Rows.Count;
            var vals = ledger.Range[ledger.Cells[1, 1], ledger.Cells[rows, 1]].Value2;

            foreach (var row in GridFrom(vals, rows, 1))
            {
                // Cells holding numbers, dates or nothing come back as non-strings and are
                // dropped. Whitespace-only names are dropped too, but kept names stay untrimmed.
                string n = row[0] as string;
                if (n != null && n.Trim().Length > 0) names.Add(n);
            }
            return names;
        }
    }
}
