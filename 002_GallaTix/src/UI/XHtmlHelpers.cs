/*
 * Fills the markup hooks of HtmlHelper with XHTML elements: numbered headings, div elements
 * carrying a class instead of named elements, ul for menus and lists, and a plain text input.
 */
using GallaTix.Common;
using GallaTix.Extensions;
using System.Web;
using GallaTix.Domain;


namespace GallaTix.UI
{
    public class XHtmlHelpers : HtmlHelper
    {     
        protected override TagBuilder GetHeadingByLevel(int level)
        {
            // The heading number is the level plus OffSetHeaderLevel, so an offset of 1 and level
            // 2 give h3.
            return new TagBuilder("h" + (OffSetHeaderLevel + level));
        }

        protected override TagBuilder GetTagByName(string name)
        {
            var tag = new TagBuilder("div");
            tag.AddCssClass(name);
            return tag;
        }

        protected override TagBuilder GetHitDateTime(string time)
        {
            // The time text is not written; only a div with class datetime is returned.
            var div = new TagBuilder("div");
            div.AddCssClass("datetime");
            return div;
        }

        protected override void AddSortOrderAttributes(ref TagBuilder menu)
        {
            //Empty by purpose.
        }

        protected override void AddSearchBoxAttributes(ref TagBuilder textBox)
        {
            // Only the type is set; unlike the HTML5 helper, no placeholder is added.
            textBox.MergeAttribute("type", "text");
        }

        protected override TagBuilder GetMenuTag()
        {
            return new TagBuilder("ul");
        }

        protected override TagBuilder GetUnorderedListTag()
        {
            return new TagBuilder("ul");
        }
    }
}
