/*
 * Tells the search engine which pages changed. When notifications are enabled, Execute turns each
 * page the selector accepts into an absolute friendly URL. It builds that URL from the current
 * request's scheme and port, the configured site host and the page's link, then sends all URLs in
 * one Notify call. The rewrite provider and site host are read lazily from the global settings
 * unless set first.
 */
using System;
using System.Collections.Generic;
using GallaTix.Common;
using GallaTix.Extensions;
using EPiServer.Configuration;
using EPiServer.Core;
using EPiServer;
using EPiServer.Web;
using GallaTix.Extensions.Internal;

namespace GallaTix.EPiServer
{
    public class EPiServerNotificationManager : IGallaTixOverridable
    {
        private readonly GallaTixSearchIndexConfiguration _gallaTixSearchIndexConfiguration;
        private readonly INotificationProvider _notificationProvider;
        private readonly EPiServerNotificationSelector _selector;
        private UrlRewriteProvider _urlRewriteProvider;
        private string _ePiServerSiteUrl;

        public IGallaTixLogger Logger { get; set; }

        internal GallaTixSearchIndexConfiguration SearchIndexConfiguration
        {
            get { return _gallaTixSearchIndexConfiguration; }
        }

        internal UrlRewriteProvider UrlRewriteProvider
        {
            get
            {
                if (_urlRewriteProvider == null)
                {
                    // Falls back to the global provider on first use and keeps it.
                    _urlRewriteProvider = Global.UrlRewriteProvider;
                }
                return _urlRewriteProvider;
            }
            set { _urlRewriteProvider = value; }
        }

        internal string EPiServerSiteUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_ePiServerSiteUrl))
                {
                    // Only the host is taken from the site setting; scheme and port come from the
                    // current request in Execute.
                    _ePiServerSiteUrl = Settings.Instance.SiteUrl.Host;
                }
                return _ePiServerSiteUrl;
            }
            set { _ePiServerSiteUrl = value; }
        }

        public EPiServerNotificationManager(GallaTixSearchIndexConfiguration gallaTixSearchIndexConfiguration, INotificationProvider notificationProvider, EPiServerNotificationSelector selector)
        {
            _gallaTixSearchIndexConfiguration = gallaTixSearchIndexConfiguration;
            _notificationProvider = notificationProvider;
            _selector = selector;
        }

        public virtual void Execute(List<PageData> items)
        {
            if (!_gallaTixSearchIndexConfiguration.EnableNotifications)
            {
                return;
            }
            
            var pageUrls = new List<Uri>();

            items.ForEach(p =>
            {
                if (_selector.AcceptsNotifications(p))
                {
                    // Needs a current HTTP request, since scheme and port are copied from it.
                    var address = new UriBuilder(WebUtility.Context.Request.Url.Scheme, EPiServerSiteUrl, WebUtility.Context.Request.Url.Port);

                    Logger.Debug(string.Format("For debugging purposes, ensure that the GallaTix engine is able to resolve the url {0}", address.ToString()));
                    Logger.Debug(string.Format("In scenarios where the GallaTix engine is unable to resolve the url {0}, you could configure this as an Alias in GallaTix.", address.ToString()));
                    
                    var siteUri = new Uri(address.ToString());

                    var baseUri = new Uri(siteUri, p.LinkURL);
                    
                    pageUrls.Add(new Uri(AddTrailingSlash(GetFriendlyURL(baseUri.AbsoluteUri, p.PageLink))));
                }
            });

            // No call is made when no page was accepted.
            if (pageUrls.Count > 0)
            {
                _notificationProvider.Notify(pageUrls.ToArray());
            }
        }

        private string AddTrailingSlash(string url)
        {
            if (!url.EndsWith("/") && string.IsNullOrEmpty(UrlRewriteProvider.FriendlyUrlExtension))
            {
                return string.Format("{0}/", url);
            }
            return url;
        }

        private string GetFriendlyURL(string url, PageReference pageLink)
        {
            var urlBuilder = new UrlBuilder(url);
            UrlRewriteProvider.ConvertToExternal(urlBuilder, pageLink, System.Text.Encoding.UTF8);
            string relativeUrl = urlBuilder.Uri.AbsoluteUri;
            if(relativeUrl.EndsWith("/"))
            {
                relativeUrl = relativeUrl.Remove(relativeUrl.LastIndexOf("/"));
            }

            return relativeUrl;
        }
    }
}
