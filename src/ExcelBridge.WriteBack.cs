using System.Text.Json;

namespace TellsheetWin
{
    public partial class ExcelBridge
    {
        // Write a write-action's next range envelope into the sheet: the value
        // grid plus the stamped number format. Clear first (shape-change safe),
        // then Value2, then NumberFormat.
        static object WriteResult(JsonElement a)
        {
            var sourceAddress = Str(Prop(a, "source"), "address");
            var numberFormat = StrOrNull(a, "numberFormat");
            object[,] grid = To2D(Prop(a, "next"), out int rows, out int cols);

            dynamic range = ResolveRange(LocalAddress(sourceAddress));
            // Clearing the whole old range before resizing leaves no stale cells behind when the
            // new grid is smaller than the previous one.
            range.ClearContents();

            // An empty grid still clears the range, so an empty result blanks the old cells.
            if (rows == 0 || cols == 0) return null;

            // Resize anchors the write at the range's top-left corner and makes the target match
            // the grid exactly, since Value2 expects that shape.
            dynamic target = range.Resize[rows, cols];
            target.Value2 = grid;
            // NumberFormat is applied after the values.
            if (!string.IsNullOrEmpty(numberFormat)) target.NumberFormat = numberFormat;
            return null;
        }

        // Restore a saved grid into the given rectangle: clear it, then write
        // the values back at its top-left corner.
        static object RestoreRange(string address, JsonElement grid)
        {
            object[,] values = To2D(grid, out int rows, out int cols);
            dynamic range = ResolveRange(address);
            range.ClearContents();
            if (rows > 0 && cols > 0)
            {
                dynamic target = range.Resize[rows, cols];
                target.Value2 = values;
            }
            return null;
        }
    }
}
