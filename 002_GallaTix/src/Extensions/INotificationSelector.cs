/*
 * Decides from an arbitrary object whether notifications are accepted.
 */
namespace GallaTix.Extensions
{
    public interface INotificationSelector : IGallaTixOverridable
    {
        bool AcceptsNotifications(object data);
    }
}
