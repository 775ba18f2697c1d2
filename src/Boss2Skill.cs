/*
 * Runs three boss attack patterns. StartSkill picks one at random, sets a matching animator bool
 * and spawns star prefabs. After a 5-second timer it clears the bool and invokes the stored end
 * callback. Two patterns build rings of stars on a temporary root at the boss position and spin it
 * one full turn; the third scatters stars that drift in random directions. On every update of each
 * tween the player is killed if its rigidbody touches a star collider, and InitSkillRoot has to
 * run first because it creates the holders and loads the star prefab.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using static Helper;

public class Boss2Skill : BossSkillBase
{
    GameObject skill1Root;
    GameObject skill2Root;
    GameObject skill3Root;
    GameObject skill4Root;
    GameObject skill5Root;
    /// <summary>
    /// Prefab loaded in InitSkillRoot; every projectile in all three patterns is an instance of it,
    /// and the touch checks read its PolygonCollider2D.
    /// </summary>
    GameObject star;
    GameObject explode;
    GameObject fire;
    GameObject fireExplode;

    /// <summary>
    /// Kept in a field that the timer lambdas read when they fire, so if StartSkill runs again
    /// before a timer ends, the earlier timer calls the newer callback.
    /// </summary>
    public DoTweenTimerCallBack skillEndCb;

    int skillOneCnt;

    /// <summary>
    /// Set to 16 by the two rotating patterns and to the star count by the scatter pattern.
    /// </summary>
    public int skillThreeCnt;
    public Boss2Skill(World world) : base(world)
    {

    }

    /// <summary>
    /// idx is ignored and the pattern is chosen at random. Random.Range with ints excludes the
    /// upper bound, so pattern is 1 to 3.
    /// </summary>
    public override void StartSkill(int idx, DoTweenTimerCallBack cb)
    {
        // Called when the skill's animation ends.
        skillEndCb = cb;
        int pattern = Random.Range(1, 4);
        if (pattern == 1)
        {
            world.bossEntity.animator.SetBool("skill1", true);
            StartSkillOne();
            // Five seconds matches the 5-second rotation tween, so the animator flag drops as the
            // spin finishes.
            Helper.DoTweenTimer(5,null,(obj) =>
            {
                world.bossEntity.animator.SetBool("skill1", false);
                if (skillEndCb != null)
                    skillEndCb(null);
            });
        }
        else if (pattern == 2)
        {
            Debug.LogError("StartSkillThree");
            world.bossEntity.animator.SetBool("skill2", true);
            StartSkillTwo();
            Helper.DoTweenTimer(5, null, (obj) =>
            {
                world.bossEntity.animator.SetBool("skill2", false);
                if (skillEndCb != null)
                    skillEndCb(null);
            });
        }
        else if (pattern == 3)
        {
            world.bossEntity.animator.SetBool("skill3", true);
            StartSkillThree();
            // Stars in this pattern can still be moving when this timer fires: each drifts for
            // distance / 0.8 seconds, up to about 17.7 s.
            Helper.DoTweenTimer(5, null, (obj) =>
            {
                world.bossEntity.animator.SetBool("skill3", false);
                if (skillEndCb != null)
                    skillEndCb(null);
            });
        }
    }

    /// <summary>
    /// Places 10 to 29 stars in eight-direction rings around the boss on a new root, then spins
    /// that root once; the root and its stars are destroyed together when the spin ends.
    /// </summary>
    void StartSkillOne()
    {
        // The int Random.Range excludes 30, so at most 29 stars, indices 0 to 28: rings 0 to 3,
        // with the fourth ring filling only five of its eight slots (indices 24 to 28).
        int round = Random.Range(10, 30);
        skillThreeCnt = 16;
        GameObject rotateRoot = new GameObject("RotateRoot");
        rotateRoot.transform.parent = skill2Root.transform; 
        Vector3 pos = world.bossEntity.go.transform.position;
        rotateRoot.transform.position = pos;
        List<PolygonCollider2D> starList = new List<PolygonCollider2D>();
        for (int i = 0; i < round; i++)
        {
            EightSideRotate(i,rotateRoot,pos,ref starList);
        }
        // LocalAxisAdd adds -360 degrees around z to the current angle rather than rotating to an
        // absolute angle, and the linear ease keeps the turn rate constant over the 5 seconds.
        Tweener tweener = rotateRoot.transform.DOLocalRotate(new Vector3(0, 0, -360), 5, RotateMode.LocalAxisAdd);
        tweener.SetEase(Ease.Linear);
        // Every star is tested on each tween update, so a hit is caught even when only the star
        // moves; once the player is dead the test is skipped.
        tweener.onUpdate = () =>
        {
            for (int i = 0; i < starList.Count; i++)
            {
                if (!world.playerEntity.isDead&& world.playerEntity.rigidBody.IsTouching(starList[i]))
                {
                    world.playerEntity.TouchedToDeath();
                }
            }
        };
        tweener.onComplete = () =>
        {
            // Destroying the root also removes the child stars, so the star list needs no separate
            // cleanup.
            GameObject.Destroy(rotateRoot);
        };
    }

    /// <summary>
    /// Puts star i on ring i / 8 in slot i % 8: left, up, right, down, then the four diagonals,
    /// scaled by ring + 1. Diagonals are not normalised, so they sit √2 times farther out; i = 13
    /// gives ring 1, slot 5, position pos + (2, -2, 0), about 2.83 units away.
    /// </summary>
    void EightSideRotate(int i,GameObject rotateRoot,Vector3 pos,ref List<PolygonCollider2D> starList)
    {
        GameObject go = GameObject.Instantiate(star);
        starList.Add(go.GetComponent<PolygonCollider2D>());
        go.transform.parent = rotateRoot.transform;
        // For non-negative i this equals integer i / 8.
        int round = (i - i % 8) / 8;
        int positionIndex = i % 8;
        float dis = 1;
        if (positionIndex == 0)
        {
            Debug.LogError("4");
            go.transform.position = (Vector3)Vector2.left * dis * (round + 1) + pos;
        }
        else if (positionIndex == 1)
        {
            Debug.LogError("1");
            go.transform.position = (Vector3)Vector2.up * dis * (round + 1)+ pos;
        }
        else if (positionIndex == 2)
        {
            Debug.LogError("2");
            go.transform.position = (Vector3)Vector2.right * dis * (round + 1) + pos;
        }
        else if (positionIndex == 3)
        {
            Debug.LogError("3");
            go.transform.position = (Vector3)Vector2.down * dis * (round + 1) + pos;
        }
        else if (positionIndex == 4)
        {
            go.transform.position = new Vector3(1, 1, 0) * dis * (round + 1) + pos;
        }
        else if (positionIndex == 5)
        {
            go.transform.position = new Vector3(1, -1, 0) * dis * (round + 1) + pos;
        }
        else if (positionIndex == 6)
        {
            go.transform.position = new Vector3(-1, 1, 0) * dis * (round + 1) + pos;
        }
        else if (positionIndex == 7)
        {
            go.transform.position = new Vector3(-1, -1, 0) * dis * (round + 1) + pos;
        }
    }

    /// <summary>
    /// Spawns 20 to 29 free-drifting stars; there is no shared root, so each star destroys itself
    /// when its own move ends.
    /// </summary>
    void StartSkillThree()
    {
        int round = Random.Range(20, 30);
        skillThreeCnt = round;
        for (int i = 0; i < round; i++)
        {
            // Int Random.Range then division by 1000 gives start x from -4 to 3.569 and y from -2
            // to 3.999, in steps of 0.001.
            float x = Random.Range(-4000, 3570);
            float y = Random.Range(-2000, 4000);
            Vector2 originPos = new Vector2(x / 1000, y / 1000);
            RandomDirOne(originPos, round);
        }
    }
   
    /// <summary>
    /// Moves one star from startPos toward a random nearby point at a constant speed, killing the
    /// player on contact and destroying the star on arrival.
    /// </summary>
    void RandomDirOne(Vector3 startPos,int cnt)
    {
        GameObject go = GameObject.Instantiate(star);
        go.transform.parent = skill3Root.transform;
        go.transform.position = startPos;
        float randomX = Random.Range(-1000, 1000);
        float randomY = Random.Range(-1000, 1000);
        // Each offset component is -0.999 to 0.999 times 10, so the destination lies within a
        // square of half-width 9.99 around the start.
        Vector2 destination = new Vector2(randomX / 1000, randomY / 1000) * 10 + (Vector2)go.transform.position;
        float dis = Vector2.Distance(go.transform.position, destination);
        float speed = 0.8f;
        // Deriving time from distance keeps the speed fixed at 0.8 units per second: an offset of
        // (6, 8) is 10 units, giving 12.5 s.
        float time = dis / speed;
        var tweener = go.transform.DOMove(destination, time);
        tweener.SetEase(Ease.Linear);
        // Fetched once so every update of this tween tests the same collider.
        PolygonCollider2D collider = go.GetComponent<PolygonCollider2D>();
        tweener.onUpdate = () =>
        {
            if (!world.playerEntity.isDead && world.playerEntity.rigidBody.IsTouching(collider))
            {
                world.playerEntity.TouchedToDeath();
            }
        };
        tweener.onComplete = () =>
        {
            GameObject.Destroy(go);
        };
    }

    /// <summary>
    /// Same flow as StartSkillOne but with four directions per ring, so 10 to 29 stars form three
    /// to eight rings.
    /// </summary>
    void StartSkillTwo()
    {
        int round = Random.Range(10, 30);
        skillThreeCnt = 16;
        GameObject rotateRoot = new GameObject("RotateRoot");
        rotateRoot.transform.parent = skill2Root.transform;
        Vector3 pos = world.bossEntity.go.transform.position;
        rotateRoot.transform.position = pos;
        List<PolygonCollider2D> starList = new List<PolygonCollider2D>();
        for (int i = 0; i < round; i++)
        {
            FourSideRotate(i, rotateRoot, pos, ref starList);
        }
        Tweener tweener = rotateRoot.transform.DOLocalRotate(new Vector3(0, 0, -360), 5, RotateMode.LocalAxisAdd);
        tweener.SetEase(Ease.Linear);
        tweener.onUpdate = () =>
        {
            for (int i = 0; i < starList.Count; i++)
            {
                if (!world.playerEntity.isDead && world.playerEntity.rigidBody.IsTouching(starList[i]))
                {
                    world.playerEntity.TouchedToDeath();
                }
            }
        };
        tweener.onComplete = () =>
        {
            GameObject.Destroy(rotateRoot);
        };
    }

    /// <summary>
    /// Slot i % 4 picks left, up, right or down, and ring i / 4 sets the distance ring + 1; i = 9
    /// gives ring 2, slot 1, so the star sits 3 units above pos.
    /// </summary>
    void FourSideRotate(int i, GameObject rotateRoot, Vector3 pos, ref List<PolygonCollider2D> starList)
    {
        GameObject go = GameObject.Instantiate(star);
        starList.Add(go.GetComponent<PolygonCollider2D>());
        go.transform.parent = rotateRoot.transform;
        int round = (i - i % 4) / 4;
        int positionIndex = i % 4;
        float dis = 1;
        if (positionIndex == 1)
        {
            Debug.LogError("1");
            go.transform.position = (Vector3)Vector2.up * dis * (round + 1) + pos;
        }
        else if (positionIndex == 2)
        {
            Debug.LogError("2");
            go.transform.position = (Vector3)Vector2.right * dis * (round + 1) + pos;
        }
        else if (positionIndex == 3)
        {
            Debug.LogError("3");
            go.transform.position = (Vector3)Vector2.down * dis * (round + 1)+pos;
        }
        else if (positionIndex == 0)
        {
            Debug.LogError("4");
            go.transform.position = (Vector3)Vector2.left * dis * (round + 1) + pos;
        }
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

    /// <summary>
    /// Creates five empty holders at the origin of world.skillRoot and loads the star prefab;
    /// StartSkill depends on both, so this has to be called first.
    /// </summary>
    public override void InitSkillRoot()
    {
        skill1Root = new GameObject("1");
        skill2Root = new GameObject("2");
        skill3Root = new GameObject("3");
        skill4Root = new GameObject("4");
        skill5Root = new GameObject("5");
        star = Resources.Load("Boss/Boss2/SkillRes/star") as GameObject;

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
