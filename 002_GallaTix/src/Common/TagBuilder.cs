/*
 * Collects a tag name, attributes and inner HTML, then renders them as markup in the render mode
 * asked for. Attribute values are HTML-attribute-encoded on output, but InnerHtml is written as it
 * stands. Text content is encoded only when it goes through SetInnerText.
 */
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace GallaTix.Common
{
    /// <summary>
    /// Builds one HTML element: its attributes (written in name order) and its inner HTML.
    /// </summary>
    public class TagBuilder
    {
        public TagBuilder(string tagName)
        {
            TagName = tagName;
            // A SortedDictionary makes the rendered attribute order independent of the order in
            // which attributes were added.
            Attributes = new SortedDictionary<string, string>();
        }

        public string TagName { get; private set; }

        public IDictionary<string, string> Attributes { get; private set; }

        public string InnerHtml { get; set; }

        /// <summary>
        /// Puts the class in front of the classes already set.
        /// </summary>
        public void AddCssClass(string value)
        {
            string current;
            // Example: with class "b" already set, AddCssClass("a") stores "a b".
            Attributes["class"] = Attributes.TryGetValue("class", out current) ? value + " " + current : value;
        }

        /// <summary>
        /// Keeps a value already set for the attribute.
        /// </summary>
        public void MergeAttribute(string key, string value)
        {
            MergeAttribute(key, value, false);
        }

        public void MergeAttribute(string key, string value, bool replaceExisting)
        {
            if (replaceExisting || !Attributes.ContainsKey(key))
                Attributes[key] = value;
        }

        public void MergeAttributes(IDictionary<string, object> attributes)
        {
            // A null value is stored as null. The two-argument overload never replaces, so keys
            // that are already present keep their values.
            foreach (var attribute in attributes)
                MergeAttribute(attribute.Key, attribute.Value == null ? null : attribute.Value.ToString());
        }

        /// <summary>
        /// Sets the inner HTML to the HTML-encoded text.
        /// </summary>
        public void SetInnerText(string innerText)
        {
            InnerHtml = HttpUtility.HtmlEncode(innerText);
        }

        public override string ToString()
        {
            return ToString(TagRenderMode.Normal);
        }

        public string ToString(TagRenderMode renderMode)
        {
            var html = new StringBuilder();
            // EndTag ignores the attributes and inner HTML and returns only the closing tag.
            if (renderMode == TagRenderMode.EndTag)
                return html.Append("</").Append(TagName).Append('>').ToString();

            html.Append('<').Append(TagName);
            // Example: with id "x" and class "a", a div starts as <div class="a" id="x">, because
            // keys come out sorted.
            foreach (var attribute in Attributes)
                html.Append(' ').Append(attribute.Key).Append("=\"").Append(HttpUtility.HtmlAttributeEncode(attribute.Value)).Append('"');

            if (renderMode == TagRenderMode.SelfClosing)
                return html.Append(" />").ToString();
            html.Append('>');
            // StartTag stops after '>' and leaves the inner HTML and closing tag to the caller.
            // Normal falls through and writes both.
            if (renderMode == TagRenderMode.StartTag)
                return html.ToString();
            return html.Append(InnerHtml).Append("</").Append(TagName).Append('>').ToString();
        }
    }
}
