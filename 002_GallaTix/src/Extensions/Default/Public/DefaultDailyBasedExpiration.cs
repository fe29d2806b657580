/*
 * Treats a cache entry as expired when it has no timestamp or at least 24 hours have passed since
 * it. An entry cached at 09:00 and checked at 08:59 the next day is still fresh.
 */
using System;

namespace GallaTix.Extensions.Default.Public
{
   public class DefaultDailyBasedExpiration: IExpiration
    {
        public bool Expired(DateTime? lastCached)
        {
            if (lastCached == null) return true;
            return (Common.SystemTime.Now - lastCached.Value).TotalDays >= 1;
        }
    }
}
