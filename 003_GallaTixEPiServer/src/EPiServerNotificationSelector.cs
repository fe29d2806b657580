/*
 * Accepts a page for notification only when it is non-null and has a non-empty link URL.
 */
using EPiServer.BaseLibrary;
using EPiServer.Core;
using GallaTix.Extensions;
using GallaTix.UI;

namespace GallaTix.EPiServer
{
    public class EPiServerNotificationSelector : NotificationSelector<PageData>
    {
        public override bool AcceptsNotifications(PageData data)
        {
            return data != null && !string.IsNullOrEmpty(data.LinkURL);
        }
    }
}
