using System;
using GallaTix.Extensions;

namespace GallaTix.Stubs
{
    class TestHttpSearchIndexNotificationSelector : NotificationSelector<string>
    {
        public override bool AcceptsNotifications(string data)
        {
            // Case-sensitive prefix test; a null value throws.
            return data.StartsWith("http://");
        }
    }

    class TestFtpSearchIndexNotificationSelector : NotificationSelector<string>
    {
        public override bool AcceptsNotifications(string data)
        {
            return data.StartsWith("ftp://");
        }
    }
}
