/*
 * A request for the top popular queries in one language. StatisticsType is fixed to "topQueries".
 */
namespace GallaTix.Domain
{
    public class PopularQueriesRequest
    {
        public int NumberOfQueries { get; set; }
        public string Language { get; set; }
        public string StatisticsType { get { return "topQueries"; } }

        public PopularQueriesRequest(string language, int numberOfQueries)
        {
            NumberOfQueries = numberOfQueries;
            Language = language;
        }
    }
}
