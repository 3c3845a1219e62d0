/*
 * Exercises the command that adds 3D views, on a document built in the constructor with one level
 * at elevation 2, three rooms, a plan and a 3D view already named Bath. Each test passes run the
 * scripted actions for the forms the command opens, then inspects the 3D views and marker
 * instances left in the document. Room mode is checked for names and eye positions, numbered-scene
 * mode for unique names, and click mode for one view and one plan-owned marker per picked point
 * until the pick form is cancelled.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using com.zenterio;
using com.zenterio.datamodel;
using Xunit;
using Assert = Xunit.Assert;

namespace AddInTests
{
    public class Add3dViewsTests : HostTest
    {
        private readonly Document document = new Document("/models/rooms.rvt");
        private readonly ViewPlan plan;

        // Three rooms on a level at elevation 2; a 3D view already has the name of the room "Bath".
        public Add3dViewsTests()
        {
            var level = document.AddLevel("Level 1", 2);
            plan = document.AddViewPlan("Level 1", level, 0, 0, 40, 20);
            document.ActiveView = plan;
            document.AddRoom("Kitchen", level, new XYZ(0, 0, 2), new XYZ(20, 20, 12));
            document.AddRoom("Hall", level, new XYZ(20, 0, 2), new XYZ(40, 10, 12));
            document.AddRoom("Bath", level, new XYZ(20, 10, 3), new XYZ(30, 20, 12));
            // Because this view exists, the count of 3 in the first test shows the room Bath gets
            // no second view; with numbered scenes this view does not match the scene pattern and
            // is not counted.
            document.AddView3D("Bath", new XYZ(0, 0, 0));
            useDocument(document);
        }

        /// <summary>
        /// Single throws when no view or more than one view has the name, so each lookup also
        /// checks that the name is unique.
        /// </summary>
        private View3D view(string name) => all<View3D>(document).Single(v => v.Name == name);

        private static Action<Form> setHeight(string text)
        {
            // Writes into the first RichTextBox of the form, the field these tests use for the
            // height of new views.
            return form => UiScript.controls(form).OfType<RichTextBox>().First().Text = text;
        }

        [Fact]
        public void YesPlacesAViewNamedAfterEachRoomAtItsCentre()
        {
            var result = run<CmdAdd3dViews>(form =>
            {
                setHeight("six")(form);
                // Text that does not parse leaves the setting at 5.5.
                Assert.Equal(5.5, settingsOfAddIn.heightOfNew3dViewsInFeet);
                setHeight("6")(form);
                UiScript.click(form, "Add a view in every room");
            });

            Assert.Equal(Result.Succeeded, result);
            // Kitchen's centre is ((0+20)/2, (0+20)/2) = (10, 10), and z 8 is its floor at 2 plus
            // the typed height 6; the Hall gives (30, 5, 8) the same way.
            Assert.Equal(new XYZ(10, 10, 8).ToString(), view("Kitchen").GetOrientation().EyePosition.ToString());
            Assert.Equal(new XYZ(30, 5, 8).ToString(), view("Hall").GetOrientation().EyePosition.ToString());
            Assert.True(view("Kitchen").IsPerspective);
            Assert.True(view("Kitchen").GetViewDisplayModel().SmoothEdges);
            Assert.Equal(3, all<View3D>(document).Count);
        }

        [Fact]
        public void WithoutRoomNamesViewsAreNumberedScenes()
        {
            settingsOfAddIn.useRoomNamesByDefault = false;
            run<CmdAdd3dViews>(UiScript.clicks("Add a view in every room"));

            // The existing Bath view does not match the pattern, so three distinct scene names
            // must come from the three rooms.
            var scenes = all<View3D>(document).Where(v => Regex.IsMatch(v.Name, "^HB-Scene \\d+$"));
            Assert.Equal(3, scenes.Select(v => v.Name).Distinct().Count());
        }

        /// <summary>
        /// Fills the X and Y boxes of the point-picking form and confirms with OK, so that pick
        /// returns the typed point.
        /// </summary>
        private static Action<Form> pick(string x, string y)
        {
            return form =>
            {
                UiScript.controls(form).Single(c => c.Name == "X").Text = x;
                UiScript.controls(form).Single(c => c.Name == "Y").Text = y;
                UiScript.click(form, "OK");
            };
        }

        [Fact]
        public void ClickingPlacesAViewAndAMarkerPerPointUntilCancel()
        {
            // An import earlier in the session left its alignment behind; clicking still only places markers.
            HbRevitAppManager.instance().getPluginWebserver().alignmentMessage =
                new AlignmentResponseMessage { floorplanSlide = Slide.newFloorplanSlide("Level 1", "plan.png", 2048, 2048) };
            // The plan's view range has an unlimited top: no level.
            var range = plan.GetViewRange();
            range.SetLevelId(PlanViewPlane.TopClipPlane, ElementId.InvalidElementId);
            plan.SetViewRange(range);
            // The third pick form is cancelled, which makes PickPoint throw
            // OperationCanceledException; the Succeeded result shows the command ends picking
            // there rather than failing.
            var result = run<CmdAdd3dViews>(UiScript.clicks("Place views by clicking"), pick("10", "5"), pick("30", "15"),
                UiScript.clicks("Cancel"));

            Assert.Equal(Result.Succeeded, result);
            // Both eyes have z 7.5, the level's elevation 2 plus 5.5, the height the first test
            // finds set before typing; the level name loses its space in the view name.
            Assert.Equal(new XYZ(10, 5, 7.5).ToString(), view("(Level1) HB-Scene 1").GetOrientation().EyePosition.ToString());
            Assert.Equal(new XYZ(30, 15, 7.5).ToString(), view("(Level1) HB-Scene 2").GetOrientation().EyePosition.ToString());
            var markers = all<FamilyInstance>(document);
            Assert.Equal(new[] { new XYZ(10, 5, 7.5).ToString(), new XYZ(30, 15, 7.5).ToString() },
                markers.Select(m => ((LocationPoint)m.Location).Point.ToString()));
            // Each marker is owned by the plan, the document's active view.
            Assert.All(markers, m => Assert.Equal(plan.Id, m.OwnerViewId));
        }
    }
}
