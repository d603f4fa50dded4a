// Stand-in for AutoCAD (Autodesk.AutoCAD.ApplicationServices, Windows, PlottingServices): documents,
// system variables, dialogs (WinForms under Mono), the options dialog event, palettes and plot
// validation. Not the real product; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        internal Document(Database db, string name)
        {
            Database = db;
            Name = name;
            Editor = new Editor(this);
        }
        public Database Database { get; }
        public Editor Editor { get; }
        /// <summary>The drawing's file name: a full path once opened from a file, else "DrawingN.dwg".</summary>
        public string Name { get; }
        public TransactionManager TransactionManager { get { return Database.TransactionManager; } }
        /// <summary>Locks the document for a change from outside a command (a modeless window).</summary>
        public DocumentLock LockDocument() { return new DocumentLock(); }
        /// <summary>Queues a command string; the stand-in has no command line to run it and only echoes it.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            Console.Write("\n[queued] " + command.Replace("\n", "\\n"));
        }
    }

    /// <summary>A document lock; disposing it unlocks the document.</summary>
    public sealed class DocumentLock : IDisposable
    {
        internal DocumentLock() { }
        /// <summary>
        /// Does nothing, and no lock is ever held, unlike AutoCAD, where disposing the lock
        /// releases the document lock that LockDocument took.
        /// </summary>
        public void Dispose() { }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document d) { Document = d; }
        public Document Document { get; }
    }
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollection : IEnumerable
    {
        readonly List<Document> docs = new List<Document>();
        public Document MdiActiveDocument { get; private set; }
        public int Count { get { return docs.Count; } }
        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentBecameCurrent;
        public IEnumerator GetEnumerator() { return docs.GetEnumerator(); }

        /// <summary>Adds a document and makes it current, raising the document events.</summary>
        internal Document Add(Database db, string name)
        {
            var d = new Document(db, name);
            docs.Add(d);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(d));
            MakeCurrent(d);
            return d;
        }
        internal void MakeCurrent(Document d)
        {
            MdiActiveDocument = d;
            HostApplicationServices.WorkingDatabase = d.Database;
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(d));
            DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs(d));
        }
        /// <summary>Opens a drawing file (a drawing script) as a new current document.</summary>
        public Document Open(string fileName)
        {
            var db = new Database(true, false);
            db.ReadDwgFile(fileName, System.IO.FileShare.Read, true, "");
            return Add(db, db.Filename);
        }
    }

    public delegate void TabbedDialogAction();

    public class TabbedDialogExtension
    {
        public TabbedDialogExtension(System.Windows.Forms.Control control, TabbedDialogAction onOK, TabbedDialogAction onCancel, TabbedDialogAction onHelp, TabbedDialogAction onApply)
        {
            // The onHelp and onApply callbacks are dropped, so they never run here. AutoCAD's
            // options dialog calls them for Help and Apply.
            Control = control; OnOK = onOK; OnCancel = onCancel;
        }
        internal System.Windows.Forms.Control Control { get; }
        internal TabbedDialogAction OnOK { get; }
        internal TabbedDialogAction OnCancel { get; }
    }

    public class TabbedDialogEventArgs : EventArgs
    {
        internal readonly List<KeyValuePair<string, TabbedDialogExtension>> Tabs = new List<KeyValuePair<string, TabbedDialogExtension>>();
        public void AddTab(string name, TabbedDialogExtension extension) { Tabs.Add(new KeyValuePair<string, TabbedDialogExtension>(name, extension)); }
    }
    public delegate void TabbedDialogEventHandler(object sender, TabbedDialogEventArgs e);

    public static class Application
    {
        public static DocumentCollection DocumentManager { get { return Core.Application.DocumentManager; } }
        public static Version Version { get { return Core.Application.Version; } }
        public static void SetSystemVariable(string name, object value) { Core.Application.SetSystemVariable(name, value); }
        /// <summary>
        /// Shows the form with no owner window, whereas AutoCAD makes its main window the owner.
        /// </summary>
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form formToShow) { return formToShow.ShowDialog(); }

        public static event TabbedDialogEventHandler DisplayingOptionDialog;

        /// <summary>The OPTIONS dialog: one tab per extension the handlers add; OK or Cancel is passed on to them.</summary>
        internal static System.Windows.Forms.DialogResult ShowOptionsDialog()
        {
            var args = new TabbedDialogEventArgs();
            DisplayingOptionDialog?.Invoke(null, args);
            using (var form = new System.Windows.Forms.Form { Text = "Options", Width = 640, Height = 480 })
            {
                var tabs = new System.Windows.Forms.TabControl { Dock = System.Windows.Forms.DockStyle.Fill };
                foreach (var t in args.Tabs)
                {
                    var page = new System.Windows.Forms.TabPage(t.Key);
                    t.Value.Control.Dock = System.Windows.Forms.DockStyle.Fill;
                    page.Controls.Add(t.Value.Control);
                    tabs.TabPages.Add(page);
                }
                var buttons = new System.Windows.Forms.FlowLayoutPanel { Dock = System.Windows.Forms.DockStyle.Bottom, Height = 36, FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft };
                var cancel = new System.Windows.Forms.Button { Text = "Cancel", DialogResult = System.Windows.Forms.DialogResult.Cancel };
                var ok = new System.Windows.Forms.Button { Text = "OK", DialogResult = System.Windows.Forms.DialogResult.OK };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                form.Controls.Add(tabs);
                form.Controls.Add(buttons);
                form.AcceptButton = ok; form.CancelButton = cancel;
                var result = form.ShowDialog();
                foreach (var t in args.Tabs)
                {
                    var action = result == System.Windows.Forms.DialogResult.OK ? t.Value.OnOK : t.Value.OnCancel;
                    action?.Invoke();
                    t.Value.Control.Parent = null;
                }
                return result;
            }
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        /// <summary>
        /// Only these two variables exist here, so reading any other name throws. AutoCAD knows its
        /// full set of system variables.
        /// </summary>
        static readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "TILEMODE", 1 }, { "LAYOUTREGENCTL", 2 } };
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        /// <summary>The host's version: 19.1.</summary>
        public static Version Version { get; } = new Version(19, 1);
        public static void ShowAlertDialog(string message) { System.Windows.Forms.MessageBox.Show(message, "AutoCAD"); }
        public static object GetSystemVariable(string name)
        {
            object v;
            if (!variables.TryGetValue(name, out v)) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "eInvalidInput: " + name);
            return v;
        }
        /// <summary>TILEMODE 1 makes the model tab current, 0 the paper layout that was current before (else the first).</summary>
        public static void SetSystemVariable(string name, object value)
        {
            // Stores any name and value without checking, unlike AutoCAD, which throws for an
            // unknown variable or a value out of its range.
            variables[name] = value;
            if (name.Equals("TILEMODE", StringComparison.OrdinalIgnoreCase))
            {
                var lm = LayoutManager.Current;
                var db = HostApplicationServices.WorkingDatabase;
                if (Convert.ToInt32(value) == 1)
                {
                    if (lm.CurrentLayout != "Model") db.lastPaperLayout = lm.CurrentLayout;
                    lm.SetCurrentLayout("Model");
                }
                else if (lm.CurrentLayout == "Model") lm.SetCurrentLayout(db.lastPaperLayout != null && lm.LayoutExists(db.lastPaperLayout) ? db.lastPaperLayout : FirstPaperLayout(db));
            }
        }
        static string FirstPaperLayout(Database db)
        {
            var dict = (DBDictionary)((DBDictionary)db.NamedObjectsDictionaryId.Obj).GetAt("ACAD_LAYOUT").Obj;
            return dict.Cast<DBDictionaryEntry>().Select(e => (Layout)e.Value.Obj).Where(l => !l.ModelType).OrderBy(l => l.TabOrder).First().LayoutName;
        }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>A palette set shown as a plain window with its palettes on tabs.</summary>
    public class PaletteSet
    {
        readonly System.Windows.Forms.Form form;
        readonly System.Windows.Forms.TabControl tabs = new System.Windows.Forms.TabControl { Dock = System.Windows.Forms.DockStyle.Fill };
        public PaletteSet(string name)
        {
            form = new System.Windows.Forms.Form { Text = name, Width = 300, Height = 400, ShowInTaskbar = false };
            form.Controls.Add(tabs);
            form.FormClosing += (s, e) => { e.Cancel = true; form.Hide(); };
        }
        public void Add(string name, System.Windows.Forms.Control control)
        {
            var page = new System.Windows.Forms.TabPage(name);
            control.Dock = System.Windows.Forms.DockStyle.Fill;
            page.Controls.Add(control);
            tabs.TabPages.Add(page);
        }
        public bool Visible { get { return form.Visible; } set { if (value) form.Show(); else form.Hide(); } }
    }
}

namespace Autodesk.AutoCAD.PlottingServices
{
    public class PlotInfo
    {
        public ObjectId Layout { get; set; }
        public PlotSettings OverrideSettings { get; set; }
    }

    public class PlotInfoValidator
    {
        /// <summary>A plot info needs a layout to plot.</summary>
        public void Validate(PlotInfo info)
        {
            // Checks nothing but the layout, so any device, paper or override passes here, whereas
            // AutoCAD's validator also checks them against each other.
            if (info.Layout.IsNull || !(info.Layout.Obj is Layout)) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "eInvalidInput: no layout");
        }
    }
}
