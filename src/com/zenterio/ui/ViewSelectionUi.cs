/*
 * Builds a window listing the given Revit views as checkboxes and returns the views the user
 * ticks. A search box narrows which checkboxes are shown. Each view keeps its tick state in a
 * ViewSelection object, so a view ticked earlier is still ticked when a later search rebuilds the
 * list. The two fields hold the checkbox panel and its checkboxes, and addCheckboxForEachView
 * rebuilds them whenever the search text changes. If the window closes without the Next button,
 * showUi throws OperationCanceledException instead of returning.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace com.zenterio.ui
{
    [Obsolete("Use ViewSelectionUiV2 instead")]
    public class ViewSelectionUi
    {
        /// <summary>
        /// Pairs a view with its tick state; the checkbox callbacks write into these objects, and
        /// showUi reads the same objects from allViews at the end.
        /// </summary>
        private class ViewSelection<T> 
        {
            public T view;
            public bool selectedInUi;
            public ViewSelection(T e, bool v)
            {
                this.view = e;
                this.selectedInUi = v;
            }
        }


        // We could also be using HashMap or HashSet, but I trust the order of insertion more.
        private class FilterWrapperForList<T>
        {
            /// <summary>
            /// Always the complete list of views; the filter only narrows what getList returns.
            /// </summary>
            private List<ViewSelection<T>> myList;
            public Func<ViewSelection<T>, Boolean> filter;

            public FilterWrapperForList(List<ViewSelection<T>> l)
            {
                this.myList = l;
            }
           
            /// <summary>
            /// With no filter this returns the backing list itself rather than a copy.
            /// </summary>
            public List<ViewSelection<T>> getList()
            {
                if(filter != null)
                {
                    return myList.Filter(filter).ToList();
                }
                else
                {
                    return myList;
                }
            }
        }


        /// <summary>
        /// Set up by showUi and then rebuilt by addCheckboxForEachView, so that method can only run
        /// after showUi has created both fields.
        /// </summary>
        List<CheckBox> allCheckboxes;
        FlowLayoutPanel vertPanelForAllCheckBoxes;

        public IEnumerable<T> showUi<T>(string uiCaption, string taskDescription, IEnumerable<T> listOfPossibleViews, HbExporterSettings userSettings, bool showCheckboxExportAllSphere = false) where T : Autodesk.Revit.DB.View
        {
            // Every view starts unticked; ticks from earlier calls are not carried over.
            List<ViewSelection<T>> allViews = new List<ViewSelection<T>>();
            foreach (var view in listOfPossibleViews)
            {
                allViews.Add(new ViewSelection<T>(view, false));
            }

            FilterWrapperForList<T> filterWrapper = new FilterWrapperForList<T>(allViews);

            var screen = new System.Windows.Forms.Form();
            screen.Text = uiCaption;
            var leftPanel = screen.addVerticalPanel(4, 4);
            var taskInstruction = leftPanel.addHorizontalPanel(4, 4, true);

            taskInstruction.addLabel(taskDescription, 1.5f);

            leftPanel.addTextInput("Search By Name:", "", delegate (String searchTerm)
            {
                if(searchTerm.isNullOrEmpty())
                {
                    filterWrapper.filter = null;
                }
                else
                {
                    // Case-insensitive substring match: the term "lev" matches both "Level 1" and
                    // "Elevation".
                    filterWrapper.filter = delegate (ViewSelection<T> vs){ return vs.view.Name.ToLower().Contains(searchTerm.ToLower()); };
                }

                addCheckboxForEachView<T>(filterWrapper);

                return true;
            });


            // Must exist before the first addCheckboxForEachView call below, which clears and
            // refills it.
            allCheckboxes = new List<CheckBox>();

            var selectAll = leftPanel.addHorizontalPanel(4, 4, false);
            selectAll.addCheckBox("(Select all)", false, delegate (CheckBox x, bool newValue)
            {
                foreach (CheckBox checkbox in allCheckboxes)
                {
                    checkbox.Checked = newValue;
                }

                // Only views matching the current search change state; views the search hides keep
                // their tick.
                foreach (ViewSelection<T> viewSelection in filterWrapper.getList())
                {
                    viewSelection.selectedInUi = newValue;
                }
            });


            var rightPanel = leftPanel.addHorizontalPanel(4, 4, false);
            vertPanelForAllCheckBoxes = rightPanel.addVerticalPanel(4, 4);
            addCheckboxForEachView<T>(filterWrapper);

            // To set the size of the rightPanel, in case searching makes it small!
            vertPanelForAllCheckBoxes.MinimumSize = vertPanelForAllCheckBoxes.Size;

            // This option writes straight into userSettings when it is toggled, so the change
            // stays even if the user later cancels.
            if (showCheckboxExportAllSphere)
            {
                var optionsPanel = leftPanel.addVerticalPanel(4, 4);
                optionsPanel.addCheckBox("Export all 360 views of the selected sheets (skips 360 views selection)", userSettings.exportAll360ViewsCheckbox, delegate (CheckBox x, bool newValue)
                {
                    userSettings.exportAll360ViewsCheckbox = newValue;
                });
            }

            var bottom = leftPanel.addVerticalPanel(4, 4);

            // Starts as true, so closing the window any way other than Next counts as a cancel.
            bool userCanceledHoloGeneration = true;
            bottom.addButton("Next", delegate (Button x) { userCanceledHoloGeneration = false; screen.Close(); });
            screen.showInNewWindow(true);

            if(userCanceledHoloGeneration)
            {
                throw new OperationCanceledException();
            }
            
            // Every ticked view is returned, also those the current search term hides.
            return allViews.Filter(x => x.selectedInUi).Map(x => x.view);
        }

        private void addCheckboxForEachView<T>(FilterWrapperForList<T> viewsToShow) where T : Autodesk.Revit.DB.View
        {
            // Rebuilds from nothing each time; checkboxes start ticked according to selectedInUi,
            // which keeps ticks across searches.
            allCheckboxes.Clear();
            vertPanelForAllCheckBoxes.Controls.Clear();
            foreach (ViewSelection<T> uiItem in viewsToShow.getList())
            {
                allCheckboxes.Add(vertPanelForAllCheckBoxes.addCheckBox(uiItem.view.Name, uiItem.selectedInUi, delegate (CheckBox box, bool newValue)
                {
                    // The callback keeps a reference to uiItem, so toggling a box updates that
                    // view's entry in allViews.
                    uiItem.selectedInUi = newValue;
                }));
            }
        }
    }
}
