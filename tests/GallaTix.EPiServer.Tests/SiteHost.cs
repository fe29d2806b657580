using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;

namespace GallaTix.EPiServer.Tests
{
    /// <summary>
    /// Hosts a copy of an example site (e.g. example/cms) as ASP.NET does: its own application
    /// domain with its web.config, and this test's bin (this assembly and its dependencies, not
    /// the test runner's) as its bin. The search server stand-in runs on a free port, where the
    /// copy's index "main" now points. Get sends the site a request; Run runs code in the site's
    /// domain; Dispose stops both.
    /// </summary>
    public class SiteHost : IDisposable
    {
        private readonly Process _searchServer;
        private readonly Remote _remote;

        public SiteHost(string site)
        {
            var root = RepositoryRoot();
            PhysicalDir = Path.Combine(Path.GetTempPath(), "gallatix-site-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(root, site), PhysicalDir, "bin");
            Directory.CreateDirectory(Path.Combine(PhysicalDir, "bin"));
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").Where(f => !RunnerFiles.Any(Path.GetFileName(f).StartsWith)))
                File.Copy(file, Path.Combine(PhysicalDir, "bin", Path.GetFileName(file)));

            var config = XDocument.Load(Path.Combine(PhysicalDir, "web.config"));
            var index = config.Descendants("searchIndices").Elements("add").First(e => (string)e.Attribute("name") == "main");
            SearchPort = FreePort();
            index.SetAttributeValue("url", string.Format("http://127.0.0.1:{0}/", SearchPort));
            config.Save(Path.Combine(PhysicalDir, "web.config"));

            var exe = Path.Combine(root, "stubs/SearchServer/bin/Debug/SearchServer.exe");
            _searchServer = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} --user \"{2}\" --password \"{3}\"",
                exe, SearchPort, (string)index.Attribute("userName"), (string)index.Attribute("password")))
                { UseShellExecute = false, RedirectStandardOutput = true });
            _searchServer.OutputDataReceived += (s, e) => { };
            _searchServer.BeginOutputReadLine();
            for (var i = 0; i < 100 && !Listens(SearchPort); i++)
                Thread.Sleep(100);

            _remote = (Remote)ApplicationHost.CreateApplicationHost(typeof(Remote), "/", PhysicalDir);
        }

        // The test runner's own assemblies stay out of the site's bin: the site needs none of them,
        // and the page compiler fails on the netstandard ones (their System.Linq extensions).
        private static readonly string[] RunnerFiles = { "Microsoft.TestPlatform.", "Microsoft.VisualStudio.", "testhost", "xunit.runner.", "System.Collections.Immutable.", "System.Reflection.Metadata." };

        public string PhysicalDir { get; private set; }

        public int SearchPort { get; private set; }

        /// <summary>
        /// Sends the site a GET request for the path (relative to the site: "Default.aspx",
        /// "home/") with the query ("query=bicycle", "login=admin:secret").
        /// </summary>
        public SiteResponse Get(string path, string query = "")
        {
            return _remote.Get(path, query);
        }

        /// <summary>
        /// As Get, from the user agent ("GallaTixCrawler/1.0") at the caller's address ("192.0.2.7").
        /// </summary>
        public SiteResponse Get(string path, string query, string userAgent, string remoteAddress)
        {
            return _remote.Get(path, query, userAgent, remoteAddress);
        }

        /// <summary>
        /// Runs the code in the site's application domain, outside a request, and gives back its
        /// (serializable) result. A lambda that captures nothing crosses the domains.
        /// </summary>
        public T Run<T>(Func<T> code)
        {
            return (T)_remote.Run(code);
        }

        /// <summary>
        /// As Run, with a (serializable) argument for the code.
        /// </summary>
        public T Run<TArg, T>(Func<TArg, T> code, TArg arg)
        {
            return (T)_remote.Run(code, arg);
        }

        public void Dispose()
        {
            if (!_searchServer.HasExited)
                _searchServer.Kill();
            AppDomain.Unload(_remote.Domain);
            try { Directory.Delete(PhysicalDir, true); } catch (IOException) { }
        }

        internal static string RepositoryRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "GallaTix.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        private static void Copy(string from, string to, string except)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from).Where(d => Path.GetFileName(d) != except))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)), null);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool Listens(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        /// <summary>
        /// The part in the site's domain.
        /// </summary>
        public class Remote : MarshalByRefObject
        {
            public override object InitializeLifetimeService()
            {
                return null;
            }

            public AppDomain Domain { get { return AppDomain.CurrentDomain; } }

            public SiteResponse Get(string path, string query)
            {
                var request = new Request(path, query);
                HttpRuntime.ProcessRequest(request);
                request.Done.WaitOne(TimeSpan.FromMinutes(2));
                return new SiteResponse { Status = request.Status, Body = request.Body.ToArray() };
            }

            public object Run(Delegate code)
            {
                return code.DynamicInvoke();
            }

            public SiteResponse Get(string path, string query, string userAgent, string remoteAddress)
            {
                var request = new ClientRequest(path, query, userAgent, remoteAddress);
                HttpRuntime.ProcessRequest(request);
                request.Done.WaitOne(TimeSpan.FromMinutes(2));
                return new SiteResponse { Status = request.Status, Body = request.Body.ToArray() };
            }

            public object Run(Delegate code, object arg)
            {
                return code.DynamicInvoke(arg);
            }
        }

        /// <summary>
        /// A request for the path as it is (SimpleWorkerRequest alone takes what follows the first
        /// "/" as path info) that keeps the status and the body's bytes.
        /// </summary>
        private class Request : SimpleWorkerRequest
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public readonly MemoryStream Body = new MemoryStream();
            public int Status = 200;
            private readonly string _path;

            public Request(string path, string query) : base(path, query, TextWriter.Null)
            {
                _path = "/" + path;
            }

            public override string GetUriPath() { return _path; }

            public override string GetFilePath() { return _path; }

            public override string GetPathInfo() { return string.Empty; }

            public override string GetRawUrl() { return string.IsNullOrEmpty(GetQueryString()) ? _path : _path + "?" + GetQueryString(); }

            public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, _path.Substring(1)); }

            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }

            public override void SendResponseFromMemory(byte[] data, int length) { Body.Write(data, 0, length); }

            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                var data = File.ReadAllBytes(filename);
                Body.Write(data, (int)offset, (int)(length < 0 ? data.Length - offset : length));
            }

            public override void EndOfRequest() { Done.Set(); }
        }

        /// <summary>
        /// A request with a user agent, from an address.
        /// </summary>
        private class ClientRequest : Request
        {
            private readonly string _userAgent;
            private readonly string _remoteAddress;

            public ClientRequest(string path, string query, string userAgent, string remoteAddress) : base(path, query)
            {
                _userAgent = userAgent;
                _remoteAddress = remoteAddress;
            }

            public override string GetRemoteAddress() { return _remoteAddress; }

            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderUserAgent ? _userAgent : base.GetKnownRequestHeader(index);
            }
        }
    }

    [Serializable]
    public class SiteResponse
    {
        public int Status;
        public byte[] Body;

        public string Text { get { return Encoding.UTF8.GetString(Body); } }
    }

    /// <summary>
    /// example/cms under the CMS stand-in, shared by the tests of a class.
    /// </summary>
    public class CmsSite : SiteHost
    {
        public CmsSite() : base("example/cms") { }
    }
}
