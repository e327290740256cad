// Stand-in for Plugin.Share and Plugin.Messaging: sharing and e-mail are device features, so these
// print what would be shared or mailed. Only the members that SolnoNix calls.
using System;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share
{
    public static class CrossShare
    {
        /// <summary>
        /// Fixed true here; the real plugin reports whether the platform supports sharing.
        /// </summary>
        public static bool IsSupported => true;
        public static ShareImplementation Current { get; } = new ShareImplementation();
    }

    public class ShareImplementation
    {
        public Task<bool> Share(ShareMessage message, ShareOptions options = null)
        {
            Console.WriteLine("share: " + message.Title + " | " + message.Text + " | " + message.Url);
            return Task.FromResult(true);
        }
    }
}

namespace Plugin.Share.Abstractions
{
    public enum ShareUIActivityType
    {
        Mail
    }

    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public class ShareOptions
    {
        public string ChooserTitle { get; set; }
        public ShareUIActivityType[] ExcludedUIActivityTypes { get; set; }
    }
}

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        public static CrossMessaging.Messaging Current { get; } = new Messaging();

        public class Messaging
        {
            public EmailTask EmailMessenger { get; } = new EmailTask();
        }
    }

    public class EmailTask
    {
        /// <summary>
        /// Fixed true here; the real plugin checks whether the device can send e-mail.
        /// </summary>
        public bool CanSendEmail => true;

        public void SendEmail(string to, string subject, string message)
        {
            Console.WriteLine("e-mail: to " + to + " | " + subject + " | " + message);
        }
    }
}
