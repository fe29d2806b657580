<%@ Page Language="C#" %>
<%@ Import Namespace="System.Globalization" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="EPiServer.Core" %>
<%@ Import Namespace="EPiServer.Security" %>
<%@ Import Namespace="EPiServer.StandIn" %>
<%@ Import Namespace="GallaTix.Factories" %>
<%@ Import Namespace="GallaTix.UI" %>
<script runat="server">
    // The page template: the CMS stand-in serves each page through it (?id=N, or a friendly URL
    // that it rewrites to that). It shows the page's name and body, and the meta tags that the
    // integration's page meta-tag handler writes for the search server's crawler.
    protected PageData CurrentPage;
    protected string Meta;

    protected void Page_Load(object sender, EventArgs e)
    {
        CurrentPage = CmsData.CurrentPage;
        if (CurrentPage == null)
        {
            Response.StatusCode = 404;
            Response.Write("Page not found.");
            Response.End();
            return;
        }
        Meta = HtmlHelperFactory.Get<XHtmlHelpers>("main", new CultureInfo("en-US")).MetaTags(CurrentPage);
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: CurrentPage.PageName %></title>
    <%= Meta %>
</head>
<body>
    <form method="get" action="<%= ResolveUrl("~/Default.aspx") %>">
        <input name="query" /> <button>Search</button>
    </form>
    <h1><%: CurrentPage.PageName %></h1>
    <% if (CurrentPage["MainIntro"] != null) { %><p><strong><%: CurrentPage["MainIntro"] %></strong></p><% } %>
    <%= CurrentPage["MainBody"] %>
    <ul>
    <% foreach (var child in CmsData.Children(CurrentPage.PageLink.ID).Where(p => p.ACL.QueryDistinctAccess(AccessLevel.Read))) { %>
        <li><a href="<%: child.LinkURL %>"><%: child.PageName %></a></li>
    <% } %>
    </ul>
</body>
</html>
