<%@ Page Language="C#" %>
<%@ Import Namespace="System.Globalization" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="GallaTix.Domain" %>
<%@ Import Namespace="GallaTix.Extensions" %>
<%@ Import Namespace="GallaTix.Factories" %>
<%@ Import Namespace="GallaTix.UI" %>
<%@ Register Assembly="GallaTix" Namespace="GallaTix.UI.WebControls" TagPrefix="gx" %>
<script runat="server">
    // The CMS example's search page (as example/web's): one search of the index "main" with the
    // words in ?query=, shown through the WebForms controls and the HTML helper. The integration
    // started the core by itself at the CMS stand-in's start; this page only uses it.
    protected IHtmlHelpers Helper;
    protected SearchResponse Reply;
    protected SearchResult Result;

    protected void Page_Load(object sender, EventArgs e)
    {
        var culture = new CultureInfo("en-US");
        var index = SearchIndexFactory.GetSearchIndex("main", culture);
        Helper = HtmlHelperFactory.Get<XHtmlHelpers>("main", culture);

        var query = new UrlParameterParser(index.SearchContext).UserQuery;
        var request = UrlParameterParser.CreateRequest(index.SearchContext);
        Reply = index.Search("search", query, request);
        Result = Reply.Results.FirstOrDefault();

        var data = new SearchData
        {
            HtmlHelper = Helper,
            Query = query,
            SearchResult = Result,
            NumberOfVisiblePaginatorPages = 10
        };
        Box.SearchData = Message.SearchData = Hits.SearchData = Pages.SearchData = Sorting.SearchData = data;
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>GallaTix CMS example search</title>
    <%= Helper.GallaTix_Css() %>
    <%= Helper.GallaTix_Javascripts() %>
</head>
<body>
    <p><a href="home/">Home</a></p>
    <form method="get" action="Default.aspx">
        <gx:SearchBox ID="Box" runat="server" />
    </form>
    <%= Helper.SpellingSuggestions(Reply.SpellingSuggestions) %>
    <%= Helper.ResultQueryRefinements(Reply.QueryRefinements) %>
    <% if (Result != null) { %>
        <%= Helper.ResultBestBets(Result.BestBets) %>
        <%= Helper.ResultFacetList(Result) %>
    <% } %>
    <gx:SearchResultMessage ID="Message" runat="server" />
    <gx:SortOrders ID="Sorting" runat="server" />
    <gx:SearchResults ID="Hits" runat="server" />
    <gx:Pagination ID="Pages" runat="server" />
    <%= Helper.PopularQueries(5, "Default.aspx") %>
</body>
</html>
