/*
 * Pooled bullet. While in use, Update tests its position against the boss's current collider and
 * recycles it on a hit or when it crosses the horizontal bounds. Each hit counts toward the boss's
 * HP and the server damage report. Recycling parks the object at (100, 100) and clears both flags
 * so the pool can hand it out again.
 */
using UnityEngine;

public class BulletEntity : BaseMono
{

    public Vector3 BirthPos;
    public Vector3 Diretion;
    public Vector3 Destination;
    public GameObject go;
    public bool isReachEnd;
    public bool isInUse;
    /// <summary>
    /// OtherPlayerEntity sets this false, which keeps those bullets out of the server damage count.
    /// </summary>
    public bool isPlayerBullet = true;
    public float bulletSpeed = 3;

    public bool IsOutOfScreen()
    {
        // Uses ±3, narrower than the -4.019 to 3.489 range at which Update recycles.
        return go.transform.position.x > 3 || go.transform.position.x < -3;
    }

    public void Recycle()
    {
        // The object is moved out of the way rather than deactivated.
        go.transform.position = new Vector2(100, 100);
        isInUse = false;
        isReachEnd = false;
    }
    public void HitBoss()
    {
        Recycle();
    }

    public BulletEntity(World world) : base(world)
    {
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
    /// 碰撞到boss
    /// </summary>
    public override void Update()
    {
        if (!isInUse || isReachEnd)
            return;
        // The boss test is skipped while the boss, its object or its current collider is null; the
        // bounds check below still runs.
        if (world.bossEntity != null && world.bossEntity.go != null
            && world.bossEntity.bossDynamicCollider != null && world.bossEntity.bossDynamicCollider.curCollider != null)
        {
            // Tests only the bullet's centre point, not its own shape.
            if (world.bossEntity.bossDynamicCollider.curCollider.OverlapPoint(go.transform.position))
            {
                isReachEnd = true;
                Recycle();
                // Every 100 of the player's own hits are reported to the server as one damage call.
                // Hits from mirrored players' bullets only lower the local HP.
                if (isPlayerBullet && ++world.hitBossCnt >= 100)
                {
                    world.hitBossCnt = 0;
                    world.playerEntity.avatar.baseEntityCall.CS_DamageBoss(100,1);
                }
                world.bossEntity.OnHitCountUpdate();
            }
        }
        // After a hit the bullet already sits at x = 100, so this also matches and Recycle runs a
        // second time with the same result.
        if (go.transform.position.x >= 3.489f || go.transform.position.x <= -4.019f)
        {
            isReachEnd = true;
            Recycle();
        }
    }
}
