// Stand-in for the CMS (a plain one that lets the integration run), not the real product.
// The host's editing page (map it at cmsadmin.axd): log in, publish, delete, move a page and set its
// access rights (editors), start a scheduled job and read its log (administrators).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using EPiServer.Shell.Navigation;

namespace EPiServer.StandIn;

// GET shows the page tree, the forms, the jobs with their logs and the menu. POST takes
// action=login (user, password) | logout | publish (id, or parent for a new page; name, text,
// start, stop) | delete (id; permanently=on deletes for good, else to the recycle bin) |
// move (id, target) | acl (id, acl as "Everyone:Read;WebEditors:Read,Edit") | runjob (job = type name).
// The result is in the element with id "message"; a refused or failed action answers 403 or 400.
public class CmsAdminHandler : IHttpHandler
{
    public bool IsReusable => true;

    public void ProcessRequest(HttpContext context)
    {
        CmsHost.Start();
        string message = null;
        if (context.Request.HttpMethod == "POST")
        {
            try { message = Do(context, context.Request.Form); }
            catch (AccessDeniedException) { context.Response.StatusCode = 403; message = "Not allowed: log in as an editor (administrator for jobs)."; }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is OverflowException)
            { context.Response.StatusCode = 400; message = "Error: " + ex.Message; }
        }
        context.Response.ContentType = "text/html";
        context.Response.Write(Render(message));
    }

    static string Do(HttpContext context, System.Collections.Specialized.NameValueCollection f)
    {
        var user = PrincipalInfo.CurrentPrincipal;
        string action = f["action"];
        if (action == "login")
        {
            var principal = CmsUsers.LogIn(f["user"], f["password"]);
            if (principal == null) throw new ArgumentException("Wrong user name or password.");
            CmsUsers.SetCookie(context, principal.Identity.Name);
            PrincipalInfo.CurrentPrincipal = principal;
            return "Logged in as " + principal.Identity.Name + ".";
        }
        if (action == "logout")
        {
            CmsUsers.SetCookie(context, null);
            PrincipalInfo.CurrentPrincipal = CmsUsers.Anonymous;
            return "Logged out.";
        }
        if (action == "runjob")
        {
            if (!CmsUsers.IsAdministrator(user)) throw new AccessDeniedException();
            string text;
            bool ok = CmsHost.RunJob(f["job"], out text);
            return (ok ? "Job succeeded: " : "Job failed: ") + text;
        }
        if (!CmsUsers.IsEditor(user)) throw new AccessDeniedException();
        int id = Int(f["id"]);
        switch (action)
        {
            case "publish":
                var page = id == 0 ? CmsData.Create(Int(f["parent"]) == 0 ? CmsData.RootId : Int(f["parent"]), Text(f["name"]), Text(f["text"]), Date(f["start"]), Date(f["stop"]))
                                   : CmsData.Publish(id, Text(f["name"]), Text(f["text"]), Date(f["start"]), Date(f["stop"]));
                return "Published page " + page.PageLink.ID + ".";
            case "delete":
                if (f["permanently"] == "on") { CmsData.Delete(id); return "Deleted page " + id + "."; }
                CmsData.MoveToRecycleBin(id);
                return "Moved page " + id + " to the recycle bin.";
            case "move":
                CmsData.Move(id, Int(f["target"]));
                return "Moved page " + id + ".";
            case "acl":
                CmsData.SaveAcl(id, f["acl"]);
                return "Saved the access rights of page " + id + ".";
            default:
                throw new ArgumentException("Unknown action " + action);
        }
    }

    static int Int(string s) => string.IsNullOrWhiteSpace(s) ? 0 : int.Parse(s, CultureInfo.InvariantCulture);
    static string Text(string s) => string.IsNullOrEmpty(s) ? null : s;
    static DateTime? Date(string s) => string.IsNullOrWhiteSpace(s) ? (DateTime?)null : DateTime.Parse(s, CultureInfo.InvariantCulture);
    static string H(object o) => HttpUtility.HtmlEncode(Convert.ToString(o, CultureInfo.InvariantCulture));

    static string Form(string action, string fields, string button) => "<form method=\"post\"><input type=\"hidden\" name=\"action\" value=\"" + action + "\"/>" + fields + " <button>" + button + "</button></form>\n";

    static string Field(string name, string label, string value = "") => label + " <input name=\"" + name + "\" value=\"" + H(value) + "\"/> ";

    static string Render(string message)
    {
        var user = PrincipalInfo.CurrentPrincipal;
        var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"/><title>CMS stand-in</title></head><body>\n<h1>CMS stand-in</h1>\n");
        if (message != null) html.Append("<p id=\"message\"><b>").Append(H(message)).Append("</b></p>\n");
        if (user.Identity.IsAuthenticated)
            html.Append("<p>Logged in as ").Append(H(user.Identity.Name)).Append(" (").Append(H(string.Join(", ", PrincipalInfo.Current.RoleList))).Append(").</p>")
                .Append(Form("logout", "", "Log out"));
        else
            html.Append(Form("login", Field("user", "User") + "Password <input type=\"password\" name=\"password\"/>", "Log in"));

        html.Append("<h2>Pages</h2>\n<table border=\"1\"><tr><th>ID</th><th>Parent</th><th>Name</th><th>URL</th><th>Publish</th><th>Access</th><th>Deleted</th></tr>\n");
        foreach (var p in CmsData.Pages())
        {
            string url = CmsData.FriendlyPath(p);
            html.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4:yyyy-MM-dd HH:mm} - {5}</td><td>{6}</td><td>{7}</td></tr>\n",
                p.PageLink.ID, p.ParentLink.ID, H(p.PageName),
                url == null ? "" : "<a href=\"" + H(CmsData.ToAbsolutePath("~" + url)) + "\">" + H(url) + "</a>",
                p.StartPublish, p.StopPublish == DateTime.MaxValue ? "" : p.StopPublish.ToString("yyyy-MM-dd HH:mm"), H(p.ACL), p.IsDeleted ? "yes" : "");
        }
        html.Append("</table>\n<h2>Edit (editors)</h2>\n")
            .Append(Form("publish", Field("id", "Page ID (empty for a new page)") + Field("parent", "Parent of a new page") + Field("name", "Name")
                + Field("text", "Text") + Field("start", "Start publish") + Field("stop", "Stop publish"), "Publish"))
            .Append(Form("delete", Field("id", "Page ID") + "<label><input type=\"checkbox\" name=\"permanently\"/> for good (else to the recycle bin)</label>", "Delete"))
            .Append(Form("move", Field("id", "Page ID") + Field("target", "New parent ID"), "Move"))
            .Append(Form("acl", Field("id", "Page ID") + Field("acl", "Access", "Everyone:Read;WebEditors:Read,Edit,Publish"), "Save access rights"));

        html.Append("<h2>Scheduled jobs (administrators)</h2>\n");
        foreach (var job in ScheduledJob.List())
        {
            html.Append("<h3>").Append(H(job.Name)).Append("</h3>")
                .Append(Form("runjob", "<input type=\"hidden\" name=\"job\" value=\"" + H(job.TypeName) + "\"/>", "Start now"))
                .Append("<table border=\"1\"><tr><th>Status</th><th>Exec</th><th>Message</th></tr>");
            foreach (DataRow row in job.LoadLog().Rows.Cast<DataRow>().Reverse())
                html.AppendFormat("<tr><td>{0}</td><td>{1:yyyy-MM-dd HH:mm:ss}</td><td><pre>{2}</pre></td></tr>", (int)row["Status"] == 0 ? "OK" : "Failed", row["Exec"], H(row["Text"]));
            html.Append("</table>\n");
        }

        html.Append("<h2>Menu</h2>\n<ul>");
        foreach (var link in MenuLinks()) html.Append("<li><a href=\"").Append(H(link.Value)).Append("\">").Append(H(link.Key)).Append("</a></li>");
        html.Append("</ul>\n<h2>Start-up</h2>\n<ul>");
        foreach (var m in CmsHost.StartupMessages) html.Append("<li><pre>").Append(H(m)).Append("</pre></li>");
        return html.Append("</ul></body></html>").ToString();
    }

    // The items of the [MenuProvider] classes.
    static IEnumerable<KeyValuePair<string, string>> MenuLinks()
    {
        var links = new List<KeyValuePair<string, string>>();
        foreach (var type in CmsHost.PlugInTypes.Where(typeof(IMenuProvider).IsAssignableFrom))
            try { links.AddRange(((IMenuProvider)Activator.CreateInstance(type)).GetMenuItems().Select(i => new KeyValuePair<string, string>(i.Text + " (" + i.Path + ")", i.Url))); }
            catch (Exception ex) { links.Add(new KeyValuePair<string, string>(type.FullName + ": " + ex.Message, "#")); }
        return links;
    }
}
