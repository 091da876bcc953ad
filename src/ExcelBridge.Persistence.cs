using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Win32;

namespace TellsheetWin
{
    public partial class ExcelBridge
    {
        private static readonly JsonSerializerOptions JsonOpts = new JsonSerializerOptions();

        /// <summary>
        /// Overwrite the ledger sheet with the plan rows in column A.
        /// If the sheet doesn't exist it is added very hidden, and the
        /// previously active sheet is activated again.
        /// </summary>
        private static object WriteLedger(JsonElement rowsEl)
        {
            // A non-array argument counts as no rows; null strings inside become empty cells.
            var rows = rowsEl.ValueKind == JsonValueKind.Array
                ? rowsEl.EnumerateArray().Select(e => e.GetString() ?? "").ToList()
                : new List<string>();

            dynamic sheet = FindSheet(LedgerSheet);
            if (sheet == null)
            {
                // Captured before Add, since Add switches the active sheet to the new one.
                dynamic previous = App.ActiveSheet;
                dynamic wb = App.ActiveWorkbook;
                sheet      = wb.Worksheets.Add();
                sheet.Name = LedgerSheet;
                // Re-activating the previous sheet before hiding matters: Worksheets.Add makes the
                // new sheet active, and Excel cannot hide the active sheet.
                previous.Activate();
                sheet.Visible = XlSheetVeryHidden;
            }
            // Cleared on every call, so an empty or non-array rowsEl leaves the sheet blank rather
            // than keeping old rows.
            sheet.Cells.ClearContents();

            if (rows.Count > 0)
            {
                var arr = new object[rows.Count, 1];
                for (int i = 0; i < rows.Count; i++) arr[i, 0] = rows[i];
                // One write of a rows×1 array instead of a cell-by-cell loop; e.g. 3 rows fill
                // A1:A3 in a single call.
                sheet.Range[sheet.Cells[1, 1], sheet.Cells[rows.Count, 1]].Value2 = arr;
            }
            return null;
        }

        /// <summary>
        /// Persist the current license to HKCU\Software\Tellsheet as a backup.
        /// </summary>
        private static object SaveLicenseBackup(JsonElement a)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(LicenseRegPath))
            {
                if (key == null) return null;
                key.SetValue("licenseKey", Str(a, "licenseKey"));
                key.SetValue("licenseInstanceId", Str(a, "licenseInstanceId"));
                key.SetValue("installId", Str(a, "installId"));
                bool pro = a.TryGetProperty("proUnlocked", out var p) &&
                           p.ValueKind == JsonValueKind.True;
                // Only JSON true counts as unlocked; false, absent or a non-boolean value is
                // stored as "0".
                key.SetValue("proUnlocked", pro ? "1" : "0");
            }
            return null;
        }

        /// <summary>
        /// The last persisted license, or null if none or without an installId.
        /// A missing or empty proUnlocked value counts as false.
        /// </summary>
        private static object LoadLicenseBackup()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(LicenseRegPath))
            {
                if (key == null) return null;
                string installId = key.GetValue("installId") as string ?? "";
                // An empty or non-string installId is treated the same as no backup.
                if (installId.Length == 0) return null;
                return new
                {
                    licenseKey        = key.GetValue("licenseKey") as string ?? "",
                    licenseInstanceId = key.GetValue("licenseInstanceId") as string ?? "",
                    installId         = installId,
                    proUnlocked       = (key.GetValue("proUnlocked") as string) == "1"
                };
            }
        }
    }
}
