<%@ Control Language="C#" Inherits="GallaTix.EPiServer.GallaTixTreeTab" %>
<%@ Import Namespace="GallaTix.Extensions" %>
<%@ Import Namespace="GallaTix.Factories" %>
<%= ((IEPiServerHtmlHelpers)HtmlHelperFactory.Get()).EpiServer_GallaTixDashboardLinks(GetGallaTixResourcePath()) %>