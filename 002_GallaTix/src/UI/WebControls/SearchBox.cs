/*
 * Renders the search form for SearchData's query. On load, it registers the autocomplete script if
 * this control's flag or SearchData's flag is set.
 */
using System;
using System.Web.UI;
using GallaTix.Factories;

namespace GallaTix.UI.WebControls
{
    public class SearchBox : GallaTixWebControlBase
    {
        /// <summary>
        /// Registers the autocomplete script on load, as SearchData.EnableAutoComplete does.
        /// </summary>
        public bool EnableAutoComplete { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            if (EnableAutoComplete || SearchData.EnableAutoComplete)
            {
                // Registered for this control type under the key "autocomplete", so the page emits
                // the block only once even with several boxes.
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "autocomplete", SearchData.HtmlHelper.GallaTix_AutoComplete_Javascripts());
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(SearchData.HtmlHelper.FormSearchBox(SearchData.Query));
        }
    }
}
