/*
 * Explains the hotspot import before it runs. Its checkbox is stored inverted in
 * showInfoBoxAlignment, and the settings are saved to file whenever the form closes.
 */
using System;
using System.Windows.Forms;

namespace com.zenterio.ui
{
    /// <summary>
    /// Tells what the hotspot import does; "Continue" ends ShowDialog with OK.
    /// </summary>
    public class InfoScreenAlignment : Form
    {
        public InfoScreenAlignment(HbExporterSettings s)
        {
            Text = "ZenteRio Add-In";
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var panel = this.addVerticalPanel(4, 4);
            panel.addLabel("Import Hotspots", 1.2f);
            panel.addLabel("Choose the sheet whose floorplan you aligned in the uploader. Its image is sent to the uploader,\n" +
                           "and each hotspot of the aligned floorplan gets a marker and a 3D view named after its slide.");
            // The box starts checked when showInfoBoxAlignment is false, and ticking it sets that
            // setting to false.
            panel.addCheckBox("Don't show this again", !s.showInfoBoxAlignment,
                delegate (CheckBox cb, bool newValue) { s.showInfoBoxAlignment = !newValue; });
            panel.addButton("Continue", delegate (Button a) { this.DialogResult = DialogResult.OK; });

            this.FormClosing += delegate (object o, FormClosingEventArgs args)
            {
                // The settings are saved even when the form closes without Continue, so the
                // checkbox choice sticks either way; a failed save is only logged.
                try { s.saveToFile(); } catch (Exception ex) { Log.printStacktrace(ex); }
            };
        }
    }
}
