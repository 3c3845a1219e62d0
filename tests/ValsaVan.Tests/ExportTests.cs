/*
 * Exercises the export command and the hotspot generator on a 40 x 20 foot plan and four 3D views,
 * reading the result back from project.json in a temp folder named after the project. The first
 * test selects the plan and views A and B through scripted forms, then checks the floorplan image
 * width, the 360 slides and their image files, and hotspot positions as fractions of the plan. The
 * others check that closing the sheet form cancels without writing a folder, and that only views
 * inside the plan and on its level become hotspots, with a mapped view keeping its slide id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using com.zenterio;
using com.zenterio.datamodel;
using Xunit;
using Assert = Xunit.Assert;

namespace AddInTests
{
    public class ExportTests : HostTest
    {
        /// <summary>
        /// A new name per test instance keeps the export folders of different tests and runs apart.
        /// </summary>
        private readonly string projectName = "export-" + Guid.NewGuid().ToString("N");
        private readonly ViewPlan plan;
        private readonly View3D a, b;

        // A plan of 40 x 20 feet on Level 1 with views A and B over it, C beside it and D on Level 2.
        public ExportTests()
        {
            // The document file carries the same project name that the export folder uses.
            var document = useDocument(new Document("/models/" + projectName + ".rvt"));
            var level1 = document.AddLevel("Level 1", 0);
            document.AddLevel("Level 2", 12);
            plan = document.AddViewPlan("Ground", level1, 0, 0, 40, 20);
            document.ActiveView = plan;
            // A and B sit 5.5 above Level 1 inside the plan; C at x 50 lies outside its 0 to 40
            // span, and D at 17.5 is 5.5 above Level 2 at 12.
            a = document.AddView3D("A", new XYZ(10, 5, 5.5));
            b = document.AddView3D("B", new XYZ(30, 15, 5.5));
            document.AddView3D("C", new XYZ(50, 5, 5.5));
            document.AddView3D("D", new XYZ(10, 5, 17.5));
        }

        private DirectoryInfo exportFolder => new DirectoryInfo(Path.Combine(Path.GetTempPath(), "ValsaVan", projectName));

        /// <summary>
        /// Loaded anew from disk on each access.
        /// </summary>
        private List<Slide> project => IO.loadJson<List<Slide>>(new FileInfo(Path.Combine(exportFolder.FullName, "project.json")));

        [Fact]
        public void ExportWritesImagesAndAProjectWithHotspotsAtTheViews()
        {
            var result = run<CmdGenerateHoloV2>(UiScript.clicks("Select Views to export"), UiScript.clicks("Ground", "Next"),
                form =>
                {
                    // A search that hides the ticked view A keeps it selected.
                    UiScript.clicks("A", "B")(form);
                    UiScript.controls(form).OfType<System.Windows.Forms.RichTextBox>().First().Text = "B";
                    UiScript.click(form, "Next");
                });

            Assert.Equal(Result.Succeeded, result);
            var floorplan = project.Single(s => s.slideType == Slide.TYPE_FLOORPLAN);
            using (var image = Image.FromFile(floorplan.floorplanDetails.image))
                Assert.Equal(4096, image.Width);
            Assert.Equal(new[] { "A", "B" }, floorplan.linkedSlides.Select(s => s.slideName));
            foreach (var slide in floorplan.linkedSlides)
            {
                Assert.Equal(Slide.TYPE_360, slide.slideType);
                Assert.Equal(6, slide.images.Count(File.Exists));
                // Each 360 slide lists 6 existing images, while its folder, named by its slide id,
                // holds 12 PNG files.
                Assert.Equal(12, Directory.GetFiles(Path.Combine(exportFolder.FullName, slide.sId.ToString()), "*.png").Length);
            }
            var hotspots = floorplan.floorplanDetails.hotspotsV2;
            // A at (10, 5) gives 10/40 = 0.25 and 5/20 = 0.25, and B at (30, 15) gives 0.75 and
            // 0.75, so y is not flipped.
            Assert.Equal(new[] { 0.25, 0.75 }, hotspots.Select(h => Math.Round(h.x, 3)));
            Assert.Equal(new[] { 0.25, 0.75 }, hotspots.Select(h => Math.Round(h.y, 3)));
            Assert.Equal(floorplan.linkedSlides.Select(s => s.sId), hotspots.Select(h => h.sId));
        }

        [Fact]
        public void ClosingTheSheetSelectionCancelsTheExport()
        {
            // Closes the sheet selection form instead of choosing a sheet.
            var result = run<CmdGenerateHoloV2>(UiScript.clicks("Select Views to export"), form => form.Close());

            Assert.Equal(Result.Cancelled, result);
            // Nothing is written when the export is cancelled at that step.
            Assert.False(exportFolder.Exists);
        }

        [Fact]
        public void OnlyViewsOnTheSheetAndItsLevelAreHotspotsAndMappedViewsKeepTheirSlideId()
        {
            var generator = new HoloGenerator(projectName, settingsOfAddIn);
            // C lies outside the plan and D is on Level 2, so only A and B are taken.
            Assert.Equal(new[] { "A", "B" }, generator.getViewsFromSheets(new View[] { plan }, host.UIApplication.ActiveUIDocument).Select(v => v.Name));

            // Gives view A the existing slide id 4242, which the export must reuse.
            HbRevitAppManager.instance().AddElementToViewToSlideIdMappingDictionary(a, 4242);
            // With all 360 views exported, only the sheet steps are scripted below.
            settingsOfAddIn.exportAll360ViewsCheckbox = true;
            settingsOfAddIn.exportLocationMarkerOnly = true;
            var result = run<CmdGenerateHoloV2>(UiScript.clicks("Select Views to export"), UiScript.clicks("Ground", "Next"));

            Assert.Equal(Result.Succeeded, result);
            var floorplan = project.Single(s => s.slideType == Slide.TYPE_FLOORPLAN);
            Assert.Equal(new[] { Slide.TYPE_LOCATION_MARKER }, floorplan.linkedSlides.Select(s => s.slideType).Distinct());
            Assert.Equal(4242, floorplan.linkedSlides.Single(s => s.slideName == "A").sId);
            Assert.Equal(2, floorplan.floorplanDetails.hotspotsV2.Count);
            // The marker-only export writes no slide besides the floorplan.
            Assert.Single(project);
        }
    }
}
