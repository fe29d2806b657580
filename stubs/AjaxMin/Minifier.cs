// Stand-in for the Microsoft Ajax Minifier, which no registry serves: the Minifier that
// EmbeddedResourceCommand calls, handing on to NUglify.
using NUglify;

namespace Microsoft.Ajax.Utilities
{
    public class Minifier
    {
        public string MinifyJavaScript(string source)
        {
            return Uglify.Js(source).Code;
        }

        public string MinifyStyleSheet(string source)
        {
            return Uglify.Css(source).Code;
        }
    }
}
