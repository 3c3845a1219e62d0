// Host example: a plain stand-in for Revit (host program, not to be had here) that loads an add-in from its manifest, opens a model and runs the add-in's buttons.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Form = System.Windows.Forms.Form;

namespace RevitHost
{
    public class Host
    {
        public UIApplication UIApplication { get; private set; }

        public UIControlledApplication ControlledApp { get; private set; }

        public IExternalApplication Application { get; private set; }

        public IList<PushButton> Buttons
        {
            get { return ControlledApp.Panels.SelectMany(p => p.GetItems().OfType<PushButton>()).ToList(); }
        }

        public static Host Start(string addinManifestPath, string modelJsonPath)
        {
            var manifest = Path.GetFullPath(addinManifestPath);
            // Only the first AddIn entry of Type "Application" is loaded. Revit loads every entry
            // of a manifest, Command entries included.
            var addIn = XDocument.Load(manifest).Root.Elements("AddIn").First(e => (string)e.Attribute("Type") == "Application");
            var assemblyPath = Path.Combine(Path.GetDirectoryName(manifest), addIn.Element("Assembly").Value.Trim());
            var className = addIn.Element("FullClassName").Value.Trim();
            var host = new Host();
            host.Application = Assembly.LoadFrom(assemblyPath).CreateInstance(className) as IExternalApplication;
            if (host.Application == null)
            {
                throw new InvalidOperationException(className + " in " + assemblyPath + " is no IExternalApplication");
            }
            host.ControlledApp = new UIControlledApplication();
            var result = host.Application.OnStartup(host.ControlledApp);
            if (result != Result.Succeeded)
            {
                Console.Error.WriteLine(className + ".OnStartup returned " + result);
            }
            host.UIApplication = new UIApplication();
            host.UIApplication.LoadedApplications.Append(host.Application);
            host.UIApplication.ActiveUIDocument = new UIDocument(Document.Open(modelJsonPath));
            return host;
        }

        public Result Run(PushButton button)
        {
            var command = Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName) as IExternalCommand;
            if (command == null)
            {
                throw new InvalidOperationException(button.ClassName + " in " + button.AssemblyName + " is no IExternalCommand");
            }
            var message = "";
            var result = command.Execute(new ExternalCommandData { Application = UIApplication }, ref message, new ElementSet());
            if (result == Result.Failed && !string.IsNullOrEmpty(message))
            {
                MessageBox.Show(message, button.ItemText);
            }
            return result;
        }

        public Form CreateWindow()
        {
            var form = new Form
            {
                Text = Path.GetFileName(UIApplication.ActiveUIDocument.Document.PathName) + " - Revit host example",
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(360, 0),
                StartPosition = FormStartPosition.CenterScreen,
            };
            var panel = new FlowLayoutPanel { AutoSize = true, Padding = new Padding(8) };
            var tips = new ToolTip();
            foreach (var pushButton in Buttons)
            {
                var button = new Button
                {
                    Text = pushButton.ItemText,
                    Image = pushButton.LargeImage,
                    TextImageRelation = TextImageRelation.ImageAboveText,
                    Size = new Size(120, 90),
                };
                tips.SetToolTip(button, pushButton.ToolTip);
                button.Click += (s, e) => Guard(pushButton.ItemText, () => Run(pushButton));
                panel.Controls.Add(button);
            }
            form.Controls.Add(panel);
            // Raised external events run here, on the UI thread, as in Revit; the timer pauses while they run.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Guard("External event", () => ExternalEvent.ExecutePending(UIApplication));
                timer.Start();
            };
            form.Load += (s, e) => timer.Start();
            form.FormClosed += (s, e) => timer.Dispose();
            return form;
        }

        static void Guard(string caption, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), caption);
            }
        }

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: RevitHost.exe <manifest.addin> <model.json>");
                return 1;
            }
            System.Windows.Forms.Application.EnableVisualStyles();
            var host = Start(args[0], args[1]);
            System.Windows.Forms.Application.Run(host.CreateWindow());
            host.Application.OnShutdown(host.ControlledApp);
            return 0;
        }
    }
}
