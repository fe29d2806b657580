/*
 * Fills the markup hooks of HtmlHelper with HTML5 elements: time for hit dates, menu for the sort
 * menu, an input of type search with a translated placeholder, and element names used exactly as
 * given.
 */
using GallaTix.Common;


using System.Web;
using GallaTix.Domain;
using GallaTix.Extensions;



namespace GallaTix.UI
{
    public class Html5Helpers : HtmlHelper
    {
       /// <summary>
       /// Gives h1 whatever the level, unlike the XHTML variant, which adds an offset to the level.
       /// </summary>
       protected override TagBuilder GetHeadingByLevel(int level)
        {
            return new TagBuilder("h1");
        }

        protected override TagBuilder GetTagByName(string name)
        {
            return new TagBuilder(name);
        }

        protected override TagBuilder GetHitDateTime(string time)
        {
            // The time string goes into the datetime attribute of a time element.
            var date = new TagBuilder("time");
            // The time text is copied unchanged into the attribute.
            date.MergeAttribute("datetime",time);
            return date;
        }

        protected override void AddSortOrderAttributes(ref TagBuilder menu)
        {
            // The label text comes from the translation key for the sort-by caption.
            menu.MergeAttribute("label", Translator.Get("/gallatix/search/sortby"));
        }

        protected override void AddSearchBoxAttributes(ref TagBuilder textBox)
        {
            textBox.MergeAttribute("type", "search");
            textBox.MergeAttribute("placeholder", Translator.Get("/gallatix/search/enterqueryhere"));
        }

        protected override TagBuilder GetMenuTag()
        {
            return new TagBuilder("menu");
        }

        protected override TagBuilder GetUnorderedListTag()
        {
            return new TagBuilder("ul");
        }
    }
}
