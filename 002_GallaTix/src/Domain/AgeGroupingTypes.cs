/*
 * Age ranges ordered from Any (0) through Today, Yesterday, Week and Month to Year (5).
 */
namespace GallaTix.Domain
{
    public enum AgeGroupingTypes
    {
        Any,
        Today,
        Yesterday,
        Week,
        Month,
        Year
    }
}
