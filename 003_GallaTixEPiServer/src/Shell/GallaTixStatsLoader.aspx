<%@ Page Language="C#" Inherits="GallaTix.EPiServer.Shell.GallaTixStatsLoader" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>GallaTix statistics</title></head>
<body style="margin: 0">
<%-- The search server's statistics page; only an http(s) URL is framed. --%>
<% Uri stats; if (Uri.TryCreate(Request.QueryString["url"], UriKind.Absolute, out stats) && (stats.Scheme == Uri.UriSchemeHttp || stats.Scheme == Uri.UriSchemeHttps)) { %>
<iframe src="<%: stats.AbsoluteUri %>" style="border: 0; width: 100%; height: 100vh"></iframe>
<% } %>
</body>
</html>