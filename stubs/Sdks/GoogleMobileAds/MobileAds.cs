// Stand-in for the Google Mobile Ads Unity plugin: MobileAds, the SDK's start-up call.
namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        // No ad service is reached; initialization just accepts the app id.
        public static void Initialize(string appId)
        {
        }
    }
}
