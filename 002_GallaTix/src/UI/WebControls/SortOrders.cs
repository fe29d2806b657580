/*
 * Writes the sort-order choices for the current result along with the result's name, and writes
 * nothing unless both the result and its sort orders exist.
 */
using System.Web.UI;
using GallaTix.Factories;

namespace GallaTix.UI.WebControls
{
    public class SortOrders : GallaTixWebControlBase
    {
        protected override void Render(HtmlTextWriter writer)
        {
            if (SearchData.SearchResult != null && SearchData.SearchResult.SortOrders != null)
            {
                writer.Write(SearchData.HtmlHelper.Result_SortOrders(SearchData.SearchResult.SortOrders, SearchData.SearchResult.Name));
            }
        }
    }
}
