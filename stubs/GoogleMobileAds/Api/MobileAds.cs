// Stand-in for the Google Mobile Ads SDK (the types the game calls). Every load succeeds and every
// shown ad "plays" for AdPlaySeconds. Events are raised later from the engine's frame loop, never
// from inside LoadAd or Show, as the real SDK does.
using System;
using System.Collections;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        /// <summary> How long a shown ad plays before it closes. </summary>
        public static float AdPlaySeconds = 1f;

        public static void Initialize(string appId) { Console.WriteLine("Ads: initialized " + appId); }

        public static void SetiOSAppPauseOnBackground(bool pause) { }

        /// <summary> Runs action from the frame loop after seconds (at least one frame later). </summary>
        internal static void Later(float seconds, Action action)
        {
            if (!AdClock.Instance)
            {
                GameObject go = new GameObject("GoogleMobileAds");
                UnityEngine.Object.DontDestroyOnLoad(go);
                AdClock.Instance = go.AddComponent<AdClock>();
            }
            AdClock.Instance.StartCoroutine(Run(seconds, action));
        }

        static IEnumerator Run(float seconds, Action action)
        {
            yield return null;
            if (seconds > 0f) yield return new WaitForSeconds(seconds);
            action();
        }

        internal class AdClock : MonoBehaviour
        {
            public static AdClock Instance;
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            public Builder AddTestDevice(string deviceId) { return this; }
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
    }

    public class CustomNativeEventArgs : EventArgs
    {
    }

    public class BannerView
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        readonly string unitId;

        public BannerView(string adUnitId, AdSize size, AdPosition position) { unitId = adUnitId; }

        /// <summary>
        /// Always raises OnAdLoaded one frame later; OnAdFailedToLoad is never raised in this stub,
        /// though the real SDK raises it when a load fails.
        /// </summary>
        public void LoadAd(AdRequest request) { MobileAds.Later(0f, () => { if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); }); }

        public void Show() { Console.WriteLine("Ads: banner shown " + unitId); }

        public void Hide() { Console.WriteLine("Ads: banner hidden " + unitId); }
    }

    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        readonly string unitId;

        public InterstitialAd(string adUnitId) { unitId = adUnitId; }

        public void LoadAd(AdRequest request) { MobileAds.Later(0f, () => { if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); }); }

        public void Show()
        {
            Console.WriteLine("Ads: full-screen ad shown " + unitId);
            // OnAdClosed comes by itself after AdPlaySeconds, where the real SDK raises it when
            // the user dismisses the ad.
            MobileAds.Later(MobileAds.AdPlaySeconds, () => { if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty); });
        }

        public void Destroy() { }
    }

    public class RewardBasedVideoAd
    {
        static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();

        public static RewardBasedVideoAd Instance { get { return instance; } }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        string unitId;

        RewardBasedVideoAd() { }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            unitId = adUnitId;
            MobileAds.Later(0f, () => { if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); });
        }

        public void Show()
        {
            Console.WriteLine("Ads: rewarded video shown " + unitId);
            MobileAds.Later(MobileAds.AdPlaySeconds, () =>
            {
                // Every shown video rewards before it closes, and this Reward carries no type or
                // amount; the real SDK rewards only when the user earns it.
                if (OnAdRewarded != null) OnAdRewarded(this, new Reward());
                if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
            });
        }
    }
}
