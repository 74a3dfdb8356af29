// Stand-ins for the ad SDKs (Unity Ads, Chartboost, the AdsManager), the purchase SDK's IAPButton,
// Unity Analytics and DOTween: only what the scripts call. No ad network, store or analytics
// service is reached.
using System;
using System.Collections;
using System.Collections.Generic;
using ChartboostSDK;
using UnityEngine;
using UnityEngine.Advertisements;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("[analytics] " + customEventName + " " + string.Join(", ", eventData));
        }
    }
}

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool isInitialized;
    }
}

namespace UnityEngine.Purchasing
{
    /// <summary>A tap on the button starts a purchase; the store stand-in answers unpaid.</summary>
    public class IAPButton : MonoBehaviour
    {
        public static Action<string> OnPurchaseStartedCB;
        public string productId;

        void Start()
        {
            GetComponent<UI.Button>().onClick.AddListener(Purchase);
        }

        void Purchase()
        {
            OnPurchaseStartedCB?.Invoke(productId);
            Debug.Log("Purchase failed: " + productId + " was not paid");
        }
    }
}

namespace ChartboostSDK
{
    public class CBLocation { }

    public static class Chartboost
    {
        public static Action<bool> didInitialize;
        public static Func<CBLocation, bool> shouldDisplayInterstitial;
        public static Action<CBLocation> didDismissInterstitial;
        public static Action<CBLocation> didCloseInterstitial;
    }
}

namespace AppAdvisory.Ads
{
    /// <summary>The ad networks: each kind's readiness, and whether a rewarded video is watched to its end, are set here.</summary>
    public class AdsManager : MonoBehaviour
    {
        public static AdsManager instance;
        public static Action OnVideoInterstitialOpened;
        public static Action OnVideoInterstitialClosed;

        public bool interstitialReady = true;
        public bool videoReady = true;
        public bool rewardedVideoReady = true;
        public bool finished = true;

        void Awake()
        {
            instance = this;
            Advertisement.isInitialized = true;
        }

        void Start()
        {
            StartCoroutine(InitializeChartboost());
        }

        IEnumerator InitializeChartboost()
        {
            yield return null;
            Chartboost.didInitialize?.Invoke(true);
        }

        public bool IsReadyInterstitial() { return interstitialReady; }
        public bool IsReadyVideoAds() { return videoReady; }
        public bool IsReadyRewardedVideo() { return rewardedVideoReady; }

        public void ShowInterstitial()
        {
            CBLocation location = new CBLocation();
            if (Chartboost.shouldDisplayInterstitial == null || Chartboost.shouldDisplayInterstitial(location))
            {
                Chartboost.didCloseInterstitial?.Invoke(location);
            }
        }

        public void ShowVideoAds()
        {
            OnVideoInterstitialOpened?.Invoke();
            OnVideoInterstitialClosed?.Invoke();
        }

        public void ShowRewardedVideo(Action<bool> callback)
        {
            callback(finished);
        }
    }
}

namespace DG.Tweening
{
    public static class DOTween
    {
        public static float timeScale = 1;
    }
}
