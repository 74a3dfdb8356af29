using System.Linq;
using System.Text.RegularExpressions;
using AppAdvisory.Ads;
using UnityEngine;
using Xunit;

public class AdTests
{
    static string[] Shown(Session s)
    {
        return Regex.Matches(s.Log, @"ShowAd \[network, (\w+)\]").Select(m => m.Groups[1].Value).ToArray();
    }

    static void ShowAd(Session s, int times)
    {
        for (int i = 0; i < times; i++) s.Tap("Ads ShowAd");
    }

    [Fact]
    public void EveryFourthCallShowsAnAdOfTheOtherKind()
    {
        PlayerPrefs.SetInt("games", 0);
        using Session s = new Session();
        ShowAd(s, 1);
        s.Wait("FinishedWatchingAd");
        // The filter also matches FinishedWatchingAd, so this checks that exactly this pair
        // arrived, and in this order.
        Assert.Equal(new[] { "WatchingAd", "FinishedWatchingAd" }, s.server.received.Where(m => m.Contains("WatchingAd")));
        ShowAd(s, 3);
        // With games starting at 0, the first call showed the ad and the next three showed none,
        // which leaves one entry and a count of 4. The fifth call below adds the second ad.
        Assert.Single(Shown(s));
        Assert.Equal(4, PlayerPrefs.GetInt("games"));
        ShowAd(s, 1);
        Assert.Equal(2, Shown(s).Distinct().Count());
        s.Until(() => s.Count("FinishedWatchingAd") == 2);
    }

    [Fact]
    public void FallbackAndNothingReadyKeepThePreference()
    {
        PlayerPrefs.SetInt("games", 0);
        using Session s = new Session();
        ShowAd(s, 4);
        string first = Shown(s)[0];
        AdsManager ads = AdsManager.instance;
        // Judging by the asserts below, this clears the flag of the network the next ad would
        // otherwise come from, because the ad of the next four calls must repeat first as a
        // fallback.
        if (first == "Chartboost") ads.videoReady = false;
        else ads.interstitialReady = false;
        ShowAd(s, 4);
        ads.videoReady = ads.interstitialReady = false;
        ShowAd(s, 1);
        // Nine calls, yet games is 8: the call made with nothing ready did not count, and the
        // tenth call below still shows an ad.
        Assert.Equal(8, PlayerPrefs.GetInt("games"));
        ads.videoReady = ads.interstitialReady = true;
        ShowAd(s, 1);
        string[] shown = Shown(s);
        // The fallback repeated first, but the ad after it is of the other kind, so neither the
        // fallback nor the empty call moved the alternation.
        Assert.Equal(new[] { first, first }, shown.Take(2));
        Assert.NotEqual(first, shown[2]);
    }

    [Fact]
    public void AdNetworksInitEventsAreSubmitted()
    {
        using Session s = new Session(login: false);
        s.Until(() => s.Log.Contains("AdInit [network, UnityAds]") && s.Log.Contains("AdInit [network, Chartboost]"));
    }

    [Fact]
    public void RewardedVideoCreditsOnlyAFinishedVideo()
    {
        using Session s = new Session();
        int callbacks = 0;
        AdManager.afterRewardedAdCallback = () => callbacks++;
        int chips = PlayerManager.instance.chips;
        s.Tap("Ads ShowRewardedVideoAd PopupConfirm");
        // A finished video is credited 300 chips through a RewardedAd transaction and runs the
        // callback once.
        Assert.Contains("\"amount\":\"300\",\"type\":\"RewardedAd\"", s.Wait("SendTransaction|"));
        s.Wait("FinishedWatchingAd");
        Assert.Equal((chips + 300, 1), (PlayerManager.instance.chips, callbacks));

        // For an unfinished video, the watch is still reported and the callback still runs, but
        // the chips stay as they were.
        AdsManager.instance.finished = false;
        s.Tap("Ads ShowRewardedVideoAd PopupConfirm");
        s.Until(() => s.Count("WatchingAd") == 2 && s.Count("FinishedWatchingAd") == 2);
        Assert.Equal((chips + 300, 2), (PlayerManager.instance.chips, callbacks));

        // Not ready: the unfinished video's action has ended, so nothing more is sent.
        AdsManager.instance.rewardedVideoReady = false;
        s.Tap("Ads ShowRewardedVideoAd PopupConfirm");
        s.Tap("Ads ShowRewardedVideoAd PopupConfirm");
        s.Frames(0.3);
        Assert.Equal((2, 1, 2, 2), (s.Count("WatchingAd"), s.Count("SendTransaction"), s.Count("FinishedWatchingAd"), callbacks));
    }

    [Fact]
    public void ExternalActionEndsOnResumeAndAPurchaseIsNotCredited()
    {
        using Session s = new Session();
        s.Tap("ServerManager StartExternalAction");
        s.Tap("pause");
        s.Tap("resume");
        // The second resume adds nothing: the assert below still counts a single
        // FinishedWatchingAd.
        s.Tap("resume");
        s.Wait("FinishedWatchingAd");
        int chips = PlayerManager.instance.chips;
        s.Tap("IAPButton click");
        s.Until(() => s.Count("WatchingAd") == 2);
        s.Frames(0.3);
        // The purchase starts a second watch action, yet no FinishedWatchingAd or transaction
        // follows, and the chips are unchanged.
        Assert.Equal((1, 0, chips), (s.Count("FinishedWatchingAd"), s.Count("SendTransaction"), PlayerManager.instance.chips));
        Assert.Contains("Purchase failed", s.Log);
    }
}
