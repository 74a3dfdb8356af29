/*
 * Shows interstitial, video and rewarded ads and wraps each one in server start and stop calls. Ad
 * open events from the ad manager and Chartboost raise a shared counter and submit an analytics
 * event, and close events send the stop call. ShowAd uses that counter to space fullscreen ads
 * four apart and stores it in PlayerPrefs. OnEnable subscribes the handlers and OnDisable removes
 * the same set.
 */
using System;
using ChartboostSDK;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class AdManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null until some AdManager has woken, and the last one to wake
    /// replaces any earlier one.
    /// </summary>
    public static AdManager instance;

    /// <summary>
    /// Run by RewardedAdFinished after every rewarded video that was shown, whether or not it
    /// finished; not run when no rewarded video was ready.
    /// </summary>
    public static Action afterRewardedAdCallback;

    private AppAdvisory.Ads.AdsManager adsManager;
    /// <summary>
    /// Count of games and ads that ShowAd reads and PlayerPrefs keeps under "games"; ShowAd raises
    /// it on calls that show no ad, and each ad open event raises it as well.
    /// </summary>
    private int games;
    /// <summary>
    /// Chooses which fullscreen type ShowAd tries first: true tries the interstitial, false tries
    /// the video ad.
    /// </summary>
    private bool CBisFirst;

    private Transform startAdBtnPoint;


    private void Awake()
    {
        instance = this; // Initialize instance
    }

    // Use this for initialization
    private void Start()
    {
        adsManager = AppAdvisory.Ads.AdsManager.instance;

        games = PlayerPrefs.GetInt("games");

        // A random starting preference, so the first fullscreen ad is not always the same type.
        CBisFirst = Randomizer.GetRandomDecision();
        
        CheckIsAdsSystemInitialized();
    }

    // Subscribed on each enable, as OnDisable removes the handlers.
    private void OnEnable()
    {
        SetupDelegates();
    }

    private void CheckIsAdsSystemInitialized()
    {
        if (Advertisement.isInitialized)
        {
            AnalyticsEventsManager.SubmitAdInitEvent("UnityAds");
        }
    }

    private void SetupDelegates()
    {
        AppAdvisory.Ads.AdsManager.OnVideoInterstitialOpened += OnVideoIntersitialOpened;
        AppAdvisory.Ads.AdsManager.OnVideoInterstitialClosed += OnVideoIntersitialClosed;

        Chartboost.didInitialize += didInitialized;
        Chartboost.shouldDisplayInterstitial += Chartboost_shouldDisplayInterstitial;
        Chartboost.didDismissInterstitial += Chartboost_didDismissInterstitial;
        Chartboost.didCloseInterstitial += Chartboost_didCloseInterstitial;
    }


    private void Chartboost_didCloseInterstitial(CBLocation obj)
    {
        Debug.Log("Close CB");
        OnInterstitialClosed();
    }

    private void Chartboost_didDismissInterstitial(CBLocation obj)
    {
        Debug.Log("Dismiss CB");
        OnInterstitialClosed();
    }

    private bool Chartboost_shouldDisplayInterstitial(CBLocation arg1)
    {
        Debug.Log("Opened CB");
        OnInterstitialOpened();
        // Returning true lets Chartboost go on and display the interstitial.
        return true;
    }

    #region SERVER
    private void SendStartAdEvent()
    {
        if (ServerManager.instance != null)
        {
            ServerManager.instance.StartExternalAction();
        }
    }

    private void SendStopAdEvent()
    {
        if (ServerManager.instance != null)
        {
            ServerManager.instance.FinishExternalAction();
        }
    }
    #endregion

    #region CHARTBOOST
    private void OnInterstitialOpened()
    {
        Debug.Log("Chartboost opened");
        SendStartAdEvent();

        // Moves the counter off a multiple of four, so the next three ShowAd calls only count up.
        games++;
        AnalyticsEventsManager.SubmitShowAdEvent("Chartboost");
    }

    private void OnInterstitialClosed()
    {
        SendStopAdEvent();
      Debug.Log("Chartboost closed");
    }
    #endregion

    #region UNITY ADS
    private void OnVideoIntersitialOpened()
    {
        Debug.Log("UnityAds opened");
        SendStartAdEvent();

        games++;
        AnalyticsEventsManager.SubmitShowAdEvent("UnityAds");
    }

    private void OnVideoIntersitialClosed()
    {
        SendStopAdEvent();
        Debug.Log("UnityAds closed");
    }
    #endregion

    private void didInitialized(bool state)
    {
        if (state)
        {
            AnalyticsEventsManager.SubmitAdInitEvent("Chartboost");
        }
    }

    private void OnDisable()
    {
        AppAdvisory.Ads.AdsManager.OnVideoInterstitialOpened -= OnVideoIntersitialOpened;
        AppAdvisory.Ads.AdsManager.OnVideoInterstitialClosed -= OnVideoIntersitialClosed;

        Chartboost.didInitialize -= didInitialized;
        Chartboost.shouldDisplayInterstitial -= Chartboost_shouldDisplayInterstitial;
        Chartboost.didDismissInterstitial -= Chartboost_didDismissInterstitial;
        Chartboost.didCloseInterstitial -= Chartboost_didCloseInterstitial;
    }

   
    #region OPEN_SOURCE_ADS
    public void ShowRewardedVideoAd(Transform startPoint)
    {
        // Kept for RewardedAdFinished, which uses it as the start point for the 300-chip reward.
        startAdBtnPoint = startPoint;

        if (AppAdvisory.Ads.AdsManager.instance.IsReadyRewardedVideo())
        {
            Debug.Log("fullscreen video rewarded");
            SendStartAdEvent();
            AppAdvisory.Ads.AdsManager.instance.ShowRewardedVideo(RewardedAdFinished);
        }
        else
        {
            Debug.Log("no rv ad");
            SendStopAdEvent();
        }
    }

    private void RewardedAdFinished(bool success)
    {
        // The ad has ended either way; chips only for a finished video, and the callback below runs either way.
        SendStopAdEvent();
        if (success)
        {
            PlayerManager.instance.AddRewardedAdChips(300, startAdBtnPoint);
        }
        ActionsManager.RunAction(afterRewardedAdCallback);
    }
    #endregion

    #region FULLSCREEN

    public void ShowAd()
    {
        // Example: at 0 an ad is shown and its open event makes the counter 1. The next three
        // calls raise it to 2, 3 and 4, and at 4 another ad is shown. If no ad is ready, the
        // counter stays put, so the next call tries again.
        if (games % 4 == 0)
        {
            if (CBisFirst)
            {
                if (adsManager.IsReadyInterstitial())
                {
                    adsManager.ShowInterstitial();
                    // The preference flips only when the preferred type was shown. A fallback to
                    // the other type keeps the same preference for next time.
                    CBisFirst = false;
                }
                else if (adsManager.IsReadyVideoAds())
                {
                    adsManager.ShowVideoAds();
                }
            }
            else
            {
                if (adsManager.IsReadyVideoAds())
                {
                    adsManager.ShowVideoAds();
                    CBisFirst = true;
                }
                else if (adsManager.IsReadyInterstitial())
                {
                    adsManager.ShowInterstitial();
                }
            }
        }
        else
        {
            games++;
        }

        // Written on every call. An open event that raises the counter after this point is stored
        // only on a later call.
        PlayerPrefs.SetInt("games", games);
    }

    #endregion
}
