/*
 * Checks the current user's read rights on a search hit, which is either an EPiServer page
 * identified by id or a file in the EPiServer virtual file system. Each check returns quietly when
 * access is allowed or when the target cannot be resolved. It throws AccessDeniedException only
 * when the item exists and read access is refused.
 */
using System;
using EPiServer;
using EPiServer.Core;
using EPiServer.Global;
using EPiServer.Security;
using EPiServer.Web.Hosting;
using GallaTix.Common;

namespace GallaTix.EPiServer
{
    public interface IAccessCheck
    {
        void CheckPageAccess(string pageId, string url);
        void CheckFileAccess(string url);
    }

    public class EPiServerAccessCheck : IAccessCheck
    {
        public void CheckFileAccess(string url)
        {
            // The URL must be absolute, because a relative one makes the Uri constructor throw.
            var uri = new Uri(url);
            var path = uri.LocalPath;

            var file = GenericHostingEnvironment.VirtualPathProvider.GetFile(path) as UnifiedFile;

            // Unknown paths are logged and let through rather than denied.
            if (file == null)
            {
                Logger.Instance.Warn(string.Format("The path '{0}' does not exist in the EPiServer file system", path));
                return;
            }

            if (!file.QueryDistinctAccess(AccessLevel.Read))
            {
                throw new AccessDeniedException();
            }
        }

        PageReference GetPageReference(string documentID)
        {
            // Null becomes empty, and text that is still not an integer after trimming yields the
            // empty page reference; " 42 " gives page 42.
            documentID = documentID ?? string.Empty;
            int result = 0;
            if (Int32.TryParse(documentID.Trim(), out result))
            {
                return new PageReference(result);
            }

            return PageReference.EmptyReference;
        }

        public void CheckPageAccess(string pageId, string url)
        {
            var convertedToInternal = UrlRewriteProvider.ConvertToInternal(new UrlBuilder(url));
            if (!convertedToInternal) //The hit came from a physical page (eg a legacy aspx site or similar hosted inside the virtual site) 
            {
                return;
            }

            int documentId;
            // Unlike GetPageReference, this does not trim, so " 42" fails here and the hit is let
            // through with a warning.
            if (!int.TryParse(pageId, out documentId))
            {
                Logger.Instance.Warn(string.Format("the episerver page id was not a valid int {0}", pageId));
                return;
            }

            var page = DataFactory.Instance.GetPage(new PageReference(documentId));
            if (!page.ACL.QueryDistinctAccess(AccessLevel.Read))
            {
                throw new AccessDeniedException();
            }
        }
    }
}
