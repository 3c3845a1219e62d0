/*
 * Builds error reports for the Rollbar service and posts them. TrackException takes an exception's
 * message and stack-trace text and parses the trace line by line into Stack entries. Those entries
 * become Frame objects inside a RollbarModel that also carries environment, platform, version and
 * address data. The model is posted as a form field named payload. The serializable classes after
 * Rollbar give the JSON shape: property names are the JSON keys, and _class and _params are
 * renamed when sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Autodesk.Revit.DB;
using com.zenterio;
using JsonFx.AddOns;
using JsonFx.Json;
using JsonFx.Serialization;
using JsonFx.Serialization.Resolvers;

namespace rollbar
{
    public class Rollbar
    {
        private const string LINE_BREAK = " \n <br> \n ";

        public const string ENV_PRODUCTION = "Production";
        public const string ENV_BETA = "Beta";
        public const string ENV_EDITOR = "Editor";

        /// <summary>
        /// Copied into each payload's access_token.
        /// </summary>
        public string accessToken;
        public string revitVersion;
        public string dllVersion;
        private string externalIp;
        /// <summary>
        /// Sent as data.environment for every report; defaults to ENV_PRODUCTION and can be changed
        /// at any time before a report is sent.
        /// </summary>
        public string environment = ENV_PRODUCTION;

        public Rollbar(string accessToken, string revitVersion)
        {
            this.accessToken = accessToken;
            this.revitVersion = revitVersion;

            dllVersion = System.IO.IO.getDllVersion();
            // Starts the first lookup early so that a later report has a value to use.
            getCurrentExternalIp(); // cache result
        }

        /// <summary>
        /// Each call starts a new GET and returns the value left by an earlier one, because the
        /// callback writes externalIp on a background thread when the response arrives. The first
        /// call therefore returns null, and later calls return the previous response. A failed
        /// request goes to the handler's no-op onError and leaves the field unchanged.
        /// </summary>
        private string getCurrentExternalIp()
        {
            RestExtensions.GET<string>(new Uri("https://ipv4.icanhazip.com/"), resp =>
            {
                externalIp = resp;
            });
            return externalIp;
        }

        /// <summary>
        /// An exception that was never thrown has a null StackTrace; the current call stack is used
        /// instead, so the report then shows the path into TrackException.
        /// </summary>
        public void TrackException(Exception e)
        {
            var logString = e.StackTrace;
            if (logString == null)
                logString = new System.Diagnostics.StackTrace().ToString();
            sendToRollbar(newRollbarError(e.Message, logString));
        }

        /// <summary>
        /// Assembles the object graph: model, then data and body, then trace, then exception and
        /// frames. Only the default "error" level is passed by callers here.
        /// </summary>
        private RollbarModel newRollbarError(string message, string stackTrace, string logType = "error")
        {
            RollbarModel rollbarModel = new RollbarModel();
            rollbarModel.access_token = accessToken;
            Body b = new Body();
            Trace t = new Trace();
            RException e = new RException();
            e.message = message;
            t.exception = e;
            b.trace = t;
            rollbarModel.data = getSysData();

            var stack = toStack(stackTrace);
            t.frames = toFrames(stack);

            // The text before the first ':' on the first parsed line becomes the exception class;
            // when that cannot be read, the raw first line of the trace is used.
            if (stack.className != null)
            {
                e._class = stack.className;
                rollbarModel.data.client.fullStackTrace = message + "\n" + stackTrace;
            }
            else
            {
                e._class = stackTrace.Split('\n').First();
                rollbarModel.data.client.fullStackTrace = message + "\n" + stackTrace;
            }

            rollbarModel.data.title = getTitleFromStack(message, stack);
            rollbarModel.data.level = logType;
            rollbarModel.data.body = b;

            return rollbarModel;
        }

        private class Stack
        {
            /// <summary>
            /// Returns null instead of throwing when there are no lines or the first line has no
            /// code text.
            /// </summary>
            internal string className
            {
                get
                {
                    try { return lines[0].lineOfCode.Split(':')[0]; }
                    catch { return null; }
                }
            }
            public List<StackEntry> lines = new List<StackEntry>();
        }

        private class StackEntry
        {
            public string lineOfCode;
            internal int lineNr;
            internal string path;
        }

        /// <summary>
        /// Produces "message:firstLineOfCode", for example "Boom:Foo.Bar ()". It returns null when
        /// there are no lines or the first line is empty, and a blank message is replaced by
        /// "unknown logString".
        /// </summary>
        private string getTitleFromStack(string logString, Stack stackTrace)
        {
            if (stackTrace.lines.isNullOrEmpty())
                return null;
            if (!stackTrace.lines[0].lineOfCode.isNullOrEmpty())
            {
                var firstLine = logString.isNullOrEmpty() ? "unknown logString" : logString;
                return firstLine + ":" + stackTrace.lines[0].lineOfCode;
            }
            return null;
        }

        /// <summary>
        /// Builds fresh nested objects on each call, so reports share no mutable state. The OS
        /// version string is reused as the server host and the client browser.
        /// </summary>
        private Data getSysData()
        {
            Data rollbarModelData = new Data();
            rollbarModelData.server = new Server();
            rollbarModelData.client = new Client();
            rollbarModelData.client.javascript = new Javascript();
            rollbarModelData.request = new Request();

            rollbarModelData.environment = environment;
            rollbarModelData.platform = Environment.OSVersion.VersionString??"";
            rollbarModelData.language = "Revit C#";
            rollbarModelData.code_version = dllVersion;

            rollbarModelData.server.host = rollbarModelData.platform;
            rollbarModelData.client.revitVersion = revitVersion;
            rollbarModelData.client.revitDebugMode = DebugBuild.isDebugBuild;
            rollbarModelData.client.javascript.browser = rollbarModelData.platform;
            // Each report triggers a new address lookup and carries the result of an earlier one.
            rollbarModelData.request.user_ip = getCurrentExternalIp();

            return rollbarModelData;
        }

        private static string getInternalIp()
        {
            return Dns.GetHostEntry(Dns.GetHostName()).AddressList
                .Filter(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                .Map(x => x + "").ReduceFold((string a, string b) => a + "_" + b);
        }

        /// <summary>
        /// Accepts lines of the form "code (at path:line)": "Foo.Bar () (at dir/file.cs:42)" gives
        /// lineOfCode "Foo.Bar ()", path "dir/file.cs" and lineNr 42, after the closing ')' is
        /// dropped. A path with a further ':', such as a drive letter, is kept whole as path with
        /// lineNr 0. Lines without " (at " after their first character keep the whole text as
        /// lineOfCode.
        /// </summary>
        private Stack toStack(string stackTrace)
        {
            var lines = stackTrace.Split('\n');
            var stack = new Stack();
            foreach (var s in lines)
            {
                try
                {
                    var entry = new StackEntry();
                    // The entry is added before it is filled, so a parse error that is logged
                    // below still leaves a partly filled entry in the list.
                    stack.lines.Add(entry);

                    var atSplit = s.IndexOf(" (at ");
                    if (atSplit > 0)
                    {
                        entry.lineOfCode = s.Substring(0, atSplit);
                        var pathAndLineNr = s.Substring(atSplit + 5);
                        var pathAndLineNrSplit = pathAndLineNr.Split(':');
                        if (pathAndLineNrSplit.Length == 2)
                        {
                            entry.path = pathAndLineNrSplit[0];
                            entry.lineNr = int.Parse(pathAndLineNrSplit[1].Substring(0, pathAndLineNrSplit[1].Length - 1));
                        }
                        else
                            entry.path = pathAndLineNr;
                    }
                    else
                    {
                        entry.lineOfCode = s;
                    }
                }
                catch (Exception e)
                {
                    Log.printStacktrace(e);
                }
            }

            return stack;
        }

        /// <summary>
        /// One Frame per stack entry, in order; a missing code text becomes an empty method name,
        /// and filename stays null when no path was parsed.
        /// </summary>
        private List<Frame> toFrames(Stack stackTrace)
        {
            var frames = new List<Frame>();
            foreach (var b in stackTrace.lines)
            {
                try
                {
                    var f = new Frame();
                    f.filename = b.path;
                    f.method = b.lineOfCode ?? "";
                    f.lineno = b.lineNr;
                    frames.Add(f);
                }
                catch (Exception e)
                {
                    Log.printStacktrace(e);
                }
            }

            return frames;
        }


        private void sendToRollbar(RollbarModel rollbarModel)
        {
            // Null properties are skipped, so the many unset parts of the model are left out of
            // the JSON. The two replacements then turn _class and _params, named that way because
            // class and params are C# keywords, into the key names; they act on the whole text,
            // including messages and trace text.
            string jsonString = new JsonWriter(new DataWriterSettings(new SkipNullJsonResolverStrategy())).Write(rollbarModel);
            jsonString = jsonString.Replace("_class", "class");
            jsonString = jsonString.Replace("_params", "params");
            var entries = new Dictionary<string, string>
            {
                {"payload", jsonString}
            };

            // The response is not used, since no callback is passed.
            RestExtensions.POST<string>(new Uri("https://api.rollbar.com/api/1/item/"), entries);
        }
    }

    [Serializable]
    public class Context
    {
        public List<string> pre { get; set; }
        public List<object> post { get; set; }
    }

    [Serializable]
    public class Kwargs
    {
        public bool force { get; set; }
    }

    [Serializable]
    public class RException
    {
        public string _class { get; set; }
        public string message { get; set; }
        public string description { get; set; }
    }

    [Serializable]
    public class Trace
    {
        public List<Frame> frames { get; set; }
        public RException exception { get; set; }
    }

    [Serializable]
    public class Message
    {
        public string body { get; set; }
        public string route { get; set; }
        public double time_elapsed { get; set; }
    }

    [Serializable]
    public class CrashReport
    {
        public string raw { get; set; }
    }

    [Serializable]
    public class Body
    {
        public Trace trace { get; set; }
        public List<object> trace_chain { get; set; }
        public Message message { get; set; }
        public CrashReport crash_report { get; set; }
    }

    [Serializable]
    public class Headers
    {
        public string Accept { get; set; }
        public string Referer { get; set; }
    }

    [Serializable]
    public class Params
    {
        public string controller { get; set; }
        public string action { get; set; }
    }

    [Serializable]
    public class GET
    {
    }

    [Serializable]
    public class POST
    {
    }

    /// <summary>
    /// Only user_ip is set by newRollbarError, so the other members stay null and the null-skipping
    /// writer omits them.
    /// </summary>
    [Serializable]
    public class Request
    {
        public string url { get; set; }
        public string method { get; set; }
        public Headers headers { get; set; }
        public Params _params { get; set; }
        public GET GET { get; set; }
        public string query_string { get; set; }
        public POST POST { get; set; }
        public string body { get; set; }
    public string user_ip { get; set; }

    }

    [Serializable]
    public class Server
    {
        public string host { get; set; }
        public string root { get; set; }
        public string branch { get; set; }
        public string code_version { get; set; }
        [Obsolete("Use the full sha.")]
        public string sha { get; set; }
    }

    [Serializable]
    public class Javascript
    {
        public string browser { get; set; }
        public string code_version { get; set; }
        public bool source_map_enabled { get; set; }
        public bool guess_uncaught_frames { get; set; }
    }

    [Serializable]
    public class Client
    {
        public Javascript javascript { get; set; }
        public string revitVersion;
        public string fullStackTrace;
        public bool revitDebugMode;
    }

    [Serializable]
    public class Custom
    {
    }

    [Serializable]
    public class Notifier
    {
        public string name { get; set; }
        public string version { get; set; }
    }

    [Serializable]
    public class RollbarModel
    {
        public string access_token { get; set; }
        public Data data { get; set; }
    }

    [Serializable]
    public class Data
    {
        public string environment { get; set; }
        public Body body { get; set; }
        public string level { get; set; }
        public string platform { get; set; }
        public string language { get; set; }
        public string code_version { get; set; }
        public string title { get; set; }
        public Request request { get; set; }
        public Server server { get; set; }
        public Client client { get; set; }
    }

    /// <summary>
    /// lineno is 0 for entries where no line number was parsed.
    /// </summary>
    [Serializable]
    public class Frame
    {
        public string filename { get; set; }
        public int lineno { get; set; }
        public string method { get; set; }
    }

}
