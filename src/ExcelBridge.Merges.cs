using System.Collections.Generic;

namespace TellsheetWin
{
    /// <summary>
    /// Late-bound bridge to the live Excel instance, through ExcelDna.
    /// </summary>
    public partial class ExcelBridge
    {
        // ---- Selection merges --------------------------------------------------

        /// <summary>
        /// Returns the current selection's address, size and grid, together with the merged
        /// ranges inside it as offsets relative to the selection's top-left cell.
        /// </summary>
        private static object ReadSelectionMerges()
        {
            dynamic sel = App.Selection;
            int rows = (int)sel.Rows.Count;
            int cols = (int)sel.Columns.Count;
            // Row and Column are 1-based sheet indices of the selection's top-left cell; offsets
            // below are 0-based from there.
            int baseRow = (int)sel.Row;
            int baseCol = (int)sel.Column;

            var merges = new List<object>();
            // Every cell of a merged area returns the same MergeArea, so without this set a 2x3
            // merge would be listed six times.
            var seen = new HashSet<string>(); // each merged area is reported once

            for (int r = 1; r <= rows; r++)
            {
                for (int c = 1; c <= cols; c++)
                {
                    dynamic cell = sel.Cells[r, c];
                    // MergeCells is tested as a bool, so a cell whose value is not a bool counts
                    // as unmerged.
                    if (!(cell.MergeCells is bool merged && merged)) continue;
                    dynamic area = cell.MergeArea;
                    // The merge area's Row/Column pair identifies the same merge from any of its cells.
                    int rStart = (int)area.Row - baseRow;
                    int cStart = (int)area.Column - baseCol;
                    // A merge that begins above or left of the selection gives a negative offset
                    // and is skipped, so only merges whose top-left cell lies inside the selection
                    // are reported.
                    if (rStart < 0 || cStart < 0) continue;
                    var key = rStart + "," + cStart;
                    if (!seen.Add(key)) continue;
                    // Sizes are the whole merge area's, which may run past the selection's right
                    // or bottom edge.
                    merges.Add(new { rStart, cStart, rows = (int)area.Rows.Count, cols = (int)area.Columns.Count });
                }
            }
            string addr = (string)sel.Address;
            return new { address = addr, rows, cols, grid = ReadGrid(sel), merges };
        }

        private static object UnmergeRange(string address)
        {
            dynamic range = ResolveRange(address);
            range.UnMerge();
            return null;
        }
    }
}
