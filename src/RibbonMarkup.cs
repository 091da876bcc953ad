/*
 * Holds the Ribbon markup as one verbatim string constant, so it can be handed to Excel unchanged.
 * The markup defines a single Tellsheet tab with grouped buttons and "More" drop-down menus. It
 * wires them only by callback names given as strings: LoadImage, OnRibbonLoad, OnOpen, OnUpdate,
 * OnGetUpdateVisible and OnTool. Office resolves these names at run time against the object that
 * supplies the XML. Renaming a callback, or an id, tag or image value, breaks the matching button
 * silently rather than at compile time.
 */
namespace TellsheetWin
{
    /// <summary>
    /// The Ribbon, in the Office UI RibbonX format Excel for Windows reads when the add-in
    /// loads.
    /// </summary>
    internal static class RibbonMarkup
    {
        /// <summary>
        /// Every tool button shares onAction='OnTool' and is told apart only by its tag (for
        /// example 'clean' or 'split-text'), so each tag must stay unique and match what that
        /// callback expects. Each image value is a name passed to LoadImage when Excel asks for
        /// that picture. Because the string is verbatim with single-quoted attributes, text inside
        /// attributes escapes quotes and ampersands as &amp;apos;, &amp;quot; and &amp;amp;. Excel
        /// asks OnGetUpdateVisible for the Update button's visibility and repeats the request only
        /// after the ribbon or that control is invalidated.
        /// </summary>
        public const string Xml = @"<customUI xmlns='http://schemas.microsoft.com/office/2009/07/customui' loadImage='LoadImage' onLoad='OnRibbonLoad'>
  <ribbon>
    <tabs>
      <tab id='Tellsheet.Tab' label='Tellsheet'>
        <group id='Tellsheet.Home' label='Tellsheet'>
          <button id='Tellsheet.Open' label='Open Panel' size='large' image='tellsheet'
                  onAction='OnOpen' screentip='Open the Tellsheet panel'
                  supertip='Clean, reshape, and transform your data with Tellsheet.' />
          <button id='Tellsheet.Update' getVisible='OnGetUpdateVisible' label='Update available'
                  size='large' image='tellsheet' onAction='OnUpdate'
                  screentip='A new version of Tellsheet is available'
                  supertip='Click to open the download page and install the latest Tellsheet for Windows. Your Pro license stays activated.' />
        </group>
        <group id='Tellsheet.Text' label='Text'>
          <button id='ts_clean' tag='clean' image='clean' label='Clean' onAction='OnTool'
                  screentip='Clean' supertip='Trim spaces, collapse inner whitespace, and remove non-printable characters.' />
          <button id='ts_change_case' tag='change-case' image='change-case' label='Change Case' onAction='OnTool'
                  screentip='Change Case' supertip='Convert text to UPPER, lower, Title, or Sentence case.' />
          <button id='ts_split_text' tag='split-text' image='split-text' label='Split Text' onAction='OnTool'
                  screentip='Split Text' supertip='Split the first column by a delimiter into multiple columns.' />
          <button id='ts_merge_cells' tag='merge-cells' image='merge-cells' label='Merge Cells' onAction='OnTool'
                  screentip='Merge Cells (Pro)' supertip='Join several columns into one, separated by a delimiter — with no data lost (unlike Excel&apos;s Merge).' />
          <button id='ts_extract_text' tag='extract-text' image='extract-text' label='Extract Text' onAction='OnTool'
                  screentip='Extract Text (Pro)' supertip='Keep just the numbers, text before/after a delimiter, or first/last N characters.' />
          <menu id='Tellsheet.Text.More' label='More' image='more-tools'
                screentip='More Text tools' supertip='More tools in this group.'>
            <button id='ts_add_text' tag='add-text' image='add-text' label='Add Text' onAction='OnTool'
                    screentip='Add Text' supertip='Add a prefix or suffix to every text cell.' />
            <button id='ts_remove_characters' tag='remove-characters' image='remove-characters' label='Remove Chars' onAction='OnTool'
                    screentip='Remove Characters' supertip='Strip specific characters, symbols, or everything non-numeric / non-alphanumeric.' />
            <button id='ts_leading_zeros' tag='leading-zeros' image='leading-zeros' label='Leading Zeros' onAction='OnTool'
                    screentip='Leading Zeros' supertip='Add leading zeros to a fixed length, or strip them.' />
            <button id='ts_split_names' tag='split-names' image='split-names' label='Split Names' onAction='OnTool'
                    screentip='Split Names (Pro)' supertip='Split full names in the first column into First and Last columns.' />
            <button id='ts_regex_replace' tag='regex-replace' image='regex-replace' label='Regex Replace' onAction='OnTool'
                    screentip='Regex Find &amp; Replace (Pro)' supertip='Run a regular expression across the selection: replace every match (with $1 capture support) or extract just the matched part of each cell.' />
            <button id='ts_spell_number' tag='spell-number' image='spell-number' label='Spell Number' onAction='OnTool'
                    screentip='Spell Number (Pro)' supertip='Write the numbers in a column out as English words — plainly (&quot;one thousand two hundred&quot;) or as a titled currency amount (&quot;One Thousand Dollars and Fifty Cents&quot;).' />
            <button id='ts_extract_emails_urls' tag='extract-emails-urls' image='extract-emails-urls' label='Extract Emails &amp; URLs' onAction='OnTool'
                    screentip='Extract Emails &amp; URLs (Pro)' supertip='Pull just the email addresses (or URLs) out of messy cells into a clean value. Cells with no match become empty.' />
            <button id='ts_remove_accents' tag='remove-accents' image='remove-accents' label='Remove Accents' onAction='OnTool'
                    screentip='Remove Accents (Pro)' supertip='Fold accented letters to plain ASCII (café → cafe, Zürich → Zurich) — for matching, dedup keys, and systems that reject non-ASCII.' />
            <button id='ts_dedupe_in_cell' tag='dedupe-in-cell' image='dedupe-in-cell' label='Dedupe Within Cell' onAction='OnTool'
                    screentip='Dedupe Within Cell (Pro)' supertip='Remove repeated items inside a single delimited cell (&quot;a, b, a, c&quot; → &quot;a, b, c&quot;), keeping first-seen order.' />
            <button id='ts_fix_mojibake' tag='fix-mojibake' image='fix-mojibake' label='Fix Mojibake' onAction='OnTool'
                    screentip='Fix Mojibake' supertip='Repair text mangled by an encoding mismatch (cafÃ© → café, â€™ → ’, Ã¼ → ü) — the classic garbage from CSVs opened with the wrong character set. Genuine text is left untouched.' />
          </menu>
        </group>
        <group id='Tellsheet.Transform' label='Transform'>
          <button id='ts_fill_blanks' tag='fill-blanks' image='fill-blanks' label='Fill Blanks' onAction='OnTool'
                  screentip='Fill Blanks' supertip='Fill each blank cell with the value above it in the same column.' />
          <button id='ts_delete_blanks' tag='delete-blanks' image='delete-blanks' label='Delete Blanks' onAction='OnTool'
                  screentip='Delete Blanks' supertip='Remove every fully empty row from the selection.' />
          <button id='ts_transpose' tag='transpose' image='transpose' label='Transpose' onAction='OnTool'
                  screentip='Transpose' supertip='Swap rows and columns.' />
          <button id='ts_flip' tag='flip' image='flip' label='Flip' onAction='OnTool'
                  screentip='Flip' supertip='Reverse the order of rows, or of cells within each row.' />
          <button id='ts_swap' tag='swap' image='swap' label='Swap Columns' onAction='OnTool'
                  screentip='Swap Columns' supertip='Exchange the contents of two columns.' />
          <menu id='Tellsheet.Transform.More' label='More' image='more-tools'
                screentip='More Transform tools' supertip='More tools in this group.'>
            <button id='ts_unpivot' tag='unpivot' image='unpivot' label='Unpivot' onAction='OnTool'
                    screentip='Unpivot (Pro)' supertip='Reshape a wide cross-tab table into a flat long table. Writes to a new sheet.' />
            <button id='ts_split_to_rows' tag='split-to-rows' image='split-to-rows' label='Split to Rows' onAction='OnTool'
                    screentip='Split to Rows (Pro)' supertip='Explode a cell holding several values (&quot;a; b; c&quot;) into separate rows, repeating every other column. Writes to a new sheet.' />
            <button id='ts_unmerge_fill' tag='unmerge-fill' image='unmerge-fill' label='Unmerge Fill' onAction='OnTool'
                    screentip='Unmerge &amp; Fill Down (Pro)' supertip='Split merged cells and repeat the merged value into every freed cell, so each row carries its own value again — the fix for merged headers that break sorting, filtering, and lookups.' />
            <button id='ts_split_to_sheets' tag='split-to-sheets' image='split-to-sheets' label='Split to Sheets' onAction='OnTool'
                    screentip='Split to Sheets (Pro)' supertip='Split one table into multiple worksheets grouped by a key column — each distinct value becomes its own sheet, with the header repeated. Your original data isn&apos;t touched.' />
            <button id='ts_json_to_columns' tag='json-to-columns' image='json-to-columns' label='JSON to Columns' onAction='OnTool'
                    screentip='JSON to Columns (Pro)' supertip='Explode a column of JSON objects ({&quot;name&quot;:&quot;Ana&quot;,&quot;age&quot;:30}) into one real column per key — the fix for API exports pasted into Excel. Writes to a new sheet.' />
          </menu>
        </group>
        <group id='Tellsheet.Merge' label='Merge and Lookup'>
          <button id='ts_merge_by_key' tag='merge-by-key' image='merge-by-key' label='Merge by Key' onAction='OnTool'
                  screentip='Merge by Key (Pro)' supertip='Pull columns from a second table into this one, matched on a key column.' />
          <button id='ts_lookup_values' tag='lookup-values' image='lookup-values' label='Lookup Values' onAction='OnTool'
                  screentip='Lookup Values (Pro)' supertip='VLOOKUP: match a key against another table and pull back one chosen column.' />
          <button id='ts_combine_sheets' tag='combine-sheets' image='combine-sheets' label='Combine Sheets' onAction='OnTool'
                  screentip='Combine Sheets (Pro)' supertip='Stack every sheet into one table, with a column marking each row&apos;s source sheet. Writes to a new sheet.' />
          <button id='ts_merge_rows' tag='merge-rows' image='merge-rows' label='Merge Rows' onAction='OnTool'
                  screentip='Merge Rows (Pro)' supertip='Collapse stacked rows into one — fixes a description that wrapped across several rows. The vertical counterpart to Merge Cells.' />
        </group>
        <group id='Tellsheet.Dupes' label='Duplicates'>
          <button id='ts_dedupe' tag='dedupe' image='dedupe' label='Remove Dupes' onAction='OnTool'
                  screentip='Remove Duplicates' supertip='Drop duplicate rows, keeping the first occurrence.' />
          <button id='ts_merge_duplicates' tag='merge-duplicates' image='merge-duplicates' label='Merge Dupes' onAction='OnTool'
                  screentip='Merge Duplicates (Pro)' supertip='Collapse rows that share a key into one, joining the other columns&apos; distinct values or summing their numbers. The roll-up companion to Remove Duplicates.' />
          <button id='ts_flag_duplicates' tag='flag-duplicates' image='flag-duplicates' label='Flag Duplicates' onAction='OnTool'
                  screentip='Flag Duplicates (Pro)' supertip='Mark duplicate rows without removing them — the &quot;see them&quot; companion to Remove Duplicates. Adds a column flagging (or numbering) repeats, judged by the whole row or one key column.' />
        </group>
        <group id='Tellsheet.Data' label='Data and Dates'>
          <button id='ts_convert_text_to_number' tag='convert-text-to-number' image='convert-text-to-number' label='Text to Number' onAction='OnTool'
                  screentip='Convert Text to Number (Pro)' supertip='Turn numbers stored as text — with currency signs, thousands separators, or accountancy parentheses — into real numbers that sort and calculate.' />
          <button id='ts_convert_text_to_date' tag='convert-text-to-date' image='convert-text-to-date' label='Text to Date' onAction='OnTool'
                  screentip='Convert Text to Date (Pro)' supertip='Turn date-like text into real Excel dates you can sort, filter, and compute on.' />
          <button id='ts_round_numbers' tag='round-numbers' image='round-numbers' label='Round Numbers' onAction='OnTool'
                  screentip='Round Numbers (Pro)' supertip='Round the numbers in a column to a set number of decimal places (or to the nearest 10/100 with negative places) — to nearest, always up, or always down.' />
          <button id='ts_standardize_values' tag='standardize-values' image='standardize-values' label='Standardize' onAction='OnTool'
                  screentip='Standardize Values (Pro)' supertip='Cluster inconsistent spellings in a column — case, punctuation, accents, word order — and unify them to one form. Like OpenRefine&apos;s cluster &amp; clean.' />
          <button id='ts_column_health' tag='column-health' image='column-health' label='Column Health' onAction='OnTool'
                  screentip='Column Health Scan (Pro)' supertip='Scan your table and write a per-column quality report to a new sheet: blanks, distinct values, duplicate rate, dominant type, and issues like mixed types, numbers-as-text, hidden characters, or inconsistent dates.' />
          <menu id='Tellsheet.Data.More' label='More' image='more-tools'
                screentip='More Data and Dates tools' supertip='More tools in this group.'>
            <button id='ts_cluster_values' tag='cluster-values' image='cluster-values' label='Cluster Values' onAction='OnTool'
                    screentip='Cluster Values (Pro)' supertip='Fuzzy-group near-identical entries in a column (&quot;Acme&quot;, &quot;ACME&quot;, &quot;Acme Inc.&quot;) and rewrite each to one canonical spelling, so a pivot or lookup treats them as the same. Runs entirely on your computer.' />
            <button id='ts_normalize_phones' tag='normalize-phones' image='normalize-phones' label='Fix Phones' onAction='OnTool'
                    screentip='Normalize Phone Numbers (Pro)' supertip='Bring a column of inconsistently formatted phone numbers to one canonical form — E.164 (&quot;+14155551234&quot;) or digits only — so they stop breaking lookups and duplicate checks. Runs on your computer.' />
            <button id='ts_formulas_to_values' tag='formulas-to-values' image='formulas-to-values' label='Formulas to Values' onAction='OnTool'
                    screentip='Convert Formulas to Values (Pro)' supertip='Replace formulas in your selection with their current results, in place — so the numbers stay put even if their inputs change, move, or get deleted. The preview shows each formula next to the value it becomes.' />
            <button id='ts_sum_by_color' tag='sum-by-color' image='sum-by-color' label='Sum by Color' onAction='OnTool'
                    screentip='Sum &amp; Count by Color (Pro)' supertip='Group the selected cells by their fill (or font) color and report, per color, how many cells carry it and the total of their numbers — written to a new sheet. Reads manually applied colors only.' />
            <button id='ts_fix_european_numbers' tag='fix-european-numbers' image='fix-european-numbers' label='Fix European Numbers' onAction='OnTool'
                    screentip='Fix European Numbers (Pro)' supertip='Turn European-formatted numbers stored as text (&quot;1.234,56&quot;, &quot;1 234,56&quot;) into real numbers that sort and calculate — the comma/dot swap that Excel silently mangles.' />
            <button id='ts_scan_pii' tag='scan-pii' image='scan-pii' label='Scan for PII' onAction='OnTool'
                    screentip='Scan for PII (Pro)' supertip='Find or redact personal and sensitive data — emails, phone numbers, payment cards (Luhn-checked), national IDs, IP addresses. Flag what each row contains, or mask every match in place.' />
            <button id='ts_fix_dates' tag='fix-dates' image='fix-dates' label='Fix Dates' onAction='OnTool'
                    screentip='Fix Dates (Pro)' supertip='Turn a column of mixed, inconsistent date text into real Excel dates — deterministically, with a day-first switch for D/M/Y data and month-name support. Unrecognised cells are left as-is, never guessed.' />
          </menu>
        </group>
        <group id='Tellsheet.Compare' label='Compare'>
          <button id='ts_match_doctor' tag='match-doctor' image='match-doctor' label='Match Doctor' onAction='OnTool'
                  screentip='Match Doctor (Pro)' supertip='Diagnose why a lookup returns #N/A: for each key in your selection that fails to match a reference table, find the cause (trailing space, hidden character, text-vs-number) and repair the value so it matches.' />
          <button id='ts_reconcile' tag='reconcile' image='reconcile' label='Reconcile' onAction='OnTool'
                  screentip='Reconcile (Pro)' supertip='Compare your selection against a second table by a key column and label every row Added, Removed, Changed, or Unchanged. Writes the result to a new sheet.' />
        </group>
        <group id='Tellsheet.Utility' label='Utility'>
          <button id='ts_count_characters' tag='count-characters' image='count-characters' label='Count Chars' onAction='OnTool'
                  screentip='Count Characters' supertip='Add a column with the character length of each row&apos;s first cell.' />
          <button id='ts_count_words' tag='count-words' image='count-words' label='Count Words' onAction='OnTool'
                  screentip='Count Words' supertip='Add a column with the word count of each row&apos;s first cell.' />
          <button id='ts_table_of_contents' tag='table-of-contents' image='table-of-contents' label='Contents' onAction='OnTool'
                  screentip='Table of Contents (Pro)' supertip='Add a navigation sheet as the first tab, with a clickable hyperlink to every worksheet in the workbook — jump anywhere in one click.' />
          <button id='ts_ean13_barcode' tag='ean13-barcode' image='ean13-barcode' label='Barcode' onAction='OnTool'
                  screentip='Barcode (Pro)' supertip='Turn cell values into scannable barcode images — EAN-13, UPC-A, Code 128, or QR — placed beside each cell. Pick the format in the preview; retail check digits are handled for you.' />
          <button id='ts_find_hidden_characters' tag='find-hidden-characters' image='find-hidden-characters' label='Find Hidden Characters' onAction='OnTool'
                  screentip='Find Hidden Characters (Pro)' supertip='Add a column naming the invisible characters hiding in each row — non-breaking spaces, zero-width characters, tabs, line breaks, control characters, stray spaces. The &quot;why won&apos;t my lookup match?&quot; detective. Your data isn&apos;t changed.' />
          <button id='ts_match_images' tag='match-images' image='match-images' label='Match Images to Rows' onAction='OnTool'
                  screentip='Match Images to Rows (Pro)' supertip='Insert images from a folder on your PC against the matching products — the image filename (barcode or model number) is looked up against a column. Reads and inserts locally; nothing is uploaded.' />
        </group>
      </tab>
    </tabs>
  </ribbon>
</customUI>";
    }
}
