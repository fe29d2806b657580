/*
 * Base for the search web controls. Each reads its SearchData when loading or rendering, so the
 * property must be set first.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GallaTix.UI.WebControls
{
    [Localizable(true)]
    [Bindable(true)]
    [Category("Appearance")]
    [DefaultValue("")]
    public class GallaTixWebControlBase : WebControl
    {
        public SearchData SearchData { get; set; }
    }
}
