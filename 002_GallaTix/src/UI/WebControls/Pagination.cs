using System.Web.UI;
using GallaTix.Factories;

namespace GallaTix.UI.WebControls
{
    public class Pagination : GallaTixWebControlBase
    {
        protected override void Render(HtmlTextWriter writer)
        {
            // Renders the paginator limited to the configured number of visible pages, once a
            // search result exists.
            if (SearchData.SearchResult != null)
            {
                writer.Write(SearchData.HtmlHelper.ResultPaginator(SearchData.NumberOfVisiblePaginatorPages, SearchData.SearchResult));
            }
        }
    }
}
