// Stand-in for the separate search server, used for development and tests.
// It answers the SOAP 1.1 (namespace urn:gallatix) that the core's DefaultGallaTixWebServiceClient
// sends, doing the work on a small document set loaded from documents.xml.
//
//   mono SearchServer.exe <port> [dataFile] [--user u] [--password p]
//
// Listens on http://127.0.0.1:<port>/ only. POST (any path): SOAP, dispatched on the Body's first
// element (SOAPAction is ""). GET /stats: the statistics page (getStatsAccess points there).
// Credentials: the SOAP header <Authorization>Basic base64(user:pw)</Authorization> (no namespace)
// or, when that header is missing, HTTP Basic after a 401 challenge. Default: default/default.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace SearchServer;

static class Program
{
    const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
    static Service service;
    static string expectedAuth;

    static int Main(string[] args)
    {
        string user = "default", password = "default", data = null; int port = 0;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--user" && i + 1 < args.Length) user = args[++i];
            else if (args[i] == "--password" && i + 1 < args.Length) password = args[++i];
            else if (port == 0 && int.TryParse(args[i], out var p)) port = p;
            else data = args[i];
        }
        if (port <= 0)
        {
            Console.Error.WriteLine("usage: mono SearchServer.exe <port> [dataFile] [--user u --password p]");
            return 2;
        }
        data = data ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "documents.xml");
        expectedAuth = Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
        var index = Index.Load(data);
        service = new Service(index, port);

        var listener = new HttpListener();
        listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        listener.Start();
        Console.WriteLine("Search server stand-in {0}: {1} documents from {2}, listening on http://127.0.0.1:{3}/", Service.Version, index.Docs.Count, data, port);
        while (true)
        {
            var ctx = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
        }
    }

    static void Handle(HttpListenerContext ctx)
    {
        var started = DateTime.Now;
        string what = ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath, summary = "";
        int status = 200;
        try
        {
            if (ctx.Request.HttpMethod != "POST")
            {
                var stats = ctx.Request.Url.AbsolutePath.TrimEnd('/').EndsWith("/stats");
                Write(ctx, 200, stats ? "text/html; charset=utf-8" : "text/plain; charset=utf-8",
                    stats ? service.StatsPage(ctx.Request.QueryString["lang"]) : "GallaTix search server stand-in. POST SOAP 1.1 requests here; GET /stats for statistics.\n");
                return;
            }
            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            XDocument doc;
            try
            {
                using (var xr = XmlReader.Create(new StringReader(body), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    doc = XDocument.Load(xr);
            }
            catch (XmlException e) { throw new SoapFault("Client", "The request is not XML: " + e.Message); }
            var env = doc.Root;
            if (env == null || env.Name != XName.Get("Envelope", SoapNs)) throw new SoapFault("Client", "Not a SOAP 1.1 envelope");
            var op = env.Element(XName.Get("Body", SoapNs))?.Elements().FirstOrDefault();
            if (op == null) throw new SoapFault("Client", "Empty SOAP Body");
            what = op.Name.LocalName;

            // Credentials: the SOAP header, else HTTP Basic; with neither, challenge once.
            var header = env.Element(XName.Get("Header", SoapNs))?.Elements().FirstOrDefault(e => e.Name.LocalName == "Authorization")?.Value
                         ?? ctx.Request.Headers["Authorization"];
            if (header == null)
            {
                status = 401;
                ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"gallatix\"");
                Write(ctx, 401, "text/plain", "Authorization required\n");
                return;
            }
            var parts = header.Trim().Split(new[] { ' ' }, 2);
            if (parts.Length != 2 || !parts[0].Equals("Basic", StringComparison.OrdinalIgnoreCase) || parts[1].Trim() != expectedAuth)
                throw new SoapFault("Client", "Not authorized: wrong user name or password");

            var result = service.Dispatch(op, out summary);
            Write(ctx, 200, "text/xml; charset=utf-8", Envelope(result));
        }
        catch (Exception e)
        {
            var fault = e as SoapFault ?? new SoapFault("Server", e.GetType().Name + ": " + e.Message);
            status = 500; summary = fault.Message;
            if (!(e is SoapFault)) Console.WriteLine(e);
            try
            {
                Write(ctx, 500, "text/xml; charset=utf-8", Envelope(new XElement(XName.Get("Fault", SoapNs),
                    new XElement("faultcode", "s:" + fault.Code), new XElement("faultstring", fault.Message))));
            }
            catch (Exception) { }
        }
        finally
        {
            Console.WriteLine("{0:HH:mm:ss} {1} {2} -> {3} ({4} ms)", started, what, summary, status, (int)(DateTime.Now - started).TotalMilliseconds);
        }
    }

    static string Envelope(XElement content)
    {
        var env = new XElement(XName.Get("Envelope", SoapNs), new XAttribute(XNamespace.Xmlns + "s", SoapNs),
            new XElement(XName.Get("Body", SoapNs), content));
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + env.ToString(SaveOptions.DisableFormatting);
    }

    static void Write(HttpListenerContext ctx, int status, string contentType, string text)
    {
        var bytes = new UTF8Encoding(false).GetBytes(text);
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = contentType;
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        ctx.Response.Close();
    }
}
