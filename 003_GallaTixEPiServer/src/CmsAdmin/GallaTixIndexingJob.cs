/*
 * Finds pages whose publishing window opened or closed since the last successful run of this
 * scheduled job and hands them to every registered EPiServerNotificationManager. Execute() holds a
 * static lock and reads the newest successful run from the job log. It then loads every page under
 * the root, filters them with FindPagesToBeNotified and passes the result to Execute(managers,
 * pages), which returns early on an empty list. The returned string summarises which indices have
 * notifications enabled and gives the page counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;
using EPiServer;
using GallaTix.Common;
using System.Reflection;

namespace GallaTix.EPiServer.CmsAdmin
{
    [ScheduledPlugIn(DisplayName = "GallaTix Indexing Job", SortIndex = 0)]
    public class GallaTixIndexingJob
    {
	    static readonly object _lock = new object();

        /// <summary>
        /// Keeps a non-deleted page only when its start or stop date falls between the last run and
        /// now. Example with last run 09:00 and now 10:00: a page starting 09:30 is kept, and a
        /// page starting 08:00 and stopping 09:30 is kept. A page starting 08:00 and stopping after
        /// 10:00 is skipped because it was already live. With no earlier run the date is
        /// DateTime.MinValue, so every started page that is not deleted is kept.
        /// </summary>
        internal static List<PageData> FindPagesToBeNotified(DateTime lastSuccesfulJobDate, List<PageData> data)
        {
            var pagesToBeNotified = new List<PageData>();

            foreach (var page in data)
            {
                if (page.IsDeleted) continue;

                if (page.StartPublish < lastSuccesfulJobDate && page.StopPublish > SystemTime.Now)
                {
                    continue;
                }

                if (page.StartPublish > SystemTime.Now || page.StopPublish < lastSuccesfulJobDate)
                {
                    continue;
                }

                pagesToBeNotified.Add(page);
            }

            return pagesToBeNotified;
        }

        /// <summary>
        /// Returns true when either date lies before the current time, so a page whose start and
        /// stop are both in the future returns false.
        /// </summary>
        public static bool PageIsEligibleForNotification(DateTime startPublish, DateTime stopPublish)
        {
            bool forNotifications = false;

            DateTime currentTime = SystemTime.Now;

            if (startPublish < currentTime || stopPublish < currentTime)
            {
                forNotifications = true;
            }

            return forNotifications;
        }

        public static string Execute()
        {
            // The static lock keeps two runs from overlapping within this process.
            lock (_lock)
            {
                string resultMessage = string.Empty;
                
                try
                {
                    var pages = DataFactory.Instance.GetDescendents(PageReference.RootPage);
                    var data = new List<PageData>();
                    var lastSuccesfulJobDate = GetDateOfLastSuccessfulJob();
                    // Every descendant is loaded one by one with GetPage before filtering, so the
                    // work grows with the size of the whole page tree.
                    data = FindPagesToBeNotified(lastSuccesfulJobDate, pages.Select(r => DataFactory.Instance.GetPage(r)).ToList());

                    var notificationManagers = IoC.GetAll<EPiServerNotificationManager>();

                    Execute(notificationManagers.ToList(), data);

                    if (notificationManagers.Any(x => x.SearchIndexConfiguration.EnableNotifications) == false)
                    {
                        resultMessage = string.Format("Notifications disabled on all {0} bootstrapped search indices.", notificationManagers.Count());
                    }
                    else
                    {
                        notificationManagers.ToList().ForEach(y => resultMessage += y.SearchIndexConfiguration.EnableNotifications ? string.Format("Notifications enabled for {0}. ", y.SearchIndexConfiguration.Name) : string.Empty);
                        resultMessage += Environment.NewLine;
                    }

                    resultMessage += string.Format("The last previous run for this job was: {0}.", GetDateOfLastSuccessfulJob().ToString());
                    resultMessage += string.Format("{0}{1} pages in total.", Environment.NewLine, pages.Count);
                    resultMessage += string.Format("{0}{1} pages to be indexed.", Environment.NewLine, data.Count);

                }
                catch (Exception ex)
                {
                    resultMessage = string.Format("The job could not be completed. {0}", ex.ToString());
                    throw ex;
                }

                return resultMessage;
            }
        }

        /// <summary>
        /// Looks up this job's own scheduled-job record by method name, class and assembly, then
        /// takes the newest log row with Status 0. If there is none it returns default(DateTime),
        /// which is DateTime.MinValue.
        /// </summary>
        public static DateTime GetDateOfLastSuccessfulJob()
        {
            var type = typeof(GallaTixIndexingJob);
            var @class = type.FullName;
            var assembly = Assembly.GetAssembly(type).GetName().Name;

            ScheduledJob scheduledJob = ScheduledJob.Load("Execute", @class, assembly);
            DataTable log = scheduledJob.LoadLog();
            DataRow[] result = log.Select("Status = 0", "Exec DESC");

            DateTime lastesJobruntime = new DateTime();
            if (result.Length > 0)
            {
                lastesJobruntime = (DateTime)result[0]["Exec"];
            }

            return lastesJobruntime;
        }

        public static void Execute(List<EPiServerNotificationManager> notificationManagers, List<PageData> data)
        {
            if (notificationManagers == null)
            {
                throw new ArgumentNullException("notificationManagers", "No notification managers registered");
            }

            // A null or empty page list returns before any manager is called, while a null manager
            // list always throws.
            if (data == null || data.Count == 0)
            {
                return;
            }

            notificationManagers.ForEach(nm => nm.Execute(data));
        }
    }
}
