/*
 * Query kinds covering words, a phrase, or both; NotSet is last, value 3.
 */
namespace GallaTix.Domain
{
    public enum SearchQueryType
    {
        Word,
        Phrase,
        WordAndPhrase,
        NotSet
    }
}
