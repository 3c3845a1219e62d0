// Stand-in for the uploader program (not to be had here): takes the add-in's export (mode 2) and alignment (mode 1) messages over HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HoloUploader
{
    public static class Program
    {
        static JArray project;
        static int pluginPort = 47011;

        public static int Main(string[] args)
        {
            try
            {
                var port = 47010;
                for (var i = 0; i < args.Length; i++)
                {
                    var arg = args[i].ToLowerInvariant();
                    if (arg == "-port")
                    {
                        port = int.Parse(args[++i]);
                    }
                    else if (arg == "-pluginport")
                    {
                        pluginPort = int.Parse(args[++i]);
                    }
                    else if (arg != "-minimize")
                    {
                        project = Load(args[i]);
                    }
                }
                var listener = new HttpListener();
                listener.Prefixes.Add("http://localhost:" + port + "/");
                listener.Start();
                Console.WriteLine("Uploader listening on http://localhost:" + port + "/, plug-in on port " + pluginPort);
                if (!Console.IsInputRedirected)
                {
                    Console.WriteLine("Press Enter to quit.");
                    new Thread(() => { Console.ReadLine(); Environment.Exit(0); }) { IsBackground = true }.Start();
                }
                while (true)
                {
                    Handle(listener.GetContext());
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("HoloUploader: " + e.Message);
                return 1;
            }
        }

        static void Handle(HttpListenerContext context)
        {
            var status = 400;
            var text = "expected a POST of {\"mode\": 1 or 2, \"pluginJsonPath\": ...}";
            JObject alignment = null;
            try
            {
                if (context.Request.HttpMethod == "POST")
                {
                    JObject message;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        message = JObject.Parse(reader.ReadToEnd());
                    }
                    var mode = (int?)message["mode"];
                    var path = (string)message["pluginJsonPath"];
                    if (mode == 2 && !File.Exists(path))
                    {
                        status = 404;
                        text = "no project file " + path;
                    }
                    else if (mode == 2)
                    {
                        project = Load(path);
                        status = 200;
                        text = "export received";
                    }
                    else if (mode == 1)
                    {
                        alignment = Alignment();
                        status = alignment == null ? 404 : 200;
                        text = alignment != null ? "alignment follows on port " + pluginPort
                            : project == null ? "no project: export one first or name a project file"
                            : "the project has no floorplan slide";
                    }
                }
            }
            catch (Exception e)
            {
                status = 400;
                text = e.Message;
            }
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl + ": " + status + " " + text);
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            if (alignment != null)
            {
                ThreadPool.QueueUserWorkItem(_ => Post(alignment));
            }
        }

        static JArray Load(string path)
        {
            var slides = JArray.Parse(File.ReadAllText(path));
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            var all = Slides(slides).ToList();
            var types = all.GroupBy(s => (string)s["slideType"] ?? "?").Select(g => g.Count() + " " + g.Key);
            var hotspots = all.Sum(s => Hotspots(s).Count);
            var images = all.SelectMany(s => (s["images"] as JArray ?? new JArray()).Select(i => (string)i)
                .Concat(new[] { (string)(s["floorplanDetails"] as JObject)?["image"] }))
                .Where(p => !string.IsNullOrEmpty(p)).Distinct().ToList();
            var missing = images.Where(p => !File.Exists(Path.Combine(folder, p))).ToList();
            Console.WriteLine("Project " + path + ": " + all.Count + " slides (" + string.Join(", ", types) + "), "
                + hotspots + " hotspots, " + images.Count + " images, " + missing.Count + " missing");
            foreach (var p in missing)
            {
                Console.WriteLine("  missing image: " + p);
            }
            return slides;
        }

        // Every slide of the tree once (a slide may be listed both on top and as a linked slide).
        static IEnumerable<JObject> Slides(JToken slides)
        {
            var seen = new HashSet<string>();
            var stack = new Stack<JObject>((slides as JArray ?? new JArray()).OfType<JObject>().Reverse());
            while (stack.Count > 0)
            {
                var slide = stack.Pop();
                var id = slide["sId"]?.ToString();
                if (id == null || seen.Add(id))
                {
                    yield return slide;
                    foreach (var linked in (slide["linkedSlides"] as JArray ?? new JArray()).OfType<JObject>().Reverse())
                    {
                        stack.Push(linked);
                    }
                }
            }
        }

        static JArray Hotspots(JObject slide)
        {
            return (slide["floorplanDetails"] as JObject)?["hotspotsV2"] as JArray ?? new JArray();
        }

        static JObject Alignment()
        {
            var all = Slides(project).ToList();
            var floorplan = all.FirstOrDefault(s => (string)s["slideType"] == "floorplan");
            if (floorplan == null)
            {
                return null;
            }
            var slide = (JObject)floorplan.DeepClone();
            var ids = Hotspots(slide).Select(h => h["sId"]?.ToString()).Where(id => id != null).Distinct();
            slide["linkedSlides"] = new JArray(ids.Select(id => all.FirstOrDefault(s => s["sId"]?.ToString() == id))
                .Where(s => s != null).Select(s => s.DeepClone()));
            return new JObject { ["floorplanSlide"] = slide };
        }

        static void Post(JObject alignment)
        {
            var url = "http://localhost:" + pluginPort + "/";
            try
            {
                using (var client = new WebClient { Proxy = null, Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.UploadString(url, alignment.ToString(Formatting.None));
                }
                Console.WriteLine("Alignment posted to " + url);
            }
            catch (WebException e)
            {
                Console.WriteLine("Could not post the alignment to " + url + ": " + e.Message);
            }
        }
    }
}
