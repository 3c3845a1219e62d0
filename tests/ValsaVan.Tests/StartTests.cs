/*
 * Exercises the add-in started through HostTest. It checks that the manifest yields one button
 * with an image per command, that the About and REST test commands succeed while UiScript answers
 * their windows, and that the self-test runner reports a failing method. It also checks that the
 * REST helpers read JSON replies and send refusals to onError. A local HttpListener on port 47019
 * plays the server, and it is closed before the last check so the same URL can no longer be
 * reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using com.zenterio;
using com.zenterio.ui;
using Xunit;
using Assert = Xunit.Assert;
using AddIn = com.zenterio.ValsaVan;

namespace AddInTests
{
    public class StartTests : HostTest
    {
        [Fact]
        public void StartThroughTheManifestAddsAButtonPerCommand()
        {
            // Assert.Equal compares the sequences element by element, so the buttons must appear
            // in exactly this command order.
            Assert.Equal(new[] { typeof(CmdGenerateHoloV2), typeof(CmdAdd3dViews), typeof(CmdImportHBHotspots), typeof(CmdAboutPlugin), typeof(CmdRunRestTests) }
                .Select(t => t.FullName), host.Buttons.Select(b => b.ClassName));
            Assert.All(host.Buttons, b => Assert.NotNull(b.LargeImage));
            // getHbApp must hand back the very application object the host started, not another
            // one.
            Assert.Same(host.Application, AddIn.getHbApp(host.UIApplication));
            Assert.NotNull(settingsOfAddIn);
        }

        [Fact]
        public void AboutRunsItsSelfTestsThenShowsTheVersion()
        {
            // No answers are passed, so UiScript closes any window that comes on top during the
            // run. The about box is looked up after run returns, and Single needs exactly one of
            // them open.
            Assert.Equal(Result.Succeeded, run<CmdAboutPlugin>());
            var about = Application.OpenForms.OfType<AboutBox>().Single();
            Assert.Contains(UiScript.controls(about), c => c.Text == "Version " + typeof(AboutBox).Assembly.GetName().Version);
            about.Close();
        }

        [Fact]
        public void RestTestsButtonsReportAndRequestWithoutFailing()
        {
            // The single answer goes to the first window that comes on top. It clicks each button
            // and then closes the form, and the command must still report Succeeded.
            Assert.Equal(Result.Succeeded, run<CmdRunRestTests>(form =>
            {
                UiScript.click(form, "Test Rollbar");
                UiScript.click(form, "Test GET request");
                UiScript.click(form, "Test POST request");
                form.Close();
            }));
        }

        /// <summary>
        /// One passing and one failing method, so the runner's overall result must show the
        /// failure.
        /// </summary>
        private class SelfTests
        {
            public void testPasses() { }
            public void testFails() { System.Diagnostics.Assert.IsTrue(false, "broken"); }
        }

        private class PassingSelfTests
        {
            public void testPasses() { }
        }

        [Fact]
        public void UnitTestRunFailsWhenATestMethodFails()
        {
            ISet<System.Diagnostics.UnitTest> results = null;
            // The runner returns false when any method fails and hands its result set to the
            // callback, which the next line inspects.
            Assert.False(System.Diagnostics.UnitTest.RunAllTestsFoundInClass(new SelfTests(), r => results = r));
            Assert.Equal("testFails", results.Single(r => r.isFailedTest).methodToTest.Name);
            Assert.True(new PassingSelfTests().RunAllTestsFoundInClassV2());
        }

        /// <summary>
        /// The public fields match the JSON keys that the listener sends and echoes back.
        /// </summary>
        public class Echo
        {
            public int id;
            public string name;
        }

        [Fact]
        public void RestHelpersSendAndReadJsonAndReportRefusals()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:47019/");
            listener.Start();
            // The server answers 404 for /missing and 200 otherwise. A GET returns a fixed
            // one-element array, and any other method echoes the body with Bob turned into Bob!,
            // which shows the POST body was sent and the reply was parsed.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Closing the listener makes GetContext throw, which ends this thread.
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; }
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.StatusCode = context.Request.Url.AbsolutePath == "/missing" ? 404 : 200;
                    var answer = context.Request.HttpMethod == "GET" ? "[{\"id\":7,\"name\":\"Ann\"}]" : body.Replace("Bob", "Bob!");
                    using (var writer = new StreamWriter(context.Response.OutputStream))
                        writer.Write(answer);
                }
            }) { IsBackground = true }.Start();
            try
            {
                var got = new ManualResetEvent(false);
                List<Echo> users = null;
                new Uri("http://localhost:47019/users").GET<List<Echo>>(r => { users = r; got.Set(); });
                // Callbacks arrive asynchronously, so each request waits up to ten seconds on the
                // event, which is reset before the next request.
                Assert.True(got.WaitOne(10000));
                Assert.Equal("Ann", users.Single(u => u.id == 7).name);

                got.Reset();
                Echo echoed = null;
                new Uri("http://localhost:47019/echo").POST<Echo, Echo>(new Echo { id = 3, name = "Bob" }, r => { echoed = r; got.Set(); });
                Assert.True(got.WaitOne(10000));
                Assert.Equal("Bob!", echoed.name);
                Assert.Equal(3, echoed.id);

                got.Reset();
                HttpStatusCode refused = 0;
                // onError is set on the handler that GET returns, and the 404 must reach it with
                // its status code instead of reaching the success callback.
                new Uri("http://localhost:47019/missing").GET<string>(r => got.Set()).onError = r => { refused = r.StatusCode; got.Set(); };
                Assert.True(got.WaitOne(10000));
                Assert.Equal(HttpStatusCode.NotFound, refused);
            }
            finally
            {
                // Runs even when an assert fails, so the listener on the port is always closed.
                listener.Close();
            }

            // Nothing listens any more: the failed request goes to onError too.
            HttpStatusCode unreachable = 0;
            // The handler is built directly so handleResp can be given a request that fails, and
            // the test expects that connection failure to be reported as ServiceUnavailable.
            var handler = new RestExtensions.RestResultHandler<string> { onError = r => unreachable = r.StatusCode };
            using (var client = new System.Net.Http.HttpClient())
                handler.handleResp(client.GetAsync("http://localhost:47019/users"));
            Assert.Equal(HttpStatusCode.ServiceUnavailable, unreachable);
        }
    }
}
