/*
 * Writes the result list through SearchData's template helper, passing an empty string and no
 * extra result controls, or writes nothing when there is no result.
 */
using System.Web.UI;
using GallaTix.Factories;

namespace GallaTix.UI.WebControls
{
    public class SearchResults : GallaTixWebControlBase
    {
        protected override void Render(HtmlTextWriter writer)
        {
            if (SearchData.SearchResult != null)
            {
                writer.Write(SearchData.HtmlHelper.Result(SearchData.SearchResult, string.Empty, SearchResultControls.None));
            }
        }
    }
}
