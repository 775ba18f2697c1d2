/*
 * Bridges KBEngine server events to a Unity 2D scene, and keeps one persistent object that owns
 * the local player, the remote entities, the boss, a bullet pool and the HUD. Awake marks the
 * object to survive scene loads, and Start subscribes its handler methods to server events by
 * name. When OnLoadedWorldScene receives the "world" scene, InitScene resolves UI objects by
 * hierarchy path and wires buttons, and a coroutine then fills the bullet pool.
 * addSpaceGeometryMapping builds a stage for the current space id: it creates the local player,
 * the map, the gate and the boss, and it reads HUD fields that InitScene sets. onEnterWorld and
 * onLeaveWorld maintain othersEntity by entity id, while property events forward position,
 * direction, name and speed to the matching wrapper. Update drives the entities, moves bullets
 * every third frame and refreshes the boss HP bar, and the rank panel pages through server data
 * with CS_reqRank and SC_sendRankList.
 */
using KBEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Event = KBEngine.Event;
using Avatar = KBEngine.Avatar;

/// <summary>
/// Its public handlers are looked up by the method-name strings passed to Event.registerOut, so
/// renaming a handler also requires changing its registration string.
/// </summary>
public class World : MonoBehaviour
{

    /// <summary>
    /// Has the same parameters as a SceneManager.sceneLoaded handler, so worldSceneLoadedCb can be
    /// attached to that event.
    /// </summary>
    public delegate void OnSceneLoaded(Scene scene, LoadSceneMode sceneType);
    /// <summary>
    /// Assigned in Awake but never invoked inside this class, so world-scene setup happens only
    /// when another caller invokes it.
    /// </summary>
    public OnSceneLoaded worldSceneLoadedCb;
    GameObject terrain = null;
    public GameObject terrainPerfab;
    /// <summary>
    /// Instance of the current stage prefab; addSpaceGeometryMapping replaces it, and OnBossDie
    /// reveals its Gate child.
    /// </summary>
    GameObject map = null;
    /// <summary>
    /// GameObject cloned from avatarPerfab for the local avatar in createPlayer.
    /// </summary>
    GameObject player = null;
    GameObject realPlayer = null;
    public GameObject entityPerfab;
    public GameObject avatarPerfab;
    public GameObject realEntity = null;
    /// <summary>
    /// Remote entities keyed by KBEngine entity id, added in onEnterWorld and removed in
    /// onLeaveWorld. The handlers index it directly, so they expect onEnterWorld to have registered
    /// the id first.
    /// </summary>
    public Dictionary<int, OtherPlayerEntity> othersEntity = new Dictionary<int, OtherPlayerEntity>();
    /// <summary>
    /// Null until createPlayer succeeds; once it is set, createPlayer returns early, so one local
    /// player wrapper exists at a time.
    /// </summary>
    public PlayerEntity playerEntity = null;
    /// <summary>
    /// Set by CreateBoss for a stage whose boss still has hp; Update reads it every frame to redraw
    /// the HP bar.
    /// </summary>
    public BossEntity bossEntity = null;
    public GameObject bulletRoot = null;
    public GameObject bossRoot = null;
    public GameObject skillRoot = null;
    GameObject bulletTmp = null;
    public int hitBossCnt = 0;
    /// <summary>
    /// Filled by createBullet; GetAvaliableBullet hands out entries by their isInUse flag instead
    /// of creating new bullets.
    /// </summary>
    public List<BulletEntity> bulletPools = new List<BulletEntity>();

    private void Awake()
    {
        // Caps the game at 60 fps; vSyncCount is set to 0 because Unity ignores targetFrameRate
        // while vSync is on.
        Application.targetFrameRate = 60;
        QualitySettings.vSyncCount = 0;
        // Keeps this object across scene loads, so its event registrations outlive the switch to
        // the world scene.
        DontDestroyOnLoad(gameObject);
        worldSceneLoadedCb = OnLoadedWorldScene;

        (Utils.Singleton<ADSDK>.Instance()).world = this;
    }

    /// <summary>
    /// Ignores every scene except "world". InitScene must run first there because it resolves
    /// bulletRoot and bulletTmp, which the pool coroutine clones into.
    /// </summary>
    public void OnLoadedWorldScene(Scene scene, LoadSceneMode sceneType)
    {

        if (scene.name == "world")
        {

            InitScene();
            InitBulletPool();
        }
    }

    /// <summary>
    /// The loop runs for i from 0 through 300, so it builds 301 bullets and yields after each one,
    /// spreading the instantiation over 301 frames. The pool therefore grows gradually, and
    /// GetAvaliableBullet can find no idle bullet while it is still filling.
    /// </summary>
    public IEnumerator createBullet()
    {
        for (int i = 0; i <= 300; i++)
        {
            GameObject go = GameObject.Instantiate(bulletTmp);
            go.transform.parent = bulletRoot.transform;
            go.transform.position = new Vector3(100, 100, 0);
            go.transform.localEulerAngles = Vector3.zero;


            // Each wrapper keeps a back reference to this World and owns the cloned GameObject.
            BulletEntity bullet = new BulletEntity(this);
            bullet.go = go;
            bulletPools.Add(bullet);
            yield return null;
        }

    }

    void InitBulletPool()
    {
        // The coroutine runs on this MonoBehaviour, so it stops if this object is destroyed.
        StartCoroutine(createBullet());
    }

    /// <summary>
    /// InitScene reassigns every UI field from here down to videoBtn by name or hierarchy path, so
    /// any inspector values are overwritten.
    /// </summary>
    public Image hpBar;
    public Text hpText;
    public Button RestartBtn;

    public Button chatBtn;
    public Transform chatPanel;

    public GameObject poptalkTmp;
    public GameObject poptalkRoot;

    public Camera worldCamera;

    public GameObject UIRoot;
    public Button rankBtn;
    public GameObject rankPanel;
    public Button techRankBtn;
    public Button damRankBtn;
    public Button dieRankBtn;

    public GameObject content1;
    public GameObject content2;
    public GameObject content3;

    public GridCellMgr content1Grid;
    public GridCellMgr content2Grid;
    public GridCellMgr content3Grid;

    public Button leftArrow;
    public Button rightArrow;
    public Text pageInfo;

    public Button closeBtn;
    public Text onlineNum;
    public Text curStage;
    public Text curLifeTime;
    public Text curDamageRank;

    public VariableJoystick variableJoystick;
    public ButtonListener jumpBtn;

    public Button videoBtn;

    /// <summary>
    /// Delegates to Helper.ShowMessage with UIRoot and the hidden tiptmp template, so it needs
    /// InitScene to have set both.
    /// </summary>
    public void ShowMessage(string content)
    {

        Helper.ShowMessage(UIRoot.transform, tiptmp.transform, content, 3f);
    }

    /// <summary>
    /// bossIdx is 1-based: boss 1 reads bossList.values[0]. The method returns without creating
    /// anything when that boss has hp of 0 or less, or when its prefab is missing.
    /// </summary>
    private void CreateBoss(int bossIdx)
    {
        if (playerEntity.avatar.bossList.values[bossIdx - 1].hp <= 0)
        {
            return;
        }

        // The prefab path comes from the index; bossIdx 2 loads Boss/Boss2/Res/boss from
        // Resources.
        GameObject go = Resources.Load("Boss/Boss" + bossIdx + "/Res/boss") as GameObject;
        if (go == null)
        {
            return;
        }

        go = GameObject.Instantiate(go);


        go.transform.parent = bossRoot.transform;


        bossEntity = new BossEntity(this, bossIdx);
        bossEntity.animator = go.GetComponent<Animator>();

        bossEntity.go = go;
        bossEntity.bossDynamicCollider = go.GetComponent<BossDynamicCollider>();
        bossEntity.render = go.GetComponent<SpriteRenderer>();

        Debug.LogError("create boss");

        // HP comes from the avatar's bossList entry, so a boss that is reloaded mid-fight resumes
        // at its remaining hp; hp 300 of fullhp 1000 fills the bar to 0.3 and shows 300/1000.
        bossEntity.hp.Num = playerEntity.avatar.bossList.values[bossIdx - 1].hp;
        bossEntity.defaultHp.Num = playerEntity.avatar.bossList.values[bossIdx - 1].fullhp;
        hpBar.fillAmount = (float)bossEntity.hp.Num / (float)bossEntity.defaultHp.Num;

        hpText.text = bossEntity.hp.Num + "/" + bossEntity.defaultHp.Num;
        bossEntity.StageIdx = bossIdx;
        bossEntity.InitJsonData();
        bossEntity.BeginMove();
        // Only indices 1 and 2 get a skill object; any other index leaves bossSkill unset by this
        // method.
        if (bossIdx == 1)
        {
            bossEntity.bossSkill = new Boss1Skill(this);
            bossEntity.bossSkill.InitSkillRoot();
        }
        else if (bossIdx == 2)
        {
            bossEntity.bossSkill = new Boss2Skill(this);
            bossEntity.bossSkill.InitSkillRoot();
        }
    }


    /// <summary>
    /// Linear scan that returns the first bullet whose isInUse is false, or null when every bullet
    /// is busy or the pool is still filling; callers must handle null.
    /// </summary>
    public BulletEntity GetAvaliableBullet()
    {
        for (int i = 0; i < bulletPools.Count; i++)
        {
            if (!bulletPools[i].isInUse)
            {
                return bulletPools[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Restart is allowed only while lifeTime is above 0. Local dead state and animation are reset
    /// before the cell is asked to restart, and then the button is hidden.
    /// </summary>
    void OnClickRestartBtn()
    {
        if (playerEntity.avatar.lifeTime.Num > 0)
        {
            Utils.Singleton<BgmMgr>.Instance().PlayOnceSound("sounds/btnsound", 1f);
            Debug.LogError("OnClickRestartBtn");
            playerEntity.isDead = false;
            playerEntity.animator.Play("idle");

            playerEntity.avatar.cellEntityCall.restart();
            RestartBtn.gameObject.SetActive(false);
        }
        else
        {
            // With no lives left, shows a tip and sends nothing to the server.
            ShowMessage("生命次数不足，请观看视频获得");
        }

    }


    /// <summary>
    /// Places a speech bubble over a remote entity. Its world position, shifted by +0.4 x and +0.3
    /// y, is projected to screen space with the "Camera" object and then mapped into UIRoot's local
    /// rect. The DoTweenTimer callback later destroys the bubble and clears isTalking.
    /// </summary>
    void SomeoneTalk(Entity other, string content)
    {
        // Expects onEnterWorld to have registered this entity in othersEntity.
        OtherPlayerEntity otherEntity = othersEntity[other.id];

        GameObject pop = GameObject.Instantiate(poptalkTmp);
        pop.transform.parent = poptalkRoot.transform;
        Vector3 worldpos = otherEntity.gameObject.transform.position;

        Camera cam = GameObject.Find("Camera").GetComponent<Camera>();
        Vector3 screenPos = cam.WorldToScreenPoint(new Vector3(worldpos.x + 0.4f, worldpos.y + 0.3f, worldpos.z));
        Vector2 localPos;
        // Converts the screen point into UIRoot's local rect coordinates, which then become the
        // bubble's localPosition.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(GameObject.Find("UIRoot").GetComponent<RectTransform>(), screenPos, cam, out localPos);


        pop.transform.localPosition = localPos;
        pop.transform.localScale = Vector3.one;
        pop.transform.Find("Text").GetComponent<Text>().text = content;

        otherEntity.isTalking = true;
        otherEntity.popTalk = pop;
        Helper.DoTweenTimer(5f, pop, (object obj) =>
        {

            GameObject.Destroy(pop);
            otherEntity.isTalking = false;
            return;
        });

    }

    /// <summary>
    /// Uses the same placement as SomeoneTalk, but anchors the bubble on the local player and
    /// tracks the player's isTalking flag.
    /// </summary>
    void PlayerTalk(string content)
    {
        GameObject pop = GameObject.Instantiate(poptalkTmp);
        pop.transform.parent = poptalkRoot.transform;
        Vector3 worldpos = playerEntity.gameObject.transform.position;

        Camera cam = GameObject.Find("Camera").GetComponent<Camera>();
        Vector3 screenPos = cam.WorldToScreenPoint(new Vector3(worldpos.x + 0.4f, worldpos.y + 0.3f, worldpos.z));
        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(GameObject.Find("UIRoot").GetComponent<RectTransform>(), screenPos, cam, out localPos);


        pop.transform.localPosition = localPos;
        pop.transform.localScale = Vector3.one;
        pop.transform.Find("Text").GetComponent<Text>().text = content;

        // OnClickConfirmBtn checks this flag, so at most one player bubble exists until the timer
        // callback clears it.
        playerEntity.isTalking = true;
        playerEntity.popTalk = pop;
        Helper.DoTweenTimer(5f, pop, (object obj) =>
        {
            playerEntity.isTalking = false;
            GameObject.Destroy(pop);
            return;
        });
    }

    /// <summary>
    /// Empty input sends nothing. Any other text goes to the server and closes the panel, but a
    /// local bubble appears only when none is already showing, so rapid messages still reach the
    /// server without stacking bubbles.
    /// </summary>
    void OnClickConfirmBtn()
    {
        Utils.Singleton<BgmMgr>.Instance().PlayOnceSound("sounds/btnsound", 1f);
        var input = UIRoot.transform.Find("ChatUI/InputField").GetComponent<InputField>();
        if (input.text != "")
        {

            playerEntity.avatar.cellEntityCall.talk(input.text);
            chatPanel.gameObject.SetActive(false);
            if (playerEntity.isTalking) return;
            PlayerTalk(input.text);
        }
    }


    /// <summary>
    /// RemoveListener before AddListener keeps exactly one OnClickConfirmBtn subscription however
    /// many times the panel is opened.
    /// </summary>
    void OnClickChatBtn()
    {
        Utils.Singleton<BgmMgr>.Instance().PlayOnceSound("sounds/btnsound", 1f);

        chatPanel.gameObject.SetActive(true);
        var button = GameObject.Find("UIRoot/ChatUI/confirmBtn").GetComponent<Button>();
        button.onClick.RemoveListener(OnClickConfirmBtn);
        button.onClick.AddListener(OnClickConfirmBtn);
    }

    void OnClickRankBtn()
    {
        rankPanel.gameObject.SetActive(true);
        // Opening the panel always shows page 1 of board 1, with 5 rows per page.
        OnClickTechBtn();

    }

    /// <summary>
    /// Resolves scene objects by hard-coded names and paths and wires their callbacks. Each call
    /// adds listeners again, so running it once per loaded world scene keeps each button firing its
    /// handler once.
    /// </summary>
    void InitScene()
    {
        bulletRoot = GameObject.Find("BulletRoot");
        skillRoot = GameObject.Find("SkillRoot");
        bossRoot = GameObject.Find("BossRoot");
        // Template that createBullet clones for every pool entry.
        bulletTmp = Resources.Load("Bullet/bullet") as GameObject;
        hpBar = GameObject.Find("UIRoot/fill").GetComponent<Image>();
        hpText = GameObject.Find("UIRoot/fill/Text").GetComponent<Text>();

        RestartBtn = GameObject.Find("UIRoot/RestartBtn").GetComponent<Button>();
        RestartBtn.onClick.AddListener(OnClickRestartBtn);
        // Starts hidden; OnClickRestartBtn hides it again after sending a restart.
        RestartBtn.gameObject.SetActive(false);


        chatBtn = GameObject.Find("UIRoot/chatbtn").GetComponent<Button>();
        chatBtn.onClick.AddListener(OnClickChatBtn);
        chatPanel = GameObject.Find("UIRoot/ChatUI").transform;
        // Hidden only after GameObject.Find has located it, because GameObject.Find skips inactive
        // objects; OnClickChatBtn later looks up confirmBtn the same way, while the panel is
        // active.
        chatPanel.gameObject.SetActive(false);


        poptalkTmp = GameObject.Find("UIRoot/talktmp");
        poptalkRoot = GameObject.Find("UIRoot/TalkPop");

        worldCamera = GameObject.Find("Camera").GetComponent<Camera>();

        UIRoot = GameObject.Find("UIRoot");

        rankBtn = UIRoot.transform.Find("Rank").GetComponent<Button>();
        rankBtn.onClick.AddListener(OnClickRankBtn);

        rankPanel = UIRoot.transform.Find("RankUI").gameObject;
        techRankBtn = rankPanel.transform.Find("BG/btn1").GetComponent<Button>();
        techRankBtn.onClick.AddListener(OnClickTechBtn);

        damRankBtn = rankPanel.transform.Find("BG/btn2").GetComponent<Button>();
        damRankBtn.onClick.AddListener(OnClickDamBtn);

        dieRankBtn = rankPanel.transform.Find("BG/btn3").GetComponent<Button>();
        dieRankBtn.onClick.AddListener(OnClickDieBtn);

        content1 = rankPanel.transform.Find("BG/contentbg/1").gameObject;
        content2 = rankPanel.transform.Find("BG/contentbg/2").gameObject;
        content3 = rankPanel.transform.Find("BG/contentbg/3").gameObject;

        content1Grid = content1.transform.Find("Scroll/grid").GetComponent<GridCellMgr>();
        content2Grid = content2.transform.Find("Scroll/grid").GetComponent<GridCellMgr>();
        content3Grid = content3.transform.Find("Scroll/grid").GetComponent<GridCellMgr>();

        // Board 1 is visible by default; the three tab handlers switch which board is shown.
        content2.gameObject.SetActive(false);
        content3.gameObject.SetActive(false);

        leftArrow = rankPanel.transform.Find("leftbtn").GetComponent<Button>();
        leftArrow.onClick.AddListener(OnClickLeftArrow);

        rightArrow = rankPanel.transform.Find("rightbtn").GetComponent<Button>();
        rightArrow.onClick.AddListener(OnClickRightArrow);

        closeBtn = rankPanel.transform.Find("closebtn").GetComponent<Button>();
        closeBtn.onClick.AddListener(OnClickCloseBtn);

        pageInfo = rankPanel.transform.Find("BG/Text").GetComponent<Text>();

        onlineNum = UIRoot.transform.Find("OnlineNum").GetComponent<Text>();

        curStage = UIRoot.transform.Find("CurStage").GetComponent<Text>();
        curLifeTime = UIRoot.transform.Find("lifetime").GetComponent<Text>();
        curDamageRank = UIRoot.transform.Find("damagerank").GetComponent<Text>();

        variableJoystick = UIRoot.transform.Find("Variable Joystick").GetComponent<VariableJoystick>();

        jumpBtn = UIRoot.transform.Find("JumpBtn").GetComponent<ButtonListener>();
        // Jump uses separate pointer-down and pointer-up callbacks instead of onClick, and both
        // forward straight to playerEntity.
        jumpBtn.PointDownCb = OnClickJumpBtnDown;
        jumpBtn.PointUpCb = OnClickJumpBtnUp;

        videoBtn = UIRoot.transform.Find("Video").GetComponent<Button>();
        videoBtn.onClick.AddListener(OnClickVideoBtn);

        Debug.LogError(111);
        // Hidden at the end, after its children are looked up; OnClickRankBtn reopens it.
        rankPanel.gameObject.SetActive(false);

        tiptmp = UIRoot.transform.Find("TipTmp").gameObject;
        // tiptmp is only the clone source for ShowMessage and stays hidden itself.
        tiptmp.gameObject.SetActive(false);
    }

    public void OnClickVideoBtn()
    {
        // Calls the ADSDK singleton, which Awake pointed back at this World.
        Utils.Singleton<ADSDK>.Instance().OnShowCommonReward();
    }
    public void OnClickJumpBtnDown(object eventData)
    {
        playerEntity.OnClickJumpBtnDown(eventData);
    }
    public void OnClickJumpBtnUp(object eventData)
    {
        playerEntity.OnClickJumpBtnUp(eventData);
    }

    public GameObject tiptmp;

    void OnClickCloseBtn()
    {
        Utils.Singleton<BgmMgr>.Instance().PlayOnceSound("sounds/btnsound", 1f);
        rankPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Holds the last rank response from SC_sendRankList. These fields change only when the server
    /// replies, not when a request is sent, and they drive the arrow buttons and OnShowCell.
    /// </summary>
    public RANKDATA_LIST tmpRankData;
    public int tmpPage;
    public int tmpType;
    public int tmpTotalPage;
    /// <summary>
    /// Requests the previous page of the current board with 5 rows. On page 1 nothing is sent, and
    /// the shown page changes only when the reply arrives.
    /// </summary>
    void OnClickLeftArrow()
    {
        Utils.Singleton<BgmMgr>.Instance().PlayOnceSound("sounds/btnsound", 1f);
        if (tmpPage <= 1) return;
        ushort page = (ushort)(tmpPage - 1);
        playerEntity.avatar.baseEntityCall.CS_reqRank(page, 5, (byte)tmpType);
    }

    /// <summary>
    /// Stops at tmpTotalPage: on page 3 of 3 nothing is sent, while on page 2 of 3 it asks for page
    /// 3.
    /// </summary>
    void OnClickRightArrow()
    {
        Utils.Singleton<BgmMgr>.Instance().PlayOnceSound("sounds/btnsound", 1f);
        if (tmpPage >= tmpTotalPage) return;
        ushort page = (ushort)(tmpPage + 1);
        playerEntity.avatar.baseEntityCall.CS_reqRank(page, 5, (byte)tmpType);
    }

    /// <summary>
    /// Lights this tab, darkens the other two, shows board 1 and requests page 1 as type 1.
    /// OnClickDamBtn and OnClickDieBtn follow the same pattern with boards and types 2 and 3.
    /// </summary>
    void OnClickTechBtn()
    {
        Utils.Singleton<BgmMgr>.Instance().PlayOnceSound("sounds/btnsound", 1f);
        techRankBtn.transform.Find("light").gameObject.SetActive(true);
        techRankBtn.transform.Find("dark").gameObject.SetActive(false);

        damRankBtn.transform.Find("light").gameObject.SetActive(false);
        damRankBtn.transform.Find("dark").gameObject.SetActive(true);

        dieRankBtn.transform.Find("light").gameObject.SetActive(false);
        dieRankBtn.transform.Find("dark").gameObject.SetActive(true);

        content1.gameObject.SetActive(true);
        content2.gameObject.SetActive(false);
        content3.gameObject.SetActive(false);

        playerEntity.avatar.baseEntityCall.CS_reqRank(1, 5, 1);
    }

    void OnClickDamBtn()
    {
        Utils.Singleton<BgmMgr>.Instance().PlayOnceSound("sounds/btnsound", 1f);
        techRankBtn.transform.Find("light").gameObject.SetActive(false);
        techRankBtn.transform.Find("dark").gameObject.SetActive(true);

        damRankBtn.transform.Find("light").gameObject.SetActive(true);
        damRankBtn.transform.Find("dark").gameObject.SetActive(false);

        dieRankBtn.transform.Find("light").gameObject.SetActive(false);
        dieRankBtn.transform.Find("dark").gameObject.SetActive(true);

        content1.gameObject.SetActive(false);
        content2.gameObject.SetActive(true);
        content3.gameObject.SetActive(false);
        playerEntity.avatar.baseEntityCall.CS_reqRank(1, 5, 2);
    }

    void OnClickDieBtn()
    {
        Utils.Singleton<BgmMgr>.Instance().PlayOnceSound("sounds/btnsound", 1f);
        techRankBtn.transform.Find("light").gameObject.SetActive(false);
        techRankBtn.transform.Find("dark").gameObject.SetActive(true);

        damRankBtn.transform.Find("light").gameObject.SetActive(false);
        damRankBtn.transform.Find("dark").gameObject.SetActive(true);

        dieRankBtn.transform.Find("light").gameObject.SetActive(true);
        dieRankBtn.transform.Find("dark").gameObject.SetActive(false);

        content1.gameObject.SetActive(false);
        content2.gameObject.SetActive(false);
        content3.gameObject.SetActive(true);
        playerEntity.avatar.baseEntityCall.CS_reqRank(1, 5, 3);
    }

    private void Start()
    {
        // Subscribes to server events once; OnDestroy removes them all.
        installEvents();
    }

    /// <summary>
    /// Each call maps a KBEngine event name to the method of this object with the given name, so
    /// the strings must match method names exactly; the set_name event, for instance, is routed to
    /// set_entityName.
    /// </summary>
    private void installEvents()
    {
        Event.registerOut("addSpaceGeometryMapping", this, "addSpaceGeometryMapping");
        Event.registerOut("onEnterWorld", this, "onEnterWorld");
        Event.registerOut("onLeaveWorld", this, "onLeaveWorld");
        Event.registerOut("set_position", this, "set_position");
        Event.registerOut("set_direction", this, "set_direction");
        Event.registerOut("updatePosition", this, "updatePosition");
        Event.registerOut("onControlled", this, "onControlled");
        Event.registerOut("onAvatarEnterWorld", this, "onAvatarEnterWorld");
        Event.registerOut("set_HP", this, "set_HP");
        Event.registerOut("set_MP", this, "set_MP");
        Event.registerOut("set_HP_Max", this, "set_HP_Max");
        Event.registerOut("set_MP_Max", this, "set_MP_Max");
        Event.registerOut("set_level", this, "set_level");
        Event.registerOut("set_name", this, "set_entityName");
        Event.registerOut("set_state", this, "set_state");
        Event.registerOut("set_moveSpeed", this, "set_moveSpeed");
        Event.registerOut("set_modelScale", this, "set_modelScale");
        Event.registerOut("set_modelID", this, "set_modelID");
        Event.registerOut("recvDamage", this, "recvDamage");

        Event.registerOut("otherAvatarOnJump", this, "otherAvatarOnJump");
        Event.registerOut("otherAvatarOnDie", this, "otherAvatarOnDie");
        Event.registerOut("otherAvatarOnFall", this, "otherAvatarOnFall");
        Event.registerOut("otherAvatarOnRestart", this, "otherAvatarOnRestart");
        Event.registerOut("otherAvatarOnTalk", this, "otherAvatarOnTalk");


        Event.registerOut("onAddSkill", this, "onAddSkill");

        Event.registerOut("SC_sendRankList", this, "SC_sendRankList");
        Event.registerOut("SC_CurOnlineNum", this, "SC_CurOnlineNum");
        Event.registerOut("SC_sendHp", this, "SC_sendHp");
    }

    public void SC_sendHp()
    {
        // The null checks let this event arrive before InitScene or createPlayer without throwing;
        // it takes no data and rereads lifeTime from the avatar.
        if (curLifeTime == null || playerEntity == null) return;
        curLifeTime.text = "当前生命次数:" + playerEntity.avatar.lifeTime.Num;
    }

    public void SC_CurOnlineNum(uint num)
    {
        // Writes the count after a fixed label into the OnlineNum text set by InitScene.
        onlineNum.text = "当前在线:" + num;
    }

    /// <summary>
    /// Row callback for GridCellMgr: i indexes tmpRankData.values within the page, and the shown
    /// rank adds the page offset. On page 3 with rank.idx 2, it shows (3-1)*5+2 = 12, so the 5 must
    /// match the page size sent in CS_reqRank.
    /// </summary>
    public void OnShowCell(GameObject go, int i, int realIdx)
    {
        RANKDATA rank = tmpRankData.values[i];
        go.transform.Find("rank").GetComponent<Text>().text = ((tmpPage - 1) * 5 + rank.idx).ToString();
        go.transform.Find("name").GetComponent<Text>().text = rank.name;
        Text value = go.transform.Find("value").GetComponent<Text>();
        // tmpType picks the value column: 1 shows damage rate, 2 shows damage and 3 shows deaths.
        if (tmpType == 1)
        {
            value.text = rank.damagerate.ToString();
        }
        else if (tmpType == 2)
        {
            value.text = rank.damage.ToString();
        }
        else if (tmpType == 3)
        {
            value.text = rank.die.ToString();
        }
    }
    /// <summary>
    /// Stores the response before filling the grid, so OnShowCell reads the new list during Init.
    /// An empty list still updates the stored page and type, but it leaves the grid rows and page
    /// label as they were.
    /// </summary>
    public void SC_sendRankList(RANKDATA_LIST list, ushort totalPage, ushort page, byte type)
    {
        tmpRankData = list;
        tmpTotalPage = totalPage;
        tmpPage = page;
        tmpType = type;
        if (list.values.Count == 0)
        {
            return;
        }

        // type picks the board: 1 is damage rate, 2 is damage and 3 is deaths, the same codes
        // OnShowCell uses.
        if (type == 1)
        {
            content1Grid.Init(list.values.Count, OnShowCell);
            // Besides the rows, shows the player's own rank and value for this board from avatar
            // properties instead of from the list.
            content1.transform.Find("myrank").GetComponent<Text>().text = "我的排名:" + playerEntity.avatar.damagerateRank.Num;
            content1.transform.Find("myvalue").GetComponent<Text>().text = playerEntity.avatar.damagerate.Num.ToString();
        }

        if (type == 2)
        {
            content2Grid.Init(list.values.Count, OnShowCell);
            content2.transform.Find("myrank").GetComponent<Text>().text = "我的排名:" + playerEntity.avatar.damageRank.Num;
            content2.transform.Find("myvalue").GetComponent<Text>().text = playerEntity.avatar.damage.Num.ToString();
        }

        if (type == 3)
        {
            content3Grid.Init(list.values.Count, OnShowCell);
            content3.transform.Find("myrank").GetComponent<Text>().text = "我的排名:" + playerEntity.avatar.dietimeRank.Num;
            content3.transform.Find("myvalue").GetComponent<Text>().text = playerEntity.avatar.dietime.Num.ToString();
        }

        // Shows current over total pages, such as 2/7.
        pageInfo.text = tmpPage + "/" + tmpTotalPage;


    }

    void OnDestroy()
    {
        // Removes every registration made by installEvents, so the event system stops calling into
        // this destroyed object.
        Event.deregisterOut(this);
    }

    private int frameCnt = 0;
    void Update()
    {

        // The counter wraps at 3000, a multiple of 3, so bullets keep moving every 3rd frame.
        frameCnt++;
        if (frameCnt >= 3000)
        {
            frameCnt = 0;
        }

        if (playerEntity != null)
        {
            // Order each frame: local player, then each remote entity, then bullets, then the boss
            // HP bar.
            playerEntity.Update();
        }

        if (othersEntity.Count != 0)
        {
            foreach (var entity in othersEntity)
            {
                entity.Value.Update();
            }
        }
        // 每隔3帧更新一次子弹位置
        if (frameCnt % 3 == 0)
        {
            for (int i = 0; i < bulletPools.Count; i++)
            {

                // Idle bullets and bullets that have reached their end are skipped; only moving
                // bullets get their own Update.
                if (bulletPools[i].isInUse && !bulletPools[i].isReachEnd)
                {
                    // Displacement is tripled to make up for moving only every third frame: speed
                    // 5 along (1,0) with deltaTime 0.016 moves 5*0.016*3 = 0.24 units. It uses
                    // this frame's deltaTime rather than the sum of the three frames.
                    bulletPools[i].go.transform.position += bulletPools[i].bulletSpeed * bulletPools[i].Diretion * Time.deltaTime * 3;
                    bulletPools[i].Update();
                }
            }
        }
        if (hpBar != null && hpText != null && bossEntity != null)
        {
            // Redrawn every frame, so server hp changes on bossEntity appear without a separate
            // event.
            hpBar.fillAmount = (float)bossEntity.hp.Num / (float)bossEntity.defaultHp.Num;
            hpText.text = bossEntity.hp.Num + "/" + bossEntity.defaultHp.Num;
        }
    }

    public void OnBossDie()
    {
        // Destroys the boss object and reveals the Gate that addSpaceGeometryMapping hid while the
        // boss was alive.
        GameObject.Destroy(bossEntity.go);
        map.transform.Find("Gate").gameObject.SetActive(true);

    }

    /// <summary>
    /// Builds the stage for KBEngineApp.app.spaceID, which also serves as the 1-based stage and
    /// boss index into bossList. It removes the old map, ensures the local player exists, loads
    /// Stage/Map plus the id, sets up the gate, spawns the boss and updates the HUD texts.
    /// </summary>
    public void addSpaceGeometryMapping(string respath)
    {
        Debug.LogError("addSpaceGeometryMapping");
        Debug.Log("loading scene(" + respath + ")...");
        UI.inst.info("scene(" + respath + "), spaceID=" + KBEngineApp.app.spaceID);

        if (map != null)
        {
            GameObject.Destroy(map);
        }

        // Runs before the bossList lookups below, because they read playerEntity.avatar.
        createPlayer();
        Debug.LogError("spaceID == " + KBEngineApp.app.spaceID);

        GameObject mapTmp = Resources.Load("Stage/Map" + KBEngineApp.app.spaceID.ToString()) as GameObject;
        map = GameObject.Instantiate(mapTmp);
        GameObject gate = map.transform.Find("Gate").gameObject;
        Gate gateCmp = gate.GetComponent<Gate>();
        // The gate leads to the next space and wraps after 10: space 3 gives 4, and space 10 gives
        // 1.
        gateCmp.curSpaceId = KBEngineApp.app.spaceID == 10 ? 1u : KBEngineApp.app.spaceID + 1u;

        // The gate is open only when this stage's boss has no hp left, so a cleared stage can be
        // passed at once.
        if (playerEntity.avatar.bossList.values[(int)KBEngineApp.app.spaceID - 1].hp > 0)
        {
            gate.gameObject.SetActive(false);
        }
        else
        {
            gate.gameObject.SetActive(true);
        }
        Debug.LogError("gateCmp.curSpaceId == " + gateCmp.curSpaceId);
        // CreateBoss returns early for a dead boss, so a cleared stage spawns none.
        CreateBoss((int)KBEngineApp.app.spaceID);
        Utils.Singleton<BgmMgr>.Instance().PlayBattleBgMusic(KBEngineApp.app.spaceID.ToString(), 1f);
        curDamageRank.text = "当前伤害排行:" + playerEntity.avatar.damageRank.Num;
        curLifeTime.text = "当前生命次数:" + playerEntity.avatar.lifeTime.Num;
        curStage.text = "当前关卡:" + KBEngineApp.app.spaceID;
    }



    public void onAvatarEnterWorld(UInt64 rndUUID, Int32 eid, Avatar avatar)
    {
        Debug.LogError("onAvatarEnterWorld");
        // Only the local avatar logs the loading message; building the stage happens in
        // addSpaceGeometryMapping.
        if (!avatar.isPlayer())
            return;

        UI.inst.info("loading scene...(加载场景中...)");
        Debug.Log("loading scene...");
    }

    /// <summary>
    /// A second call only re-enables the existing player, and only when terrain is set. It creates
    /// a player only when the app's entity type is Avatar and the player entity exists; otherwise
    /// it returns, so a later call can try again.
    /// </summary>
    public void createPlayer()
    {
        if (playerEntity != null)
        {
            if (terrain != null)
                playerEntity.entityEnable();

            return;
        }

        if (KBEngineApp.app.entity_type != "Avatar")
            return;

        Avatar avatar = (Avatar)KBEngineApp.app.player();
        if (avatar == null)
        {
            Debug.Log("wait create(palyer)!");
            return;
        }

        float y = avatar.position.y;
        // Entities reported on the ground are placed at y = 1.3 instead of the server y;
        // onEnterWorld applies the same rule to remote entities.
        if (avatar.isOnGround)
        {
            y = 1.3f;
        }

        // Direction components are reordered as (y, z, x) before the rotation is built;
        // set_direction and onEnterWorld use the same order.
        player = GameObject.Instantiate(avatarPerfab, new Vector3(avatar.position.x, y, avatar.position.z),
                        Quaternion.Euler(new Vector3(avatar.direction.y, avatar.direction.z, avatar.direction.x)));

        playerEntity = new PlayerEntity(this);
        playerEntity.gameObject = player;
        playerEntity.rigidBody = player.transform.GetComponent<Rigidbody2D>();
        playerEntity.entityEnable();
        playerEntity.animator = player.transform.GetComponent<Animator>();
        playerEntity.render = player.transform.GetComponent<SpriteRenderer>();
        // renderObj is assigned before the set_ calls below, because each of them returns early
        // while it is null.
        avatar.renderObj = player;
        playerEntity.avatar = avatar;
        set_position(avatar);
        set_direction(avatar);
        set_entityName(avatar, avatar.name);

    }
    public void onAddSkill(KBEngine.Entity entity)
    {
        Debug.Log("onAddSkill");
    }
    public void onEnterWorld(KBEngine.Entity entity)
    {
        Debug.LogError("onEnterWorld");
        // The local player is skipped here because createPlayer handles it.
        if (entity.isPlayer())
            return;
        Debug.LogError("场景中的entity :" + entity.id);

        float y = entity.position.y;

        if (entity.isOnGround)
        {
            y = 1.3f;
        }

        entity.renderObj = GameObject.Instantiate(entityPerfab, new Vector3(entity.position.x, y, entity.position.z),
                      Quaternion.Euler(new Vector3(entity.direction.y, entity.direction.z, entity.direction.x)));

        ((GameObject)entity.renderObj).name = entity.className + "_" + entity.id;

        OtherPlayerEntity otherPlayerEntity = new OtherPlayerEntity(this);
        otherPlayerEntity.entity = entity;
        otherPlayerEntity.gameObject = (GameObject)entity.renderObj;
        // Dictionary.Add throws if this id is already registered, so each id must leave before it
        // can enter again.
        othersEntity.Add(entity.id, otherPlayerEntity);
        otherPlayerEntity.animator = otherPlayerEntity.gameObject.GetComponent<Animator>();
        otherPlayerEntity.render = otherPlayerEntity.gameObject.GetComponent<SpriteRenderer>();
    }

    public void onLeaveWorld(Entity entity)
    {
        Debug.LogError("onLeaveWorld");
        // Entities without a renderObj are ignored; otherwise the object is destroyed and the id
        // is dropped from othersEntity.
        if (entity.renderObj == null)
            return;

        GameObject.Destroy((GameObject)entity.renderObj);
        entity.renderObj = null;
        othersEntity[entity.id] = null;
        othersEntity.Remove(entity.id);
    }
    public void set_position(Entity entity)
    {
        // Snaps both position and destPosition, unlike updatePosition, which moves only the
        // destination.
        if (entity.renderObj == null) return;

        Debug.LogError("服务端通知客户端更新set_position" + entity.position.ToString());
        if (entity.isPlayer())
        {
            playerEntity.destPosition = entity.position;
            playerEntity.position = entity.position;
            playerEntity.spaceID = KBEngineApp.app.spaceID;
        }
        else
        {
            othersEntity[entity.id].destPosition = entity.position;
            othersEntity[entity.id].position = entity.position;
            othersEntity[entity.id].spaceID = KBEngineApp.app.spaceID;
        }
    }

    /// <summary>
    /// Sets only destPosition and the ground flag, leaving position unchanged here.
    /// </summary>
    public void updatePosition(Entity entity)
    {
        if (entity.renderObj == null) return;

        if (entity.isPlayer())
        {
            playerEntity.destPosition = entity.position;
            playerEntity.isOnGround = entity.isOnGround;
            playerEntity.spaceID = KBEngineApp.app.spaceID;
        }
        else
        {
            othersEntity[entity.id].destPosition = entity.position;
            othersEntity[entity.id].isOnGround = entity.isOnGround;
            othersEntity[entity.id].spaceID = KBEngineApp.app.spaceID;
        }
    }

    public void onControlled(Entity entity, bool isControlled)
    {
        if (entity.renderObj == null) return;

    }

    /// <summary>
    /// Stores the reordered direction only as destDirection; the current rotation is not changed
    /// here.
    /// </summary>
    public void set_direction(Entity entity)
    {
        if (entity.renderObj == null) return;

        if (entity.isPlayer())
        {

            playerEntity.destDirection = new Vector3(entity.direction.y, entity.direction.z, entity.direction.x);
            playerEntity.spaceID = KBEngineApp.app.spaceID;
        }
        else
        {
            othersEntity[entity.id].destDirection = new Vector3(entity.direction.y, entity.direction.z, entity.direction.x);
            othersEntity[entity.id].spaceID = KBEngineApp.app.spaceID;
        }
    }

    public void set_entityName(Entity entity, string v)
    {
        if (entity.renderObj != null)
        {
            if (entity.isPlayer())
            {
                playerEntity.entity_name = v;
            }
            else
            {
                othersEntity[entity.id].entity_name = v;
            }
        }

    }
    public void set_state(Entity entity, SByte v)
    {

    }
    public void set_moveSpeed(Entity entity, Byte v)
    {

        // The server sends speed as a byte in tenths, so 45 becomes 4.5.
        float speed = v / 10.0f;
        if (entity.renderObj != null)
        {
            if (entity.isPlayer())
            {
                playerEntity.speed = speed;
            }
            else
            {
                othersEntity[entity.id].speed = speed;

            }
        }
    }
    public void set_modelScale(Entity entity, Byte v)
    {
    }
    public void set_modelID(Entity entity, UInt32 v)
    {
    }
    public void recvDamage(Entity entity, Entity attacker, Int32 skillID, Int32 damageType, Int32 damage)
    {
    }

    /// <summary>
    /// Remote animation events play a named Animator state directly and require the entity to be
    /// registered in othersEntity.
    /// </summary>
    public void otherAvatarOnJump(Entity entity)
    {
        Debug.Log("otherAvatarOnJump: " + entity.id);
        if (entity.renderObj != null)
        {
            othersEntity[entity.id].animator.Play("jump");
        }
    }
    public void otherAvatarOnFall(Entity entity)
    {
        Debug.Log("otherAvatarOnFall: " + entity.id);

        if (entity.renderObj != null)
        {
            othersEntity[entity.id].animator.Play("fall");
        }
    }

    /// <summary>
    /// Restart and die also set isDead, which the jump and fall handlers leave alone.
    /// </summary>
    public void otherAvatarOnRestart(Entity entity)
    {
        Debug.Log("otherAvatarOnRestart: " + entity.id);
        if (entity.renderObj != null)
        {
            othersEntity[entity.id].animator.Play("idle");
            othersEntity[entity.id].isDead = false;
        }
    }
    public void otherAvatarOnDie(Entity entity)
    {
        Debug.Log("otherAvatarOnDie: " + entity.id);
        if (entity.renderObj != null)
        {

            othersEntity[entity.id].animator.Play("die");
            othersEntity[entity.id].isDead = true;
        }
    }

    /// <summary>
    /// Speech bubbles appear only for entities that have a renderObj.
    /// </summary>
    public void otherAvatarOnTalk(Entity entity, string content)
    {
        Debug.Log("otherAvatarOnTalk: " + entity.id);
        if (entity.renderObj != null)
        {
            SomeoneTalk(entity, content);
        }

    }
}
