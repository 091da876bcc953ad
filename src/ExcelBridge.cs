/*
 * Dispatches a bridge call by name to an Excel operation and returns JSON: {ok, result} on
 * success, or {ok:false, error} with the exception message. Excel is reached late-bound through
 * the ExcelDna application object, so every workbook, sheet and range is `dynamic`. Addresses are
 * split at the last '!' into a sheet name and a local A1 part. Cell values come back as COM
 * arrays, are flattened into row lists, and error cells become Excel's error text. Sheet names are
 * cleaned and deduplicated under Excel's 31-character limit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using ExcelDna.Integration;

namespace TellsheetWin;

/// <summary>
/// Late-bound COM-automation bridge into Excel. All Excel objects are `dynamic`,
/// so no Excel Interop assembly is required at build/run time.
///
/// Range addresses may be sheet-qualified A1 ("Sheet1!A1") or a plain local address.
/// </summary>
public partial class ExcelBridge
{
    // Excel constants (numeric so late-bound calls need no Excel enum references).
    private const int XlColorIndexNone = -4142;
    /// <summary>
    /// Values for a sheet's Visible property; a very hidden sheet cannot be unhidden from Excel's
    /// own Unhide menu.
    /// </summary>
    private const int XlSheetVisible = -1;
    private const int XlSheetVeryHidden = 2;

    /// <summary>
    /// Office tri-state booleans, where true is -1 rather than 1.
    /// </summary>
    private const int MsoFalse = 0;
    private const int MsoTrue = -1;

    private const string LedgerSheet = "__tellsheet_ledger";
    private const string LicenseRegPath = @"Software\Tellsheet";

    /// <summary>
    /// Read fresh on every use rather than cached, so each call sees the current Excel application
    /// object.
    /// </summary>
    private static dynamic App => ExcelDnaUtil.Application;

    // ---------------------------------------------------------------- dispatch

    /// <summary>Dispatches a bridge call by method name; always returns {ok,result}|{ok:false,error}.</summary>
    public string Invoke(string method, string argsJson)
    {
        // The culture is forced to en-US for the whole call, so culture-dependent conversions use
        // '.' decimals on any machine; the finally block restores it even when the call fails.
        var currentThread = System.Threading.Thread.CurrentThread;
        var previousCulture = currentThread.CurrentCulture;
        currentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
        try
        {
            // Null or blank args become "{}", so the lookups below return their defaults;
            // malformed JSON throws and is reported as an error envelope.
            using var args = JsonDocument.Parse(string.IsNullOrWhiteSpace(argsJson) ? "{}" : argsJson);
            var a = args.RootElement;
            // An unknown method name throws, so the caller gets an error rather than a null
            // result.
            object result = method switch
            {
                "readSelection" => ReadSelection(),
                "readSelectionColors" => ReadSelectionColors(),
                "readSelectionMerges" => ReadSelectionMerges(),
                "unmergeRange" => UnmergeRange(Str(a, "address")),
                "readAllSheets" => ReadAllSheets(),
                "readRange" => ReadRange(Str(a, "address")),
                "writeResult" => WriteResult(a),
                "restoreRange" => RestoreRange(Str(a, "address"), Prop(a, "grid")),
                "insertBarcodesNextTo" => InsertBarcodesNextTo(a),
                "writeGroupsToSheets" => WriteGroupsToSheets(Prop(a, "groups")),
                "listSheets" => ListSheets(),
                "writeTableOfContents" => WriteTableOfContents(a),
                "deleteSheet" => DeleteSheet(Str(a, "name")),
                "backupActiveSheet" => BackupActiveSheet(),
                "writeToNewSheet" => WriteToNewSheet(a),
                "readLedger" => ReadLedger(),
                "writeLedger" => WriteLedger(Prop(a, "rows")),
                "saveLicenseBackup" => SaveLicenseBackup(a),
                "loadLicenseBackup" => LoadLicenseBackup(),
                _ => throw new InvalidOperationException($"Unknown Excel bridge method '{method}'."),
            };
            return Ok(result);
        }
        catch (Exception ex)
        {
            // Any exception, including a COM failure from a late-bound call, is turned into
            // {ok:false, error} instead of propagating.
            return Err(ex.Message);
        }
        finally
        {
            currentThread.CurrentCulture = previousCulture;
        }
    }

    private static string Ok(object result) => JsonSerializer.Serialize(new { ok = true, result }, JsonOpts);
    private static string Err(string error) => JsonSerializer.Serialize(new { ok = false, error }, JsonOpts);

    // ---------------------------------------------------------------- json helpers

    private static string Str(JsonElement a, string key) =>
        a.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString()! : "";

    /// <summary>
    /// Unlike Str, this lets a caller tell an absent or non-string key apart from an empty string.
    /// </summary>
    private static string? StrOrNull(JsonElement a, string key) =>
        a.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    /// <summary>
    /// A number that is not a whole Int32, such as 2.5, makes GetInt32 throw; Invoke then reports
    /// that as an error.
    /// </summary>
    private static int IntProp(JsonElement a, string key, int fallback = 0) =>
        a.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : fallback;

    private static double DblProp(JsonElement a, string key, double fallback = 0) =>
        a.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDouble() : fallback;

    /// <summary>
    /// A missing key gives a default JsonElement, whose ValueKind is Undefined.
    /// </summary>
    private static JsonElement Prop(JsonElement a, string key) =>
        a.TryGetProperty(key, out var v) ? v : default;

    // ---------------------------------------------------------------- excel helpers

    /// <summary>Resolves "Sheet9!A1:C3" against the active workbook, or "A1" against the active sheet.</summary>
    private static dynamic ResolveRange(string address)
    {
        // Splitting at the last '!' keeps the local part intact; for example "'It''s'!B2" gives
        // sheet "It's" and local "B2".
        int bang = address.LastIndexOf('!');
        if (bang < 0)
            return App.ActiveSheet.Range[address.Trim()];
        // The outer quotes are trimmed, then doubled quotes are collapsed back into one, undoing
        // Excel's quoting of sheet names.
        string sheetRef = address.Substring(0, bang).Trim().Trim('\'').Replace("''", "'");
        string local = address.Substring(bang + 1).Trim();
        return App.ActiveWorkbook.Worksheets[sheetRef].Range[local];
    }

    /// <summary>Local A1 portion without the sheet qualifier.</summary>
    private static string LocalAddress(string address)
    {
        int bang = address.LastIndexOf('!');
        return bang < 0 ? address : address.Substring(bang + 1);
    }

    /// <summary>Excel sheet-name rules: max 31 chars, no : \ / ? * [ ].</summary>
    private static string SanitizeSheetName(string name)
    {
        // Each forbidden character becomes a space before trimming, so "Q1/Q2" becomes "Q1 Q2"; a
        // name that ends up empty falls back to "Sheet".
        var cleaned = new string(name.Select(ch => ":\\/?*[]".IndexOf(ch) >= 0 ? ' ' : ch).ToArray()).Trim();
        if (cleaned.Length > 31) cleaned = cleaned.Substring(0, 31);
        return cleaned.Length == 0 ? "Sheet" : cleaned;
    }

    /// <summary>Appends " 2", " 3"… until the name is free.</summary>
    private static string UniqueName(string baseName, HashSet<string> taken)
    {
        string candidate = baseName;
        int n = 2;
        while (taken.Contains(candidate))
        {
            // The base is cut so that base plus suffix stays within 31 characters. For example,
            // with "Report" and "Report 2" taken, the result is "Report 3"; a 31-character base
            // with suffix " 2" keeps its first 29 characters.
            string suffix = " " + n++;
            int cut = Math.Max(0, 31 - suffix.Length);
            candidate = (baseName.Length > cut ? baseName.Substring(0, cut) : baseName) + suffix;
        }
        return candidate;
    }

    /// <summary>Reads a range's values into a rows×cols list; cleans COM types.</summary>
    private static List<List<object?>> ReadGrid(dynamic range)
    {
        // Value2 gives dates and currency as plain doubles; for a single cell it is a scalar
        // rather than an array.
        object value = range.Value2;
        int rows = (int)range.Rows.Count;
        int cols = (int)range.Columns.Count;
        return GridFrom(value, rows, cols);
    }

    /// <summary>
    /// Same shape as ReadGrid, but reads formula text, or the constant for cells without a formula.
    /// </summary>
    private static List<List<object?>> ReadFormulas(dynamic range)
    {
        object value = range.Formula;
        int rows = (int)range.Rows.Count;
        int cols = (int)range.Columns.Count;
        return GridFrom(value, rows, cols);
    }

    /// <summary>
    /// Each cell passes through CleanCell. There, an int error code is masked to its low 16 bits
    /// and mapped by ErrorText, so 2007 becomes "#DIV/0!"; a code it does not list becomes "#ERROR
    /// " plus the number.
    /// </summary>
    private static List<List<object?>> GridFrom(object? value, int rows, int cols)
    {
        var grid = new List<List<object?>>(rows);
        if (value is object[,] arr)
        {
            // COM arrays are usually 1-based, so the lower bounds are read rather than assumed to
            // be 0.
            int r0 = arr.GetLowerBound(0), c0 = arr.GetLowerBound(1);
            for (int r = 0; r < rows; r++)
            {
                var line = new List<object?>(cols);
                for (int c = 0; c < cols; c++)
                    line.Add(CleanCell(arr[r0 + r, c0 + c]));
                grid.Add(line);
            }
        }
        else
        {
            // A scalar, including null for an empty single cell, becomes a 1×1 grid.
            grid.Add(new List<object?> { CleanCell(value) });
        }
        return grid;
    }

    /// <summary>Keeps doubles, strings and bools; an error cell, which Value2 gives as an int COM code,
    /// becomes the error's text; anything else becomes its string form.</summary>
    private static object? CleanCell(object? v) => v switch
    {
        null => null,
        double or string or bool => v,
        int i => ErrorText(i & 0xFFFF),
        _ => v.ToString(),
    };

    /// <summary>Excel's text for an xlErr number.</summary>
    private static string ErrorText(int code) => code switch
    {
        2000 => "#NULL!",
        2007 => "#DIV/0!",
        2015 => "#VALUE!",
        2023 => "#REF!",
        2029 => "#NAME?",
        2036 => "#NUM!",
        2042 => "#N/A",
        2043 => "#GETTING_DATA",
        2045 => "#SPILL!",
        2046 => "#CONNECT!",
        2047 => "#BLOCKED!",
        2048 => "#UNKNOWN!",
        2049 => "#FIELD!",
        2050 => "#CALC!",
        _ => "#ERROR " + code,
    };
}
