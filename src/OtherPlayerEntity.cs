/*
 * Mirrors another player. Property setters cache position, rotation and scale and copy them onto
 * gameObject when it exists. Update fires bullets, eases the object toward destPosition and keeps
 * the chat bubble beside it. Bullets come from the world pool and are marked as not the local
 * player's, so they lower boss HP locally without any server report.
 */
using UnityEngine;
using KBEngine;

public class OtherPlayerEntity : BaseMono
{
    //主体go
    public GameObject gameObject;
    /// <summary>
    /// 子弹路径结束点
    /// </summary>
    public Vector3 BulletShootPoint;
    public Entity entity;
    public Animator animator;
    public SpriteRenderer render;

    Vector3 _position = Vector3.zero;
    Vector3 _eulerAngles = Vector3.zero;
    Vector3 _scale = Vector3.zero;
    uint _spaceID;
    public string entity_name;

    /// <summary>
    /// Target that UpdateMovement eases toward; setting position instead jumps at once.
    /// </summary>
    public Vector3 destPosition = Vector3.zero;
    public Vector3 destDirection = Vector3.zero;
    float _speed;
    public bool isOnGround = true;
    public bool isTalking = false;
    public GameObject popTalk;
    public bool isDead;
    /// <summary>
    /// Counts Update calls for the fire rate and wraps at 3000.
    /// </summary>
    int frameCnt;
    public OtherPlayerEntity(World world) : base(world)
    {
    }

    /// <summary>
    /// Setting it also moves gameObject; with no gameObject only the cached value changes.
    /// </summary>
    public Vector3 position
    {
        get { return _position; }
        set
        {
            _position = value;

            if (gameObject != null)
            {
                gameObject.transform.position = _position;
            }
        }
    }

    public Vector3 eulerAngles
    {
        get
        {
            return _eulerAngles;
        }
        set
        {
            _eulerAngles = value;
            if (gameObject != null)
            {
                gameObject.transform.eulerAngles = _eulerAngles;
            }
        }
    }

    /// <summary>
    /// Stored as Euler angles, so setting a rotation goes through the eulerAngles setter.
    /// </summary>
    public Quaternion rotation
    {
        get
        {
            return Quaternion.Euler(_eulerAngles);
        }
        set
        {
            eulerAngles = value.eulerAngles;
        }
    }

    public Vector3 scale
    {
        get { return _scale; }
        set
        {
            _scale = value;

            if (gameObject != null)
            {
                gameObject.transform.localScale = _scale;
            }
        }
    }

    public float speed
    {
        get { return _speed; }
        set { _speed = value; }
    }

    public uint spaceID
    {
        get { return _spaceID; }
        set { _spaceID = value; }
    }

    /// <summary>
    /// Places the bubble beside a world point 0.4 right of and 0.3 above the player, converted to
    /// screen space through worldCamera and then to UIRoot local coordinates.
    /// </summary>
    public void UpdatePopPos()
    {
        if (popTalk == null)
            return;
        Vector3 pos = gameObject.transform.position;
        Vector3 screenPos = world.worldCamera.WorldToScreenPoint(new Vector3(pos.x + 0.4f, pos.y + 0.3f, pos.z));
        RectTransformUtility.ScreenPointToLocalPointInRectangle(world.UIRoot.GetComponent<RectTransform>(), screenPos, world.worldCamera , out Vector2 posOut);
        popTalk.transform.localPosition = posOut;
    }

    /// <summary>
    /// Each call moves 60% of the remaining gap, so a 1-unit gap becomes 0.4, 0.16, then 0.064; it
    /// stops once within 0.001. Facing changes only when x differs, so vertical moves keep it.
    /// </summary>
    public void UpdateMovement()
    {
        if (Vector3.Distance(position, destPosition) > 0.001f)
        {
            position = Vector3.Lerp(position, destPosition, 0.6f);
            if (position.x > destPosition.x)
            {
                render.flipX = true;
            }
            if (position.x < destPosition.x)
            {
                render.flipX = false;
            }
        }
    }

    /// <summary>
    /// Fires on every fifth Update while alive; 3000 is a multiple of 5, so the interval stays 5
    /// across the wrap, and the counter pauses while dead.
    /// </summary>
    public void UpdateShooting()
    {
        if (isDead)
            return;
        frameCnt++;
        if (frameCnt >= 3000)
        {
            frameCnt = 0;
        }
        if (frameCnt % 5 == 0)
        {
            OnFire();
        }
    }

    /// <summary>
    /// Takes a bullet from the world pool and does nothing if none is free; the spawn point is
    /// offset 0.1 units to the side chosen by the sprite's flip.
    /// </summary>
    public void OnFire()
    {
        BulletEntity bullet = world.GetAvaliableBullet();
        Vector3 offset = render.flipX ? new Vector2(-0.1f, 0) : new Vector2(0.1f, 0);
        Vector2 shootPoint = gameObject.transform.position + offset;
        if (bullet != null)
        {
            // Keeps this bullet's hits out of the local player's server damage count.
            bullet.isPlayerBullet = false;
            bullet.go.transform.position = shootPoint;
            bullet.isInUse = true;
            bullet.BirthPos = shootPoint;
            bullet.Destination = render.flipX ? shootPoint + new Vector2(3, 0) : shootPoint + new Vector2(-3, 0);
            bullet.Diretion = render.flipX ? Vector2.left : Vector2.right;
        }
    }

    public void Talk()
    {
    }

    public void EnterSpace()
    {
    }

    public override void Awake()
    {
    }

    public override void Start()
    {
    }



    /// <summary>
    /// Shooting runs before movement, so bullets spawn from last frame's position; the bubble is
    /// placed last so it follows this frame's movement.
    /// </summary>
    public override void Update()
    {
        UpdateShooting();
        UpdateMovement();
        UpdatePopPos();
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
}
