using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows.Forms;
using ExcelDna.Integration.CustomUI;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace TellsheetWin
{
    /// <summary>
    /// The docked task pane: a WebView2 that hosts the add-in page.
    ///
    /// The page posts { id, method, argsJson } as a web message and gets its
    /// reply back as a web message of the form { id, envelope }.
    /// </summary>
    [ComVisible(true)]
    public class TaskPaneControl : UserControl
    {
        private const string AppUrl = "https://addin-pane.example/";

        private readonly WebView2 _web;
        private bool _initStarted;
        private bool _navigated;
        private string _pendingTool;
        private readonly ExcelBridge _bridge = new ExcelBridge();

        public TaskPaneControl()
        {
            _web = new WebView2 { Dock = DockStyle.Fill };
            Controls.Add(_web);
        }

        // A CustomTaskPane can hand its control to Excel before the HWND exists,
        // so we wait for the real handle rather than assuming construction order.
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The handle can be recreated (for example on re-docking), so this guard keeps
            // WebView2 from being initialised twice.
            if (_initStarted) return;
            _initStarted = true;
            BeginInvoke(new Action(async () =>
            {
                // Let the dock animation settle.
                try { await System.Threading.Tasks.Task.Delay(250); await InitAsync(); }
                catch (Exception ex) { ShowError(ex); }
            }));
        }

        private async System.Threading.Tasks.Task InitAsync()
        {
            string userData = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Tellsheet", "WebView2");
            Directory.CreateDirectory(userData);

            // The user data folder is set explicitly under LocalApplicationData so WebView2 does
            // not try to write beside the host executable.
            var env = await CoreWebView2Environment.CreateAsync(null, userData, null);
            await _web.EnsureCoreWebView2Async(env);

            _web.CoreWebView2.WebMessageReceived += OnWebMessage;

            // Once the document has loaded, run any tool that a context menu
            // launch queued before the page was ready.
            _web.CoreWebView2.NavigationCompleted += (s, e) =>
            {
                // A failed navigation leaves _navigated false, so later RunTool calls keep
                // queueing instead of posting to a page that never loaded.
                if (!e.IsSuccess) return;
                _navigated = true;
                // Only the last tool queued before load runs, because RunTool overwrites
                // _pendingTool rather than queueing each call.
                if (_pendingTool != null) { PostRunTool(_pendingTool); _pendingTool = null; }
            };

            _web.CoreWebView2.Navigate(AppUrl);
        }

        /// <summary>Called from the ribbon / context menu. The pane may be closed
        /// or mid-load, so queue until ready.</summary>
        public void RunTool(string toolId)
        {
            if (_navigated && _web.CoreWebView2 != null) PostRunTool(toolId);
            else _pendingTool = toolId;
        }

        private void PostRunTool(string toolId)
        {
            try
            {
                _web.CoreWebView2.PostWebMessageAsJson(
                    JsonSerializer.Serialize(new { type = "runTool", toolId }));
            }
            catch { /* pane is being torn down */ }
        }

        private void OnWebMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Only the add-in page may call the bridge; a document the pane was led to elsewhere
            // is ignored.
            if (!e.Source.StartsWith(AppUrl, StringComparison.OrdinalIgnoreCase)) return;
            // Declared outside the try so a failure after the id is read still replies to the
            // right request; a parse failure replies with id 0.
            int id = 0;
            try
            {
                using JsonDocument doc = JsonDocument.Parse(e.WebMessageAsJson);
                JsonElement root = doc.RootElement;
                id = root.TryGetProperty("id", out JsonElement idEl) ? idEl.GetInt32() : 0;
                // A missing or null method becomes an empty string and missing argsJson becomes
                // "{}", so the bridge always receives non-null text.
                string method = root.TryGetProperty("method", out JsonElement m) ? m.GetString() ?? "" : "";
                string argsJson = root.TryGetProperty("argsJson", out JsonElement a) ? a.GetString() ?? "{}" : "{}";

                string envelope = _bridge.Invoke(method, argsJson);
                PostReply(id, envelope);
            }
            catch (Exception ex)
            {
                // The error text goes through the serializer so quotes or newlines in the message
                // still yield valid JSON.
                PostReply(id, "{\"ok\":false,\"error\":" + JsonSerializer.Serialize(ex.Message) + "}");
            }
        }

        private void PostReply(int id, string envelope)
        {
            // The envelope is sent as a JSON string inside the reply, so the page must parse it a
            // second time.
            try { _web.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(new { id, envelope })); }
            catch { }
        }

        private void ShowError(Exception ex)
        {
            // The label is layered over the WebView rather than replacing it, so BringToFront is
            // needed to make it visible.
            Label l = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Text = "Tellsheet could not start.\n\n" + ex.Message +
                       "\n\nInstall the Microsoft Edge WebView2 Runtime and reopen."
            };
            Controls.Add(l);
            l.BringToFront();
        }
    }

    public static class TaskPaneHost
    {
        private static CustomTaskPane _pane;

        private static TaskPaneControl EnsurePane()
        {
            // One pane is created and reused; later calls only make it visible again.
            if (_pane == null)
            {
                _pane = CustomTaskPaneFactory.CreateCustomTaskPane(typeof(TaskPaneControl), "Tellsheet");
                _pane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                _pane.Width = 430;
            }
            _pane.Visible = true;
            return (TaskPaneControl)_pane.ContentControl;
        }

        public static void Show() => EnsurePane();
        public static void ShowAndRun(string toolId) => EnsurePane().RunTool(toolId);
    }
}
