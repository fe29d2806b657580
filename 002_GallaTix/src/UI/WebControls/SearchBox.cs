using System;
using System.Web.UI;
using GallaTix.Factories;

namespace GallaTix.UI.WebControls
{
    public class SearchBox : GallaTixWebControlBase
    {
        /// <summary>
        /// This property is not read here; the autocomplete script is registered only when
        /// SearchData.EnableAutoComplete is true.
        /// </summary>
        public bool EnableAutoComplete { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            if (SearchData.EnableAutoComplete)
            {
                // Registering under a fixed key means the script block is added once per page even
                // with several search boxes.
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "autocomplete", SearchData.HtmlHelper.GallaTix_AutoComplete_Javascripts());
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(SearchData.HtmlHelper.FormSearchBox(SearchData.Query));
        }
    }
}
