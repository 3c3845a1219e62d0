/*
 * An auto-sized About window. It shows the add-in's name, the version of the assembly holding this
 * code and a one-line description, plus an OK button that closes it.
 */
using System.IO;
using System.Windows.Forms;

namespace com.zenterio.ui
{
    public class AboutBox : Form
    {
        public AboutBox()
        {
            Text = "About ZenteRio Add-In";
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var panel = this.addVerticalPanel(8, 4);
            panel.addLabel("ValsaVan", 1.5f);
            panel.addLabel("Version " + IO.getDllVersion());
            panel.addLabel("Turns the building model into 360° slides for the uploader and brings its hotspots back.");
            panel.addButton("OK", delegate (Button a) { this.Close(); });
        }
    }
}
