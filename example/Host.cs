// The host: plays Unity, the phone and the editor's saved assets for the game's scripts, and no more.
using System;
using System.Collections.Generic;
using System.Text;
using KBEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Event = KBEngine.Event;

/// <summary>
/// Builds a headless copy of the game's startup objects, assets and world scene, then drives it
/// with fake touches, typed text, ad callbacks, peer actions and frame steps, and reports its state
/// as text.
/// </summary>
public class Host
{
    /// <summary>
    /// The World component made in the constructor; Stick, Jump, Type and Show read its joystick,
    /// jump button, UI root and entities.
    /// </summary>
    public World world;
    /// <summary>
    /// The server the KBEngineApp is built on; Peer drives other players through it.
    /// </summary>
    public GameServer server;
    /// <summary>
    /// Maps a peer's name to the id the server gave at join; a second join under the same name
    /// overwrites the old id, and leave removes the entry.
    /// </summary>
    public Dictionary<string, int> peers = new Dictionary<string, int>();

    /// <summary>
    /// Sets up in start order: assets first, then the first scene's objects, one frame, the world
    /// scene and its load callback, and last the login, so each step finds what the earlier ones
    /// made.
    /// </summary>
    public Host(string playerName)
    {
        // Reset comes before any asset or object is added, so what it clears is only what an
        // earlier run left.
        Engine.Reset();
        AddAssets();

        // The start objects, as the first scene holds them.
        new GameObject("Singleton");
        new GameObject("Sounds");
        GameObject worldGo = new GameObject("World");
        // World stays inactive while its prefab fields are set and is activated after, so its
        // Awake sees them, as with UIRoot below.
        worldGo.SetActive(false);
        world = worldGo.AddComponent<World>();
        world.avatarPerfab = Prefab("Prefabs/avatar", typeof(SpriteRenderer), typeof(Animator), typeof(Rigidbody2D), typeof(BoxCollider2D));
        world.avatarPerfab.GetComponent<Rigidbody2D>().mass = 0.25f;
        world.avatarPerfab.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.7f);
        world.entityPerfab = Prefab("Prefabs/entity", typeof(SpriteRenderer), typeof(Animator));
        worldGo.SetActive(true);
        new GameObject("UI").AddComponent<UI>();
        server = new GameServer();
        // The app takes the server, so the server must exist first.
        new KBEngineApp(server);
        new GameObject("KBEMain").AddComponent<KBEMain>();
        Engine.RunFrame();

        BuildWorldScene();
        // No scene is really loaded: the objects are built by hand and World's scene-loaded
        // callback is called directly with a scene named world in Single mode.
        world.worldSceneLoadedCb(new Scene("world"), LoadSceneMode.Single);

        // Logs in with the player name, a fixed password and empty extra data; the frame that
        // follows lets the queued login be handled.
        Event.fireIn("login", playerName, "123456", new byte[0]);
        RunFrames(1);
    }

    public void RunFrames(int n)
    {
        // Stops early once the game is quitting; an n of zero or less runs no frame.
        for (int i = 0; i < n && !Application.isQuitting; i++)
        {
            Engine.RunFrame();
        }
    }

    static GameObject Prefab(string path, params Type[] components)
    {
        // The object is named after the last path part, e.g. Prefabs/avatar gives avatar; a path
        // without a slash keeps its whole text, as LastIndexOf then gives -1.
        GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1), components);
        // Every caller here passes SpriteRenderer, which this line needs; the sprite takes the
        // object's name.
        go.GetComponent<SpriteRenderer>().sprite = Sprite.Create(go.name);
        // Registered under the full path, so a Resources lookup of Prefabs/avatar returns this
        // object.
        Resources.Add(path, go);
        return go;
    }

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        // worldPositionStays false keeps the child's local values, so the parent's placement does
        // not shift it.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static GameObject UIObject(GameObject parent, string name, params Type[] components)
    {
        // RectTransform goes first, e.g. {Button} becomes {RectTransform, Button}, so every UI
        // object gets a rect.
        Type[] all = new Type[components.Length + 1];
        all[0] = typeof(RectTransform);
        components.CopyTo(all, 1);
        return Child(parent, name, all);
    }

    static GameObject WithText(GameObject parent, string name, string label, params Type[] components)
    {
        GameObject go = UIObject(parent, name, components);
        // The label lives on a child named Text, so its path ends in /Text, e.g.
        // UIRoot/RestartBtn/Text; an empty label gives a text that Show skips.
        UIObject(go, "Text", typeof(Text)).GetComponent<Text>().text = label;
        return go;
    }

    static void AddAssets()
    {
        // Prefabs and clips that game code loads by path: ten stage maps, two bosses, skill
        // effects, sounds and ten music tracks.
        Prefab("Bullet/bullet", typeof(SpriteRenderer));
        for (int i = 1; i <= 10; i++)
        {
            // Each of Map1 to Map10 gets the same Floor and Gate layout.
            GameObject map = Prefab("Stage/Map" + i, typeof(SpriteRenderer));
            GameObject floor = Child(map, "Floor", typeof(BoxCollider2D));
            floor.transform.position = new Vector3(-0.25f, 0.45f, 0);
            floor.GetComponent<BoxCollider2D>().size = new Vector2(8f, 1f);
            GameObject gate = Child(map, "Gate", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Gate));
            gate.transform.position = new Vector3(3.2f, 1.3f, 0);
            gate.GetComponent<BoxCollider2D>().size = new Vector2(0.4f, 1f);
        }
        for (int i = 1; i <= 2; i++)
        {
            // The two bosses differ only in path: Boss/Boss1/Res/boss and Boss/Boss2/Res/boss.
            GameObject boss = Prefab("Boss/Boss" + i + "/Res/boss", typeof(SpriteRenderer), typeof(Animator), typeof(PolygonCollider2D), typeof(BossDynamicCollider));
            boss.transform.position = new Vector3(2.5f, 3.6f, 0);
            // Boss and skill colliders are triggers, so they report overlaps rather than block
            // bodies.
            boss.GetComponent<PolygonCollider2D>().isTrigger = true;
            boss.GetComponent<BossDynamicCollider>().frameName = new string[] { "boss" };
        }
        Prefab("Boss/Boss1/SkillRes/1/fire", typeof(SpriteRenderer), typeof(BoxCollider2D)).GetComponent<BoxCollider2D>().isTrigger = true;
        Exploding("Boss/Boss1/SkillRes/1/fireexplode1");
        Exploding("Boss/Boss1/SkillRes/4/explode");
        Prefab("Boss/Boss1/SkillRes/5/Rock1", typeof(SpriteRenderer), typeof(PolygonCollider2D)).GetComponent<PolygonCollider2D>().isTrigger = true;
        Prefab("Boss/Boss2/SkillRes/star", typeof(SpriteRenderer), typeof(PolygonCollider2D)).GetComponent<PolygonCollider2D>().isTrigger = true;

        // Lengths are in seconds; each music track lasts a minute.
        Clip("sounds/btnsound", 0.1f);
        Clip("sounds/bullet", 0.1f);
        Clip("sounds/jump", 0.3f);
        Clip("sounds/die", 1f);
        for (int i = 1; i <= 10; i++)
        {
            Clip("bgm/bgm" + i, 60f);
        }
    }

    static void Exploding(string path)
    {
        // An exploding effect: a trigger polygon, an animator, SkillDynamicCollider and
        // AnimationEventCB on one object.
        GameObject go = Prefab(path, typeof(SpriteRenderer), typeof(Animator), typeof(PolygonCollider2D), typeof(SkillDynamicCollider), typeof(AnimationEventCB));
        go.GetComponent<PolygonCollider2D>().isTrigger = true;
        Animator animator = go.GetComponent<Animator>();
        // The animator starts disabled, with a 0.5 second clip whose event is named
        // TriggerEventCB.
        animator.enabled = false;
        animator.clipLength = 0.5f;
        animator.clipEvent = "TriggerEventCB";
        SkillDynamicCollider col = go.GetComponent<SkillDynamicCollider>();
        // The collider's one frame name is the object's own name, e.g. fireexplode1, and Curve1
        // rises linearly from 0 at 0 to 1 at 1.
        col.frameName = new string[] { go.name };
        col.Curve1 = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    }

    static void Clip(string path, float seconds)
    {
        // Mono at 44100 Hz with seconds times 44100 samples, truncated to int: 0.1 s gives 4410
        // samples and 60 s gives 2646000.
        Resources.Add(path, AudioClip.Create(path, (int)(seconds * 44100), 1, 44100, false));
    }

    /// <summary>
    /// Builds by hand what the world scene holds: the root objects, a camera and the UIRoot tree of
    /// buttons, texts, chat, rank panels and joystick.
    /// </summary>
    void BuildWorldScene()
    {
        new GameObject("BulletRoot");
        new GameObject("SkillRoot");
        new GameObject("BossRoot");
        Camera cam = new GameObject("Camera", typeof(Camera)).GetComponent<Camera>();
        // An orthographic size of 3 is half the view height, so 6 world units span the 1000 pixel
        // height.
        cam.transform.position = new Vector3(-0.25f, 1f, -10f);
        cam.orthographicSize = 3f;
        cam.pixelWidth = 1250;
        cam.pixelHeight = 1000;

        // Built inactive, so that the components' Awake sees the fields the editor would have saved.
        GameObject ui = new GameObject("UIRoot", typeof(RectTransform));
        ui.SetActive(false);
        // UIRoot has the camera's 1250 by 1000 pixel size.
        ui.GetComponent<RectTransform>().sizeDelta = new Vector2(1250, 1000);
        WithText(ui, "fill", "", typeof(Image));
        WithText(ui, "RestartBtn", "Restart", typeof(Button));
        WithText(ui, "chatbtn", "Chat", typeof(Button));
        GameObject chat = UIObject(ui, "ChatUI");
        UIObject(chat, "InputField", typeof(InputField));
        WithText(chat, "confirmBtn", "Send", typeof(Button));
        WithText(ui, "talktmp", "");
        UIObject(ui, "TalkPop");
        WithText(ui, "Rank", "Rank", typeof(Button));

        GameObject rank = UIObject(ui, "RankUI");
        GameObject bg = UIObject(rank, "BG");
        for (int i = 1; i <= 3; i++)
        {
            GameObject tab = UIObject(bg, "btn" + i, typeof(Button));
            GameObject lit = UIObject(tab, "light", typeof(Text));
            lit.GetComponent<Text>().text = "lit";
            // Tab 1 starts lit and tabs 2 and 3 dark; the inactive parts are left out of Show.
            lit.SetActive(i == 1);
            UIObject(tab, "dark").SetActive(i != 1);
        }
        GameObject contents = UIObject(bg, "contentbg");
        for (int i = 1; i <= 3; i++)
        {
            // Content panels are named 1, 2 and 3, each with a list cell that its grid's
            // GridCellMgr takes as template.
            GameObject content = UIObject(contents, i.ToString());
            UIObject(content, "myrank", typeof(Text));
            UIObject(content, "myvalue", typeof(Text));
            GameObject scroll = UIObject(content, "Scroll", typeof(ScrollRect));
            scroll.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 300);
            scroll.GetComponent<ScrollRect>().horizontal = false;
            GameObject grid = UIObject(scroll, "grid");
            GameObject cell = UIObject(grid, "cell");
            cell.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 60);
            UIObject(cell, "rank", typeof(Text));
            UIObject(cell, "name", typeof(Text));
            UIObject(cell, "value", typeof(Text));
            grid.AddComponent<GridCellMgr>().cellTemplate = cell.transform;
        }
        UIObject(bg, "Text", typeof(Text));
        UIObject(rank, "leftbtn", typeof(Button));
        UIObject(rank, "rightbtn", typeof(Button));
        UIObject(rank, "closebtn", typeof(Button));

        UIObject(ui, "OnlineNum", typeof(Text));
        UIObject(ui, "CurStage", typeof(Text));
        UIObject(ui, "lifetime", typeof(Text));
        UIObject(ui, "damagerank", typeof(Text));
        GameObject stick = UIObject(ui, "Variable Joystick", typeof(VariableJoystick));
        stick.GetComponent<RectTransform>().sizeDelta = new Vector2(1250, 1000);
        GameObject background = UIObject(stick, "Background");
        // The background is 200 by 200 at (-450, -300) from the centre; Joystick divides by half
        // its size, so the stick's radius is 100 pixels.
        background.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
        background.GetComponent<RectTransform>().anchoredPosition = new Vector2(-450, -300);
        stick.GetComponent<VariableJoystick>().background = background.GetComponent<RectTransform>();
        UIObject(ui, "JumpBtn", typeof(ButtonListener));
        WithText(ui, "Video", "Video", typeof(Button));
        WithText(ui, "TipTmp", "");
        ui.SetActive(true);
    }

    // Touches go to the object's handlers as Unity's event system sends them.
    static void Send<T>(GameObject go, PointerEventData data, Action<T, PointerEventData> call)
    {
        // Every component on the object that implements T gets the call, in GetComponents order;
        // an object with none is left alone.
        foreach (T handler in go.GetComponents<T>())
        {
            call(handler, data);
        }
    }

    // A click: down, up and click.
    public bool Click(string path)
    {
        // Find takes a path such as UIRoot/RestartBtn and finds only active objects, so a hidden
        // button gives false and no frame runs.
        GameObject go = GameObject.Find(path);
        if (go == null)
        {
            return false;
        }
        // One event object serves all three calls.
        PointerEventData data = new PointerEventData();
        Send<IPointerDownHandler>(go, data, (h, d) => h.OnPointerDown(d));
        Send<IPointerUpHandler>(go, data, (h, d) => h.OnPointerUp(d));
        Send<IPointerClickHandler>(go, data, (h, d) => h.OnPointerClick(d));
        RunFrames(1);
        return true;
    }

    // Holds the stick to one side (-1 left, 1 right) for some frames, then lets go.
    public void Stick(float side, int frames)
    {
        GameObject stick = world.variableJoystick.gameObject;
        PointerEventData data = new PointerEventData();
        // Screen pixels about the screen's centre, where UIRoot stands.
        data.position = (Vector2)world.variableJoystick.background.position + new Vector2(side * 100, 0);
        // Down and one drag at the same point set the input, which holds over the frames until the
        // release resets it to zero; with side 1 the point is 100 pixels right of the background's
        // centre, one radius, so the input is (1, 0).
        Send<IPointerDownHandler>(stick, data, (h, d) => h.OnPointerDown(d));
        Send<IDragHandler>(stick, data, (h, d) => h.OnDrag(d));
        RunFrames(frames);
        Send<IPointerUpHandler>(stick, data, (h, d) => h.OnPointerUp(d));
        RunFrames(1);
    }

    public void Jump()
    {
        GameObject button = world.jumpBtn.gameObject;
        PointerEventData data = new PointerEventData();
        Send<IPointerDownHandler>(button, data, (h, d) => h.OnPointerDown(d));
        // The button is held down for two frames before it is released.
        RunFrames(2);
        Send<IPointerUpHandler>(button, data, (h, d) => h.OnPointerUp(d));
        RunFrames(1);
    }

    public void Type(string text)
    {
        // Sets the field's text directly, with no frame and no input events; a later click on
        // confirmBtn can send it.
        world.UIRoot.transform.Find("ChatUI/InputField").GetComponent<InputField>().text = text;
    }

    // The Java side calls back the object whose name it was given.
    public void Ad(string json)
    {
        // SendMessage calls OnAdCallBack on the Singleton object's components with the json
        // string.
        GameObject.Find("Singleton").SendMessage("OnAdCallBack", json);
        RunFrames(1);
    }

    /// <summary>
    /// Acts for another player by name: join registers it with the server, and every other verb
    /// needs a joined name and is sent under its id.
    /// </summary>
    public void Peer(string name, string verb, string arg)
    {
        if (verb == "join")
        {
            peers[name] = server.PeerJoin(name);
        }
        else if (!peers.ContainsKey(name))
        {
            Debug.Log("no peer " + name);
            return;
        }
        else if (verb == "move")
        {
            // arg holds X and Y split by one space, e.g. 1.5 2, parsed with the current culture,
            // which Main sets to invariant.
            string[] xy = arg.Split(' ');
            server.PeerMove(peers[name], float.Parse(xy[0]), float.Parse(xy[1]));
        }
        else if (verb == "leave")
        {
            server.PeerLeave(peers[name]);
            peers.Remove(name);
        }
        else if (verb == "talk")
        {
            server.PeerCall(peers[name], "talk", arg);
        }
        else if (verb == "damage")
        {
            // The amount is read as an unsigned integer and sent with type 1.
            server.PeerCall(peers[name], "CS_DamageBoss", uint.Parse(arg), (byte)1);
        }
        else
        {
            // jump and fall map to the jumpUp and fallDown calls; die, restart and any other verb
            // go by their own name.
            server.PeerCall(peers[name], verb == "jump" ? "jumpUp" : verb == "fall" ? "fallDown" : verb);
        }
        // One frame runs after each action, but not for an unknown peer, which returns early.
        RunFrames(1);
    }

    public string Show()
    {
        // Lists UIRoot's visible texts, the hp bar fill to two decimals (0.5 prints 0.50), the
        // player, the boss, the other players and the playing sounds.
        StringBuilder sb = new StringBuilder();
        AddTexts(sb, world.UIRoot.transform, "UIRoot");
        sb.AppendLine("hp bar: " + world.hpBar.fillAmount.ToString("0.00"));
        PlayerEntity player = world.playerEntity;
        if (player != null)
        {
            sb.AppendLine("player " + player.entity_name + ": " + player.gameObject.transform.position + " " + Animation(player.animator) + (player.isDead ? " dead" : " alive"));
        }
        BossEntity boss = world.bossEntity;
        // The boss shows only while its game object exists.
        if (boss != null && boss.go != null)
        {
            sb.AppendLine("boss " + boss.bossIndex + ": " + boss.hp.Num + " HP at " + boss.go.transform.position);
        }
        foreach (OtherPlayerEntity other in world.othersEntity.Values)
        {
            sb.AppendLine("other " + other.entity_name + ": " + other.gameObject.transform.position + " speed " + other.speed + " " + Animation(other.animator) + (other.render.flipX ? " facing left" : " facing right") + (other.isDead ? " dead" : " alive"));
        }
        sb.AppendLine("sounds: " + string.Join(", ", Sounds()));
        return sb.ToString();
    }

    // The clips that play now.
    public static List<string> Sounds()
    {
        List<string> sounds = new List<string>();
        // One entry per playing source, so a clip played by two sources at once is listed twice.
        foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
        {
            if (source.isPlaying)
            {
                sounds.Add(source.clip.name);
            }
        }
        return sounds;
    }

    public static string Animation(Animator animator)
    {
        AnimatorClipInfo[] clips = animator.GetCurrentAnimatorClipInfo(0);
        // The first clip on layer 0, or none when that layer has no clip info.
        return clips.Length == 0 ? "none" : clips[0].clip.name;
    }

    static void AddTexts(StringBuilder sb, Transform t, string path)
    {
        // An inactive object hides its whole subtree, such as the dark tab marks and hidden
        // panels.
        if (!t.gameObject.activeInHierarchy)
        {
            return;
        }
        Text text = t.GetComponent<Text>();
        if (text != null && !string.IsNullOrEmpty(text.text))
        {
            // Lines read as path: text, e.g. UIRoot/RestartBtn/Text: Restart.
            sb.AppendLine(path + ": " + text.text);
        }
        for (int i = 0; i < t.childCount; i++)
        {
            // Children are visited depth first in sibling order.
            AddTexts(sb, t.GetChild(i), path + "/" + t.GetChild(i).name);
        }
    }
}
