using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WsBet = GallaTix.Domain.WebService.Bet;

namespace GallaTix.Domain
{
    /// <summary>
    /// A "Bet" served by the search service.
    /// </summary>
    public class BestBet
    {
        /// <summary>
        /// Gets the "ordinal number" of the bet.
        /// </summary>
        public int OrdinalNumber { get; private set; }
        
        /// <summary>
        /// Gets the title of the bet.
        /// </summary>
        public string Title { get; private set; }
        
        /// <summary>
        /// Gets the description of the bet.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this bet is external.
        /// </summary>
        /// <value>
        /// <c>true</c> if is external; otherwise, <c>false</c>.
        /// </value>
        public bool IsExternal { get; private set; }

        /// <summary>
        /// Gets the language key for this result. This key can be used against the indexedPropertiesByFields for 
        /// a search result.
        /// </summary>
        /// <value>
        /// The language key.
        /// </value>
        public string Language { get; private set; }
        
        /// <summary>
        /// Gets the URL of the bet.
        /// </summary>
        public Uri Url { get; private set; }

        internal BestBet(int ordinalNumber, string title, string description, bool isExternal, string language, Uri url)
        {
            OrdinalNumber = ordinalNumber;
            Title = title;
            Description = description;
            IsExternal = isExternal;
            Language = language;
            Url = url;
        }

        internal static BestBet Create(WsBet bestBet, SearchContext searchContext)
        {
            // A null bet is rejected; the array overload below filters nothing, so a null element
            // in the array also throws.
            if (bestBet == null) throw new ArgumentNullException("bestBet");

            // betNr is shifted by one, so a service value of 0 becomes ordinal 1.
            return new BestBet(
                bestBet.betNr + 1, 
                bestBet.title, 
                bestBet.description, 
                bestBet.isExternal,
                Facet.GetLanguageKeyFromId(bestBet.langId, searchContext.Facets),
                DecodeUrl(bestBet.url));
        }

        internal static IList<BestBet> Create(WsBet[] bestBets, SearchContext searchContext)
        {
            // A null array from the service is treated as empty, giving an empty list rather than
            // null.
            bestBets = bestBets ?? new WsBet[0];
            return bestBets
                .ToList()
                .ConvertAll(bet => Create(bet, searchContext));
        }
        
        private static Uri DecodeUrl(string url)
        {
            try
            {
                // The service sends the URL encoded; decoding first lets Uri parse it.
                var decodedUrl = HttpUtility.UrlDecode(url);
                return new Uri(decodedUrl);
            }
            catch(UriFormatException)
            {
                // A URL that is not a valid absolute URI yields a null Url instead of failing the
                // whole result.
                return null;
            }
        }
    }
}
