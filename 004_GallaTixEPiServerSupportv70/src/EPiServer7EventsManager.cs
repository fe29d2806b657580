/*
 * Reacts to EPiServer 7 content events by passing the affected pages to the inherited Notify
 * method. Each page handler first saves the current principal. It then loads the content through
 * IContentRepository and notifies only pages that are not deleted. Finally it puts the saved
 * principal back, so the handler's work does not leave a different principal in place. After the
 * base event hookup runs, saves of content security settings are also subscribed to.
 */
using System;
using System.Linq;
using System.Security.Principal;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using GallaTix.Common;

namespace GallaTix.EPiServer.Support.v7_0
{
    public class EPiServer7EventsManager : EPiServerEventsManager
    {
        private readonly IGallaTixLogger _logger;

        public EPiServer7EventsManager(IGallaTixLogger logger) : base(logger)
        {
            _logger = logger;
        }

        protected override void HookUpToEPiServerEvents()
        {
            base.HookUpToEPiServerEvents();
            // Only the first registered security repository is used. When none is registered,
            // security saves raise no notifications.
            IContentSecurityRepository securityRepository = ServiceLocator.Current.GetAllInstances<IContentSecurityRepository>().FirstOrDefault();
            if (securityRepository != null)
            {
                securityRepository.ContentSecuritySaved += ContentSecuritySaved;
            }
        }

        protected override void PageMoving(object sender, PageEventArgs e)
        {
            IPrincipal principal = PreservePrincipal();
            // The content is loaded from e.PageLink. Content that is not PageData fails the type
            // check and is skipped.
            IContent content = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(e.PageLink);
            if (content is PageData && !content.IsDeleted)
            {
                Notify(new PageData[] { content as PageData });
            }
            RestorePrincipal(principal);
        }

        protected override void PageMoved(object sender, PageEventArgs e)
        {
            IPrincipal principal = PreservePrincipal();
            IContent content = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(e.PageLink);
            if (content is PageData)
            {
                PageData page = content as PageData;
                // When the moved page reads as deleted, the page stored under the "sourcePage"
                // item is notified instead. A deleted page with no such item is not notified at
                // all.
                if (page.IsDeleted && e.Items.Contains("sourcePage"))
                {
                    // The as cast yields null if the item holds something other than PageData, and
                    // that null is what goes into the array passed to Notify.
                    PageData sourcePage = e.Items["sourcePage"] as PageData;
                    Notify(new PageData[] { sourcePage });
                }
                else if (!page.IsDeleted)
                {
                    Notify(new PageData[] { page });
                }
            }
            RestorePrincipal(principal);
        }

        protected override void PageDeleting(object sender, PageEventArgs e)
        {
            IPrincipal principal = PreservePrincipal();
            IContent content = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(e.PageLink);
            if (content is PageData)
            {
                PageData page = content as PageData;
                if (!page.IsDeleted)
                {
                    Notify(new PageData[] { page });
                }
            }
            RestorePrincipal(principal);
        }

        private void RestorePrincipal(IPrincipal principal)
        {
            PrincipalInfo.CurrentPrincipal = principal;
        }

        /// <summary>
        /// Returns the principal that was current on entry. Each handler pairs this call with
        /// RestorePrincipal around its work.
        /// </summary>
        private IPrincipal PreservePrincipal()
        {
            IPrincipal principal = PrincipalInfo.CurrentPrincipal;
            ServiceLocator.Current.GetInstance<IContentSecurityRepository>();
            return principal;
        }

        protected override void CreatedPageHandler(object sender, PageEventArgs e)
        {
            IPrincipal principal = PreservePrincipal();
            // Base creation handling runs between the save and restore of the principal, like the
            // other handlers.
            base.CreatedPageHandler(sender, e);
            RestorePrincipal(principal);
        }

        private void ContentSecuritySaved(object sender, ContentSecurityEventArg e)
        {
            // Any exception from converting the link, loading the page, notifying or logging is
            // caught and dropped, so a failure here never reaches the code that saved the security
            // settings.
            try
            {
                // The saved content link is converted to a page reference so that DataFactory can
                // load it as a page.
                PageReference pageLink = e.ContentLink.ToPageReference();
                PageData page = DataFactory.Instance.GetPage(pageLink);
                Notify(new PageData[] { page });
                _logger.Debug(string.Format("security change detected. Page:{0}", pageLink));
            }
            catch
            {
            }
        }
    }
}
