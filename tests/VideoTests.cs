/*
 * Checks the rewarded-video flow through the calls recorded in AndroidJavaObject.calls: the
 * startup calls, the allowances and lives the server grants, and which network's video a click on
 * UIRoot/Video shows. Ad builds the JSON callback, and host.Ad delivers it to the game. In these
 * tests type 4 drives the CSJ path and type 8 the GDT path, as the Show calls that follow them
 * prove. Setting sdk.cooldownTime to 0 ends the cooldown that a reward starts.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class VideoTests
{
    static string Ad(string type, string func)
    {
        // errCode is always "0" and paramStr is always empty; only type and func vary.
        return "{\"type\":\"" + type + "\",\"func\":\"" + func + "\",\"errCode\":\"0\",\"paramStr\":\"\"}";
    }

    static int Tips(Host host, string message)
    {
        // Counts the dump lines that hold the tip, so an earlier tip still on screen adds to the
        // count.
        return host.Show().Split('\n').Count(l => l.Contains("UIRoot/TipTmp(Clone)/Text: " + message));
    }

    [Fact]
    public void StartNamesTheCallbackObjectAndAsksBothNetworksForVideos()
    {
        Host host = new Host("Alice");
        // The order matters: the callback object name is set before the GDT setup, and CSJ comes
        // last.
        Assert.Equal(new[]
        {
            "setUnityGameObjectName(Singleton)",
            "InitGDT(GDT_APP_ID)",
            "InitGDTRewardVideo(GDT_REWARD_CODE_1, GDT_REWARD_CODE_2, GDT_REWARD_CODE_3)",
            "InitCSJ(CSJ_APP_ID)",
            "InitCSJRewardVideo(1136, 640, 10, CSJ_REWARD_CODE_1, CSJ_USER_ID)",
        }, AndroidJavaObject.calls);
    }

    [Fact]
    public void AllowancesComeFromTheServerAtLoginAndAfterEachReward()
    {
        Host host = new Host("Alice");
        ADSDK sdk = Utils.Singleton<ADSDK>.Instance();
        // Both allowances arrive from the server at 3; a CSJ close and a GDT reward verify each
        // take one, and the other allowance stays.
        Assert.Equal((3, 3), (sdk.csjRewardVideoLeft, sdk.gdtRewardVideoLeft));
        host.Ad(Ad("4", "onClose"));
        Assert.Equal((2, 3), (sdk.csjRewardVideoLeft, sdk.gdtRewardVideoLeft));
        host.Ad(Ad("8", "onRewardVerify"));
        Assert.Equal((2, 2), (sdk.csjRewardVideoLeft, sdk.gdtRewardVideoLeft));
    }

    [Fact]
    public void VideoButtonShowsAVideoAndItsRewardGivesALifeThenACooldown()
    {
        Host host = new Host("Alice");
        host.Click("UIRoot/Video");
        // Before any onLoaded arrives, there is nothing to show.
        Assert.Equal(1, Tips(host, "暂无广告"));
        host.Ad(Ad("4", "onLoaded"));
        host.Ad(Ad("8", "onLoaded"));
        host.Click("UIRoot/Video");
        // With both networks loaded, the CSJ video is shown first.
        Assert.Equal("ShowCSJRewardVideo()", AndroidJavaObject.calls.Last());
        host.Ad(Ad("4", "onClose"));
        Assert.Contains("UIRoot/lifetime: 当前生命次数:4", host.Show());
        // An unchanged call count proves the click made during the cooldown never reached the
        // bridge.
        int calls = AndroidJavaObject.calls.Count;
        host.Click("UIRoot/Video");
        Assert.Equal(1, Tips(host, "广告冷却中"));
        Assert.Equal(calls, AndroidJavaObject.calls.Count);
    }

    [Fact]
    public void GdtShowsWhenCsjHasNoVideoAndEachNetworkRewardsOnlyOnItsOwnCallback()
    {
        Host host = new Host("Alice");
        ADSDK sdk = Utils.Singleton<ADSDK>.Instance();
        host.Ad(Ad("8", "onLoaded"));
        host.Click("UIRoot/Video");
        Assert.Equal("ShowGDTRewardVideo()", AndroidJavaObject.calls.Last());

        // GDT's close and CSJ's reward verify grant nothing and start no cooldown.
        host.Ad(Ad("8", "onClose"));
        host.Ad(Ad("4", "onRewardVerify"));
        Assert.Contains("UIRoot/lifetime: 当前生命次数:3", host.Show());
        Assert.Equal((3, 3), (sdk.csjRewardVideoLeft, sdk.gdtRewardVideoLeft));
        // The one loaded GDT video was used up by the first show.
        host.Click("UIRoot/Video");
        Assert.Equal(1, Tips(host, "暂无广告"));

        host.Ad(Ad("8", "onRewardVerify"));
        Assert.Contains("UIRoot/lifetime: 当前生命次数:4", host.Show());
        Assert.Equal((3, 2), (sdk.csjRewardVideoLeft, sdk.gdtRewardVideoLeft));
        host.Click("UIRoot/Video");
        Assert.Equal(1, Tips(host, "广告冷却中"));

        // With no GDT allowance left, a loaded GDT video is not shown.
        host.Ad(Ad("8", "onRewardVerify"));
        host.Ad(Ad("8", "onRewardVerify"));
        host.Ad(Ad("8", "onLoaded"));
        sdk.cooldownTime = 0;
        host.Click("UIRoot/Video");
        Assert.Equal(2, Tips(host, "暂无广告"));
    }

    [Fact]
    public void GdtShowsWhenCsjAllowanceIsUsedUpAndEachLoadedVideoShowsOnce()
    {
        Host host = new Host("Alice");
        ADSDK sdk = Utils.Singleton<ADSDK>.Instance();
        host.Ad(Ad("4", "onLoaded"));
        // Three CSJ rounds spend the CSJ allowance from 3 to 0 and raise lives from 3 to 6.
        for (int i = 0; i < 3; i++)
        {
            host.Click("UIRoot/Video");
            Assert.Equal("ShowCSJRewardVideo()", AndroidJavaObject.calls.Last());
            host.Ad(Ad("4", "onClose"));
            // The 15 s are over.
            sdk.cooldownTime = 0;
            if (i == 0)
            {
                // The one loaded video has been shown.
                host.Click("UIRoot/Video");
                Assert.Equal(1, Tips(host, "暂无广告"));
                // Three CSJ loads and one GDT load arrive; after the two remaining CSJ shows, one
                // CSJ video stays loaded.
                host.Ad(Ad("4", "onLoaded"));
                host.Ad(Ad("4", "onLoaded"));
                host.Ad(Ad("4", "onLoaded"));
                host.Ad(Ad("8", "onLoaded"));
            }
        }
        Assert.Contains("UIRoot/lifetime: 当前生命次数:6", host.Show());

        // One CSJ video is still loaded, but no CSJ allowance is left.
        host.Click("UIRoot/Video");
        Assert.Equal("ShowGDTRewardVideo()", AndroidJavaObject.calls.Last());
        host.Click("UIRoot/Video");
        Assert.Equal(2, Tips(host, "暂无广告"));
        // Four shows in all: three CSJ and one GDT.
        Assert.Equal(4, AndroidJavaObject.calls.Count(c => c.StartsWith("Show")));
    }
}
