// Stand-in for the Google Mobile Ads Unity plugin: AdRequest and its Builder.
namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }
}
