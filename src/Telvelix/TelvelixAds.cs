/*
 * Wraps AdMob banner, interstitial and rewarded-video ads behind one abstract type with a shared
 * load, show and close state machine. Three static instances are built during type initialization,
 * and each picks its ad unit id through GetAdmobAdUnitId. Load sends a request only when no ad is
 * loaded, loading or showing. SDK callbacks update the IsLoading, IsLoaded and IsShowing flags and
 * raise the public events through TelvelixApp.ExecuteOnMainThread. On failure they schedule
 * another load after ReloadSecond through the delayed Load overload. Show either displays a loaded
 * ad or starts a load that shows the ad when it arrives.
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine;

namespace Telvelix
{
    public abstract class TelvelixAds
    {
        /// <summary>
        /// Read when the static instances are built; changing it afterwards does not change their
        /// ad unit ids.
        /// </summary>
        public static bool IsTest = false;
        public static string ADMOB_BANNER               = "YOUR_ADMOB_BANNER_UNIT_ID";
        public static string ADMOB_INTERSTITIAL         = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";
        public static string ADMOB_REWARDED_VIDEO       = "YOUR_ADMOB_REWARDED_VIDEO_UNIT_ID";
        public static string TEST_DEVICE_ID             = "YOUR_TEST_DEVICE_ID";

        // Test Ad mode
        public static string Test_Admob_Banner          = "ca-app-pub-3940256099942544/6300978111";
        public static string Test_Admob_Interstitial    = "ca-app-pub-3940256099942544/1033173712";
        public static string Test_Admob_Rewarded_Video  = "ca-app-pub-3940256099942544/5224354917";

        /// <summary>
        /// Static initializers run in textual order, so the id strings above are already set when
        /// these constructors call GetAdmobAdUnitId, and the ids are fixed at that point.
        /// </summary>
        private static TelvelixAds m_Banner      = new AdmobBanner();
        private static TelvelixAds m_FullScreen  = new AdmobInterstitial();
        private static TelvelixAds m_Video       = new AdmobVideo();

        public static TelvelixAds Banner
        {
            get { return m_Banner; }
        }
        public static TelvelixAds FullScreen
        {
            get { return m_FullScreen; }
        }
        public static TelvelixAds Video
        {
            get { return m_Video; }
        }

        public static void InitAdmob(string appId)
        {
            MobileAds.SetiOSAppPauseOnBackground(true);
            MobileAds.Initialize(appId);
        }
        /// <summary>
        /// Id order: a settings entry named type + "-id" wins; otherwise the test or live default
        /// is chosen by IsTest. For example, "admob-banner" looks up "admob-banner-id". Without an
        /// TelvelixApp instance, the settings lookup is skipped.
        /// </summary>
        public static string GetAdmobAdUnitId(string type, string defId, string testId)
        {
            string id = IsTest ? testId : defId;

            if (TelvelixApp.Instance)
                return TelvelixApp.Instance.AppSetting.GetString(type + "-id", id);

            return id;
        }

        public event EventHandler Closed;
        /// <summary>
        /// The null check before queuing skips the main-thread call when no handler is attached.
        /// LoadFailed, Loaded and Rewareded follow the same pattern.
        /// </summary>
        private void Invoke_AdsClosed()
        {
            if (Closed != null)
            {
                // The handler is read again when the queued delegate runs, so it is checked again
                // there: a handler removed in between is not called.
                TelvelixApp.ExecuteOnMainThread(delegate
                {
                    if (Closed != null) Closed(this, new EventArgs());
                });
            }
        }

        /// <summary>
        /// Signature for LoadFailed: the ad instance and the SDK's error message.
        /// </summary>
        public delegate void OnAdsFailed(TelvelixAds ads, string error);
        public event OnAdsFailed LoadFailed;
        private void Invoke_AdsFailed(string error)
        {
            if (LoadFailed != null)
            {
                TelvelixApp.ExecuteOnMainThread(delegate
                {
                    if (LoadFailed != null) LoadFailed(this, error);
                });
            }
        }

        public event EventHandler Loaded;
        private void Invoke_AdsLoaded()
        {
            if (Loaded != null)
            {
                TelvelixApp.ExecuteOnMainThread(delegate
                {
                    if (Loaded != null) Loaded(this, new EventArgs());
                });
            }
        }

        public event EventHandler Rewareded;
        private void Invoke_AdsRewareded()
        {
            if (Rewareded != null)
            {
                TelvelixApp.ExecuteOnMainThread(delegate
                {
                    if (Rewareded != null) Rewareded(this, new EventArgs());
                });
            }
        }

        #region Load
        /// <summary>
        /// Stores showAfterLoad at once, then waits delaySecond before calling the abstract Load; a
        /// delay of zero or less loads without waiting. The failure handlers use this with
        /// ReloadSecond to retry.
        /// </summary>
        public void Load(bool showAfterLoad, float delaySecond)
        {
            IsShowAfterLoaded = showAfterLoad;
            TelvelixApp.Start_CoroutinInMainThread(LoadCoroutine(delaySecond));
        }
        private System.Collections.IEnumerator LoadCoroutine(float afterSecond)
        {
            if (afterSecond > 0f)
                yield return new WaitForSeconds(afterSecond);

            // IsShowAfterLoaded is read at the end of the wait, so a Show or Load made meanwhile
            // decides whether the retried ad is shown.
            Load(IsShowAfterLoaded);
        } 
        #endregion

        public void Log(string msg)
        {
        }

        /// <summary>
        /// ReloadSecond defaults to 10, the retry delay used after a failed load. An empty Error
        /// means IsError starts false.
        /// </summary>
        protected TelvelixAds()
        {
            Error = string.Empty;
            adUnitId = string.Empty;
            ReloadSecond = 10f;
        }

        /// <summary>
        /// Each override stores showAfterLoad first and then returns if an ad is loaded, loading or
        /// showing. A second call during a load therefore only changes whether the ad is shown when
        /// it arrives.
        /// </summary>
        public abstract void Load(bool showAfterLoad = false);
        public abstract void Show();
        public abstract void Close();

        public virtual bool IsLoading
        {
            get;
            protected set;
        }
        public virtual bool IsLoaded
        {
            get;
            protected set;
        }
        public virtual bool IsShowing
        {
            get;
            protected set;
        }
        public virtual bool IsShowAfterLoaded
        {
            get;
            protected set;
        }
        public virtual bool IsError
        {
            // Derived from Error: an empty or null message means no error.
            get { return !string.IsNullOrEmpty(Error); }
        }
        public virtual string Error
        {
            get;
            protected set;
        }
        public virtual string adUnitId
        {
            get;
            protected set;
        }
        public virtual float ReloadSecond
        {
            get;
            set;
        }

        #region Admob Implement
        private class AdmobBanner : TelvelixAds
        {
            /// <summary>
            /// The static instance uses the default Top position.
            /// </summary>
            public AdmobBanner(AdPosition pos = AdPosition.Top)
            {
                this.adPosition = pos;
                this.adUnitId = TelvelixAds.GetAdmobAdUnitId("admob-banner",TelvelixAds.ADMOB_BANNER , TelvelixAds.Test_Admob_Banner);
            }

            public AdPosition adPosition
            {
                get; protected set;
            }

            private BannerView m_BannerAdsMobView;
            public override void Show()
            {
                this.Log("AdmobBanner.Show()");
                // A loaded banner reuses the existing view; otherwise a load starts and OnAdLoaded
                // shows the banner.
                if (IsLoaded)
                {
                    IsShowing = true;
                    m_BannerAdsMobView.Show();
                }
                else
                {
                    Load(true);
                }
            }
            public override void Close()
            {
                this.Log("AdmobBanner.Close()");
                // Only hides the view and leaves the flags as they are. IsLoaded stays true, so a
                // later Show displays the same view without a new request, and Load keeps
                // returning early.
                if (m_BannerAdsMobView != null)
                {
                    m_BannerAdsMobView.Hide();
                }
            }
            public override void Load(bool showAfterLoad)
            {
                this.Log("AdmobBanner.Load()");

                IsShowAfterLoaded = showAfterLoad;

                if (IsLoaded || IsLoading || IsShowing)
                    return;

                IsLoading = true;
                // The view and its three handlers are created once and reused by later requests,
                // so no handler is attached twice.
                if (m_BannerAdsMobView == null)
                {
                    m_BannerAdsMobView = new BannerView(adUnitId, AdSize.Banner, adPosition);

                    this.m_BannerAdsMobView.OnAdClosed += M_BannerAdsMobView_OnAdClosed;
                    this.m_BannerAdsMobView.OnAdFailedToLoad += M_BannerAdsMobView_OnAdFailedToLoad;
                    this.m_BannerAdsMobView.OnAdLoaded += M_BannerAdsMobView_OnAdLoaded;
                }

                // Every request registers TEST_DEVICE_ID as a test device, whatever IsTest is; the
                // other two ad types do the same.
                AdRequest request = new AdRequest.Builder().AddTestDevice(TEST_DEVICE_ID).Build();
                this.m_BannerAdsMobView.LoadAd(request);
            }

            private void M_BannerAdsMobView_OnAdLoaded(object sender, EventArgs e)
            {
                this.Log("AdmobBanner.OnAdLoaded()");

                IsLoading = false;
                Error = string.Empty;
                IsLoaded = true;
                // A pending show is performed here without setting IsShowing, and the pending flag
                // is cleared before Loaded is raised.
                if (IsShowAfterLoaded)
                {
                    m_BannerAdsMobView.Show();
                    IsShowAfterLoaded = false;
                }
                Invoke_AdsLoaded();
            }
            private void M_BannerAdsMobView_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
            {
                this.Log("AdmobBanner.OnAdFailedToLoad()");

                IsLoading    = false;
                Error        = e.Message;
                IsLoaded     = false;
                Invoke_AdsFailed(e.Message);
                // Retries after ReloadSecond and keeps the pending-show choice; each further
                // failure schedules another retry at the same interval.
                Load(IsShowAfterLoaded, ReloadSecond);

            }
            private void M_BannerAdsMobView_OnAdClosed(object sender, EventArgs e)
            {
                this.Log("AdmobBanner.OnAdClosed()");

                // Cleared with IsShowing, so a later Load or Show loads the banner again.
                IsLoading   = false;
                IsLoaded    = false;
                IsShowing   = false;
                Invoke_AdsClosed();
            }
        }
        private class AdmobInterstitial : TelvelixAds
        {
            public AdmobInterstitial()
            {
                adUnitId = TelvelixAds.GetAdmobAdUnitId("admob-fullscreen", TelvelixAds.ADMOB_INTERSTITIAL, TelvelixAds.Test_Admob_Interstitial);
            }

            private InterstitialAd m_InterstitialAdmob;

            public override void Close()
            {
                Log("AdmobInterstitial.Close()");
                // Destroys the SDK object, so the next Load builds and subscribes a fresh one. All
                // flags and Error reset, and Closed is raised even if nothing was shown.
                if (m_InterstitialAdmob != null)
                {
                    m_InterstitialAdmob.Destroy();
                    m_InterstitialAdmob = null;
                }
                IsLoading = false;
                IsLoaded = false;
                IsShowing = false;
                IsShowAfterLoaded = false;
                Error = string.Empty;
                Invoke_AdsClosed();
            }
            public override void Show()
            {
                Log("AdmobInterstitial.Show()");
                if (IsLoaded)
                {
                    // Showing uses up an interstitial: IsLoaded goes false and IsShowing true, so
                    // Load stays blocked until OnAdClosed clears IsShowing.
                    m_InterstitialAdmob.Show();
                    IsLoading = false;
                    IsLoaded = false;
                    IsShowing = true;
                    IsShowAfterLoaded = false;
                    Error = string.Empty;
                }
                else
                {
                    Load(true);
                }
            }
            public override void Load(bool showAfterLoad)
            {
                Log("AdmobInterstitial.Load()");
                IsShowAfterLoaded = showAfterLoad;

                if (IsLoaded || IsLoading || IsShowing)
                    return;

                IsLoading = true;
                // The InterstitialAd is built once and reused by each LoadAd until Close destroys
                // it.
                if (m_InterstitialAdmob == null)
                {
                    m_InterstitialAdmob = new InterstitialAd(this.adUnitId);
                    m_InterstitialAdmob.OnAdLoaded          += this.OnAdLoaded;
                    m_InterstitialAdmob.OnAdFailedToLoad    += OnAdFailedToLoad;
                    m_InterstitialAdmob.OnAdClosed          += OnAdClosed;
                }
                AdRequest request = new AdRequest.Builder().AddTestDevice(TEST_DEVICE_ID).Build();
                m_InterstitialAdmob.LoadAd(request);
            }

            private void OnAdLoaded(object sender, EventArgs e)
            {
                Log("AdmobInterstitial.OnAdLoaded()");
                IsLoading = false;
                IsLoaded = true;
                IsShowing = false;
                Error = string.Empty;
                // Show comes before Loaded is raised, and uses up the loaded ad as a direct Show
                // does, so handlers then see IsShowing true and IsLoaded false.
                if (IsShowAfterLoaded)
                {
                    Show();
                    IsShowAfterLoaded = false;
                }
                Invoke_AdsLoaded();
            }
            private void OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
            {
                Log("AdmobInterstitial.OnAdFailedToLoad()\r\n" + e.Message);
                IsLoading = false;
                IsLoaded = false;
                IsShowing = false;
                Error = e.Message;
                Invoke_AdsFailed(e.Message);
                // Same retry as the banner: another Load after ReloadSecond that keeps the
                // pending-show choice.
                Load(IsShowAfterLoaded, ReloadSecond);
            }
            private void OnAdClosed(object sender, EventArgs e)
            {
                Log("AdmobInterstitial.OnAdClosed()");
                IsLoading = false;
                IsLoaded = false;
                IsShowing = false;
                IsShowAfterLoaded = false;
                Invoke_AdsClosed();
                // After the user closes the ad, the next one is preloaded after ReloadSecond and
                // is not shown automatically.
                Load(false, ReloadSecond);
            }
        }
        private class AdmobVideo : TelvelixAds
        {
            public AdmobVideo()
            {
                adUnitId = TelvelixAds.GetAdmobAdUnitId("admob-video", TelvelixAds.ADMOB_REWARDED_VIDEO, TelvelixAds.Test_Admob_Rewarded_Video);
            }

            public override void Close()
            {
                // The handlers leave the shared SDK instance with the reference, so the next Load
                // subscribes them once again.
                if (m_RewardVideoAd != null)
                {
                    m_RewardVideoAd.OnAdFailedToLoad    -= OnFailedToLoad;
                    m_RewardVideoAd.OnAdLoaded          -= OnLoaded;
                    m_RewardVideoAd.OnAdRewarded        -= OnRewarded;
                    m_RewardVideoAd.OnAdClosed          -= OnClosed;
                }
                m_RewardVideoAd = null;
                IsLoading = false;
                IsLoaded = false;
                IsShowing = false;
                IsShowAfterLoaded = false;
                Invoke_AdsClosed();
            }
            public override void Show()
            {
                if (IsLoaded)
                {
                    Log("AdmobVideo.Show()");
                    m_RewardVideoAd.Show();
                    IsLoading = false;
                    IsLoaded = false;
                    IsShowing = true;
                    IsShowAfterLoaded = false;
                    Error = string.Empty;
                }
                else
                {
                    Load(true);
                }
            }
            public override void Load(bool showAfterLoaded)
            {
                Log("AdmobVideo.Load()");
                IsShowAfterLoaded = showAfterLoaded;

                if (IsLoaded || IsLoading || IsShowing)
                    return;

                IsLoading = true;
                // The SDK's shared RewardBasedVideoAd is taken and subscribed only when no
                // reference is held, so repeated loads do not attach the handlers twice.
                if (m_RewardVideoAd == null)
                {
                    m_RewardVideoAd = RewardBasedVideoAd.Instance;
                    m_RewardVideoAd.OnAdFailedToLoad    += OnFailedToLoad;
                    m_RewardVideoAd.OnAdLoaded          += OnLoaded;
                    m_RewardVideoAd.OnAdRewarded        += OnRewarded;
                    m_RewardVideoAd.OnAdClosed          += OnClosed;
                }
                // Unlike the other two types, the video passes its ad unit id with each LoadAd
                // call instead of to a constructor.
                m_RewardVideoAd.LoadAd(new AdRequest.Builder().AddTestDevice(TEST_DEVICE_ID).Build(), adUnitId);
            }

            protected virtual void OnLoaded(object sender, EventArgs e)
            {
                Log("AdmobVideo.OnLoaded()");
                IsLoading = false;
                IsLoaded = true;
                IsShowing = false;
                Error = string.Empty;
                // Unlike the interstitial, Loaded is raised before a pending Show, so handlers
                // still see IsLoaded true; Show itself clears IsShowAfterLoaded.
                Invoke_AdsLoaded();
                if (IsShowAfterLoaded)
                {
                    Show();
                }
            }
            protected virtual void OnFailedToLoad(object sender, AdFailedToLoadEventArgs e)
            {
                Log("AdmobVideo.OnFailedToLoad() : " + e.Message);
                IsLoading = false;
                IsLoaded = false;
                IsShowing = false;
                Error = e.Message;
                Invoke_AdsFailed(e.Message);
                Load(IsShowAfterLoaded, ReloadSecond);
            }
            protected virtual void OnRewarded(object sender, Reward e)
            {
                Log("AdmobVideo.OnRewarded()");
                // Only raises Rewareded; the Reward's amount and type are not passed on.
                Invoke_AdsRewareded();
            }
            protected void OnClosed(object sender, EventArgs e)
            {
                Log("AdmobVideo.OnClosed()");
                IsLoading = false;
                IsLoaded = false;
                IsShowing = false;
                // IsShowAfterLoaded is cleared before the reload, so the video preloaded after
                // ReloadSecond is not shown automatically.
                IsShowAfterLoaded = false;
                Error = string.Empty;
                Invoke_AdsClosed();
                Load(IsShowAfterLoaded, ReloadSecond);
            }

            private RewardBasedVideoAd m_RewardVideoAd;
        }
        #endregion

        #region DumpAds Implement
        /// <summary>
        /// Implementation without any SDK: Load succeeds at once, and Show raises Rewareded and
        /// then Closed in the same call.
        /// </summary>
        private class DumpAds : TelvelixAds
        {
            public DumpAds()
            {
                IsLoaded    = false;
                IsLoading   = false;
                IsShowing   = false;
            }

            public override void Close()
            {
                IsLoaded= false;
                IsLoading = false;
                IsShowing = false;
                Invoke_AdsClosed();
            }
            public override void Load(bool showAfterLoad)
            {
                IsLoaded = true;
                IsLoading = false;
                IsShowing = false;
                Invoke_AdsLoaded();

                // Loaded is raised before the show, and Show then clears IsLoaded, so after
                // Load(true) the flags end in the closed state.
                if (showAfterLoad)
                {
                    Show();
                }
            }
            public override void Show()
            {
                IsLoaded = false;
                IsLoading = false;
                IsShowing = true;
                // Rewareded is queued before Close raises Closed, so reward handlers run ahead of
                // close handlers.
                Invoke_AdsRewareded();
                Close();
            }
        } 
        #endregion
    }
}
