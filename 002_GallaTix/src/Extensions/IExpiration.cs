/*
 * Overridable check that decides expiry from a nullable last-cached time.
 */
using System;

namespace GallaTix.Extensions
{
    public interface IExpiration : IGallaTixOverridable
    {
        bool Expired(DateTime? lastCached);
    }
}
