/*
 * File formats with explicit jumps: Word is 5 and Image is 20, so values 4 and 9 to 19 match no
 * member.
 */
namespace GallaTix.Domain
{
    public enum FileFormatTypes
    {
        AnyFileFormat,
        Html,
        Text,
        Pdf,
        Word = 5,
        Excel,
        Powerpoint,
        Rtf,
        Image = 20
    }
}
