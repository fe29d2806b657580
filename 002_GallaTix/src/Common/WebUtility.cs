/*
 * Supplies an HttpContextBase for any caller. An injected context wins; otherwise the live request
 * context is wrapped, or a new context is built when there is no request.
 */
using System.IO;
using System.Security.Principal;
using System.Web;

namespace GallaTix.Common
{
    public class WebUtility
    {
        private static HttpContextBase _context;

        internal static HttpContextBase _internalContext;

        public static HttpContextBase Context
        {
            get
            {
                if (_internalContext != null)
                {
                    return _internalContext;    
                }

                // A new wrapper is created on every read, and nothing is kept from one call to the
                // next.
                if (HttpContext.Current != null)
                {
                    _context = new HttpContextWrapper(HttpContext.Current);
                }
                else
                {
                    _context = BuildContext();
                }

                return _context;
            }

            internal set
            {
                _internalContext = value;
            }
        }

        private static HttpContextWrapper BuildContext()
        {
            // Assigning HttpContext.Current means later reads wrap this context instead of
            // building another. The user is an unauthenticated identity with an empty name and no
            // roles.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://tempuri.org", ""),
                                                  new HttpResponse(new StringWriter()));

            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]);

            return new HttpContextWrapper(HttpContext.Current);
        }
    }
}
