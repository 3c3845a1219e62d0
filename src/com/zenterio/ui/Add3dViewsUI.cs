/*
 * Each control writes into the settings object it is given as soon as the user edits it, so
 * changes stay in that object even when the dialog is closed without a button. The form saves
 * those settings to file whenever it closes. The two buttons only set DialogResult, which closes a
 * modal form, and the caller reads that result to choose how views are added.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace com.zenterio.ui
{
    /// <summary>
    /// Modal dialog of the Add 3D Views command: edits its settings, then ends with DialogResult.Yes (a view in every
    /// room), No (place views by clicking) or Cancel (closed).
    /// </summary>
    public class Add3dViewsUI : Form
    {
        public Add3dViewsUI(HbExporterSettings s)
        {
            Text = "ZenteRio Add-In";
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var leftPanel = this.addVerticalPanel(4, 4);
            leftPanel.addLabel("Add 3D Views", 1.2f);
            // The number fields format and parse with the invariant culture, so 5.5 is shown and
            // read with a dot whatever the user's locale.
            addNumberInput(leftPanel, "Camera height of new views (feet):", s.heightOfNew3dViewsInFeet,
                newValue => s.heightOfNew3dViewsInFeet = newValue);
            leftPanel.addCheckBox("Name new views after their rooms", s.useRoomNamesByDefault,
                delegate (CheckBox cb, bool newValue) { s.useRoomNamesByDefault = newValue; });
            leftPanel.addCheckBox("Only add views for the rooms of the active plan view", s.generateRoomsFromActiveView,
                delegate (CheckBox cb, bool newValue) { s.generateRoomsFromActiveView = newValue; });
            leftPanel.addCheckBox("Switch the active plan view to hidden line rendering", s.switchActiveSheetToHiddenLineRendering,
                delegate (CheckBox cb, bool newValue) { s.switchActiveSheetToHiddenLineRendering = newValue; });
            // The checkbox and the offset below are stored separately, so the offset keeps its
            // value while the box is unchecked.
            leftPanel.addCheckBox("Set the far clip offset of new views", s.isFarClipOffsetValueCheckboxChecked,
                delegate (CheckBox cb, bool newValue) { s.isFarClipOffsetValueCheckboxChecked = newValue; });
            addNumberInput(leftPanel, "Far clip offset (feet):", s.farClipOffsetValue, newValue => s.farClipOffsetValue = newValue);

            var bottomPanel = leftPanel.addHorizontalPanel(4, 4, false);
            bottomPanel.addButton("Add a view in every room", delegate (Button a) { this.DialogResult = DialogResult.Yes; });
            bottomPanel.addButton("Place views by clicking", delegate (Button a) { this.DialogResult = DialogResult.No; });

            this.FormClosing += delegate (object o, FormClosingEventArgs args)
            {
                // Saving runs on every close, whichever button or the window's close box ended the
                // dialog. A failed save is only logged, so closing still goes ahead.
                try { s.saveToFile(); } catch (Exception ex) { Log.printStacktrace(ex); }
            };
        }

        // Text that is no number is refused, so the input keeps its last number.
        private static void addNumberInput(Control panel, string caption, double value, Action<double> onChange)
        {
            panel.addTextInput(caption, value.ToString(CultureInfo.InvariantCulture), delegate (string text)
            {
                double newValue;
                // NumberStyles.Float accepts a sign, a decimal point and an exponent but no
                // thousands separators, so 1e2 gives 100 and 1,000 is refused.
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out newValue))
                    return false;
                onChange(newValue);
                return true;
            });
        }
    }
}
