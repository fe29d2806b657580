/*
 * Holds a start and end DateTime pair; the constructor sets both and nothing checks their order.
 */
using System;

namespace GallaTix.Domain
{
    public class DocumentDateInterval
    {
        public DocumentDateInterval(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }
}
