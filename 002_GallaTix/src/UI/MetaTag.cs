/*
 * Renders an HTML meta tag whose content is fixed text, a function of a data item, or a function
 * returning several values. Name and content are attribute-encoded, and the attribute holding the
 * name is either http-equiv or name. The non-generic MetaTag fixes the data type to Object and
 * offers only the fixed-text constructors.
 */
using System;
using System.Web;

namespace GallaTix.UI
{
    public class MetaTag<T>
    {
        private const string HTTPEQUIV = "http-equiv";

        private readonly string _content;
        private readonly Func<T, string> _contentFunction;
        private String _name;
        private Boolean _httpEquiv;
        private Func<object, String[]> _contentFunctions;

        /// <summary>
        /// Fixed text given without a flag uses a name attribute rather than http-equiv.
        /// </summary>
        public MetaTag(string name, string content) : this(name, content, false) { }

        /// <summary>
        /// Tags built from a function always use the name attribute, since _httpEquiv stays false.
        /// </summary>
        public MetaTag(string name, Func<T, string> contentFunction)
        {
            _name = name;
            _contentFunction = contentFunction;
        }

        public MetaTag(String name, String content, Boolean httpEquiv)
        {
            _content = content;
            _name = name;
            _httpEquiv = httpEquiv;
        }

        public MetaTag(String name, Func<Object, String[]> contents)
        {
            this._name = name;
            this._contentFunctions = contents;
        }

        public String CreateMetaTag(T data)
        {
            // A content function, when set, takes precedence over fixed content; the values of a
            // function of several values are joined with ", ".
            var content = _contentFunction != null ? _contentFunction(data) : _contentFunctions != null ? string.Join(", ", _contentFunctions(data)) : _content;
            // Empty or null content renders nothing, so a tag whose function returns nothing drops
            // out of the page.
            if (string.IsNullOrEmpty(content)) return string.Empty;
            // For example, name "refresh" and content "5" with httpEquiv true give <meta
            // content="5" http-equiv="refresh" />.
            return String.Format("<meta content=\"{0}\" {2}=\"{1}\" />", HttpUtility.HtmlAttributeEncode(content), HttpUtility.HtmlAttributeEncode(_name), _httpEquiv ? HTTPEQUIV : "name");
        }

        public override string ToString()
        {
            // No data item is at hand, so a content function gets T's default value.
            return CreateMetaTag(default(T));
        }
    }

    public class MetaTag : MetaTag<Object>
    {
        public MetaTag(String name, String content)
            : base(name, content) { }

        public MetaTag(String name, String content, Boolean httpEquiv)
            : base(name, content, httpEquiv) { }
    }
}
