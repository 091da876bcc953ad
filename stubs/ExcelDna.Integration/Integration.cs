// Stand-in for Excel-DNA's integration entry points: only the members the add-in calls.
using System;

namespace ExcelDna.Integration
{
    public static class ExcelDnaUtil
    {
        /// <summary>The running Excel: here the in-memory stand-in of Excel.cs.</summary>
        public static object Application => Excel.ExcelApplication.Current;
    }

    public static class ExcelAsyncUtil
    {
        /// <summary>
        /// Runs the action on Excel's main thread, as Excel runs macros: through the main
        /// window's message queue, or at once while that window has no handle yet.
        /// </summary>
        public static void QueueAsMacro(Action action)
        {
            var excel = Excel.ExcelApplication.Current;
            if (excel.WindowHasHandle) excel.Window.BeginInvoke(action);
            else action();
        }
    }
}
