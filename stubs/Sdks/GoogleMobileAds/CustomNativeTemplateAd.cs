// Stand-in for the Google Mobile Ads Unity plugin: CustomNativeTemplateAd (only named by the client's CustomNativeEventArgs).
namespace GoogleMobileAds.Api
{
    public class CustomNativeTemplateAd
    {
    }
}
