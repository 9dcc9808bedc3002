// Stand-in for the Google Mobile Ads Unity plugin: RewardBasedVideoAd, the rewarded video singleton.
using System;

namespace GoogleMobileAds.Api
{
    /// <summary>
    /// No ad ever loads: IsLoaded stays false, so the client never reaches Show, and the reward
    /// and close events never fire (their handlers are not kept).
    /// </summary>
    public class RewardBasedVideoAd
    {
        private RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public event EventHandler<Reward> OnAdRewarded { add { } remove { } }

        public event EventHandler<EventArgs> OnAdClosed { add { } remove { } }

        public bool IsLoaded()
        {
            return false;
        }

        // Nothing to load: the request goes nowhere and no event is raised.
        public void LoadAd(AdRequest request, string adUnitId)
        {
        }

        public void Show()
        {
        }
    }
}
