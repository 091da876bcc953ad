using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using ExcelDna.Integration.CustomUI;
using ExcelDna.Integration.Excel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TellsheetWin.Tests
{
    public class RibbonTests
    {
        private static XDocument Markup(TellsheetRibbon ribbon) => XDocument.Parse(ribbon.GetCustomUI("Microsoft.Excel.Workbook")!);

        [Fact]
        public void EveryCallbackInTheMarkupIsAPublicMethod()
        {
            var callbacks = Markup(new TellsheetRibbon()).Descendants().SelectMany(e => e.Attributes())
                .Where(a => a.Name.LocalName is "onLoad" or "loadImage" or "onAction" or "getVisible")
                .Select(a => a.Value).Distinct().ToList();

            // The order is that of the callbacks' first appearance in the markup.
            Assert.Equal(new[] { "LoadImage", "OnRibbonLoad", "OnOpen", "OnGetUpdateVisible", "OnUpdate", "OnTool" }, callbacks);
            // Excel finds callbacks by name on public instance methods, so any name that is
            // missing or not public would fail here.
            Assert.All(callbacks, name => Assert.NotNull(typeof(TellsheetRibbon).GetMethod(name, BindingFlags.Public | BindingFlags.Instance)));
        }

        [Fact]
        public void LoadImageServesEveryImageOfTheMarkupAndNothingElse()
        {
            var ribbon = new TellsheetRibbon();
            var images = Markup(ribbon).Descendants().Select(e => (string?)e.Attribute("image")).OfType<string>().Distinct().ToList();

            Assert.Equal(54, images.Count);
            Assert.All(images, id => Assert.IsType<Bitmap>(ribbon.LoadImage(id)));
            // An id not in the markup gives null, not a default image.
            Assert.Null(ribbon.LoadImage("no-such-icon"));
        }

        [Theory]
        [InlineData("2.0.0", true)]
        [InlineData("0.9.9", false)]
        [InlineData("1.3.0", true)]
        [InlineData("1.1.9", false)]
        [InlineData("1.2.4", true)]
        [InlineData("1.2.2", false)]
        [InlineData("1.2.3", false)]
        [InlineData("2", false)]
        public void IsRemoteNewerComparesMajorMinorBuildAndRejectsWhatDoesNotParse(string remote, bool newer)
        {
            // Only a strictly higher major.minor.build counts as newer. An equal version (1.2.3)
            // and a version that does not parse ("2") both give false.
            Assert.Equal(newer, TellsheetRibbon.IsRemoteNewer(remote, new Version(1, 2, 3)));
        }

        [Fact]
        public void OpenAndToolButtonsShowOneReusedPaneDockedRight()
        {
            var excel = ExcelApplication.Start();
            var ribbon = new TellsheetRibbon();

            ribbon.OnOpen(new RibbonControl("Tellsheet.Open", ""));
            ribbon.OnOpen(new RibbonControl("Tellsheet.Open", ""));
            // Two opens and a tool button must all reuse a single pane. It stays docked right, 430
            // wide, and sits inside Excel's main window.
            ribbon.OnTool(new RibbonControl("ts_clean", "clean"));

            var pane = Assert.Single(excel.TaskPanes);
            Assert.Equal((MsoCTPDockPosition.msoCTPDockPositionRight, 430, true), (pane.DockPosition, pane.Width, pane.Visible));
            var control = Assert.IsType<TaskPaneControl>(pane.ContentControl);
            Assert.Equal((DockStyle.Right, 430), (control.Dock, control.Width));
            Assert.Same(excel.Window, control.Parent);
        }

        private sealed class RibbonUI : IRibbonUI
        {
            /// <summary>
            /// Completes on the first invalidation, with that control's id. Later calls are
            /// ignored.
            /// </summary>
            public readonly TaskCompletionSource<string> Invalidated = new TaskCompletionSource<string>();
            public void InvalidateControl(string controlId) => Invalidated.TrySetResult(controlId);
        }

        [Theory]
        [InlineData("99.0.0", true)]
        [InlineData("0.0.1", false)]
        public async Task TheUpdateButtonShowsWhenTheVersionFileIsNewer(string version, bool shown)
        {
            ExcelApplication.Start();
            // Port 0 lets the system pick a free local port. VERSION_URL is set to that port
            // before the ribbon is created.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("VERSION_URL", $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/win-version.json");
            var ribbon = new TellsheetRibbon();
            var ui = new RibbonUI();

            ribbon.OnRibbonLoad(ui);
            using (var client = await listener.AcceptTcpClientAsync())
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream);
                // Reads the request headers up to the blank line before replying.
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                string body = $"{{\"version\":\"{version}\",\"url\":\"http://127.0.0.1/download\"}}";
                // The body is ASCII, so its character count equals the byte count used for
                // Content-Length.
                byte[] reply = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}");
                await stream.WriteAsync(reply, 0, reply.Length);
            }
            listener.Stop();
            // Waits up to 10 s when an invalidation is expected. Otherwise it gives 1 s for one
            // that should not come.
            await Task.WhenAny(ui.Invalidated.Task, Task.Delay(shown ? 10000 : 1000));

            Assert.Equal(shown, ui.Invalidated.Task.IsCompleted && ui.Invalidated.Task.Result == "Tellsheet.Update");
            // The visibility callback must agree with whether the update button was invalidated.
            Assert.Equal(shown, ribbon.OnGetUpdateVisible(new RibbonControl("Tellsheet.Update", "")));
        }
    }
}
