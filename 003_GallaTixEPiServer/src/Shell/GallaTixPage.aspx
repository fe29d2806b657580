<%@ Page Language="C#" Title="GallaTix" Inherits="GallaTix.EPiServer.Shell.GallaTixPage" %>
<%@ Import Namespace="GallaTix.Extensions" %>
<%@ Import Namespace="GallaTix.Factories" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
<%= ((IEPiServerHtmlHelpers)HtmlHelperFactory.Get()).EpiServer_GallaTixStatsLinks(GetGallaTixResourcePath()) %>
</asp:Content>