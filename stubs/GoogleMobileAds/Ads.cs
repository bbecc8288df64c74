// Stand-in for the mobile ads service: no ad network here. An ad loads at once; a shown rewarded
// video rewards and closes; a shown interstitial is used up.
using System;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
        }
    }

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

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message;
    }

    public class Reward : EventArgs
    {
        public string Type;
        public double Amount;
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition
    {
        Top
    }

    public class InterstitialAd
    {
        bool _loaded;
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public InterstitialAd(string adUnitId)
        {
        }

        /// <summary>
        /// Loads at once and raises OnAdLoaded inside the call, never OnAdFailedToLoad, unlike the
        /// real SDK, which loads over the network.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            _loaded = true;
            if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
        }

        public bool IsLoaded()
        {
            return _loaded;
        }

        public void Show()
        {
            _loaded = false;
        }

        public void Destroy()
        {
            _loaded = false;
        }
    }

    public class BannerView
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
        }

        public void LoadAd(AdRequest request)
        {
            if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
        }

        public void Destroy()
        {
        }
    }

    public class RewardBasedVideoAd
    {
        public static readonly RewardBasedVideoAd Instance = new RewardBasedVideoAd();
        bool _loaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            _loaded = true;
        }

        public bool IsLoaded()
        {
            return _loaded;
        }

        /// <summary>
        /// Pays a fixed reward of 1 and closes at once, unlike the real SDK, which rewards per ad
        /// unit once the video is watched.
        /// </summary>
        public void Show()
        {
            _loaded = false;
            Reward reward = new Reward();
            reward.Type = "reward";
            reward.Amount = 1;
            if (OnAdRewarded != null) OnAdRewarded(this, reward);
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }
    }
}
