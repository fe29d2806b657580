using System;

namespace GallaTix.Extensions.Default
{
    /// <summary>
    /// Attribute to exclude a method from HtmlHelpers debugging functionality.
    /// </summary>
    public class ExcludeFromHtmlHelperDebuggerAttribute : Attribute
    {
    }
}
