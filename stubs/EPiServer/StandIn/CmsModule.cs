// Stand-in for the CMS (a plain one that lets the integration run), not the real product.
// The host's HTTP module: starts the CMS at the first request, logs users in, serves the CMS's files,
// and serves pages by friendly URL through the page template (or a plain page when there is none).
using System;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Hosting;
using EPiServer.Core;
using EPiServer.Security;

namespace EPiServer.StandIn;

// Register in web.config. On each request:
// 1. the user: "?login=name:password" (then a cookie), "?logout=1", HTTP Basic, or the login cookie;
// 2. a file of the data file: sent when the user may read it (else 401/403);
// 3. a page by friendly URL ("/about-us/") or the template with ?id=N: 404 when it is missing, in the
//    recycle bin or (for non-editors) outside its publish window; 401/403 without Read access; a
//    friendly URL is rewritten to the template with ?id=N.
public class CmsModule : IHttpModule
{
    public void Init(HttpApplication application)
    {
        application.BeginRequest += (s, e) => CmsHost.Start();
        application.PostAuthenticateRequest += (s, e) => OnRequest(((HttpApplication)s).Context);
    }

    public void Dispose() { }

    static void OnRequest(HttpContext context)
    {
        SetPrincipal(context);
        string path = CmsData.ToAppRelative(context.Request.Path);

        var file = CmsData.FindFile(path);
        if (file != null)
        {
            if (!file.QueryDistinctAccess(AccessLevel.Read)) { Deny(context); return; }
            context.Response.ContentType = MimeMapping.GetMimeMapping(file.Name);
            context.Response.Write(file.Content);
            context.ApplicationInstance.CompleteRequest();
            return;
        }

        PageData page;
        bool friendly = false;
        if (CmsData.IsTemplatePath(path))
        {
            string id = context.Request.QueryString["id"];
            if (id == null) return;
            int n;
            page = int.TryParse(id, out n) ? CmsData.Find(n) : null;
        }
        else
        {
            if (PhysicalExists(path)) return;
            page = CmsData.FindByFriendlyPath(path);
            if (page == null) return;
            friendly = true;
        }

        var now = DateTime.Now;
        if (page == null || page.IsDeleted || CmsData.FriendlyPath(page) == null
            || ((page.StartPublish > now || page.StopPublish < now) && !CmsUsers.IsEditor(context.User)))
        {
            End(context, 404, "Page not found.");
            return;
        }
        if (!page.ACL.QueryDistinctAccess(AccessLevel.Read)) { Deny(context); return; }

        if (!PhysicalExists(CmsData.ToAppRelative(CmsData.TemplatePath)))
        {
            RenderPlain(context, page);
            return;
        }
        if (friendly)
        {
            var query = HttpUtility.ParseQueryString(context.Request.Url.Query);
            query["id"] = page.PageLink.ID.ToString();
            context.RewritePath(CmsData.ToAbsolutePath(CmsData.TemplatePath) + "?" + query, false);
        }
    }

    static void SetPrincipal(HttpContext context)
    {
        var request = context.Request;
        IPrincipal principal = null;
        string login = request.QueryString["login"];
        string authorization = request.Headers["Authorization"];
        var cookie = request.Cookies[CmsUsers.CookieName];
        if (login != null)
        {
            var parts = login.Split(new[] { ':' }, 2);
            principal = CmsUsers.LogIn(parts[0], parts.Length > 1 ? parts[1] : "");
            CmsUsers.SetCookie(context, principal == null ? null : principal.Identity.Name);
        }
        else if (request.QueryString["logout"] != null)
            CmsUsers.SetCookie(context, null);
        else if (authorization != null && authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            int colon = pair.IndexOf(':');
            if (colon > 0) principal = CmsUsers.LogIn(pair.Substring(0, colon), pair.Substring(colon + 1));
        }
        else if (cookie != null)
        {
            string name = CmsUsers.NameFromCookie(cookie.Value);
            if (name != null) principal = CmsUsers.PrincipalFor(name);
        }

        // A user that another module authenticated stays.
        if (principal == null && context.User != null && context.User.Identity.IsAuthenticated) return;
        PrincipalInfo.CurrentPrincipal = principal ?? CmsUsers.Anonymous;
    }

    static bool PhysicalExists(string path)
    {
        if (!HostingEnvironment.IsHosted) return false;
        string physical = HostingEnvironment.MapPath("~" + path);
        return File.Exists(physical) || Directory.Exists(physical);
    }

    static void Deny(HttpContext context)
    {
        bool anonymous = !context.User.Identity.IsAuthenticated;
        if (anonymous)
        {
            context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"CMS stand-in\"");
            context.Response.SuppressFormsAuthenticationRedirect = true;
        }
        End(context, anonymous ? 401 : 403, "Access denied. Log in with ?login=name:password or at cmsadmin.axd.");
    }

    static void End(HttpContext context, int status, string text)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = "text/plain";
        context.Response.Write(text);
        context.ApplicationInstance.CompleteRequest();
    }

    // The page's name and MainBody, when the site has no page template.
    static void RenderPlain(HttpContext context, PageData page)
    {
        string name = HttpUtility.HtmlEncode(page.PageName);
        context.Response.ContentType = "text/html";
        context.Response.Write("<!DOCTYPE html><html><head><meta charset=\"utf-8\"/><title>" + name + "</title></head><body><h1>"
            + name + "</h1>" + page["MainBody"] + "</body></html>");
        context.ApplicationInstance.CompleteRequest();
    }
}
