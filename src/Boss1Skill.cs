/*
 * Runs one boss's five-slot skill set by spawning prefab copies under per-skill root objects and
 * animating them with DOTween. InitSkillRoot must run first, since it loads the prefabs and builds
 * the roots that every spawn method uses. StartSkill stores the end callback and randomly picks
 * one attack. Each attack sets a counter to its number of pieces, and each piece decrements it
 * when it finishes. The piece that brings the counter to zero invokes skillEndCb(null). Moving
 * pieces kill the player through a per-frame touch check in their tween's onUpdate.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Boss1Skill : BossSkillBase
{
    private GameObject skill1Root;
    private GameObject skill2Root;
    private GameObject skill3Root;
    private GameObject skill4Root;
    private GameObject skill5Root;

    private GameObject rock;
    private GameObject explode;
    private GameObject fire;
    private GameObject fireExplode;

    /// <summary>
    /// Shared by all attacks; a later StartSkill call replaces it, so pieces still in flight from
    /// an earlier attack report to the newer callback.
    /// </summary>
    public Helper.DoTweenTimerCallBack skillEndCb;

    /// <summary>
    /// Count of fires from skill one still in flight; reaching zero ends the skill.
    /// </summary>
    private int skillOneCnt = 0;
    public int skillThreeCnt = 0;
    int SkillFourCnt = 0;

    int SkillFiveCnt = 0;
    
    public Boss1Skill(World world) : base(world)
    {
    }

    public override void StartSkill(int idx, Helper.DoTweenTimerCallBack cb)
    {
        skillEndCb = cb;
        
        // The integer overload excludes the upper bound, so r is 0 to 5, and only 1 through 4
        // start an attack.
        int r = Random.Range(0, 6);
        
        if (r == 1)
        {
            StartSkillOne();
        }
        else if (r == 2)
        {
            StartSkillThree();
        }
        else if (r == 3)
        {
            StartSkillFour();
        }
        else if (r == 4)
        {
            StartSkillFive();
        }
        
        return;
    }

    void StartSkillOne()
    {
        // 10 to 14 fires. Each x is in -4.0 to 3.569 and each y in -2.0 to 3.999 after dividing by
        // 1000.
        int i = Random.Range(10, 15);
        skillOneCnt = i;
        for (int j = 0; j < i; j++)
        {
            int x = Random.Range(-4000,3570);
            int y = Random.Range(-2000, 4000);

            Vector3 pos = new Vector3(x / 1000.0f, y / 1000.0f);
            AppearOne(pos);
        }
    }

    void AppearOne(Vector3 startPos)
    {
        
        // Each fire fades in over 3 s, then flies 10 units toward the player after a 1 s delay,
        // taking 2.5 s.
        GameObject temp =  GameObject.Instantiate(fire);
        temp.transform.parent = skill1Root.transform;
        temp.transform.position = startPos;
        SpriteRenderer sr = temp.GetComponent<SpriteRenderer>();
        BoxCollider2D collider = temp.GetComponent<BoxCollider2D>();

        sr.DOFade(1f, 3f).onComplete = () =>
        {
            // The aim is taken once, when the fade ends, so the fire does not follow the player
            // after launch.
            Vector3 toPlayer = world.playerEntity.gameObject.transform.position - temp.transform.position;
            Vector3 end = toPlayer.normalized * 10.0f + temp.transform.position;
            Tweener t = temp.transform.DOMove(end, 2.5f);
            t.SetDelay(1f);
            t.SetEase(Ease.Linear);
            t.onUpdate = () =>
            {
                // The isDead check comes first, so a player who is already dead is not killed
                // again on later frames.
                if (world.playerEntity.isDead == false && world.playerEntity.rigidBody.IsTouching(collider))
                {
                    world.playerEntity.TouchedToDeath();
                }
            };
            t.onComplete = () =>
            {
                GameObject.Destroy(temp);
                skillOneCnt--;
                if (skillOneCnt <= 0)
                {
                    if (skillEndCb != null)
                        skillEndCb(null);
                }
                
                
            };
        };
    }
    
    

    void StartSkillThree()
    {
        // 3 or 4 fire bombs. The counter is decremented by the animation-event callback, not by a
        // tween.
        int i = Random.Range(3, 5);
        skillThreeCnt = i;
        for (int j = 0; j < i; j++)
        {
            int x = Random.Range(-4000, 3570);
            int y = Random.Range(-2000, 4000);

            Vector3 pos = new Vector3(x / 1000.0f, y / 1000.0f);
            FireExplodeOne(pos, i);
        }
        
    }

    void FireExplodeOne(Vector3 startPos, int cnt)
    {
        GameObject temp =  GameObject.Instantiate(fireExplode);
        temp.transform.parent = skill3Root.transform;
        temp.transform.position = startPos;
        SkillDynamicCollider col = temp.GetComponent<SkillDynamicCollider>();
        col.player = world.playerEntity;
        // When the animation fires this event, Skill3AnimatorFinishCb receives the object and
        // treats it as the bomb's GameObject.
        temp.GetComponent<AnimationEventCB>().onTrigger = Skill3AnimatorFinishCb;
        // The bomb grows from zero to full scale over 3 s along the prefab's Curve1. Its Animator
        // stays off until then, so the animation and its finishing event only start after the
        // grow.
        temp.transform.localScale = Vector3.zero;
        Tweener tww = temp.transform.DOScale(Vector3.one, 3f);
        tww.SetEase(col.Curve1);
        tww.onComplete = () =>
        {
            temp.GetComponent<Animator>().enabled = true;
        };
        return;
    }

    void Skill3AnimatorFinishCb(object obj)
    {
        // Splits the bomb into eight fires, one for each direction index 1 to 8, before destroying
        // it.
        for (int j = 1; j <= 8; j++)
        {
            Seperate((obj as GameObject).transform.position, j);
        }
        GameObject.Destroy(obj as GameObject);
        skillThreeCnt--;
        if (skillThreeCnt <= 0)
        {
            if (skillEndCb != null)
                skillEndCb(null);
        }
    }

    void Seperate(Vector3 pos, int i)
    {
        GameObject temp =  GameObject.Instantiate(fire);
        temp.transform.parent = skill3Root.transform;
        temp.transform.position = pos;
        Vector3 end = Vector3.zero;
        // The indices go clockwise from up. Straight directions travel 5 units, but the diagonals
        // use (±1,±1)·5 without normalising, so they travel about 7.07 units. For example, index 2
        // from (0,0) ends at (5,5).
        if (i == 1)
        {
            end = (Vector3)Vector2.up * 5 + pos;

        }
        else if (i == 2)
        {
            end = new Vector3(1f, 1f) * 5 + pos;
        }
        else if (i == 3)
        {
            end = (Vector3)Vector2.right * 5 + pos;

        }
        else if (i == 4)
        {
            end = new Vector3(1f, -1f) * 5 + pos;
        }
        else if (i == 5)
        {
            end = (Vector3)Vector2.down * 5 + pos;

        }
        else if (i == 6)
        {
            end = new Vector3(-1f, -1f) * 5 + pos;
        }
        else if (i == 7)
        {
            end = (Vector3)Vector2.left * 5 + pos;

        }
        else if (i == 8)
        {
            end = new Vector3(-1f, 1f) * 5 + pos;
        }
        SpriteRenderer sr = temp.GetComponent<SpriteRenderer>();
        BoxCollider2D collider = temp.GetComponent<BoxCollider2D>();
        // A fade with zero duration, so the move tween starts right away from its onComplete.
        sr.DOFade(1f, 0f).onComplete = () =>
        {
            Tweener t = temp.transform.DOMove(end, 2.5f);
            t.SetEase(Ease.Linear);
            t.onUpdate = () =>
            {
                if (world.playerEntity.isDead == false && world.playerEntity.rigidBody.IsTouching(collider))
                {
                    world.playerEntity.TouchedToDeath();
                }
            };
            t.onComplete = () =>
            {
                // Split fires count toward no counter; skill three ends when its bombs finish, not
                // its fragments.
                GameObject.Destroy(temp);
                
            };
        };
    }
    
    void StartSkillFour()
    {
        // 15 to 24 explosions, placed over the same random area as skill one.
        int i = Random.Range(15, 25);
        SkillFourCnt = i;
        for (int j = 0; j < i; j++)
        {
            int x = Random.Range(-4000,3570);
            int y = Random.Range(-2000, 4000);
    
            Vector3 pos = new Vector3(x / 1000.0f, y / 1000.0f);
            ExplodeOne(pos);
        }
    }

    void ExplodeOne(Vector3 startPos)
    {
        GameObject temp =  GameObject.Instantiate(explode);
        temp.transform.parent = skill4Root.transform;
        temp.transform.position = startPos;
        SpriteRenderer sr = temp.GetComponent<SpriteRenderer>();
        SkillDynamicCollider col = temp.GetComponent<SkillDynamicCollider>();
        col.player = world.playerEntity;
        temp.GetComponent<AnimationEventCB>().onTrigger = Skill4AnimatorFinishCb;
        // The sprite tints to white over 3 s along Curve1. The Animator is then enabled, and its
        // event calls Skill4AnimatorFinishCb to destroy the explosion and count it down.
        Tweener t = sr.DOColor(Color.white, 3f);
        t.SetEase(col.Curve1);
        t.onComplete = () =>
        {
            temp.GetComponent<Animator>().enabled = true;
        };
    }

    void Skill4AnimatorFinishCb(object obj)
    {
        GameObject.Destroy(obj as GameObject);
        SkillFourCnt--;
        if (SkillFourCnt <= 0)
        {
            if (skillEndCb != null)
                skillEndCb(null);
        }
    }
    void StartSkillFive()
    {
        Debug.LogError("StartSkillOne");
        // Picks the slant: when positive is true the rocks drift left, otherwise right.
        bool positive = Random.Range(0, 2) == 0;

        float startX = -4.062f;
        float deltaX = 1.5f;

        // Five rocks at y = 4 with x from -2.562 in 1.5 steps: -2.562, -1.062, 0.438, 1.938 and
        // 3.438.
        Vector3 first = new Vector3(startX + deltaX, 4f);
        Vector3 second = new Vector3(startX + deltaX * 2, 4f);
        Vector3 third = new Vector3(startX + deltaX * 3, 4f);
        Vector3 fourth = new Vector3(startX + deltaX * 4, 4f);
        Vector3 fifth = new Vector3(startX + deltaX * 5, 4f);


        float deltaShiftX = 2.5f;

        // Each rock falls to y = -2 shifted 2.5 in x; with positive true, the first rock ends at
        // (-5.062, -2).
        Vector3 firstEnd = positive ? new Vector3(first.x - deltaShiftX, -2f) : new Vector3(first.x + deltaShiftX, -2f);
        Vector3 secondEnd = positive ? new Vector3(second.x - deltaShiftX, -2f) : new Vector3(second.x + deltaShiftX, -2f);
        Vector3 thirdEnd = positive ? new Vector3(third.x - deltaShiftX, -2f) : new Vector3(third.x + deltaShiftX, -2f);
        Vector3 fourthEnd = positive ? new Vector3(fourth.x - deltaShiftX, -2f) : new Vector3(fourth.x + deltaShiftX, -2f);
        Vector3 fifthEnd = positive ? new Vector3(fifth.x - deltaShiftX, -2f) : new Vector3(fifth.x + deltaShiftX, -2f);


        // The counter is set before spawning, so each completion callback sees the full count of
        // five.
        SkillFiveCnt = 5;
        RockOne(first, firstEnd);
        RockOne(second, secondEnd);
        RockOne(third, thirdEnd);
        RockOne(fourth, fourthEnd);
        RockOne(fifth, fifthEnd);

        return;
    }

    void RockOne(Vector3 startPos, Vector3 endPos)
    {
        GameObject temp =  GameObject.Instantiate(rock);
        temp.transform.parent = skill5Root.transform;
        temp.transform.position = startPos;
        PolygonCollider2D collider = temp.GetComponent<PolygonCollider2D>();
        Tweener t = temp.transform.DOMove(endPos, 2f);
        // InQuad makes the rocks start slowly and speed up over the 2 s fall.
        t.SetEase(Ease.InQuad);
        t.onUpdate = () =>
        {
            if (world.playerEntity.isDead == false && world.playerEntity.rigidBody.IsTouching(collider))
            {
                world.playerEntity.TouchedToDeath();
            }
        };
        t.onComplete = () =>
        {
            GameObject.Destroy(temp);

            SkillFiveCnt--;
            if (SkillFiveCnt <= 0)
            {
                if (skillEndCb != null)
                    skillEndCb(null);
            }
        };
    }

    public override void Awake()
    {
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

    public override void InitSkillRoot()
    {
        // The roots are created here and parented under world.skillRoot, so spawned pieces move
        // with it.
        skill1Root = new GameObject("1");
        skill2Root= new GameObject("2");
        skill3Root= new GameObject("3");
        skill4Root= new GameObject("4");
        skill5Root= new GameObject("5");
        // Resources.Load needs these assets under a Resources folder; a missing asset leaves the
        // field null.
        rock = Resources.Load("Boss/Boss1/SkillRes/5/Rock1") as GameObject;
        explode = Resources.Load("Boss/Boss1/SkillRes/4/explode") as GameObject;
        fire = Resources.Load("Boss/Boss1/SkillRes/1/fire") as GameObject;
        fireExplode = Resources.Load("Boss/Boss1/SkillRes/1/fireexplode1") as GameObject;
        
        skill1Root.transform.parent = world.skillRoot.transform;
        skill2Root.transform.parent = world.skillRoot.transform;
        skill3Root.transform.parent = world.skillRoot.transform;
        skill4Root.transform.parent = world.skillRoot.transform;
        skill5Root.transform.parent = world.skillRoot.transform;

        skill1Root.transform.localPosition = Vector3.zero;
        skill2Root.transform.localPosition = Vector3.zero;
        skill3Root.transform.localPosition = Vector3.zero;
        skill4Root.transform.localPosition = Vector3.zero;
        skill5Root.transform.localPosition = Vector3.zero;
    }

    public override void Update()
    {
    }
}
