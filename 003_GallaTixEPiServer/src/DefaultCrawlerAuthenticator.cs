/*
 * Decides whether a request may act as the crawler: its user agent must equal a configurable
 * string and its client address must be in a shared allow-list. The static constructor seeds both
 * values before any instance exists. HasAccess requires both checks to pass, and any caller can
 * extend the static list at runtime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using GallaTix.Extensions;
using GallaTix.UI;

namespace GallaTix.EPiServer
{
    public interface ICrawlerAuthenticator : IGallaTixOverridable
    {
        bool HasAccess(CommandData context);
    }
    

    public class DefaultCrawlerAuthenticator : ICrawlerAuthenticator
    {

        /// <summary>
        /// Static and shared by every instance, so an address added through
        /// AllowedUserHostAddresses affects all later checks.
        /// </summary>
        static List<string> _allowedUserHostAddresses = new List<string>();

        static DefaultCrawlerAuthenticator()
        {
            AllowedCrawlerUserAgent = "GallaTixCrawler/1.0";

            AllowedUserHostAddresses.AddRange(GetAllLocalAddresses());
        }
        
        /// <summary>
        /// Lists the IPv4 and IPv6 unicast addresses of every network interface as strings and
        /// drops all other address families.
        /// </summary>
        internal static IEnumerable<string> GetAllLocalAddresses()
        {
            return (from adapter in NetworkInterface.GetAllNetworkInterfaces()
                    let properties = adapter.GetIPProperties()
                    from unicastAddress in properties.UnicastAddresses
                    select new { properties, unicastAddress } into d
                    where d.unicastAddress.Address.AddressFamily == AddressFamily.InterNetworkV6 || d.unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork
                    select d.unicastAddress.Address.ToString()).ToArray();
        }

        public static string AllowedCrawlerUserAgent
        {
            get; set;
        }
        public static List<string> AllowedUserHostAddresses
        {
            get { return _allowedUserHostAddresses;}
        }

        public virtual bool HasAccess(CommandData parameters)
        {
            return IsAllowedUserAgent(parameters.UserAgent) && IsAllowedAddress(parameters.UserHostAddress);
        }

        /// <summary>
        /// Uses an exact, case-sensitive string match, so the request address must be written the
        /// way IPAddress.ToString writes it.
        /// </summary>
        protected bool IsAllowedAddress(string hostAddress)
        {
            return AllowedUserHostAddresses.Contains(hostAddress);
        }

        /// <summary>
        /// A null or empty configured agent denies every request; otherwise the comparison ignores
        /// case.
        /// </summary>
        protected bool IsAllowedUserAgent(string userAgent)
        {
            return !string.IsNullOrEmpty(AllowedCrawlerUserAgent) && string.Equals(userAgent, AllowedCrawlerUserAgent, StringComparison.OrdinalIgnoreCase);
        }

    }
}
