// Plain stand-in for the Soomla Profile social SDK: there is no sign-in and no network. A status
// update writes the status it would post to standard output and reports the share finished.
using System;

namespace Soomla.Profile
{
    public enum Provider
    {
        FACEBOOK,
        TWITTER
    }

    public static class ProfileEvents
    {
        public static event Action<Provider, string> OnSocialActionFinished;

        internal static void SocialActionFinished(Provider provider, string payload)
        {
            OnSocialActionFinished?.Invoke(provider, payload);
        }
    }

    public static class SoomlaProfile
    {
        public static void UpdateStatus(Provider provider, string status)
        {
            Console.WriteLine(provider + " status: " + status);
            ProfileEvents.SocialActionFinished(provider, string.Empty);
        }
    }
}
