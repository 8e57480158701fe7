// Plain stand-in for ArcObjects' Framework: the ArcMap application (document, status bar, dockable windows) that the host creates.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.SystemUI;

namespace ESRI.ArcGIS.Framework
{
    public interface IDocument { }
    public interface IDocumentDirty2 { void SetClean(); }
    public interface IDocumentInfo2 { string Author { get; set; } string Subject { get; set; } string Comments { get; set; } string DocumentTitle { get; set; } }

    public interface ITemplates { int Count { get; } string this[int index] { get; } }
    public class TemplatesClass : List<string>, ITemplates { }

    public interface IStatusBar
    {
        void set_Message(int pane, string message);
        void ShowProgressBar(string message, int min, int max, int step, bool onePanel);
        void StepProgressBar();
        void HideProgressBar();
    }
    public class StatusBarClass : IStatusBar
    {
        readonly Dictionary<int, string> messages = new Dictionary<int, string>();
        public string get_Message(int pane) { string m; return messages.TryGetValue(pane, out m) ? m : ""; }
        public void set_Message(int pane, string message) { messages[pane] = message; }
        public void ShowProgressBar(string message, int min, int max, int step, bool onePanel) { ProgressBarVisible = true; set_Message(0, message); }
        public void StepProgressBar() { }
        public void HideProgressBar() { ProgressBarVisible = false; }
        public bool ProgressBarVisible { get; private set; }
    }

    public interface IApplication
    {
        IDocument Document { get; }
        int hWnd { get; }
        IStatusBar StatusBar { get; }
        ITemplates Templates { get; }
        void NewDocument(bool selectTemplate, string templatePath);
        void SaveAsDocument(string saveAsPath, bool saveAsCopy);
    }

    public interface IDockableWindowDef { void OnCreate(object hook); int ChildHWND { get; } string Caption { get; } string Name { get; } object UserData { get; } void OnDestroy(); }
    public interface IDockableWindow { string Caption { get; set; } string Name { get; } object UserData { get; } bool IsVisible(); void Show(bool show); }
    public interface IDockableWindowManager { IDockableWindow GetDockableWindow(UID id); }

    // A dockable window shows its definition's UserData (a Control) in the application's DockArea.
    public class DockableWindowClass : IDockableWindow
    {
        readonly ApplicationClass app;
        bool shown;
        public DockableWindowClass(ApplicationClass app, IDockableWindowDef def) { this.app = app; Definition = def; Caption = def.Caption; }
        public IDockableWindowDef Definition { get; private set; }
        public string Caption { get; set; }
        public string Name { get { return Definition.Name; } }
        public object UserData { get { return Definition.UserData; } }
        public bool IsVisible() { return shown; }
        public void Show(bool show)
        {
            var c = UserData as Control;
            if (c == null) return;
            shown = show;
            if (show && app.DockArea != null && c.Parent != app.DockArea) { c.Dock = DockStyle.Top; app.DockArea.Controls.Add(c); }
            c.Visible = show;
            if (show) c.BringToFront();
        }
    }

    // The ArcMap application: one document with an empty map, a status bar and the dockable windows shown in DockArea.
    public class ApplicationClass : IApplication, IMxApplication, IDockableWindowManager
    {
        readonly Dictionary<string, DockableWindowClass> windows = new Dictionary<string, DockableWindowClass>(StringComparer.OrdinalIgnoreCase);
        // The running ArcMap (the last one started): in-process tools such as the geoprocessor find layers by name in its map.
        public static ApplicationClass Running { get; private set; }
        public ApplicationClass() { Running = this; }
        public IDocument Document { get; } = new MxDocumentClass();
        public int hWnd { get { var f = DockArea == null ? null : DockArea.FindForm(); return f != null && f.IsHandleCreated ? f.Handle.ToInt32() : 0; } }
        public IStatusBar StatusBar { get; } = new StatusBarClass();
        // ArcMap's first template is the normal template of every new document.
        public TemplatesClass Templates { get; } = new TemplatesClass { "Normal.mxt" };
        ITemplates IApplication.Templates { get { return Templates; } }
        // Host-facing: the control in which dockable windows are shown and the tool that receives the map's mouse events.
        public Control DockArea { get; set; }
        public ITool ActiveTool { get; set; }

        // A new document starts with an empty map (the template's content is not read).
        public void NewDocument(bool selectTemplate, string templatePath) { ((MxDocumentClass)Document).Reset(); }
        // Writes the document in a plain form of its own (DocumentFile); a copy leaves the document's path as it was.
        public void SaveAsDocument(string saveAsPath, bool saveAsCopy) { DocumentFile.Save((MxDocumentClass)Document, saveAsPath); if (!saveAsCopy) ((MxDocumentClass)Document).Path = saveAsPath; }

        public IDockableWindow GetDockableWindow(UID id)
        {
            string guid = Convert.ToString(id == null ? null : id.Value).Trim('{', '}');
            DockableWindowClass w;
            if (windows.TryGetValue(guid, out w)) return w;
            Type t = ComRegistry.FindType(guid);
            if (t == null || !typeof(IDockableWindowDef).IsAssignableFrom(t)) return null;
            var def = (IDockableWindowDef)Activator.CreateInstance(t);
            def.OnCreate(this);
            return windows[guid] = new DockableWindowClass(this, def);
        }
    }
}
