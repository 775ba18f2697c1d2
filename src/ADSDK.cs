/*
 * Bridges the game to two Android reward-video ad SDKs, called GDT and CSJ here, through the
 * current Unity activity. Start registers this object's name with the activity and then sets up
 * both SDKs and their reward videos through Java calls. The activity reports back to OnAdCallBack
 * as JSON, and OnShowCommonReward chooses which SDK shows an ad. Shared state is four counters,
 * cached ads and remaining views for each SDK, plus a cooldown timestamp in epoch seconds. That
 * timestamp moves 15 seconds ahead after a finished view, and the server is told about the view at
 * the same moment.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class ADSDK : Utils.Singleton<ADSDK>
{
    public Text text;
    AndroidJavaObject jo;

    public World world;

    string gdtRewardCode1 = "GDT_REWARD_CODE_1";

    string gdtRewardCode2 = "GDT_REWARD_CODE_2";

    string gdtRewardCode3 = "GDT_REWARD_CODE_3";

    string gdtAppId = "GDT_APP_ID";


    string csjRewardCode1 = "CSJ_REWARD_CODE_1";

    string csjAppId = "CSJ_APP_ID";

    public delegate void AdEventCB(object obj);

    public AdEventCB onCSJLoadRewardFinish;

    public AdEventCB onCSJShowRewardAdFinish;

    public AdEventCB onGDTLoadRewardFinish;

    public AdEventCB onGDTShowRewardAdFinish;

    /// <summary>
    /// Remaining views for each SDK, set by InitCSJVideoLeftTime and InitGDTVideoLeftTime; zero
    /// blocks that SDK in OnShowCommonReward.
    /// </summary>
    public int csjRewardVideoLeft = 0;

    public int gdtRewardVideoLeft = 0;

    /// <summary>
    /// Ads reported loaded by onLoaded callbacks and not yet taken by OnShowCommonReward.
    /// </summary>
    public int csjCachedCnt = 0;

    public int gdtCachedCnt = 0;

    /// <summary>
    /// Epoch second up to which no ad is shown; at 0 there is no cooldown.
    /// </summary>
    public int cooldownTime = 0;

    public void InitCSJVideoLeftTime(int csj)
    {
        csjRewardVideoLeft = csj;
    }

    public void InitGDTVideoLeftTime(int gdt)
    {
        gdtRewardVideoLeft = gdt;
    }

    public int GetCurServerTime()
    {
        // Seconds since 1970-01-01 measured from DateTime.Now and truncated to int; cooldownTime
        // is built from this same method, so both sides of the comparison share one clock.
        System.DateTime UTC1970 = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
        System.TimeSpan tss = (System.DateTime.Now - UTC1970);
        return (int)tss.TotalSeconds;
    }

    public void OnShowCommonReward()
    {
        int curTime = GetCurServerTime();
        Debug.LogError("servertime == "+ curTime + " cooldowntime == "+ cooldownTime);
        Debug.LogError("csjCachedCnt == "+csjCachedCnt+" gdtCachedCnt == "+gdtCachedCnt);

        Debug.LogError("csjRewardVideoLeft == " + csjRewardVideoLeft + " gdtRewardVideoLeft == " + gdtRewardVideoLeft);

        // The comparison is strict: with cooldownTime 1015, a call at second 1015 is refused and a
        // call at 1016 goes ahead. CSJ is tried first, and GDT only when CSJ has no cached ad or
        // no views left.
        if (curTime > cooldownTime)
        {
            if (csjCachedCnt > 0 && csjRewardVideoLeft > 0)
            {
                // The count drops before the Java call, so it still drops if Jo is null and
                // nothing is shown.
                csjCachedCnt--;
                ShowCSJRewardVideo();
            }
            else if (gdtCachedCnt > 0 && gdtRewardVideoLeft > 0)
            {
                gdtCachedCnt--;
                ShowGDTRewardVideo();
            }
            else
            {
                Debug.LogError("暂无广告");
                world.ShowMessage("暂无广告");
            }
        }
        else
        {
            world.ShowMessage("广告冷却中");
        }
    }

    public AndroidJavaObject Jo
    {
        get
        {
            // Fetched once from UnityPlayer.currentActivity and cached; every Java call below goes
            // through it by method name.
            if (jo == null)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

                jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            }

            return jo;
        }
    }

    public void InitGDT(string appId)
    {
        Debug.LogError("InitGDT0");
        if (Jo == null)
        {
            return;
        }
        Debug.LogError("InitGDT1");
        Jo.Call("InitGDT", appId);

        Debug.LogError("InitGDT2");
        // Reward videos are set up right after the SDK itself, using the fixed code fields.
        InitGDTRewardVideo(gdtRewardCode1, gdtRewardCode2, gdtRewardCode3);
    }

    public void InitGDTRewardVideo(string codeId1, string codeId2, string codeId3)
    {
        if (Jo == null)
        {
            return;
        }
        Jo.Call("InitGDTRewardVideo", codeId1, codeId2, codeId3);
    }

    public void InitCSJ(string appId)
    {
        Debug.LogError("InitCSJ0");
        if (Jo == null)
        {
            return;
        }
        Debug.LogError("InitCSJ1");
        Jo.Call("InitCSJ", appId);
        Debug.LogError("InitCSJ2");
        // Passes 1136 and 640 as width and height and 10 as cachedCount.
        InitCSJRewardVideo(1136, 640, 10, csjRewardCode1, "CSJ_USER_ID");
    }

    public void InitCSJRewardVideo(int width, int height, int cachedCount, string codeId, string userId)
    {
        if (Jo == null)
        {
            return;
        }
        Jo.Call("InitCSJRewardVideo", width, height, cachedCount, codeId, userId);
    }

    public void ShowGDTRewardVideo()
    {
        if (Jo == null)
        {
            return;
        }
        Debug.LogError("ShowGDTRewardVideo");
        Jo.Call("ShowGDTRewardVideo");
    }

    public void ShowCSJRewardVideo()
    {
        if (Jo == null)
        {
            return;
        }
        Jo.Call("ShowCSJRewardVideo");
    }

    public void ShowCSJSplash(string splashId)
    {
        if (Jo == null)
        {
            return;
        }
        Jo.Call("ShowCSJSplash", splashId);
    }

    public void InitGo()
    {
        if (Jo == null)
        {
            return;
        }

        // Sends this GameObject's name to the activity; OnAdCallBack is a public method taking one
        // string, the form a by-name message from Java can reach.
        Jo.Call("setUnityGameObjectName", transform.name);
    }

    void Awake()
    {
        // Keeps the object across scene loads, so callbacks still find it and the counters
        // survive.
        DontDestroyOnLoad(gameObject);
    }

    public void InitADSDK()
    {
        // Same order as Start: the name is registered before either SDK is initialized.
        InitGo();
        InitGDT(gdtAppId);
        InitCSJ(csjAppId);
    }

    // Use this for initialization
    void Start()
    {
        Debug.LogError("ADSDK START 1");
        InitGo();
        InitGDT(gdtAppId);
        InitCSJ(csjAppId);
        Debug.LogError("ADSDK START 2");

    }

    public void OnAdCallBack(string msg)
    {
        Debug.LogError("android call unity msg:" + msg);
        // All four fields are read as JSON strings, and type is then parsed to an int.
        JsonData jsonData = JsonMapper.ToObject(msg);
        int type = int.Parse((string)jsonData["type"]);
        string func = (string)jsonData["func"];
        string errCode = (string)jsonData["errCode"];
        string paramStr = (string)jsonData["paramStr"];

        // Type 4 feeds the CSJ counter and type 8 the GDT counter, matching the server calls
        // below; any other type changes nothing.
        if (func == "onLoaded")
        {
            if (type == 4)
            {
                csjCachedCnt++;

            }
            else if (type == 8)
            {
                gdtCachedCnt++;
            }
        }
        else if (func == "onClose")
        {
            if (type == 4)
            {
                // A CSJ view counts as complete at close and a GDT view at reward verify. Either
                // one sets the cooldown to now plus 15, so second 1000 gives 1015, and then
                // reports the view through the player Avatar's base entity call.
                cooldownTime = GetCurServerTime() + 15;
                ((KBEngine.Avatar)KBEngine.KBEngineApp.app.player()).baseEntityCall.CS_WatchCSJRewardVideoComplete();

            }
        }
        else if (func == "onRewardVerify")
        {
            if (type == 8)
            {
                cooldownTime = GetCurServerTime() + 15;
                ((KBEngine.Avatar)KBEngine.KBEngineApp.app.player()).baseEntityCall.CS_WatchGDTRewardVideoComplete();
            }
        }
    }
}
