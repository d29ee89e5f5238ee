// Stand-in for the program's online services, which can't be had: one small HTTP server on
// 127.0.0.1 that does their work on the files it is given.
//
//   mono OnlineServices.exe [--port 47810] [--tunes <folder>] [--update <manifest.xml>]
//
// Tune database: every file in the --tunes folder is a tune (the program's XML tune file). Its
// Name, Description, Author, Platform and Version are read from the root element's child elements;
// tunes are numbered from 1 in file-name order.
//   GET /tunes?platform=P&keywords=K   <Tunes><Tune Id Name Description Author Platform Version/>...
//                                      (platform equal, ignoring case; every keyword found in the
//                                      name or the description, ignoring case)
//   GET /tunes/{id}                    the tune file's bytes
// Updates: the manifest is <Update Version ReleaseDate FileName IsCritical><ReleaseNotes>...
// </ReleaseNotes></Update>; the update file (FileName) lies beside it.
//   GET /update                        the manifest, with FileSize added from the file
//   GET /update/{FileName}             the file, with its length, sent in 64 KB pieces
// Translation (texts are English; languages en English, de Deutsch, fr Français):
//   GET /translate/languages           <Languages><Language Code Name/>...
//   POST /translate?to=CODE            body <Texts><Text>..</Text>...</Texts>; answers the same
//                                      form, each text to English as it is, to any other listed
//                                      language as "[CODE] " + the text in upper case
// Prints "ready <port>" once it listens; runs until it is stopped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace OnlineServices
{
    internal static class Program
    {
        private static string tunesFolder;
        private static string manifestPath;
        private static readonly Dictionary<string, string> languages = new Dictionary<string, string> { { "en", "English" }, { "de", "Deutsch" }, { "fr", "Français" } };

        private static int Main(string[] args)
        {
            int port = 47810;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                    case "--tunes": tunesFolder = args[i + 1]; break;
                    case "--update": manifestPath = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("ready " + port);
            listener.BeginGetContext(OnRequest, listener);
            // Runs until the process is stopped.
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }

        private static void OnRequest(IAsyncResult result)
        {
            var listener = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, listener);
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Handle(context);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    Send(context, 500, Encoding.UTF8.GetBytes(ex.Message), "text/plain");
                }
                catch (Exception)
                {
                    // The client went away (a cancelled download).
                }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (path[0] == "tunes" && path.Length == 1 && tunesFolder != null)
            {
                SendXml(context, new XElement("Tunes", FindTunes(request.QueryString["platform"], request.QueryString["keywords"])));
            }
            else if (path[0] == "tunes" && path.Length == 2 && tunesFolder != null)
            {
                int id;
                string[] files = TuneFiles();
                if (int.TryParse(path[1], NumberStyles.None, CultureInfo.InvariantCulture, out id) && id >= 1 && id <= files.Length)
                    Send(context, 200, File.ReadAllBytes(files[id - 1]), "application/xml");
                else
                    Send(context, 404, new byte[0], "text/plain");
            }
            else if (path[0] == "update" && manifestPath != null)
            {
                XElement manifest = XElement.Load(manifestPath);
                string file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifestPath)), (string)manifest.Attribute("FileName"));
                if (path.Length == 1)
                {
                    manifest.SetAttributeValue("FileSize", new FileInfo(file).Length);
                    SendXml(context, manifest);
                }
                else if (path.Length == 2 && path[1] == (string)manifest.Attribute("FileName"))
                    SendFile(context, file);
                else
                    Send(context, 404, new byte[0], "text/plain");
            }
            else if (path[0] == "translate" && path.Length == 2 && path[1] == "languages")
            {
                SendXml(context, new XElement("Languages", languages.Select(l => new XElement("Language", new XAttribute("Code", l.Key), new XAttribute("Name", l.Value)))));
            }
            else if (path[0] == "translate" && path.Length == 1 && request.HttpMethod == "POST")
            {
                string code = request.QueryString["to"] ?? "";
                if (!languages.ContainsKey(code))
                {
                    Send(context, 400, Encoding.UTF8.GetBytes("unsupported language " + code), "text/plain");
                    return;
                }
                XElement texts = XElement.Load(request.InputStream);
                SendXml(context, new XElement("Texts", texts.Elements("Text").Select(t => new XElement("Text", Translate(t.Value, code)))));
            }
            else
            {
                Send(context, 404, new byte[0], "text/plain");
            }
        }

        private static string Translate(string text, string code)
        {
            return code == "en" ? text : "[" + code + "] " + text.ToUpperInvariant();
        }

        private static string[] TuneFiles()
        {
            return Directory.GetFiles(tunesFolder).OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToArray();
        }

        private static IEnumerable<XElement> FindTunes(string platform, string keywords)
        {
            string[] words = (keywords ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string[] files = TuneFiles();
            for (int i = 0; i < files.Length; i++)
            {
                XElement root;
                try
                {
                    root = XElement.Load(files[i]);
                }
                catch (Exception)
                {
                    continue;
                }
                var tune = new XElement("Tune", new XAttribute("Id", i + 1));
                foreach (string field in new[] { "Name", "Description", "Author", "Platform", "Version" })
                    tune.SetAttributeValue(field, (string)root.Element(field) ?? "");
                string text = (string)tune.Attribute("Name") + " " + (string)tune.Attribute("Description");
                if (string.Equals((string)tune.Attribute("Platform"), platform, StringComparison.OrdinalIgnoreCase)
                    && words.All(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                    yield return tune;
            }
        }

        private static void SendXml(HttpListenerContext context, XElement content)
        {
            Send(context, 200, Encoding.UTF8.GetBytes(content.ToString(SaveOptions.DisableFormatting)), "application/xml; charset=utf-8");
        }

        private static void Send(HttpListenerContext context, int status, byte[] body, string contentType)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static void SendFile(HttpListenerContext context, string file)
        {
            context.Response.ContentType = "application/octet-stream";
            using (FileStream stream = File.OpenRead(file))
            {
                context.Response.ContentLength64 = stream.Length;
                var buffer = new byte[65536];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    context.Response.OutputStream.Write(buffer, 0, read);
                    context.Response.OutputStream.Flush();
                }
            }
            context.Response.Close();
        }
    }
}
