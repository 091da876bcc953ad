// The start: a short program that does Excel's part for the add-in, with the Excel stand-in of
// stubs/. It loads the ribbon as Excel does, shows Excel's main window with the task pane, and
// takes commands from standard input, one a line:
//   click <button id> | select <address> | fill <address> <#RRGGBB> | merge <address>
//   <bridge method> [<args json>]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using ExcelDna.Integration.CustomUI;
using ExcelDna.Integration.Excel;

namespace TellsheetWin.Example
{
    /// <summary>Excel's side of a loaded ribbon: its buttons, bound to the ribbon's callbacks by name.</summary>
    internal sealed class LoadedRibbon : IRibbonUI
    {
        private readonly ExcelRibbon _ribbon;
        private readonly Dictionary<string, XElement> _buttons;
        private readonly Dictionary<string, bool> _visible;

        public LoadedRibbon(ExcelRibbon ribbon)
        {
            _ribbon = ribbon;
            var markup = XDocument.Parse(ribbon.GetCustomUI("Microsoft.Excel.Workbook")!);
            _buttons = markup.Descendants().Where(e => e.Name.LocalName == "button").ToDictionary(e => (string)e.Attribute("id")!);
            Call((string)markup.Root!.Attribute("onLoad")!, this);
            string loadImage = (string)markup.Root.Attribute("loadImage")!;
            int images = markup.Descendants().Select(e => (string?)e.Attribute("image")).OfType<string>().Distinct()
                .Count(id => Call(loadImage, id) != null);
            _visible = _buttons.Keys.ToDictionary(id => id, IsVisible);
            Console.WriteLine($"ribbon: {_buttons.Count} buttons, {images} images, "
                + string.Join(", ", _visible.Where(v => !v.Value).Select(v => v.Key)) + " hidden");
        }

        public void InvalidateControl(string controlId)
        {
            bool visible = IsVisible(controlId);
            if (visible != _visible[controlId]) Console.WriteLine($"ribbon: {controlId} now {(visible ? "shown" : "hidden")}");
            _visible[controlId] = visible;
        }

        /// <summary>Presses a button, as a user does; a hidden one cannot be pressed.</summary>
        public string Click(string id)
        {
            if (!_buttons.TryGetValue(id, out var button)) return $"there is no button {id}";
            if (!IsVisible(id)) return $"{id} is hidden and cannot be pressed";
            Call((string)button.Attribute("onAction")!, Control(id));
            return $"pressed {id}";
        }

        private bool IsVisible(string id) =>
            _buttons[id].Attribute("getVisible") is not { } getVisible || (bool)Call(getVisible.Value, Control(id))!;

        private IRibbonControl Control(string id) => new RibbonControl(id, (string?)_buttons[id].Attribute("tag") ?? "");

        private object? Call(string callback, object argument) =>
            _ribbon.GetType().GetMethod(callback)!.Invoke(_ribbon, new[] { argument });
    }

    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // The WebView2 control paints through user32, which Mono lacks: say so once and go on.
            bool told = false;
            Application.ThreadException += (_, e) =>
            {
                if (!told) Console.Error.WriteLine("window: " + e.Exception.GetType().Name + " while painting the pane");
                told = true;
            };
            var excel = ExcelApplication.Start();
            excel.Window.Show();
            var ribbon = new LoadedRibbon(new TellsheetRibbon());
            new Thread(() => ReadCommands(excel, ribbon)) { IsBackground = true }.Start();
            Application.Run(excel.Window);
        }

        private static void ReadCommands(ExcelApplication excel, LoadedRibbon ribbon)
        {
            string? line;
            while ((line = Console.ReadLine()) != null)
            {
                string command = line.Trim();
                if (command.Length == 0) continue;
                var done = excel.Window.BeginInvoke(new Action(() => Console.WriteLine(Run(excel, ribbon, command))));
                // A message box that the add-in shows holds the command: the user reads it and presses OK.
                while (!done.AsyncWaitHandle.WaitOne(500)) excel.Window.BeginInvoke(new Action(CloseDialogs));
            }
            // The pane starts itself a moment after it is shown; let that run before closing.
            Thread.Sleep(1000);
            excel.Window.Invoke(new Action(() =>
            {
                foreach (var label in excel.TaskPanes.SelectMany(p => ((Control)p.ContentControl).Controls.OfType<Label>()))
                    Console.WriteLine("pane shows: " + label.Text.Replace("\n\n", " "));
                excel.Window.Close();
            }));
        }

        private static void CloseDialogs()
        {
            foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                Console.WriteLine("dialog: " + dialog.Text);
                dialog.Close();
            }
        }

        private static string Run(ExcelApplication excel, LoadedRibbon ribbon, string command)
        {
            string[] words = command.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (words[0])
                {
                    case "click":
                        bool shown = excel.TaskPanes.Any(p => p.Visible);
                        string said = ribbon.Click(rest);
                        foreach (var pane in excel.TaskPanes.Where(p => p.Visible && !shown))
                            said += $"\npane: {pane.Title}, docked {((Control)pane.ContentControl).Dock}, {pane.Width} wide, visible";
                        return said;
                    case "select":
                        excel.Range[rest].Select();
                        return "selected " + excel.ActiveSheet.Name + "!" + excel.Selection.Address;
                    case "fill":
                        string[] parts = rest.Split(' ');
                        int rgb = int.Parse(parts[1].TrimStart('#'), NumberStyles.HexNumber);
                        excel.Range[parts[0]].Interior.Color = (rgb & 0xFF) << 16 | (rgb & 0xFF00) | rgb >> 16;
                        return $"filled {parts[0]} with {parts[1]}";
                    case "merge":
                        excel.Range[rest].Merge();
                        return "merged " + rest;
                    default:
                        return new ExcelBridge().Invoke(words[0], rest);
                }
            }
            catch (Exception ex)
            {
                return "error: " + ex.Message;
            }
        }
    }
}
