/*
 * Sends notifications for URLs; params lets callers pass zero or more, and a bool is returned.
 */
using System;
namespace GallaTix.Extensions
{
    public interface INotificationProvider : IGallaTixOverridable
    {
        bool Notify(params Uri[] urls);
    }
}
