/*
 * Click registration kinds; the default value 0 is Hit, while NotSet is 4.
 */
namespace GallaTix.Domain
{
    public enum ClickRegistrationTypes
    {
        Hit,
        BestBet,
        PageLoad,
        Conversion,
        NotSet,
    }
}
