using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using com.zenterio;
using RevitHost;
using Xunit;
using Assert = Xunit.Assert;
using AddIn = com.zenterio.ValsaVan;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AddInTests
{
    /// <summary>
    /// Answers the windows that open while a command runs, in order: each step gets the next window that comes on
    /// top. Message boxes, and windows no step is left for, are closed.
    /// </summary>
    public sealed class UiScript : IDisposable
    {
        private readonly Queue<Action<System.Windows.Forms.Form>> steps;
        private readonly Timer timer = new Timer { Interval = 50 };
        private System.Windows.Forms.Form current;
        private DateTime currentSince;
        private bool answered;

        public UiScript(params Action<System.Windows.Forms.Form>[] steps)
        {
            this.steps = new Queue<Action<System.Windows.Forms.Form>>(steps);
            timer.Tick += delegate { tick(); };
            timer.Start();
        }

        private void tick()
        {
            var top = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().LastOrDefault(f => f.Visible);
            if (top == null)
                return;
            if (top != current)
            {
                current = top;
                currentSince = DateTime.Now;
                answered = false;
                return;
            }
            // A window is answered once it has stood on top for a tick, so that it is fully shown.
            if (!answered)
            {
                answered = true;
                if (steps.Count > 0 && !top.GetType().Name.Contains("MessageBox"))
                    steps.Dequeue()(top);
                else
                    top.Close();
            }
            // A window that no step closes would hang the test.
            else if (DateTime.Now - currentSince > TimeSpan.FromSeconds(20))
                top.Close();
        }

        public void Dispose()
        {
            timer.Dispose();
        }

        public static IEnumerable<Control> controls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var child in controls(c))
                    yield return child;
            }
        }

        /// <summary>
        /// Clicks the button or checkbox with that text, as a user would.
        /// </summary>
        public static void click(Control parent, string text)
        {
            var control = controls(parent).First(c => (c is ButtonBase) && c.Text == text);
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        public static Action<System.Windows.Forms.Form> clicks(params string[] texts)
        {
            return form => { foreach (var text in texts) click(form, text); };
        }
    }

    /// <summary>
    /// Starts the add-in in the host example through its manifest, on the sample model, with default settings and no
    /// state left from an earlier test.
    /// </summary>
    public abstract class HostTest
    {
        public static readonly string binFolder = Path.GetDirectoryName(typeof(HostTest).Assembly.Location);
        protected readonly Host host = Host.Start(Path.Combine(binFolder, "ValsaVan.addin"), Path.Combine(binFolder, "sample-model.json"));

        protected HostTest()
        {
            var manager = HbRevitAppManager.instance();
            manager.alignmentSheetView = null;
            manager.ResetGetViewToSlideIdMappingDictionary();
            var webserver = manager.getPluginWebserver(false);
            if (webserver != null)
                webserver.alignmentMessage = null;
            var settings = settingsOfAddIn;
            foreach (var field in typeof(HbExporterSettings).GetFields())
                field.SetValue(settings, field.GetValue(new HbExporterSettings()));
        }

        protected HbExporterSettings settingsOfAddIn => AddIn.getHbApp(host.UIApplication).GetUserSettings();

        protected Document doc => host.UIApplication.ActiveUIDocument.Document;

        protected Document useDocument(Document document)
        {
            host.UIApplication.ActiveUIDocument = new UIDocument(document);
            return document;
        }

        protected Result run<T>(params Action<System.Windows.Forms.Form>[] answers)
        {
            using (new UiScript(answers))
                return host.Run(host.Buttons.First(b => b.ClassName == typeof(T).FullName));
        }

        protected List<T> all<T>(Document document) where T : Element
        {
            return new FilteredElementCollector(document).OfClass(typeof(T)).Cast<T>().ToList();
        }
    }
}
