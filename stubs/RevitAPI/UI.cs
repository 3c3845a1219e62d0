// Plain stand-in for Revit's API (host program, not to be had here): user interface.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Cancelled = 1, Succeeded = 0, Failed = -1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class ApplicationArray
    {
        private readonly List<IExternalApplication> apps = new List<IExternalApplication>();

        internal ApplicationArray()
        {
        }

        public int Size => apps.Count;
        public IExternalApplication this[int index] => apps[index];
        public void Append(IExternalApplication app) => apps.Add(app);
    }

    public class UIApplication
    {
        public UIDocument ActiveUIDocument { get; set; }
        public ApplicationArray LoadedApplications { get; } = new ApplicationArray();
    }

    public class UIDocument
    {
        private readonly List<UIView> openViews = new List<UIView>();

        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(this);
        }

        public Document Document { get; }
        public Autodesk.Revit.UI.Selection.Selection Selection { get; }

        public View ActiveView
        {
            get { return Document.ActiveView; }
            set
            {
                Document.ActiveView = value;
                OpenActive();
            }
        }

        // The active view always has an open window.
        private void OpenActive()
        {
            var v = Document.ActiveView;
            if (v != null && !openViews.Any(u => u.ViewId == v.Id))
            {
                openViews.Add(new UIView(openViews, v.Id));
            }
        }

        public void RefreshActiveView() => OpenActive();

        public IList<UIView> GetOpenUIViews()
        {
            OpenActive();
            return openViews.ToList();
        }
    }

    public class UIView : System.IDisposable
    {
        private readonly List<UIView> openViews;

        internal UIView(List<UIView> openViews, ElementId viewId)
        {
            this.openViews = openViews;
            ViewId = viewId;
        }

        public ElementId ViewId { get; }

        public void Close() => openViews.Remove(this);

        // Nothing is held.
        public void Dispose()
        {
        }
    }

    public enum TaskDialogResult { None, Ok, Cancel, Close }

    public static class TaskDialog
    {
        /// <summary>
        /// A Windows Forms message box with an OK button shows here instead of Revit's task dialog;
        /// OK gives Ok, and any other way of closing gives Close.
        /// </summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            var ok = System.Windows.Forms.MessageBox.Show(mainInstruction, title) == System.Windows.Forms.DialogResult.OK;
            return ok ? TaskDialogResult.Ok : TaskDialogResult.Close;
        }
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    public class ExternalEvent
    {
        private static readonly Queue<IExternalEventHandler> raised = new Queue<IExternalEventHandler>();
        private readonly IExternalEventHandler handler;

        private ExternalEvent(IExternalEventHandler handler) => this.handler = handler;

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        /// <summary>
        /// Every call queues the handler once more and reports Accepted, unlike Revit, which
        /// answers Pending while an earlier raise of the same event has not yet run; the handler
        /// runs only when ExecutePending is called.
        /// </summary>
        public ExternalEventRequest Raise()
        {
            lock (raised)
            {
                raised.Enqueue(handler);
            }
            return ExternalEventRequest.Accepted;
        }

        // Stand-in only: runs the handlers raised so far, in order; after a handler throws, the rest stay pending.
        public static int ExecutePending(UIApplication app)
        {
            int count;
            lock (raised)
            {
                count = raised.Count;
            }
            for (int i = 0; i < count; i++)
            {
                IExternalEventHandler h;
                lock (raised)
                {
                    h = raised.Dequeue();
                }
                h.Execute(app);
            }
            return count;
        }
    }

    public class ControlledApplication
    {
        internal ControlledApplication()
        {
        }

        /// <summary>
        /// Fixed here, whereas Revit reports the version of the program that is running.
        /// </summary>
        public string VersionNumber => "2019";
    }

    public class UIControlledApplication
    {
        private readonly List<RibbonPanel> panels = new List<RibbonPanel>();

        public ControlledApplication ControlledApplication { get; } = new ControlledApplication();

        // Stand-in only.
        public IList<RibbonPanel> Panels => panels.AsReadOnly();

        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string name) => Name = name;

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Data of any type other than PushButtonData throws InvalidCastException in this cast,
            // unlike Revit, which also accepts other kinds of ribbon item data.
            var d = (PushButtonData)itemData;
            var b = new PushButton(d.Name, d.AssemblyName, d.ClassName) { ItemText = d.Text };
            items.Add(b);
            return b;
        }

        public IList<RibbonItem> GetItems() => items.ToList();
    }

    public abstract class RibbonItemData
    {
        internal RibbonItemData(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; }
        public string Text { get; set; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public class RibbonItem
    {
        internal RibbonItem(string name) => Name = name;

        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(string name, string assemblyName, string className) : base(name)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public System.Drawing.Image LargeImage { get; set; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;

    public class Selection
    {
        private readonly UIDocument owner;

        internal Selection(UIDocument owner) => this.owner = owner;

        // A modal form asks for X and Y; Z is the active view's sketch plane height, or 0.
        public DB.XYZ PickPoint(string statusPrompt)
        {
            using (var form = new Form { Text = statusPrompt, ClientSize = new Size(260, 110), FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                form.MinimizeBox = form.MaximizeBox = false;
                var x = AddRow(form, "X", 10);
                var y = AddRow(form, "Y", 40);
                var ok = new Button { Name = "OK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(90, 75) };
                var cancel = new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(175, 75) };
                form.Controls.AddRange(new Control[] { ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                double px = 0, py = 0;
                form.FormClosing += (s, e) =>
                    e.Cancel = form.DialogResult == DialogResult.OK && !(Parse(x, out px) & Parse(y, out py));
                if (form.ShowDialog() != DialogResult.OK)
                {
                    throw new Exceptions.OperationCanceledException("Picking a point was cancelled.");
                }
                return new DB.XYZ(px, py, owner.Document.ActiveView?.SketchPlane?.GetPlane().Origin.Z ?? 0);
            }
        }

        private static TextBox AddRow(Form form, string label, int top)
        {
            form.Controls.Add(new Label { Text = label, Location = new Point(10, top + 3), AutoSize = true });
            var box = new TextBox { Name = label, Location = new Point(40, top), Width = 210 };
            form.Controls.Add(box);
            return box;
        }

        private static bool Parse(TextBox box, out double v) => double.TryParse(box.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
    }
}
