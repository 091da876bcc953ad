/*
 * Defines the Excel ribbon tab for the add-in and answers the ribbon's callbacks. The tab comes
 * from one fixed XML string. Its attributes name the public methods below, which Excel calls back
 * by name: button clicks go to OnOpen or OnTool, and icon requests go to LoadImage. When the
 * ribbon loads, OnRibbonLoad keeps the ribbon handle and starts a background version check. If
 * that check finds a newer version, it records a download address, sets the shared update flag,
 * and queues a redraw of the Update button. Excel then calls OnGetUpdateVisible again, sees the
 * flag, and shows the button; OnUpdate hands the recorded address to the shell.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;

namespace TellsheetWin
{
    /// <summary>
    /// The Excel Ribbon that opens the Tellsheet task pane, runs its tools,
    /// and is the home of the Update button.
    /// </summary>
    [ComVisible(true)]
    public class TellsheetRibbon : ExcelRibbon
    {
        // Where a newer version is announced, and the page handed to the user when
        // they want to update. Update means downloading and running a fresh installer.
        private const string VersionUrl = "https://tellsheet.soltanix.com/win-version.json";
        /// <summary>
        /// Fallback download page, used whenever the version document gives no usable "url" value.
        /// It is also the value OnUpdate opens until a check succeeds.
        /// </summary>
        private const string DefaultDownloadUrl = "https://tellsheet.soltanix.com/download";

        /// <summary>
        /// Written only by the background check once a newer version is found, and read by
        /// OnUpdate. Because the Update button stays hidden until then, a click normally sees the
        /// checked address.
        /// </summary>
        private string _downloadUrl = DefaultDownloadUrl;
        /// <summary>
        /// Set in OnRibbonLoad and used later to invalidate the Update button from the queued
        /// macro. It stays null only if Excel never calls onLoad.
        /// </summary>
        private IRibbonUI? _ribbon;
        /// <summary>
        /// Shared between the background check, which writes it, and the ribbon's getVisible
        /// callback on Excel's thread, which reads it. It only ever goes from false to true;
        /// nothing here resets it.
        /// </summary>
        private volatile bool _updateAvailable;

        /// <summary>
        /// Every callback name in these attributes (onLoad, loadImage, onAction, getVisible) must
        /// match a public method on this class, or Excel cannot wire up the control. Each tool
        /// button's tag is the string OnTool passes on, and each image name is the key LoadImage
        /// searches for. The text sits inside XML attributes, so apostrophes, ampersands and quotes
        /// are written as &amp;apos;, &amp;amp; and &amp;quot;.
        /// </summary>
        const string _baseCustomUI =
            "<customUI xmlns='http://schemas.microsoft.com/office/2009/07/customui' loadImage='LoadImage' onLoad='OnRibbonLoad'>\n" +
            "  <ribbon>\n" +
            "    <tabs>\n" +
            "      <tab id='Tellsheet.Tab' label='Tellsheet'>\n" +
            "        <group id='Tellsheet.Home' label='Tellsheet'>\n" +
            "          <button id='Tellsheet.Open' label='Open Panel' size='large' image='tellsheet'\n" +
            "                  onAction='OnOpen' screentip='Open the Tellsheet panel'\n" +
            "                  supertip='Clean, reshape, and transform your data with Tellsheet.' />\n" +
            "          <button id='Tellsheet.Update' getVisible='OnGetUpdateVisible' label='Update available'\n" +
            "                  size='large' image='tellsheet' onAction='OnUpdate'\n" +
            "                  screentip='A new version of Tellsheet is available'\n" +
            "                  supertip='Click to open the download page and install the latest Tellsheet for Windows. Your Pro license stays activated.' />\n" +
            "        </group>\n" +
            "        <group id='Tellsheet.Text' label='Text'>\n" +
            "          <button id='ts_clean' tag='clean' image='clean' label='Clean' onAction='OnTool'\n" +
            "                  screentip='Clean' supertip='Trim spaces, collapse inner whitespace, and remove non-printable characters.' />\n" +
            "          <button id='ts_change_case' tag='change-case' image='change-case' label='Change Case' onAction='OnTool'\n" +
            "                  screentip='Change Case' supertip='Convert text to UPPER, lower, Title, or Sentence case.' />\n" +
            "          <button id='ts_split_text' tag='split-text' image='split-text' label='Split Text' onAction='OnTool'\n" +
            "                  screentip='Split Text' supertip='Split the first column by a delimiter into multiple columns.' />\n" +
            "          <button id='ts_merge_cells' tag='merge-cells' image='merge-cells' label='Merge Cells' onAction='OnTool'\n" +
            "                  screentip='Merge Cells (Pro)' supertip='Join several columns into one, separated by a delimiter — with no data lost (unlike Excel&apos;s Merge).' />\n" +
            "          <button id='ts_extract_text' tag='extract-text' image='extract-text' label='Extract Text' onAction='OnTool'\n" +
            "                  screentip='Extract Text (Pro)' supertip='Keep just the numbers, text before/after a delimiter, or first/last N characters.' />\n" +
            // Less-used Text tools tucked under a "More" menu (keeps the group tidy on most screens).
            "          <menu id='Tellsheet.Text.More' label='More' image='more-tools'\n" +
            "                screentip='More Text tools' supertip='More tools in this group.'>\n" +
            "            <button id='ts_add_text' tag='add-text' image='add-text' label='Add Text' onAction='OnTool'\n" +
            "                    screentip='Add Text' supertip='Add a prefix or suffix to every text cell.' />\n" +
            "            <button id='ts_remove_characters' tag='remove-characters' image='remove-characters' label='Remove Chars' onAction='OnTool'\n" +
            "                    screentip='Remove Characters' supertip='Strip specific characters, symbols, or everything non-numeric / non-alphanumeric.' />\n" +
            "            <button id='ts_leading_zeros' tag='leading-zeros' image='leading-zeros' label='Leading Zeros' onAction='OnTool'\n" +
            "                    screentip='Leading Zeros' supertip='Add leading zeros to a fixed length, or strip them.' />\n" +
            "            <button id='ts_split_names' tag='split-names' image='split-names' label='Split Names' onAction='OnTool'\n" +
            "                    screentip='Split Names (Pro)' supertip='Split full names in the first column into First and Last columns.' />\n" +
            "            <button id='ts_regex_replace' tag='regex-replace' image='regex-replace' label='Regex Replace' onAction='OnTool'\n" +
            "                    screentip='Regex Find &amp; Replace (Pro)' supertip='Run a regular expression across the selection: replace every match (with $1 capture support) or extract just the matched part of each cell.' />\n" +
            "            <button id='ts_spell_number' tag='spell-number' image='spell-number' label='Spell Number' onAction='OnTool'\n" +
            "                    screentip='Spell Number (Pro)' supertip='Write the numbers in a column out as English words — plainly (&quot;one thousand two hundred&quot;) or as a titled currency amount (&quot;One Thousand Dollars and Fifty Cents&quot;).' />\n" +
            "            <button id='ts_extract_emails_urls' tag='extract-emails-urls' image='extract-emails-urls' label='Extract Emails &amp; URLs' onAction='OnTool'\n" +
            "                    screentip='Extract Emails &amp; URLs (Pro)' supertip='Pull just the email addresses (or URLs) out of messy cells into a clean value. Cells with no match become empty.' />\n" +
            "            <button id='ts_remove_accents' tag='remove-accents' image='remove-accents' label='Remove Accents' onAction='OnTool'\n" +
            "                    screentip='Remove Accents (Pro)' supertip='Fold accented letters to plain ASCII (café → cafe, Zürich → Zurich) — for matching, dedup keys, and systems that reject non-ASCII.' />\n" +
            "            <button id='ts_dedupe_in_cell' tag='dedupe-in-cell' image='dedupe-in-cell' label='Dedupe Within Cell' onAction='OnTool'\n" +
            "                    screentip='Dedupe Within Cell (Pro)' supertip='Remove repeated items inside a single delimited cell (&quot;a, b, a, c&quot; → &quot;a, b, c&quot;), keeping first-seen order.' />\n" +
            "            <button id='ts_fix_mojibake' tag='fix-mojibake' image='fix-mojibake' label='Fix Mojibake' onAction='OnTool'\n" +
            "                    screentip='Fix Mojibake' supertip='Repair text mangled by an encoding mismatch (cafÃ© → café, â€™ → ’, Ã¼ → ü) — the classic garbage from CSVs opened with the wrong character set. Genuine text is left untouched.' />\n" +
            "          </menu>\n" +
            "        </group>\n" +
            "        <group id='Tellsheet.Transform' label='Transform'>\n" +
            "          <button id='ts_fill_blanks' tag='fill-blanks' image='fill-blanks' label='Fill Blanks' onAction='OnTool'\n" +
            "                  screentip='Fill Blanks' supertip='Fill each blank cell with the value above it in the same column.' />\n" +
            "          <button id='ts_delete_blanks' tag='delete-blanks' image='delete-blanks' label='Delete Blanks' onAction='OnTool'\n" +
            "                  screentip='Delete Blanks' supertip='Remove every fully empty row from the selection.' />\n" +
            "          <button id='ts_transpose' tag='transpose' image='transpose' label='Transpose' onAction='OnTool'\n" +
            "                  screentip='Transpose' supertip='Swap rows and columns.' />\n" +
            "          <button id='ts_flip' tag='flip' image='flip' label='Flip' onAction='OnTool'\n" +
            "                  screentip='Flip' supertip='Reverse the order of rows, or of cells within each row.' />\n" +
            "          <button id='ts_swap' tag='swap' image='swap' label='Swap Columns' onAction='OnTool'\n" +
            "                  screentip='Swap Columns' supertip='Exchange the contents of two columns.' />\n" +
            // Less-used Transform tools tucked under a "More" menu.
            "          <menu id='Tellsheet.Transform.More' label='More' image='more-tools'\n" +
            "                screentip='More Transform tools' supertip='More tools in this group.'>\n" +
            "            <button id='ts_unpivot' tag='unpivot' image='unpivot' label='Unpivot' onAction='OnTool'\n" +
            "                    screentip='Unpivot (Pro)' supertip='Reshape a wide cross-tab table into a flat long table. Writes to a new sheet.' />\n" +
            "            <button id='ts_split_to_rows' tag='split-to-rows' image='split-to-rows' label='Split to Rows' onAction='OnTool'\n" +
            "                    screentip='Split to Rows (Pro)' supertip='Explode a cell holding several values (&quot;a; b; c&quot;) into separate rows, repeating every other column. Writes to a new sheet.' />\n" +
            "            <button id='ts_unmerge_fill' tag='unmerge-fill' image='unmerge-fill' label='Unmerge Fill' onAction='OnTool'\n" +
            "                    screentip='Unmerge &amp; Fill Down (Pro)' supertip='Split merged cells and repeat the merged value into every freed cell, so each row carries its own value again — the fix for merged headers that break sorting, filtering, and lookups.' />\n" +
            "            <button id='ts_split_to_sheets' tag='split-to-sheets' image='split-to-sheets' label='Split to Sheets' onAction='OnTool'\n" +
            "                    screentip='Split to Sheets (Pro)' supertip='Split one table into multiple worksheets grouped by a key column — each distinct value becomes its own sheet, with the header repeated. Your original data isn&apos;t touched.' />\n" +
            "            <button id='ts_json_to_columns' tag='json-to-columns' image='json-to-columns' label='JSON to Columns' onAction='OnTool'\n" +
            "                    screentip='JSON to Columns (Pro)' supertip='Explode a column of JSON objects ({&quot;name&quot;:&quot;Ana&quot;,&quot;age&quot;:30}) into one real column per key — the fix for API exports pasted into Excel. Writes to a new sheet.' />\n" +
            "          </menu>\n" +
            "        </group>\n" +
            "        <group id='Tellsheet.Merge' label='Merge and Lookup'>\n" +
            "          <button id='ts_merge_by_key' tag='merge-by-key' image='merge-by-key' label='Merge by Key' onAction='OnTool'\n" +
            "                  screentip='Merge by Key (Pro)' supertip='Pull columns from a second table into this one, matched on a key column.' />\n" +
            "          <button id='ts_lookup_values' tag='lookup-values' image='lookup-values' label='Lookup Values' onAction='OnTool'\n" +
            "                  screentip='Lookup Values (Pro)' supertip='VLOOKUP: match a key against another table and pull back one chosen column.' />\n" +
            "          <button id='ts_combine_sheets' tag='combine-sheets' image='combine-sheets' label='Combine Sheets' onAction='OnTool'\n" +
            "                  screentip='Combine Sheets (Pro)' supertip='Stack every sheet into one table, with a column marking each row&apos;s source sheet. Writes to a new sheet.' />\n" +
            "          <button id='ts_merge_rows' tag='merge-rows' image='merge-rows' label='Merge Rows' onAction='OnTool'\n" +
            "                  screentip='Merge Rows (Pro)' supertip='Collapse stacked rows into one — fixes a description that wrapped across several rows. The vertical counterpart to Merge Cells.' />\n" +
            "        </group>\n" +
            "        <group id='Tellsheet.Dupes' label='Duplicates'>\n" +
            "          <button id='ts_dedupe' tag='dedupe' image='dedupe' label='Remove Dupes' onAction='OnTool'\n" +
            "                  screentip='Remove Duplicates' supertip='Drop duplicate rows, keeping the first occurrence.' />\n" +
            "          <button id='ts_merge_duplicates' tag='merge-duplicates' image='merge-duplicates' label='Merge Dupes' onAction='OnTool'\n" +
            "                  screentip='Merge Duplicates (Pro)' supertip='Collapse rows that share a key into one, joining the other columns&apos; distinct values or summing their numbers. The roll-up companion to Remove Duplicates.' />\n" +
            "          <button id='ts_flag_duplicates' tag='flag-duplicates' image='flag-duplicates' label='Flag Duplicates' onAction='OnTool'\n" +
            "                  screentip='Flag Duplicates (Pro)' supertip='Mark duplicate rows without removing them — the &quot;see them&quot; companion to Remove Duplicates. Adds a column flagging (or numbering) repeats, judged by the whole row or one key column.' />\n" +
            "        </group>\n" +
            "        <group id='Tellsheet.Data' label='Data and Dates'>\n" +
            "          <button id='ts_convert_text_to_number' tag='convert-text-to-number' image='convert-text-to-number' label='Text to Number' onAction='OnTool'\n" +
            "                  screentip='Convert Text to Number (Pro)' supertip='Turn numbers stored as text — with currency signs, thousands separators, or accountancy parentheses — into real numbers that sort and calculate.' />\n" +
            "          <button id='ts_convert_text_to_date' tag='convert-text-to-date' image='convert-text-to-date' label='Text to Date' onAction='OnTool'\n" +
            "                  screentip='Convert Text to Date (Pro)' supertip='Turn date-like text into real Excel dates you can sort, filter, and compute on.' />\n" +
            "          <button id='ts_round_numbers' tag='round-numbers' image='round-numbers' label='Round Numbers' onAction='OnTool'\n" +
            "                  screentip='Round Numbers (Pro)' supertip='Round the numbers in a column to a set number of decimal places (or to the nearest 10/100 with negative places) — to nearest, always up, or always down.' />\n" +
            "          <button id='ts_standardize_values' tag='standardize-values' image='standardize-values' label='Standardize' onAction='OnTool'\n" +
            "                  screentip='Standardize Values (Pro)' supertip='Cluster inconsistent spellings in a column — case, punctuation, accents, word order — and unify them to one form. Like OpenRefine&apos;s cluster &amp; clean.' />\n" +
            "          <button id='ts_column_health' tag='column-health' image='column-health' label='Column Health' onAction='OnTool'\n" +
            "                  screentip='Column Health Scan (Pro)' supertip='Scan your table and write a per-column quality report to a new sheet: blanks, distinct values, duplicate rate, dominant type, and issues like mixed types, numbers-as-text, hidden characters, or inconsistent dates.' />\n" +
            // Less-used Data / Dates tools tucked under a "More" menu.
            "          <menu id='Tellsheet.Data.More' label='More' image='more-tools'\n" +
            "                screentip='More Data and Dates tools' supertip='More tools in this group.'>\n" +
            "            <button id='ts_cluster_values' tag='cluster-values' image='cluster-values' label='Cluster Values' onAction='OnTool'\n" +
            "                    screentip='Cluster Values (Pro)' supertip='Fuzzy-group near-identical entries in a column (&quot;Acme&quot;, &quot;ACME&quot;, &quot;Acme Inc.&quot;) and rewrite each to one canonical spelling, so a pivot or lookup treats them as the same. Runs entirely on your computer.' />\n" +
            "            <button id='ts_normalize_phones' tag='normalize-phones' image='normalize-phones' label='Fix Phones' onAction='OnTool'\n" +
            "                    screentip='Normalize Phone Numbers (Pro)' supertip='Bring a column of inconsistently formatted phone numbers to one canonical form — E.164 (&quot;+14155551234&quot;) or digits only — so they stop breaking lookups and duplicate checks. Runs on your computer.' />\n" +
            "            <button id='ts_formulas_to_values' tag='formulas-to-values' image='formulas-to-values' label='Formulas to Values' onAction='OnTool'\n" +
            "                    screentip='Convert Formulas to Values (Pro)' supertip='Replace formulas in your selection with their current results, in place — so the numbers stay put even if their inputs change, move, or get deleted. The preview shows each formula next to the value it becomes.' />\n" +
            "            <button id='ts_sum_by_color' tag='sum-by-color' image='sum-by-color' label='Sum by Color' onAction='OnTool'\n" +
            "                    screentip='Sum &amp; Count by Color (Pro)' supertip='Group the selected cells by their fill (or font) color and report, per color, how many cells carry it and the total of their numbers — written to a new sheet. Reads manually applied colors only.' />\n" +
            "            <button id='ts_fix_european_numbers' tag='fix-european-numbers' image='fix-european-numbers' label='Fix European Numbers' onAction='OnTool'\n" +
            "                    screentip='Fix European Numbers (Pro)' supertip='Turn European-formatted numbers stored as text (&quot;1.234,56&quot;, &quot;1 234,56&quot;) into real numbers that sort and calculate — the comma/dot swap that Excel silently mangles.' />\n" +
            "            <button id='ts_scan_pii' tag='scan-pii' image='scan-pii' label='Scan for PII' onAction='OnTool'\n" +
            "                    screentip='Scan for PII (Pro)' supertip='Find or redact personal and sensitive data — emails, phone numbers, payment cards (Luhn-checked), national IDs, IP addresses. Flag what each row contains, or mask every match in place.' />\n" +
            "            <button id='ts_fix_dates' tag='fix-dates' image='fix-dates' label='Fix Dates' onAction='OnTool'\n" +
            "                    screentip='Fix Dates (Pro)' supertip='Turn a column of mixed, inconsistent date text into real Excel dates — deterministically, with a day-first switch for D/M/Y data and month-name support. Unrecognised cells are left as-is, never guessed.' />\n" +
            "          </menu>\n" +
            "        </group>\n" +
            "        <group id='Tellsheet.Compare' label='Compare'>\n" +
            "          <button id='ts_match_doctor' tag='match-doctor' image='match-doctor' label='Match Doctor' onAction='OnTool'\n" +
            "                  screentip='Match Doctor (Pro)' supertip='Diagnose why a lookup returns #N/A: for each key in your selection that fails to match a reference table, find the cause (trailing space, hidden character, text-vs-number) and repair the value so it matches.' />\n" +
            "          <button id='ts_reconcile' tag='reconcile' image='reconcile' label='Reconcile' onAction='OnTool'\n" +
            "                  screentip='Reconcile (Pro)' supertip='Compare your selection against a second table by a key column and label every row Added, Removed, Changed, or Unchanged. Writes the result to a new sheet.' />\n" +
            "        </group>\n" +
            "        <group id='Tellsheet.Utility' label='Utility'>\n" +
            "          <button id='ts_count_characters' tag='count-characters' image='count-characters' label='Count Chars' onAction='OnTool'\n" +
            "                  screentip='Count Characters' supertip='Add a column with the character length of each row&apos;s first cell.' />\n" +
            "          <button id='ts_count_words' tag='count-words' image='count-words' label='Count Words' onAction='OnTool'\n" +
            "                  screentip='Count Words' supertip='Add a column with the word count of each row&apos;s first cell.' />\n" +
            "          <button id='ts_table_of_contents' tag='table-of-contents' image='table-of-contents' label='Contents' onAction='OnTool'\n" +
            "                  screentip='Table of Contents (Pro)' supertip='Add a navigation sheet as the first tab, with a clickable hyperlink to every worksheet in the workbook — jump anywhere in one click.' />\n" +
            "          <button id='ts_ean13_barcode' tag='ean13-barcode' image='ean13-barcode' label='Barcode' onAction='OnTool'\n" +
            "                  screentip='Barcode (Pro)' supertip='Turn cell values into scannable barcode images — EAN-13, UPC-A, Code 128, or QR — placed beside each cell. Pick the format in the preview; retail check digits are handled for you.' />\n" +
            "          <button id='ts_find_hidden_characters' tag='find-hidden-characters' image='find-hidden-characters' label='Find Hidden Characters' onAction='OnTool'\n" +
            "                  screentip='Find Hidden Characters (Pro)' supertip='Add a column naming the invisible characters hiding in each row — non-breaking spaces, zero-width characters, tabs, line breaks, control characters, stray spaces. The &quot;why won&apos;t my lookup match?&quot; detective. Your data isn&apos;t changed.' />\n" +
            "          <button id='ts_match_images' tag='match-images' image='match-images' label='Match Images to Rows' onAction='OnTool'\n" +
            "                  screentip='Match Images to Rows (Pro)' supertip='Insert images from a folder on your PC against the matching products — the image filename (barcode or model number) is looked up against a column. Reads and inserts locally; nothing is uploaded.' />\n" +
            "        </group>\n" +
            "      </tab>\n" +
            "    </tabs>\n" +
            "  </ribbon>\n" +
            "</customUI>";

        /// <summary>The XML part Excel renders as the Ribbon, including the announce-only Update button.</summary>
        public override string GetCustomUI(string ribbonId)
        {
            // Excel passes a ribbon id, but the same XML is returned for every id. The Update
            // button's visibility is not baked into the XML; it is decided at run time through its
            // getVisible callback.
            return _baseCustomUI;
        }

        /// <summary>
        /// Handler for the large Open Panel button, bound by its onAction attribute.
        /// </summary>
        public void OnOpen(IRibbonControl control)
        {
            // Any exception from showing the pane is caught here and becomes a dialog, so it never
            // escapes into Excel's ribbon callback.
            try { TaskPaneHost.Show(); }
            catch (Exception ex)
            {
                // The exception's message is shown as it stands, under a fixed title, with a
                // single OK button.
                MessageBox.Show(ex.Message, "Tellsheet could not open",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // A ribbon button fired a tool. Open the panel and run the tool there.
        public void OnTool(IRibbonControl control)
        {
            // control.Tag carries the button's tag attribute, not its id. For example, the Clean
            // button (id ts_clean) passes "clean", and Change Case passes "change-case". Buttons
            // inside the More menus go through this same path.
            try { TaskPaneHost.ShowAndRun(control.Tag); }
            catch (Exception ex)
            {
                // Failures are shown the same way as in OnOpen, with a title that names a tool
                // rather than the panel.
                MessageBox.Show(ex.Message, "Tellsheet could not run that tool",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // ---------------------------------------------------------- announce-only update

        // Ribbon handed us its IRibbonUI on load — stash it so the Update button
        // can be invalidated after the background check.
        public void OnRibbonLoad(IRibbonUI ribbon)
        {
            // The handle must be stored before the check starts, because the check's queued macro
            // reads it to invalidate the Update button.
            _ribbon = ribbon;
            // The task is discarded rather than awaited, so loading the ribbon does not wait on
            // the network. This is acceptable only because CheckForUpdateAsync catches every
            // exception itself, so the discarded task never faults.
            _ = CheckForUpdateAsync();
        }

        /// <summary>
        /// Excel calls this when it first draws the button and again only after the control is
        /// invalidated. An early call, made before the check finishes, returns false, and Excel
        /// keeps that hidden state until the check invalidates the control.
        /// </summary>
        public bool OnGetUpdateVisible(IRibbonControl control) => _updateAvailable;

        // Opens the web download page (a full installer). Reinstalling keeps the license.
        public void OnUpdate(IRibbonControl control)
        {
            // UseShellExecute lets the operating system open the address with its default handler.
            // Without it, the address would be treated as a program path to launch.
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_downloadUrl) { UseShellExecute = true }); }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Tellsheet could not open the download page", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        // ---------------------------------------------------------- announce-only update check

        // Quiet, silent background check. On any failure we just keep the button
        // hidden — never an error popup or a crash.
        private async Task CheckForUpdateAsync()
        {
            // Everything below sits inside one try. A timeout, an HTTP error status, malformed
            // JSON, or a value of the wrong type all end in the empty catch, and the button stays
            // hidden.
            try
            {
                // The |= adds TLS 1.2 to the protocols already enabled instead of replacing them.
                // ServicePointManager is static, so this change applies to the whole Excel
                // process, not just this request.
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
                // If the server does not answer within six seconds, the request throws, and the
                // outer catch treats that like any other failure.
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(6) };
                // A VERSION_URL environment variable, when set, replaces the built-in endpoint.
                // GetStringAsync throws on a non-success status code, and Parse throws on text
                // that is not JSON.
                using var doc = System.Text.Json.JsonDocument.Parse(await http.GetStringAsync(Environment.GetEnvironmentVariable("VERSION_URL") ?? VersionUrl));
                // Both fields are read from the top-level object of the version document.
                var root = doc.RootElement;
                // A missing or null "version" becomes an empty string, which IsRemoteNewer fails
                // to parse, so no update is shown. A non-string value, such as a bare number,
                // makes GetString throw, which the outer catch absorbs.
                var remote = root.TryGetProperty("version", out var rv) ? rv.GetString() ?? "" : "";
                // A missing or null "url" falls back to the default page. The value is still
                // validated further down before it is stored.
                var url = root.TryGetProperty("url", out var ru) ? ru.GetString() ?? DefaultDownloadUrl : DefaultDownloadUrl;

                // This is the add-in assembly's own version. The fallback 0.0.0 would make any
                // parseable remote version such as "0.0.1" count as newer.
                var local = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0);
                // Nothing is stored when the remote version is not newer, so the download address
                // and the flag remain unchanged.
                if (!IsRemoteNewer(remote, local)) return;

                // Only a web address is ever handed to the shell.
                _downloadUrl = Uri.TryCreate(url, UriKind.Absolute, out var uri)
                    && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
                    ? url : DefaultDownloadUrl;
                // The flag is set after the address is assigned. Because the field is volatile,
                // this write is ordered after the address, so a thread that reads the flag as true
                // also sees the new address.
                _updateAvailable = true;
                // Marshal the UI invalidation onto the Excel thread via the macro queue.
                // Guard so the callback never faults when Excel is shutting down / the ribbon is gone.
                ExcelAsyncUtil.QueueAsMacro(() =>
                {
                    // "Tellsheet.Update" must match the button id in the XML. Invalidating it
                    // makes Excel call OnGetUpdateVisible again, which now returns true. The empty
                    // catch absorbs failures when the ribbon is gone during shutdown.
                    try { _ribbon?.InvalidateControl("Tellsheet.Update"); }
                    catch { /* ribbon no longer present — ignore */ }
                });
            }
            catch { /* silent */ }
        }

        /// <summary>
        /// True when <paramref name="remote"/> is semantically newer than <paramref name="local"/>
        /// using MAJOR.MINOR.BUILD math — "0.2.2" vs local "0.2.1" → true; parse failure → false.
        /// Robust to missing Build components (uses 0 where absent).
        /// </summary>
        internal static bool IsRemoteNewer(string remote, Version local)
        {
            // Version.TryParse needs at least major.minor, so "0.3" parses but a lone "3", an
            // empty string or "v0.3" does not. Any of these returns false, and no update is
            // announced.
            if (!Version.TryParse(remote, out var r) || r == null) return false;
            // Major decides first: remote "1.0" against local 0.9.5 returns true here, since 1 >
            // 0, whatever the minor or build numbers are.
            if (r.Major != local.Major) return r.Major > local.Major;
            // Minor is compared only when the majors are equal: remote "0.2" against local 0.3.0
            // returns false.
            if (r.Minor != local.Minor) return r.Minor > local.Minor;
            return Math.Max(0, r.Build) > Math.Max(0, local.Build);
        }

        // Serve the ribbon icons bundled inside this add-in's resources
        // (icons/<id>.png, embedded in the assembly), which keeps the add-in a single file.
        // Return a NEW Bitmap: Excel/COM takes ownership of the returned picture,
        // so it gets an independently-owned copy of the decoded image.
        public override object? LoadImage(string imageId)
        {
            // Any failure while finding or decoding an icon returns null, which leaves that
            // control without a picture instead of raising an error inside Excel.
            try
            {
                // The icons are searched for in the assembly that declares this class.
                var asm = typeof(TellsheetRibbon).Assembly;
                // Excel passes the XML image value, so image='clean' becomes the suffix
                // ".icons.clean.png".
                var suffix = ".icons." + imageId + ".png";
                // Resource names carry a prefix in front of the folder, so the match is made on
                // the end of the name, ignoring case. If several names share the suffix, the first
                // one listed wins.
                var name = asm.GetManifestResourceNames().FirstOrDefault(n =>
                    n.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
                // An image name with no embedded icon yields null, so only that control loses its
                // picture.
                if (name == null) return null;
                // The stream is disposed when the method returns, which is why the bitmap built on
                // it cannot be the one returned.
                using var stream = asm.GetManifestResourceStream(name);
                // GetManifestResourceStream can still return null, so this case gets the same null
                // result as a missing name.
                if (stream == null) return null;
                // A Bitmap built from a stream keeps reading from that stream for its whole
                // lifetime, so this first bitmap is tied to the stream and is disposed with it.
                using var src = new System.Drawing.Bitmap(stream);
                // The copy constructor produces a bitmap that no longer depends on the stream or
                // on src, so both can be disposed while the returned copy stays valid.
                return new System.Drawing.Bitmap(src);
            }
            catch { return null; }
        }
    }
}
