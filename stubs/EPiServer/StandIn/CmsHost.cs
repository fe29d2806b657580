// Stand-in for the CMS (a plain one that lets the integration run), not the real product.
// The host's start-up (data file, then the plug-ins' static Start() and Initialize(int)), the
// scheduled job runner with its log, and the plain users and roles of appSettings.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;
using EPiServer.Security;
using EPiServer.Shell.Navigation;

namespace EPiServer.StandIn;

public static class CmsHost
{
    static readonly object _lock = new object();
    static bool _started;
    static readonly HashSet<Type> _startedTypes = new HashSet<Type>();
    static readonly List<string> _messages = new List<string>();

    // The appSettings value, or the fallback when it is missing or empty.
    public static string Setting(string key, string fallback)
    {
        string value = null;
        try { value = ConfigurationManager.AppSettings[key]; } catch (ConfigurationErrorsException) { }
        return string.IsNullOrEmpty(value) ? fallback : value;
    }

    // What happened at start (data file, plug-ins and their errors).
    public static IList<string> StartupMessages { get { lock (_messages) return _messages.ToList(); } }

    static void Message(string text) { lock (_messages) _messages.Add(text); Trace.WriteLine("CMS stand-in: " + text); }

    // Once per process: serves the framework master page (MasterPageProvider), loads the data file
    // (appSettings "EPiServer:DataFile", default ~/App_Data/cms-data.xml), then starts the plug-ins
    // of the application's assemblies.
    public static void Start()
    {
        lock (_lock)
        {
            if (_started) return;
            _started = true;
        }
        if (HostingEnvironment.IsHosted) HostingEnvironment.RegisterVirtualPathProvider(new MasterPageProvider());
        string file = Setting("EPiServer:DataFile", "~/App_Data/cms-data.xml");
        string path = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath(file)
            : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file.TrimStart('~', '/'));
        try
        {
            if (File.Exists(path)) { CmsData.LoadFile(path); Message("Loaded " + file + ": " + CmsData.Pages().Count + " pages, " + CmsData.Files().Count + " files."); }
            else Message("No data file " + file + "; the site has no pages.");
        }
        catch (Exception ex) { Message("The data file " + file + " could not be read: " + ex.Message); }
        StartPlugIns(ApplicationAssemblies());
    }

    static IEnumerable<Assembly> ApplicationAssemblies()
    {
        var assemblies = new List<Assembly>();
        if (HostingEnvironment.IsHosted)
            try { assemblies.AddRange(BuildManager.GetReferencedAssemblies().Cast<Assembly>()); }
            catch (Exception ex) { Message("Could not list the bin assemblies: " + ex.Message); }
        assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
        return assemblies.Distinct();
    }

    // For the assemblies that reference EPiServer: calls the public static Start() of each
    // PlugInAttribute subclass, then the public static Initialize(int) of each [PagePlugIn] class
    // (once per type), and registers each [ScheduledPlugIn] class as a job. Errors are kept in StartupMessages.
    public static void StartPlugIns(IEnumerable<Assembly> assemblies)
    {
        var types = assemblies
            .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(n => n.Name == "EPiServer"))
            .SelectMany(Types).Where(t => t.IsClass).ToList();
        lock (_lock)
        {
            types = types.Where(_startedTypes.Add).ToList();
            PlugInTypes.AddRange(types.Where(t => t.IsDefined(typeof(MenuProviderAttribute), false)));
        }
        foreach (var t in types.Where(t => typeof(PlugInAttribute).IsAssignableFrom(t)))
            Call(t, "Start");
        foreach (var t in types.Where(t => t.IsDefined(typeof(PagePlugInAttribute), false)))
            Call(t, "Initialize", 0);
        foreach (var t in types)
        {
            var job = (ScheduledPlugInAttribute)t.GetCustomAttributes(typeof(ScheduledPlugInAttribute), false).FirstOrDefault();
            if (job == null) continue;
            ScheduledJob.Load("Execute", t.FullName, t.Assembly.GetName().Name).Name = job.DisplayName ?? t.FullName;
            Message("Scheduled job: " + (job.DisplayName ?? t.FullName));
        }
    }

    internal static readonly List<Type> PlugInTypes = new List<Type>();

    static IEnumerable<Type> Types(Assembly a)
    {
        try { return a.GetTypes(); }
        catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
    }

    static void Call(Type type, string name, params object[] args)
    {
        var method = type.GetMethod(name, BindingFlags.Public | BindingFlags.Static, null, args.Select(a => a.GetType()).ToArray(), null);
        if (method == null) return;
        try { method.Invoke(null, args); Message("Called " + type.FullName + "." + name + "()."); }
        catch (TargetInvocationException ex) { Message(type.FullName + "." + name + "() failed: " + ex.InnerException); }
    }

    // ---- scheduled jobs

    // Runs the job class's public static Execute() now and logs it (status 0 = OK with the returned text, 1 = failed with the error).
    public static bool RunJob(Type jobType, out string message) => RunJob(ScheduledJob.Load("Execute", jobType.FullName, jobType.Assembly.GetName().Name), out message);

    // Runs the job of that type full name.
    public static bool RunJob(string typeName, out string message)
    {
        var job = ScheduledJob.List().FirstOrDefault(j => j.TypeName == typeName);
        if (job == null) throw new ArgumentException("No scheduled job " + typeName);
        return RunJob(job, out message);
    }

    static bool RunJob(ScheduledJob job, out string message)
    {
        var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == job.AssemblyName)
            .Select(a => a.GetType(job.TypeName)).FirstOrDefault(t => t != null);
        var method = type == null ? null : type.GetMethod(job.MethodName, BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
        if (method == null) throw new ArgumentException("No public static " + job.MethodName + "() in " + job.TypeName);
        lock (job)
        {
            var exec = DateTime.Now;
            try
            {
                message = Convert.ToString(method.Invoke(null, null));
                job.AddLog(0, exec, message);
                return true;
            }
            catch (TargetInvocationException ex)
            {
                message = ex.InnerException.ToString();
                job.AddLog(1, exec, message);
                return false;
            }
        }
    }
}

// The users of appSettings "EPiServer:Users", e.g. "admin:secret:Administrators;editor:secret:WebEditors"
// (name:password:role,role;...). Editors are in a role of "EPiServer:EditorRoles" (default WebEditors)
// or in the Administrators virtual role.
public static class CmsUsers
{
    internal const string CookieName = "EPiServerStandInLogin";

    internal static IPrincipal Anonymous => new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]);

    static Dictionary<string, string[]> Users()
    {
        var users = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in CmsHost.Setting("EPiServer:Users", "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = entry.Trim().Split(new[] { ':' }, 3);
            users[parts[0]] = new[] { parts.Length > 1 ? parts[1] : "", parts.Length > 2 ? parts[2] : "" };
        }
        return users;
    }

    static string[] List(string key, string fallback) => CmsHost.Setting(key, fallback).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();

    internal static string[] AdministratorRoles => List("EPiServer:AdministratorRoles", "Administrators,WebAdmins");

    // A principal for the configured user (with its roles), or null when the name or password is wrong.
    public static IPrincipal LogIn(string name, string password)
    {
        string[] user;
        return name != null && Users().TryGetValue(name, out user) && user[0] == password ? PrincipalFor(name) : null;
    }

    // An authenticated principal for the name, with the roles configured for it (for tests: set PrincipalInfo.CurrentPrincipal to it).
    public static IPrincipal PrincipalFor(string name, params string[] extraRoles)
    {
        string[] user;
        var roles = Users().TryGetValue(name, out user) ? user[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim()) : new string[0];
        return new GenericPrincipal(new GenericIdentity(name, "StandIn"), roles.Concat(extraRoles).ToArray());
    }

    // The role names the site knows: the configured users', the administrator and editor roles, and those in access lists.
    internal static IEnumerable<string> KnownRoles() => Users().Values.SelectMany(u => u[1].Split(','))
        .Concat(AdministratorRoles).Concat(List("EPiServer:EditorRoles", "WebEditors"))
        .Concat(CmsData.Pages().Select(p => p.ACL).Concat(CmsData.Files().Select(f => f.Parent.ACL)).SelectMany(a => a.ToRawACEArray()).Select(e => e.Name))
        .Select(r => r.Trim()).Where(r => r.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase);

    public static bool IsAdministrator(IPrincipal principal) => VirtualRoles.IsPrincipalInVirtualRole(principal, "Administrators", null);

    public static bool IsEditor(IPrincipal principal) => IsAdministrator(principal) || (principal != null && principal.Identity.IsAuthenticated && List("EPiServer:EditorRoles", "WebEditors").Any(principal.IsInRole));

    // The login cookie is the user name signed with a key made from the user list (so it ends when a password changes).
    internal static string CookieValue(string name) => name + "|" + Sign(name);

    internal static string NameFromCookie(string value)
    {
        int bar = value == null ? -1 : value.LastIndexOf('|');
        if (bar <= 0) return null;
        string name = value.Substring(0, bar);
        return Sign(name) == value.Substring(bar + 1) && Users().ContainsKey(name) ? name : null;
    }

    static string Sign(string name)
    {
        using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes("stand-in:" + CmsHost.Setting("EPiServer:Users", ""))))
            return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(name))).Replace("-", "");
    }

    internal static void SetCookie(HttpContext context, string name)
    {
        var cookie = new HttpCookie(CookieName, name == null ? "" : CookieValue(name)) { HttpOnly = true, Path = "/" };
        if (name == null) cookie.Expires = DateTime.Now.AddDays(-1);
        context.Response.Cookies.Add(cookie);
    }
}
