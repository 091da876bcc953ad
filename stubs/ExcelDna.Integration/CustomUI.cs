// Stand-in for Excel-DNA's ribbon and task-pane types: only the members the add-in calls.
// The task pane docks into the Excel stand-in's main window (Excel.cs).
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ExcelDna.Integration.CustomUI
{
    /// <summary>Base of a ribbon class that Excel creates and calls back by the names in its markup.</summary>
    public abstract class ExcelRibbon
    {
        public virtual string? GetCustomUI(string ribbonId) => null;
        public virtual object? LoadImage(string imageId) => null;
    }

    /// <summary>The control that Excel hands to a ribbon callback.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
        string Tag { get; }
    }

    /// <summary>The loaded ribbon that Excel hands to onLoad.</summary>
    public interface IRibbonUI
    {
        void InvalidateControl(string controlId);
    }

    /// <summary>Excel's side of IRibbonControl: a button's id and tag from the markup.</summary>
    public sealed class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, string tag) { Id = id; Tag = tag; }
        public string Id { get; }
        public string Tag { get; }
    }

    public enum MsoCTPDockPosition { msoCTPDockPositionRight = 2 }

    public static class CustomTaskPaneFactory
    {
        public static CustomTaskPane CreateCustomTaskPane(Type userControlType, string title)
        {
            var pane = new CustomTaskPane(title, (Control)Activator.CreateInstance(userControlType));
            Excel.ExcelApplication.Current.TaskPanes.Add(pane);
            return pane;
        }
    }

    /// <summary>A pane that docks its control on the right of Excel's main window while visible.</summary>
    public sealed class CustomTaskPane
    {
        private readonly Control _control;
        private int _width;
        private bool _visible;

        internal CustomTaskPane(string title, Control control) { Title = title; _control = control; }

        public string Title { get; }
        public object ContentControl => _control;
        public MsoCTPDockPosition DockPosition { get; set; }

        public int Width
        {
            get => _width;
            set { _width = value; _control.Width = value; }
        }

        public bool Visible
        {
            get => _visible;
            set
            {
                _visible = value;
                if (value && _control.Parent == null)
                {
                    _control.Dock = DockStyle.Right;
                    Excel.ExcelApplication.Current.Window.Controls.Add(_control);
                }
                _control.Visible = value;
            }
        }
    }
}
