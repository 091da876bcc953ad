/*
 * Deletes a named worksheet and makes a backup copy of the active sheet, both through the
 * late-bound Excel object App.
 */
using System.Collections.Generic;

namespace TellsheetWin
{
    public partial class ExcelBridge
    {
        private static object? DeleteSheet(string name)
        {
            dynamic wb = App.ActiveWorkbook;
            dynamic? target = null;
            // Worksheet indexes start at 1; the loop stops at the first exact, case-sensitive name
            // match, and an unknown name deletes nothing.
            for (int i = 1; i <= wb.Worksheets.Count; i++)
            {
                if ((string)wb.Worksheets[i].Name == name) { target = wb.Worksheets[i]; break; }
            }
            if (target != null)
            {
                // Alerts are turned off so Excel's delete prompt cannot block, and finally turns
                // them back on even if Delete throws.
                App.DisplayAlerts = false;
                try { target.Delete(); }
                finally { App.DisplayAlerts = true; }
            }
            return null;
        }
        private static object? BackupActiveSheet()
        {
            dynamic wb = App.ActiveWorkbook;
            dynamic src = App.ActiveSheet;
            var existing = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i <= wb.Worksheets.Count; i++)
                existing.Add((string)wb.Worksheets[i].Name);
            string name = UniqueName(SanitizeSheetName((string)src.Name + " (backup)"), existing);
            src.Copy(After: src);
            // After Copy, Excel makes the new sheet active, so this picks up the copy rather than
            // the source.
            dynamic copy = App.ActiveSheet;
            copy.Name = name;
            return name;
        }
    }
}
