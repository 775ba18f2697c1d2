using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ComponentTests
{
    static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Engine.RunFrame();
        }
    }

    // A stick at x 100 with a 200 x 200 background (radius 100); pointer positions are UI world positions.
    static T Stick<T>() where T : Joystick
    {
        GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform));
        // Kept inactive until the test has assigned background and activated it, so the joystick's
        // startup never runs without a background.
        go.SetActive(false);
        go.transform.position = new Vector3(100, 0, 0);
        GameObject bg = new GameObject("Background", typeof(RectTransform));
        ((RectTransform)bg.transform).sizeDelta = new Vector2(200, 200);
        // worldPositionStays false keeps the background's local position at zero, so it starts
        // centred on the stick at world x 100.
        bg.transform.SetParent(go.transform, false);
        T stick = go.AddComponent<T>();
        stick.background = (RectTransform)bg.transform;
        return stick;
    }

    static PointerEventData At(float x, float y)
    {
        return new PointerEventData { position = new Vector2(x, y) };
    }

    [Fact]
    public void JoysticksShowTheirBackgroundAndReportDirection()
    {
        Engine.Reset();
        FloatingJoystick floating = Stick<FloatingJoystick>();
        DynamicJoystick dynamic = Stick<DynamicJoystick>();
        // The private moveThreshold is written by reflection; the drag numbers in the dynamic
        // block depend on this -1.
        typeof(DynamicJoystick).GetField("moveThreshold", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dynamic, -1f);
        FixedJoystick fixedStick = Stick<FixedJoystick>();
        GameObject player = new GameObject("Player");
        player.SetActive(false);
        JoystickPlayerExample example = player.AddComponent<JoystickPlayerExample>();
        example.speed = 60;
        example.rb = player.AddComponent<Rigidbody>();
        example.variableJoystick = Stick<VariableJoystick>();
        foreach (Joystick j in new Joystick[] { floating, dynamic, fixedStick, example.variableJoystick })
        {
            j.gameObject.SetActive(true);
        }
        player.SetActive(true);
        // One frame runs the components' startup: the floating and dynamic sticks hide their
        // backgrounds, and the fixed one keeps its background.
        Engine.RunFrame();
        Assert.False(floating.background.gameObject.activeSelf);
        Assert.False(dynamic.background.gameObject.activeSelf);
        Assert.True(fixedStick.background.gameObject.activeSelf);

        // Floating: shown centred on the touch, hidden on release.
        floating.OnPointerDown(At(300, 100));
        Assert.True(floating.background.gameObject.activeSelf);
        // Centred on the touch: world x 300 minus the stick's x 100 gives anchored x 200, and y
        // stays 100.
        Assert.Equal(new Vector2(200, 100), floating.background.anchoredPosition);
        floating.OnDrag(At(350, 100));
        // The pointer is 50 right of the centre at world (300, 100), and 50 over the radius of 100
        // gives 0.5.
        Assert.Equal(new Vector2(0.5f, 0), floating.Direction);
        floating.OnDrag(At(300, -200));
        // The pointer is 300 straight down, three radii, so the direction is clamped to length 1:
        // (0, -1).
        Assert.Equal(new Vector2(0, -1), floating.Direction);
        floating.OnPointerUp(At(300, -200));
        Assert.False(floating.background.gameObject.activeSelf);
        Assert.Equal(Vector2.zero, floating.Direction);

        // Dynamic: within the threshold it stays; past it (|-1| = 1) the background is dragged along.
        dynamic.OnPointerDown(At(300, 100));
        dynamic.OnDrag(At(350, 100));
        // A 50 offset is half a radius, under the threshold of 1, so the background stays at (200,
        // 100).
        Assert.Equal(new Vector2(200, 100), dynamic.background.anchoredPosition);
        dynamic.OnDrag(At(600, 100));
        // At 600 the offset is 300, three radii. The expected background has moved 200, the excess
        // over one radius, to world x 500 (anchored 400). That leaves the pointer exactly one
        // radius off, so the direction is (1, 0).
        Assert.Equal(new Vector2(400, 100), dynamic.background.anchoredPosition);
        Assert.Equal(new Vector2(1, 0), dynamic.Direction);
        dynamic.OnPointerUp(At(600, 100));
        Assert.False(dynamic.background.gameObject.activeSelf);

        // Fixed: the background stays where it is.
        fixedStick.OnPointerDown(At(100, 50));
        // The fixed background stays on the stick at x 100, so (100, 50) is half a radius straight
        // up.
        Assert.Equal(new Vector2(0, 0.5f), fixedStick.Direction);
        fixedStick.OnPointerUp(At(100, 50));
        Assert.True(fixedStick.background.gameObject.activeSelf);
        Assert.Equal(Vector2.zero, fixedStick.background.anchoredPosition);

        // The example pushes its Rigidbody: Horizontal along x, Vertical along z.
        example.variableJoystick.OnPointerDown(At(160, 80));
        Frames(10);
        Assert.Equal(6f, example.rb.velocity.x, 3);
        Assert.Equal(0f, example.rb.velocity.y, 3);
        Assert.Equal(8f, example.rb.velocity.z, 3);
    }

    [Fact]
    public void BgmMgrSavesSettingsPlaysAndSweepsSounds()
    {
        Engine.Reset();
        // Stored before the manager exists, so its startup reads music as off. The effect and
        // announce settings, never stored, read as on.
        PlayerPrefs.SetInt("BgmOn", 0);
        // Registered clips are what Resources.Load returns for these paths. Length in samples over
        // the 44100 frequency makes this a 1 s effect and the next a 20 s music clip.
        Resources.Add("sounds/jump", AudioClip.Create("jump", 44100, 1, 44100, false));
        Resources.Add("bgm/bgm3", AudioClip.Create("bgm3", 44100 * 20, 1, 44100, false));
        // PlayOnceSound puts its AudioSources on this object, as the GetComponent checks below
        // show.
        GameObject sounds = new GameObject("Sounds");
        // Utils.Singleton adds the manager to the object named Singleton; without that object
        // Instance gives null, as the last test checks.
        new GameObject("Singleton");
        BgmMgr bgm = Utils.Singleton<BgmMgr>.Instance();
        // One frame lets the manager's startup read the stored settings.
        Engine.RunFrame();
        Assert.False(bgm.isBgmON);
        Assert.True(bgm.isSoundEffectOn);
        Assert.True(bgm.isAnnounceOn);

        bgm.PlayOnceSound("sounds/jump", 0.5f);
        AudioSource effect = sounds.GetComponent<AudioSource>();
        Assert.True(effect.isPlaying);
        Assert.Equal(0.5f, effect.volume);
        bgm.SetBgmOnOff(true);
        Assert.Equal(1, PlayerPrefs.GetInt("BgmOn", 0));
        bgm.PlayBattleBgMusic("3");
        // The stage name "3" selects the clip registered under bgm/bgm3.
        Assert.Equal("bgm3", bgm._audioSrc.clip.name);
        Assert.True(bgm._audioSrc.loop && bgm._audioSrc.isPlaying);

        bgm.SetSoundEffectOnOff(false);
        Assert.Equal(0, PlayerPrefs.GetInt("SoundsEffectOn", 1));
        // Turning effects off deactivates the whole Sounds object, which also stops the effect
        // that was playing.
        Assert.False(sounds.activeSelf);
        Assert.False(effect.isPlaying);
        bgm.SetSoundEffectOnOff(true);
        Assert.True(sounds.activeSelf && bgm.isSoundEffectOn);
        bgm.SetBgmOnOff(false);
        Assert.Equal(0, PlayerPrefs.GetInt("BgmOn", 1));
        // Music off disables the source as well as stopping it.
        Assert.False(bgm.isBgmON || bgm._audioSrc.enabled || bgm._audioSrc.isPlaying);
        bgm.SetAnnounceOnOff(false);
        Assert.Equal(0, PlayerPrefs.GetInt("AnnounceOn", 1));

        // At 10 s the finished effect is swept; one still playing stays.
        Frames(300);
        // Started about 5 s in (301 frames), so this 20 s clip is still running when the sweep
        // comes.
        bgm.PlayOnceSound("bgm/bgm3");
        Frames(290);
        // At 591 frames, just under 10 s, the 1 s jump effect is long over but not yet swept.
        Assert.Equal(2, sounds.GetComponents<AudioSource>().Length);
        Frames(20);
        AudioSource[] left = sounds.GetComponents<AudioSource>();
        // By 611 frames the sweep has run: the finished effect is removed and the music clip,
        // still playing, is kept.
        Assert.Single(left);
        Assert.Equal("bgm3", left[0].clip.name);
        // A destroyed component compares equal to null through the engine's == operator, so == is
        // used here rather than Assert.Null.
        Assert.True(effect == null);
    }

    [Fact]
    public void SafeTypesReadBackAndCatchChangedValues()
    {
        Engine.Reset();
        Type[] types = { typeof(SafeByte), typeof(SafeShort), typeof(SafeUShort), typeof(SafeInt), typeof(SafeUInt), typeof(SafeLong), typeof(SafeULong) };
        for (int n = 0; n < types.Length; n++)
        {
            PropertyInfo num = types[n].GetProperty("Num");
            // Each type's constructor takes its own integer type, so 100 is first converted to the
            // type of the Num property.
            object safe = Activator.CreateInstance(types[n], Convert.ChangeType(100, num.PropertyType));
            // Values are read back through Convert.ToInt64, so one expected value serves all seven
            // types.
            Assert.Equal(100L, Convert.ToInt64(num.GetValue(safe)));
            num.SetValue(safe, Convert.ChangeType(200, num.PropertyType));
            Assert.Equal(200L, Convert.ToInt64(num.GetValue(safe)));
            Assert.False(Application.isQuitting);

            FieldInfo raw = types[n].GetField("num", BindingFlags.NonPublic | BindingFlags.Instance);
            // Flipping the lowest bit of the private stored field changes the value behind the
            // property's back.
            raw.SetValue(safe, Convert.ChangeType(Convert.ToInt64(raw.GetValue(safe)) ^ 1, num.PropertyType));
            // Reading Num is what triggers the check here; the result itself is ignored.
            num.GetValue(safe);
            Assert.True(Application.isQuitting, types[n].Name);
            // cheatTime is never reset inside the loop, so after the type at index n it reads n +
            // 1.
            Assert.Equal(n + 1, PlayerPrefs.GetInt("cheatTime", 0));
            // Cleared by hand so that the next type starts from false.
            Application.isQuitting = false;
        }
    }

    [Fact]
    public void SmallComponentsDoTheirPart()
    {
        Engine.Reset();
        GameObject spinner = new GameObject("Spinner");
        // Starts at 10 degrees. The checks expect 5/3 of a degree a frame: 10 + 15 x 5/3 = 35, and
        // 10 + 32 x 5/3 = 63.33.
        spinner.transform.eulerAngles = new Vector3(0, 10, 0);
        spinner.AddComponent<Rotate>();
        EmptyImage empty = new GameObject("Hit", typeof(RectTransform)).AddComponent<EmptyImage>();
        // EmptyImage builds no vertices, where the stub Graphic's default mesh has four.
        Assert.Equal(0, empty.vertexCount);
        Assert.NotNull(empty.rectTransform);

        // The clip's end event reaches onTrigger with the object; PlayWasOver after one play.
        GameObject boom = new GameObject("Boom");
        Animator animator = boom.AddComponent<Animator>();
        // A 0.5 s clip whose end event, named on the next line, fires between frame 15 and frame
        // 32.
        animator.clipLength = 0.5f;
        animator.clipEvent = "TriggerEventCB";
        List<object> triggered = new List<object>();
        boom.AddComponent<AnimationEventCB>().onTrigger = obj => triggered.Add(obj);
        animator.Play("explode");

        GameObject uiroot = new GameObject("UIRoot", typeof(RectTransform));
        GameObject tip = new GameObject("TipTmp", typeof(RectTransform));
        new GameObject("Text", typeof(RectTransform), typeof(Text)).transform.SetParent(tip.transform);
        tip.SetActive(false);
        Helper.ShowMessage(uiroot.transform, tip.transform, "hello", 0.5f);
        // The text is read on the template tip itself, not on the clone placed under UIRoot.
        Assert.Equal("hello", tip.transform.Find("Text").GetComponent<Text>().text);
        Transform shown = uiroot.transform.Find("TipTmp(Clone)");
        Assert.True(shown.gameObject.activeSelf);
        List<object> timer = new List<object>();
        // A 0.5 s timer that hands "done" to its callback when it ends.
        Helper.DoTweenTimer(0.5f, "done", obj => timer.Add(obj));

        Frames(15);
        Assert.Equal(35f, spinner.transform.eulerAngles.y, 2);
        Assert.Empty(triggered);
        Assert.False(animator.PlayWasOver());
        // A quarter second into the 0.5 s tip, the clone has left its start, with y strictly
        // between 1 and 149.
        Assert.InRange(shown.localPosition.y, 1f, 149f);
        Assert.Empty(timer);
        Frames(17);
        Assert.Equal(63.33f, spinner.transform.eulerAngles.y, 1);
        Assert.Equal(new object[] { boom }, triggered);
        Assert.True(animator.PlayWasOver());
        // Frame 32 is just past 0.5 s, so the clip, the tip and the timer have all ended. The
        // destroyed clone compares equal to null.
        Assert.True(shown == null);
        Assert.Equal(0, uiroot.transform.childCount);
        Assert.Equal(new object[] { "done" }, timer);

        // Singleton: none without a Singleton object; added to it; else the one in the scene.
        Assert.Null(Utils.Singleton<BgmMgr>.Instance());
        GameObject holder = new GameObject("Singleton");
        BgmMgr made = Utils.Singleton<BgmMgr>.Instance();
        Assert.NotNull(made);
        Assert.Same(holder.GetComponent<BgmMgr>(), made);
        // Reset clears the holder and its manager, so the next lookup must find the placed one.
        Engine.Reset();
        BgmMgr placed = new GameObject("Audio").AddComponent<BgmMgr>();
        new GameObject("Singleton");
        // A manager already in the scene is returned rather than a new one being added to
        // Singleton.
        Assert.Same(placed, Utils.Singleton<BgmMgr>.Instance());
    }
}
