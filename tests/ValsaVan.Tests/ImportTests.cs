/*
 * Tests importing hotspots back from the uploader. FakeUploader listens on a local port, records
 * every message the plug-in posts and, for an alignment request, posts a prepared floorplan slide
 * to the plug-in's webserver. That reply arrives on the uploader's thread, so after the import
 * command runs with its forms scripted, the tests poll the ExternalEvent queue until the raised
 * handler has run on the test thread. They then check one view and one marker per hotspot at
 * positions scaled from the plan's crop box, the view-to-slide mapping, that a repeat import adds
 * no views, how duplicate slide names are named, and that a message without a floorplan is
 * refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using com.zenterio;
using com.zenterio.datamodel;
using Xunit;
using Assert = Xunit.Assert;

namespace AddInTests
{
    /// <summary>
    /// Plays the uploader on localhost: answers an alignment request by posting the given floorplan slide to the
    /// plug-in's webserver.
    /// </summary>
    public sealed class FakeUploader : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Filled on the listener thread under a lock on the list itself.
        /// </summary>
        public readonly List<PluginServerResponse> received = new List<PluginServerResponse>();

        public FakeUploader(Slide floorplanSlide)
        {
            // The plug-in posts to this static port, so it must match the prefix below.
            PluginWebserver.uploaderPort = 47021;
            listener.Prefixes.Add("http://localhost:47021/");
            listener.Start();
            // Serves requests one at a time on a background thread, which does not keep the test
            // process alive.
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose closes the listener, which ends the loop and
                    // the thread.
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    var message = IO.newDefaultJsonReader().Read<PluginServerResponse>(new StreamReader(context.Request.InputStream).ReadToEnd());
                    lock (received)
                        received.Add(message);
                    // The plug-in's request is answered before the alignment is posted back.
                    context.Response.Close();
                    // Only mode 1 messages get an answer; any others are just recorded.
                    if (message.mode == 1)
                        new Uri("http://localhost:" + PluginWebserver.pluginPort + "/").POST<AlignmentResponseMessage, string>(
                            new AlignmentResponseMessage { floorplanSlide = floorplanSlide });
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    public class ImportTests : HostTest
    {
        /// <summary>
        /// Hotspots at x 0.25 and 0.75, both at y 0.5, point to the linked slides 901 and 902.
        /// </summary>
        private static Slide floorplan(string name1, string name2)
        {
            var slide = Slide.newFloorplanSlide("Level 1", "plan.png", 2048, 2048);
            slide.sId = 900;
            slide.linkedSlides.Add(new Slide(name1) { sId = 901 });
            slide.linkedSlides.Add(new Slide(name2) { sId = 902 });
            slide.floorplanDetails.hotspotsV2.Add(new FloorplanItem { x = 0.25, y = 0.5, sId = 901 });
            slide.floorplanDetails.hotspotsV2.Add(new FloorplanItem { x = 0.75, y = 0.5, sId = 902 });
            return slide;
        }

        private static readonly Action<Form> choosePlan = form =>
        {
            var tree = UiScript.controls(form).OfType<TreeView>().Single();
            // Picks the Level 1 node among the children of the tree's top-level nodes; Single
            // fails unless exactly one matches.
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Single(n => n.Text == "Level 1");
            UiScript.click(form, "OK");
        };

        /// <summary>
        /// Runs the import, then calls ExecutePending every 50 ms until it has run at least one
        /// handler, failing after 15 seconds.
        /// </summary>
        private void importAndRunRaisedEvent()
        {
            Assert.Equal(Result.Succeeded, run<CmdImportHBHotspots>(UiScript.clicks("Continue"), choosePlan));
            var deadline = DateTime.Now.AddSeconds(15);
            while (ExternalEvent.ExecutePending(host.UIApplication) == 0)
            {
                Assert.True(DateTime.Now < deadline, "the uploader's answer never raised the event");
                Thread.Sleep(50);
            }
        }

        private List<View3D> views3d => all<View3D>(doc);

        private string eyeOf(string name) => views3d.Single(v => v.Name == name).GetOrientation().EyePosition.ToString();

        [Fact]
        public void ImportPlacesAMarkerAndANamedViewPerHotspot()
        {
            using (var uploader = new FakeUploader(floorplan("Lobby", "Terrace")))
            {
                importAndRunRaisedEvent();

                var sheetImage = HbRevitAppManager.instance().alignmentSheetPath;
                Assert.True(File.Exists(sheetImage));
                Assert.Equal(1, uploader.received.Single().mode);
                // The single message is the alignment request, and it carries the path of the
                // sheet image.
                Assert.Equal(sheetImage, uploader.received.Single().pluginJsonPath);
                // The plan's crop box is 60 x 40 feet from the origin, its level at elevation 0.
                Assert.Equal(new XYZ(15, 20, 5.5).ToString(), eyeOf("Lobby"));
                // x is 0.25 × 60 = 15 and 0.75 × 60 = 45, y is 0.5 × 40 = 20, and z is 5.5 above
                // the elevation 0.
                Assert.Equal(new XYZ(45, 20, 5.5).ToString(), eyeOf("Terrace"));
                Assert.Equal(new[] { new XYZ(15, 20, 5.5).ToString(), new XYZ(45, 20, 5.5).ToString() },
                    all<FamilyInstance>(doc).Select(m => ((LocationPoint)m.Location).Point.ToString()));
                var mapping = HbRevitAppManager.instance().GetViewToSlideIdMappingDictionary();
                // Sorted, so the test does not depend on the dictionary's order.
                Assert.Equal(new[] { "Lobby:901", "Terrace:902" }, mapping.Select(kvp => kvp.Key.Name + ":" + kvp.Value).OrderBy(s => s));

                var viewCount = views3d.Count;
                // A second import of the same slides leaves the number of 3D views unchanged.
                importAndRunRaisedEvent();
                Assert.Equal(viewCount, views3d.Count);
            }
        }

        [Fact]
        public void WebserverRefusesAMessageWithoutFloorplan()
        {
            var webserver = HbRevitAppManager.instance().getPluginWebserver();
            var actionRan = false;
            webserver.setOnAlignmentAction(() => actionRan = true);
            using (var client = new System.Net.Http.HttpClient())
            {
                // Mode 1 with no floorplanSlide, posted straight to the plug-in's webserver.
                var response = client.PostAsync("http://localhost:" + PluginWebserver.pluginPort + "/", new System.Net.Http.StringContent("{\"mode\": 1}")).Result;
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            }
            Assert.False(actionRan);
            // The refused message is not kept as the alignment.
            Assert.Null(webserver.alignmentMessage);
        }

        [Fact]
        public void SlidesWithOneNameGetTwoViews()
        {
            using (new FakeUploader(floorplan("Lobby", "Lobby")))
            {
                importAndRunRaisedEvent();

                Assert.Equal(new XYZ(15, 20, 5.5).ToString(), eyeOf("Lobby"));
                // The second view named Lobby gets its slide id 902 appended in parentheses.
                Assert.Equal(new XYZ(45, 20, 5.5).ToString(), eyeOf("Lobby (902)"));
            }
        }
    }
}
