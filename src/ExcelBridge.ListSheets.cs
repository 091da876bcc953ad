/*
 * Collects the names of the active workbook's worksheets whose Visible value equals
 * XlSheetVisible, ordered by sheet index.
 */
using System.Collections.Generic;
using System.Linq;

namespace TellsheetWin
{
    public partial class ExcelBridge
    {
        private static List<string> ListSheets()
        {
            // The active workbook's sheets
            dynamic sheets = App.ActiveWorkbook.Worksheets;
            var list = new List<(int, string)>(); // (index, name)
            // The Worksheets collection is indexed from 1 through Count.
            for (int i = 1; i <= (int)sheets.Count; i++)
            {
                dynamic sh = sheets[i];
                if ((int)sh.Visible == XlSheetVisible)
                    list.Add(((int)sh.Index, (string)sh.Name));
            }
            // Sorting by Index gives tab order; an empty list comes back when no sheet matches.
            return list.OrderBy(t => t.Item1).Select(t => t.Item2).ToList();
        }
    }
}
