/*
 * Subscribes once to the EPiServer DataFactory events for published, deleting, moving and moved
 * pages. It forwards each affected page to every EPiServerNotificationManager resolved through
 * IoC. Execute() does the subscription, and the static _hasInitialized flag makes later calls on
 * any instance do nothing, so handlers are not attached twice in the app domain. Each handler
 * loads or reads the page, decides whether it should be reported and calls Notify. Exceptions are
 * caught and logged through the injected logger rather than passed back to the EPiServer caller.
 */
using System;
using System.Linq;
using System.Web.SessionState;
using EPiServer;
using EPiServer.Core;
using GallaTix.Common;
using GallaTix.Configuration;
using GallaTix.EPiServer.CmsAdmin;
using GallaTix.Extensions;

namespace GallaTix.EPiServer
{
    public class EPiServerEventsManager : IGallaTixInitialized, IGlobalService, IGallaTixOverridable, IRequiresSessionState
    {
        /// <summary>
        /// Static, so it is shared by all instances and stays set when a new manager is created.
        /// </summary>
        private static bool _hasInitialized;
        private readonly IGallaTixLogger _logger;

        public EPiServerEventsManager(IGallaTixLogger logger)
        {
            _logger = logger;
        }

        protected virtual void HookUpToEPiServerEvents()
        {
            DataFactory.Instance.PublishedPage += CreatedPageHandler;
            DataFactory.Instance.DeletingPage += PageDeleting;
            DataFactory.Instance.MovingPage += PageMoving;
            DataFactory.Instance.MovedPage += PageMoved;
        }

        /// <summary>
        /// When the target is not deleted, the moved page itself is reported; when it is deleted
        /// and no "sourcePage" item exists, nothing is reported.
        /// </summary>
        protected virtual void PageMoved(object sender, PageEventArgs e)
        {
            try
            {
                var moveToPage = DataFactory.Instance.GetPage(e.PageLink);

                if (moveToPage.IsDeleted && e.Items.Contains("sourcePage"))
                {
                    // the target page of the move operation is marked as 
                    // deleted and the page to be moved would be stored in Items collection
                    // under the key "sourcePage"
                    var sourcePageToMove = e.Items["sourcePage"] as PageData;

                    Notify(sourcePageToMove);
                }
                else if (moveToPage.IsDeleted == false)
                {
                    Notify(moveToPage);
                }
            }
            catch (Exception ex)
            {
                _logger.Exception(ex);
            }
        }

        /// <summary>
        /// Runs before the move, so the page is reported as loaded from its location at that point;
        /// deleted pages are skipped.
        /// </summary>
        protected virtual void PageMoving(object sender, PageEventArgs e)
        {
            try
            {
                var movePage = DataFactory.Instance.GetPage(e.PageLink);

                if (movePage != null && movePage.IsDeleted == false)
                {
                    Notify(movePage);
                }
            }
            catch (Exception ex)
            {
                _logger.Exception(ex);
            }
        }

        /// <summary>
        /// Each manager receives its own list, since page.ToList() runs inside the lambda once per
        /// manager.
        /// </summary>
        protected virtual void Notify(params PageData[] page)
        {
            try
            {
                var notificationManagers = IoC.GetAll<EPiServerNotificationManager>();

                if (notificationManagers == null)
                {
                    throw new ArgumentNullException("EPiServerEventsManager", "No notification managers registered in the system.");
                }

                notificationManagers.ToList().ForEach(nm => nm.Execute(page.ToList()));
            }
            catch (Exception ex)
            {
                _logger.Exception(ex);
            }
        }

        protected virtual void PageDeleting(object sender, PageEventArgs e)
        {
            try
            {
                var page = DataFactory.Instance.GetPage(e.PageLink);

                if (page.IsDeleted == false)
                {
                    Notify(page);
                }
            }
            catch (Exception ex)
            {
                _logger.Exception(ex);
            }
        }

        protected virtual void CreatedPageHandler(object sender, PageEventArgs e)
        {
            try
            {
                _logger.Info(string.Format("The following page was published / deleted: '{0}'", e.Page.PageName));

                if (e.Page == null)
                {
                    return;
                }

                // Uses the indexing job's rule, so a page whose start and stop dates both lie in
                // the future is not reported now.
                if (GallaTixIndexingJob.PageIsEligibleForNotification(e.Page.StartPublish, e.Page.StopPublish))
                {
                    _logger.Info(string.Format("GallaTix notified of change to page: {0}", e.Page.PageName));
                    Notify(e.Page);
                }
            }
            catch (Exception ex)
            {
                _logger.Exception(ex);
            }
        }

        public void Execute()
        {
            if (_hasInitialized == true) return;

            HookUpToEPiServerEvents();

            _hasInitialized = true;
        }
    }
}
