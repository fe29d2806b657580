/*
 * Internal, since no access modifier is given; carries a settable integer Weight.
 */
namespace GallaTix.Domain
{
    interface IWeightable
    {
        int Weight { get; set; }
    }
}
