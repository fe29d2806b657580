/*
 * Writes the result header through SearchData's template helper, and writes nothing while there is
 * no search result.
 */
using System.Web.UI;
using GallaTix.Factories;

namespace GallaTix.UI.WebControls
{
    public class SearchResultMessage : GallaTixWebControlBase
    {
        protected override void Render(HtmlTextWriter writer)
        {
            if (SearchData.SearchResult != null)
            {
                writer.Write(SearchData.HtmlHelper.Result_Header(SearchData.SearchResult));
            }
        }
    }
}
