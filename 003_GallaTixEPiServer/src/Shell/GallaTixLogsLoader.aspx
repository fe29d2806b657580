<%@ Page Language="C#" LinePragmas="false" Inherits="GallaTix.EPiServer.Shell.GallaTixLogsLoader" %>
<%-- LinePragmas="false" is Mono's: without it Mono writes an invalid "#line 0" for a server control at the top level of markup
     that has no file on disk, as this page served from the assembly's resources. --%>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>GallaTix logs</title><%= RenderStylesheet(this) %></head>
<body>
<h1><%: Header %></h1>
<p><%: LogFileName %></p>
<asp:Xml ID="XmlControl" runat="server" />
</body>
</html>