using System;
using System.Linq;
using GallaTix.Domain.WebService;
using GallaTix.Extensions.Default;
using GallaTix.Common;
using GallaTix.UI;

namespace GallaTix.Extensions
{
    /// <summary>
    /// See interface documentation.
    /// </summary>
    public class NotificationProvider : INotificationProvider, IGallaTixOverridable, ILoggable
    {
        /// <summary>
        /// The translator turns URIs into the service request and the service reply into a bool.
        /// </summary>
        private readonly IGallaTixTranslator translator;
        internal readonly IGallaTixWebService webService;

        /// <summary>
        /// Gets or sets Logger.
        /// </summary>
        public IGallaTixLogger Logger { get; set; }

        /// <summary>
        /// Constructor of the Notification provider class
        /// </summary>
        /// <param name="webService">The underlying web service which will be utilized to notify the search provider</param>
        /// <param name="translator">The translator to translate the parameters to notify the search provider</param>
        public NotificationProvider(IGallaTixWebService webService, IGallaTixTranslator translator)
        {
            this.webService = webService;
            this.translator = translator;
        }


        /// <summary>
        /// See interface documentation.
        /// </summary>
        public bool Notify(params Uri[] urls)
        {
            // Each URL is logged before sending, so the log shows the attempt even when the call
            // fails.
            var message = "url notified: {0}";
            urls.ToList().ForEach(u => Logger.Debug(string.Format(message, u)));

            doNotifyRequest request = translator.ToNotifyRequest(urls);

            // Returns false when the call fails or the service does not report ok.
            return translator.ToNotifyResponse(webService.doNotify(request));
        }

        /// <summary>
        /// Compares two providers by the URL of the search server
        /// </summary>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Providers are equal when their web services point at the same configured URL. Null
            // and other types are never equal.
            if (!(obj is NotificationProvider))
            {
                return false;
            }

            return webService.GallaTixSearchIndexConfiguration.Url.Equals((obj as NotificationProvider).webService.GallaTixSearchIndexConfiguration.Url);
        }

        /// <summary>
        /// returns the hash value. It uses the URL of the search server
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash is built from the lowercased URL of the search server.
            return webService.GallaTixSearchIndexConfiguration.Url.ToLower().GetHashCode();
        }
    }
}
