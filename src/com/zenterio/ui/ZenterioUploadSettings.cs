/*
 * Shows a settings form whose checkboxes write two HbExporterSettings flags back into the settings
 * object as soon as they are toggled. The "Select Views to export" button sets
 * isHoloGenerationConfirmed and DialogResult.OK. Callers call show and then read that flag. Every
 * close saves the settings to file, whether or not the user confirmed.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace com.zenterio.ui
{
    public class ZenterioUploadSettings : Form
    {   
        /// <summary>
        /// Stays false unless the "Select Views to export" button closed the form (with DialogResult.OK);
        /// closing any other way leaves it false.
        /// </summary>
        internal bool isHoloGenerationConfirmed = false;
        
        public ZenterioUploadSettings(HbExporterSettings s)
        {
            Text = "ZenteRio Add-In";

            var leftPanel = this.addVerticalPanel(4, 4);

            leftPanel.addLabel("ZenteRio Upload Settings", 1.2f);
            // The settings object is changed at once, not when the form closes.
            leftPanel.addCheckBox(
                "Export only the current active plan view as a sheet (skips sheet selection)",
                s.useOnlyActiveViewAsSheet,
                delegate (CheckBox cb, bool newValue) { s.useOnlyActiveViewAsSheet = newValue; });

            leftPanel.addCheckBox(
                "Override visual style of all 3D views to 'Consistent Colors'",
                s.alwaysUseFlatColorsForView3Ds,
                delegate (CheckBox cb, bool newValue) { s.alwaysUseFlatColorsForView3Ds = newValue; });
            var bottomPanel = leftPanel.addHorizontalPanel(4, 4, centerInParent: false);
            bottomPanel.addButton("Help", delegate (Button a)
            {
                System.Diagnostics.Process.Start("https://help.example/revit-plugin");
            });
            bottomPanel.addButton("Select Views to export", delegate (Button a)
            {
                this.isHoloGenerationConfirmed = true;
                // In WinForms, setting DialogResult closes a form that is shown modally.
                this.DialogResult = DialogResult.OK;
            });

            // Saves on every close, including a cancel, so toggled options persist either way.
            // Errors are logged rather than rethrown, so a failed save does not stop the form from
            // closing.
            this.FormClosing += delegate (object o, FormClosingEventArgs args) {
                try
                {
                    s.saveToFile(); 
                }
                catch(Exception ex)
                {
                    Log.printStacktrace(ex);
                }
            };
        }

        internal void show()
        {
            this.showInNewWindow(true);
        }
    }
}
