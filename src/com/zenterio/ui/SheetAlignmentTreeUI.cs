/*
 * Builds a TreeView with one top node per kind of view and the view names beneath it, each leaf
 * holding its View in Tag. The buttons set the public fields that the caller reads after
 * ShowDialog.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using View = Autodesk.Revit.DB.View;

namespace com.zenterio.ui
{
    /// <summary>
    /// Picks the sheet to align from a tree of the candidate views grouped by kind; OK comes either with selectedView
    /// or with useCurrentView set.
    /// </summary>
    public class SheetAlignmentTreeUI : Form
    {
        public View selectedView;
        public bool useCurrentView;

        public SheetAlignmentTreeUI(List<View> sheets)
        {
            Text = "ZenteRio Add-In";
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var panel = this.addVerticalPanel(4, 4);
            panel.addLabel("Select the sheet that was aligned in the uploader", 1.2f);
            var tree = panel.AddChild(new TreeView { Width = 320, Height = 300 });
            // 3D views go under 3D Views and every other view under Floor Plans. Groups appear in
            // the order their first view occurs in the list.
            foreach (var kind in sheets.GroupBy(v => v is View3D ? "3D Views" : "Floor Plans"))
            {
                var kindNode = tree.Nodes.Add(kind.Key);
                foreach (var view in kind)
                    kindNode.Nodes.Add(new TreeNode(view.Name) { Tag = view });
            }
            tree.ExpandAll();

            var bottomPanel = panel.addHorizontalPanel(4, 4, false);
            bottomPanel.addButton("Use current view", delegate (Button a)
            {
                // selectedView stays null on this path, so the caller must check useCurrentView
                // first.
                useCurrentView = true;
                this.DialogResult = DialogResult.OK;
            });
            bottomPanel.addButton("OK", delegate (Button a)
            {
                // Group nodes have no Tag. Choosing one, or choosing nothing, leaves the dialog
                // open and selectedView null.
                selectedView = tree.SelectedNode?.Tag as View;
                if (selectedView != null)
                    this.DialogResult = DialogResult.OK;
            });
        }
    }
}
