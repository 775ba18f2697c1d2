/*
 * Holds a boss's state and drives its loop. InitJsonData loads waypoints, skills and properties
 * from Resources JSON for bossIndex and subscribes to server HP broadcasts. BeginMove and
 * OnMoveComplete then call each other, so the boss moves, fires a skill and moves again with no
 * end of its own. Index 1 tweens to a random waypoint; index 2 fades out and then jumps to one. HP
 * drops by one per local hit, is replaced by a lower server value for the current stage, and
 * reaching zero marks the boss dead once and notifies the world.
 */
using DG.Tweening;
using KBEngine;
using System;
using System.Collections.Generic;
using UnityEngine;
using static Helper;

public class BossEntity : BaseMono
{
    //boss结点
    public GameObject go;
    /// <summary>
    /// Current HP; this class only ever lowers it.
    /// </summary>
    public SafeULong hp = new SafeULong(0);
    public BossDynamicCollider bossDynamicCollider;
    public int bossIndex;
    public List<MoveData> moveData;
    public List<SkillData> skillData;
    public Property prop;
    public SpriteRenderer render;
    public BossSkillBase bossSkill;
    public int BossState = 1;     //1.空闲 2.攻击中
    /// <summary>
    /// Compared with the stage in each server HP broadcast; values for any other stage are ignored.
    /// </summary>
    public int StageIdx;
    public Animator animator;
    public DoTweenTimerCallBack skillEndCb;
    public SafeULong defaultHp = new SafeULong(0);
    public bool isDead;

    public BossEntity(World world) : base(world)
    {

    }

    public BossEntity(World world, int BossIndex) : base(world)
    {
        this.bossIndex = BossIndex;
    }

    public override void Awake()
    {
    }

    public void InitJsonData()
    {
        // Paths embed bossIndex, so index 2 reads Boss/Boss2/Move, Skill and Property; a missing
        // asset makes the cast null and .text throws.
        string str1 = (Resources.Load(string.Format("Boss/Boss{0}/Move", bossIndex)) as TextAsset).text;
        string str2 = (Resources.Load(string.Format("Boss/Boss{0}/Skill", bossIndex)) as TextAsset).text;
        string str3 = (Resources.Load(string.Format("Boss/Boss{0}/Property", bossIndex)) as TextAsset).text;
        MoveDataList listMove = LitJson.JsonMapper.ToObject<MoveDataList>(str1);
        moveData = listMove.MoveData;
        SkillDataList listSkill = LitJson.JsonMapper.ToObject<SkillDataList>(str2);
        skillData = listSkill.SkillData;
        Property prop = LitJson.JsonMapper.ToObject<Property>(str3);
        this.prop = prop;
        Debug.LogError("moveInfo cnt == " + listMove.MoveData.Count);
        // Created once and passed to every StartSkill call, so every skill reports back through
        // OnSkillEnd.
        skillEndCb = new DoTweenTimerCallBack(OnSkillEnd);
        //监听服务器boss血量广播事件
        KBEngine.Event.registerOut("SC_BossHpUpdate", this, "SC_BossHpUpdate");
    }

    public void OnSkillEnd(object obj)
    {
        BossState = 1;
        Debug.LogError("skillEnd");
    }
    /// <summary>
    /// 血量改变事件监听
    /// </summary>
    public void SC_BossHpUpdate(UInt64 serverHp,ushort stage)
    {
        if (StageIdx == stage)
        {
            // Only a smaller server value is taken, so a broadcast never restores HP already
            // removed by local hits.
            if (serverHp < hp.Num)
            {
                hp.Num = serverHp;
            }
        }
        // This runs for broadcasts of any stage; isDead makes world.OnBossDie run at most once.
        if (hp.Num <= 0&&!isDead)
        {
            isDead = true;
            world.OnBossDie();
        }
    }

    public void BeginMove()
    {
        Debug.LogError("BeginMove ");
        int moveType = bossIndex;
        if (moveType == 1)
        {
            // The int Random.Range upper bound is exclusive, so any waypoint can be picked.
            int randomIndex = UnityEngine.Random.Range(0, moveData.Count);
            float x = float.Parse(moveData[randomIndex].x);
            float y = float.Parse(moveData[randomIndex].y);
            float time = float.Parse(moveData[randomIndex].time);
            Vector3 endPos = new Vector3(x,y,0);
            // Faces the sprite toward the target: flipX is on when the waypoint lies to the right.
            render.flipX = x > go.transform.position.x;
            Tweener tweener = go.transform.DOMove(endPos, time);
            // OnMoveComplete calls BeginMove again, so each finished tween schedules the next
            // move.
            tweener.onComplete = OnMoveComplete;
        }
        else if (moveType == 2)
        {
            Debug.LogError("moveType == 2");
            render.color = Color.white;
            // Only the waypoint's time is used here; OnMoveComplete picks a waypoint again for the
            // position.
            int randomIndex1 = UnityEngine.Random.Range(0, moveData.Count);
            float time = float.Parse(moveData[randomIndex1].time);
            Tweener tweenerFade = DOTweenModuleSprite.DOFade(render, 0, time);
            tweenerFade.SetEase(Ease.InQuad);
            tweenerFade.onComplete = OnMoveComplete;
        }
    }

    /// <summary>
    /// Index 1 plays the skill state, starts a skill and begins the next move at once without
    /// waiting for skillEndCb; index 2 jumps to a random waypoint's local position, starts a skill
    /// and fades again.
    /// </summary>
    public void OnMoveComplete()
    {
        Debug.LogError("OnMoveComplete");
        int moveType = bossIndex;
        if (moveType == 1)
        {
            animator.Play("skill");
            bossSkill.StartSkill(1, skillEndCb);
            BeginMove();
        }
        else if (moveType == 2)
        {
            Debug.LogError("OnMoveComplete moveType == 2");
            int randomIndex1 = UnityEngine.Random.Range(0, moveData.Count);
            float x = float.Parse(moveData[randomIndex1].x);
            float y = float.Parse(moveData[randomIndex1].y);
            float time = float.Parse(moveData[randomIndex1].time);
            Vector3 endPos = new Vector3(x, y, 0);
            go.transform.localPosition = endPos;
            bossSkill.StartSkill(1, skillEndCb);

            BeginMove();
            Debug.LogError("OnMoveComplete BeginMove ");
        }
    }

    public override void FixedUpdate()
    {

    }

    public override void OnDestory()
    {
    }

    public override void OnDisable()
    {
    }

    public override void OnEnable()
    {
    }

    public override void Start()
    {
    }

    public override void Update()
    {
    }

    public void OnHitCountUpdate()
    {
        // Each local hit removes 1 from hp, down to 0. The server broadcast later lowers it further
        // only if its value is smaller.
        if (hp.Num > 0) hp.Num -= 1;
    }
}
