using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.StandIn;
using GallaTix.Common;
using GallaTix.EPiServer.CmsAdmin;
using GallaTix.Extensions;
using Xunit;

namespace GallaTix.EPiServer.Tests
{
    /// <summary>
    /// The integration's jobs in example/cms as its configuration joins them: the CMS stand-in
    /// changes pages and runs the job in the site's domain, and the search server stand-in answers
    /// (its statistics page lists the URLs it was notified of and each query's user tokens).
    /// Outside a request a notified URL has the site URL's host and port 80.
    /// </summary>
    public class CmsJobTests : IClassFixture<CmsSite>
    {
        /// <summary>
        /// Notified URLs use the site URL's host with port 80, which the URL leaves out.
        /// </summary>
        private const string Site = "http://127.0.0.1/";
        private readonly CmsSite _site;

        public CmsJobTests(CmsSite site)
        {
            _site = site;
            // The CMS stand-in starts (and loads its pages) at the site's first request.
            _site.Get("home/");
        }

        [Fact]
        public void PublishAccessRightsAndDeletionNotifyThePagesUrl()
        {
            var before = Notified().Count;

            _site.Run(() =>
            {
                CmsData.Publish(3, null, "<p>New bicycles every spring.</p>");
                CmsData.SaveAcl(5, "Everyone:Read;Administrators:FullAccess");
                CmsData.Delete(CmsData.Create(3, "Autumn sale", "<p>Sale.</p>").PageLink.ID);
                return 0;
            });

            // Page 3 publishing gives home/ and page 5's access list gives warranty/. The page
            // created under page 3 and then deleted accounts for the last two entries, both at its
            // own URL.
            Assert.Equal(new[] { Site + "home/", Site + "home/warranty/", Site + "home/autumn-sale/", Site + "home/autumn-sale/" }, Notified().Skip(before));
        }

        [Fact]
        public void JobNotifiesOnlyThePagesWhoseWindowChangedSinceItsLastRun()
        {
            _site.Run(() =>
            {
                // A first run fixes the point from which the later run looks for changed windows.
                RunJob();
                // Page 8 goes live in a second: its publish notifies nothing, the job's next run does.
                CmsData.Publish(8, null, null, DateTime.Now.AddSeconds(1));
                return 0;
            });
            var before = Notified().Count;
            // Waiting 1.5 seconds moves page 8's start, set one second ahead, past the previous
            // run and before the next one.
            Thread.Sleep(1500);

            var report = _site.Run(RunJob);

            // Only page 8 crossed its window since the previous run, so the report counts one
            // page.
            Assert.Contains("1 pages to be indexed.", report);
            Assert.Equal(new[] { Site + "home/spring-campaign/" }, Notified().Skip(before));
        }

        [Fact]
        public void FileMetaDataAnswersTheCrawlerAndRefusesOtherCallers()
        {
            const string path = "filemetadata.gallatix", query = "path=/Documents/price-list.txt";

            // The last two arguments give the user agent and the client address; between the three
            // calls only one of them changes at a time.
            var crawler = _site.Get(path, query, "GallaTixCrawler/1.0", "127.0.0.1");
            var local = _site.Get(path, query, "Mozilla/5.0", "127.0.0.1");
            var unlisted = _site.Get(path, query, "GallaTixCrawler/1.0", "192.0.2.7");

            Assert.Equal(200, crawler.Status);
            Assert.Contains(Meta("Title", "Price list"), crawler.Text);
            Assert.Contains(Meta("Author", "Anna Berg"), crawler.Text);
            // Dates are written in local time with their offset, so the expected values are built
            // the same way through Date.
            Assert.Contains(Meta("Revised", Date(2013, 3, 2, 12)), crawler.Text);
            Assert.Contains(Meta("Published", Date(2013, 3, 1, 12)), crawler.Text);
            // The access list is given as quoted lower-case role names, here the single
            // 'everyone'.
            Assert.Contains(Meta("ACL", "'everyone'"), crawler.Text);
            // The crawler's user agent counts only from a listed address.
            foreach (var other in new[] { local, unlisted })
            {
                Assert.NotEqual(200, other.Status);
                // A refused caller must get no EPI. meta tag, whatever the status.
                Assert.DoesNotContain("EPI.", other.Text);
            }
        }

        [Fact]
        public void RestrictedPagesHitIsRemovedForAnonymousAndKeptForAnAdministrator()
        {
            // The search server indexes page 7 (Administrators only) as the site shows it to an
            // administrator, served from a URL of this test.
            var html = _site.Get("home/administration-notes/", "login=admin:secret").Text;
            string url;
            // Serve hands back the base URL it listens on through url.
            var listener = Serve(html, out url);
            try
            {
                // Notify returns true on success. The served HTML is page 7 as an administrator
                // sees it, so the indexed hit carries page 7's rights.
                Assert.True(_site.Run(u => IoC.GetFirst<INotificationProvider>().Notify(new Uri(u)), url + "home/administration-notes/"));

                // Anonymous search must drop the hit; the test server's URL identifies it.
                Assert.DoesNotContain(url, _site.Get("Default.aspx", "query=internal").Text);
                Assert.Contains(url + "home/administration-notes/", _site.Get("Default.aspx", "query=internal&login=admin:secret").Text);
            }
            finally
            {
                // Closing the listener ends the accept chain in Serve.
                listener.Close();
            }
        }

        [Fact]
        public void HitOfADeletedPageIsRemoved()
        {
            // The index still holds a page that was deleted (id 99), at a URL that now leads to
            // another page: its rights cannot be checked.
            string url;
            // The EPI.ID tag names page 99, which no longer exists, while the served path is page
            // 5's warranty URL.
            var listener = Serve("<html><head><title>Old warranty</title><meta content=\"99\" name=\"EPI.ID\" /></head><body>Lapsed quibbleguard warranty.</body></html>", out url);
            try
            {
                Assert.True(_site.Run(u => IoC.GetFirst<INotificationProvider>().Notify(new Uri(u)), url + "home/warranty/"));

                // Even anonymous search must not show it, since rights for an unknown ID cannot be
                // checked.
                Assert.DoesNotContain(url, _site.Get("Default.aspx", "query=quibbleguard").Text);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void SearchRequestCarriesTheUsersRolesAndName()
        {
            _site.Get("Default.aspx", "query=frame");
            _site.Get("Default.aspx", "query=battery&login=editor:secret");

            Assert.Equal("'everyone','anonymous'", Tokens("frame"));
            // An anonymous list ends with 'anonymous'; a signed-in user's list adds that user's
            // roles and name after 'everyone' and 'authenticated'.
            Assert.Equal("'everyone','authenticated','webeditors','editor','editor'", Tokens("battery"));
        }

        [Fact]
        public void PageShowsItsMetaTagsAndTheAccessListOnlyToTheCrawlerWhenSet()
        {
            var page = _site.Get("home/electric-bicycles/").Text;
            // Page 4's revised, modified and published dates all equal this time, so one value
            // serves the three date tags.
            var date = Date(2013, 1, 2, 9);

            foreach (var tag in new[]
            {
                Meta("Title", "Electric bicycles"), Meta("Revised", date), Meta("Modified", date), Meta("Published", date), Meta("ID", "4"),
                Meta("Author", "Anna Berg"), Meta("Language", "en"), Meta("Description", "Electric bicycles with a long range battery."),
                Meta("Keywords", "electric bicycle, battery"), Meta("Category", "Products"), Meta("Category", "Products; Bicycles")
            })
                Assert.Contains(tag, page);
            // A visitor's ordinary request shows no access list.
            Assert.DoesNotContain("EPI.ACL", page);

            // An in-memory page 7 whose access list grants only Administrators full access.
            var restricted = new PageData { PageLink = new PageReference(7), ACL = new AccessControlList(new[] { new RawACE("Administrators", AccessLevel.FullAccess) }) };
            Func<string, string> tagsFor = user =>
            {
                // The current principal is swapped for one with the given name and no roles, then
                // restored in finally so later code sees the original.
                var principal = PrincipalInfo.CurrentPrincipal;
                PrincipalInfo.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(user), new string[0]);
                // With PrintACL set, the list is printed only when the current user's name equals
                // CrawlerUserName.
                try { return new PageMetaDataHandler { PrintACL = true, CrawlerUserName = "crawler" }.GenerateMetaTags((object)restricted); }
                finally { PrincipalInfo.CurrentPrincipal = principal; }
            };
            Assert.Contains(Meta("ACL", "'administrators'"), tagsFor("crawler"));
            // An empty name, as for an anonymous user, gets no list.
            Assert.DoesNotContain("EPI.ACL", tagsFor(""));
        }

        [Fact]
        public void PublishNotifiesWhileTheWindowHoldsOrOnceItHasEnded()
        {
            var now = DateTime.Now;

            // The arguments are start and stop publish: a live page and one whose window has ended
            // both qualify; a window starting tomorrow does not.
            Assert.True(GallaTixIndexingJob.PageIsEligibleForNotification(now.AddDays(-1), DateTime.MaxValue));
            Assert.True(GallaTixIndexingJob.PageIsEligibleForNotification(now.AddDays(-2), now.AddDays(-1)));
            Assert.False(GallaTixIndexingJob.PageIsEligibleForNotification(now.AddDays(1), now.AddDays(2)));
        }

        [Fact]
        public void JobSelectsThePagesWhoseStartOrStopFellSinceTheLastRun()
        {
            var now = DateTime.Now;
            // Builds a page whose start and stop are offsets in hours from now.
            Func<int, int, bool, PageData> page = (start, stop, deleted) =>
                new PageData { StartPublish = now.AddHours(start), StopPublish = now.AddHours(stop), IsDeleted = deleted };
            var started = page(-1, 100, false);
            var stopped = page(-3, -1, false);
            var liveAllAlong = page(-3, 100, false);
            var future = page(1, 100, false);
            var endedBefore = page(-5, -3, false);
            var deleted = page(-1, 100, true);

            // The last run was 2 hours ago. started (start -1h) and stopped (stop -1h) changed
            // since then; liveAllAlong started at -3h, future starts at +1h, endedBefore stopped
            // at -3h, and the deleted page is left out despite its -1h start.
            var selected = GallaTixIndexingJob.FindPagesToBeNotified(now.AddHours(-2), new List<PageData> { started, stopped, liveAllAlong, future, endedBefore, deleted });

            // The comparison is ordered, so the result must keep the input order.
            Assert.Equal(new[] { started, stopped }, selected);
        }

        [Fact]
        public void MoveToTheRecycleBinNotifiesThePageBeforeTheMoveAndItsSourceAfter()
        {
            var before = Notified().Count;

            _site.Run(() =>
            {
                CmsData.MoveToRecycleBin(6);
                return 0;
            });

            // In the recycle bin the page has no friendly URL: the source page goes by its internal one.
            var urls = Notified().Skip(before).ToList();
            Assert.Equal(2, urls.Count);
            // The first URL is page 6's friendly URL from before the move, the second its internal
            // template URL after it.
            Assert.Equal(Site + "home/news/", urls[0]);
            // Only the prefix up to the id is fixed.
            Assert.StartsWith(Site + "Templates/Page.aspx?id=6", urls[1]);
        }

        private static string RunJob()
        {
            string report;
            // The job's report comes back through the out parameter.
            CmsHost.RunJob(typeof(GallaTixIndexingJob), out report);
            return report;
        }

        private static string Meta(string name, string content)
        {
            // The content is HTML-attribute-encoded as the page writes it, so values holding
            // quotes or ampersands still match.
            return string.Format("<meta content=\"{0}\" name=\"EPI.{1}\" />", HttpUtility.HtmlAttributeEncode(content), name);
        }

        private static string Date(int year, int month, int day, int hour)
        {
            // zzz appends the local offset, for example 2013-03-02T12:00:00+01:00 in a UTC+1 zone.
            return new DateTime(year, month, day, hour, 0, 0).ToString("yyyy-MM-ddTHH:mm:sszzz");
        }

        private string Stats()
        {
            // Each call downloads the statistics page afresh, decoded as UTF-8.
            return new WebClient { Encoding = Encoding.UTF8 }.DownloadString(string.Format("http://127.0.0.1:{0}/stats", _site.SearchPort));
        }

        private List<string> Notified()
        {
            // The lazy group takes the first ordered list after the Notified heading, and each
            // entry is HTML-decoded.
            var list = Regex.Match(Stats(), "<h2>Notified: \\d+</h2><ol>(.*?)</ol>").Groups[1].Value;
            return Regex.Matches(list, "<li>(.*?)</li>").Cast<Match>().Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToList();
        }

        private string Tokens(string query)
        {
            // The query text goes into the pattern unescaped, so it must hold no regex characters.
            // The columns are query, language, two counts and the tokens; no match yields an empty
            // string.
            var row = Regex.Match(Stats(), "<tr><td>" + query + "</td><td>en</td><td>\\d+</td><td>\\d+</td><td>(.*?)</td></tr>");
            return HttpUtility.HtmlDecode(row.Groups[1].Value);
        }

        /// <summary>
        /// Serves the HTML at every path of a free local port until the listener is closed.
        /// </summary>
        private static HttpListener Serve(string html, out string url)
        {
            // Port 0 lets the system choose a free port, which is read back and released for
            // HttpListener to take.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)port.LocalEndpoint).Port);
            port.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            AsyncCallback answer = null;
            answer = ar =>
            {
                // Once the listener is closed, EndGetContext throws, and the catch ends the chain
                // without queuing another accept.
                try
                {
                    var context = listener.EndGetContext(ar);
                    // The next accept is queued before answering, so that further requests keep
                    // being taken.
                    listener.BeginGetContext(answer, null);
                    var body = Encoding.UTF8.GetBytes(html);
                    context.Response.ContentType = "text/html; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // closed
                }
            };
            // Starts the accept chain, which each callback re-arms.
            listener.BeginGetContext(answer, null);
            return listener;
        }
    }
}
