/*
 * Drives a player character. It caches transform values in properties and reads the World's
 * joystick each Update. It also auto-fires bullets taken from World, moves sideways, picks walk,
 * jump and fall animations, and reports jumps, falls and death through avatar.cellEntityCall.
 * Update handles input first, then sends the position to KBEngine as an "updatePlayer" event, then
 * keeps the talk bubble beside the player on the UI. Jumping spans two calls: OnClickJumpBtnDown
 * starts a coroutine on World that pushes upward while the button is held, and OnClickJumpBtnUp
 * clears the flag that ends it. Once isDead is set, input handling and jump presses are ignored.
 */
using KBEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class PlayerEntity : BaseMono
{
	public  PlayerEntity(World world) : base(world)
	{
		
	}

	// 当前下落速度乘数
	public float fallMultiplier = 2.5f;
	// 提前释放跳跃键时的下落速度乘数
	public float lowJumpMultiplier = 2f;

	public GameObject gameObject;

	public Vector3 BulletShootPoint;
	
	public void entityEnable()
	{
		entityEnabled = true;
	}

	public void entityDisable()
	{
		entityEnabled = false;
	}

	public Entity playerEntity = null;
	
	/// <summary>
	/// Setters cache the value and copy it to the transform only when a GameObject is attached;
	/// getters return the cached value, not the live transform.
	/// </summary>
	public Vector3 position
	{
		get
		{
			return _position;
		}
		set
		{
			_position = value;
			if(gameObject != null)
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
			if(gameObject != null)
			{
				gameObject.transform.eulerAngles = _eulerAngles;
			}
		}
	}

	/// <summary>
	/// Stored as Euler angles; setting a quaternion goes through eulerAngles, so the transform is
	/// updated the same way.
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
		get
		{
			return _scale;
		}
		set
		{
			_scale = value;
			if(gameObject != null)
			{
				gameObject.transform.localScale = _scale;
			}
		}
	}

	public float speed
	{
		get
		{
			return _speed;
		}
		set
		{
			_speed = value;
		}
	}

	public uint spaceID
	{
		get
		{
			return _spaceID;
		}
		set
		{
			_spaceID = value;
		}
	}

	private Vector3 _position = Vector3.zero;
	private Vector3 _eulerAngles = Vector3.zero;
	private Vector3 _scale = Vector3.zero;
	private uint _spaceID = 0;
	
	public Vector3 destPosition = Vector3.zero;
	public Vector3 destDirection = Vector3.zero;
	
	public bool entityEnabled = true;

	public bool isOnGround = true;
	
	public Rigidbody2D rigidBody = null;

	public bool isMoving = false;
	
	public float horizontalSpeed = 0.032f;
	float _speed = 0.0f;
	private bool isSencondJumped;
	private int jumpTime;
	public string entity_name = "PLAYER001";

	public Vector2 shootPoint;
    private ContactPoint2D[] points = new ContactPoint2D[10];
	private bool isGround = true;
	public bool IsLeft = false;
	public Animator animator;

	public SpriteRenderer render;

	public GameObject popTalk;
	public bool isTalking;

	public BoxCollider2D boxCollider;
	/// <summary>
	/// 跳跃开关
	/// </summary>
	bool jumping = false;
	/// <summary>
	/// 跳跃力度
	/// </summary>
	public float verticalSpeed = 60f;
	/// <summary>
	/// 跳跃力度
	/// </summary>
	public float jumpForce = 100f;
	/// <summary>
	/// 跳跃时间
	/// </summary>
	private float jumpingTime = 0.03f;
	
	bool jumpButtonPressed = false;

	public List<BulletEntity> bullets = new List<BulletEntity>();

	public bool isDead = false;

	public Avatar avatar;

	/// <summary>
	/// Zeroes velocity, then pushes up each frame with a force that fades linearly from
	/// verticalSpeed to zero over jumpingTime; releasing the button ends it early. E.g. with 60 and
	/// 0.03 s, the force halfway through is 30.
	/// </summary>
	private IEnumerator JumpRoutine()
	{
		rigidBody.velocity = Vector2.zero;
		float timer = 0;
		while(jumpButtonPressed && timer < jumpingTime)
		{
			float proportionCompleted = timer / jumpingTime;
			Vector2 thisJumpForce = Vector2.Lerp(Vector2.up * verticalSpeed, Vector2.zero, proportionCompleted);
			rigidBody.AddForce(thisJumpForce);
			timer += Time.deltaTime;
			yield return null;
		}
		jumping = false;
	}
	int frameCnt;
	public void OnFire()
	{
		// If World gives back null, nothing fires and no sound plays.
		BulletEntity ball = world.GetAvaliableBullet();
		// The spawn point is 0.1 units to one side of the sprite, to the left when flipX is set.
		Vector3 offset = render.flipX ? new Vector2(-0.1f, 0f) : new Vector2(0.1f,0);
		shootPoint = gameObject.transform.position + offset;
		if (ball != null)
		{
			ball.isPlayerBullet = true;
			ball.go.transform.position = shootPoint;

			ball.isInUse = true;
			ball.BirthPos = shootPoint;
			ball.Destination = render.flipX ? (shootPoint + new Vector2(3f, 0f)) : (shootPoint - new Vector2(3f, 0f));
			ball.Diretion    = render.flipX ? Vector2.left : Vector2.right;

			Utils.Singleton<BgmMgr>.Instance().PlayOnceSound("sounds/bullet");
		}
	}

	public void TurnLeft()
	{
		render.flipX = true;
	}

	public void TurnRight()
	{
		render.flipX = false;
	}

	public bool IsInView()
	{
		var m_CurrentCameraTransform = world.worldCamera.transform;

		Vector3 viewPos = world.worldCamera.WorldToViewportPoint(gameObject.transform.position);
		Vector3 dir     = (gameObject.transform.position - m_CurrentCameraTransform.position).normalized;

		// Visible only if the player is in front of the camera and strictly inside the 0–1
		// viewport range on both axes; a point exactly on an edge counts as outside.
		if (Vector3.Dot(m_CurrentCameraTransform.forward, dir) > 0 && viewPos.x > 0f && viewPos.x < 1f && viewPos.y > 0f && viewPos.y < 1f) //如果摄像机前方 && 未超出相机范围
		{
			return true;
		}
		return false;
	}

	public void OnClickJumpBtnDown(object obj)
	{
		if (isDead)
		{
			return;
		}

		Utils.Singleton<BgmMgr>.Instance().PlayOnceSound("sounds/jump");

		jumpTime++;
		jumpButtonPressed = true;
		// World hosts the coroutine because this class has no StartCoroutine of its own.
		world.StartCoroutine(JumpRoutine());

		avatar.cellEntityCall.jumpUp();
	}

	public void OnClickJumpBtnUp(object obj)
	{
		jumpButtonPressed = false;
	}

	public void UpdateInputControlHandle()
	{
		if (isDead)
		{
			return;
		}

		frameCnt++;
		// The counter wraps at 3000, a multiple of 5, so the firing rhythm holds across the wrap.
		if (frameCnt >= 3000)
		{
			frameCnt = 0;
		}

		// Auto-fire: one shot every 5 calls, e.g. at counts 5, 10 and 15.
		if (frameCnt % 5 == 0)
		{
			OnFire();
		}

		if (!IsInView())
		{
			// A player who leaves the camera view is put back at (1, 1, 1).
			gameObject.transform.position = Vector3.one;
		}

		if(world.variableJoystick.Direction.x < 0)
		{
			animator.Play("walk");
			TurnLeft();
			// Moves a fixed horizontalSpeed per call, with no deltaTime scaling.
			gameObject.transform.position += new Vector3(-horizontalSpeed, 0, 0);
		}
		else if(world.variableJoystick.Direction.x > 0)
		{
			animator.Play("walk");
			TurnRight();
			gameObject.transform.position += new Vector3(horizontalSpeed, 0, 0);
		}

		// Vertical velocity picks the clip: falling plays "fall" and rising plays "jump". The
		// server is told only when the current clip differs, so it hears each change once rather
		// than every frame.
		if (rigidBody.velocity.y < 0)
		{
			var state = animator.GetCurrentAnimatorClipInfo(0);
			if (state.Length != 0)
			{
				if (state[0].clip.name != "fall")
				{
					avatar.cellEntityCall.fallDown();
				}
			}
			
			animator.Play("fall");
		}
		else if(rigidBody.velocity.y > 0)
        {
			var state = animator.GetCurrentAnimatorClipInfo(0);
			if (state.Length != 0)
			{
				if (state[0].clip.name != "jump")
				{
					avatar.cellEntityCall.jumpUp();
				}
			}

			animator.Play("jump");
		}
	}

	
	public void UpdatePopPos()
	{
		if (popTalk == null)
		{
			return;
		}

		var gObjPos = gameObject.transform.position;
		// The bubble sits 0.4 to the right of and 0.3 above the player; the point is converted
		// from world to screen, then to a local point in the UI root's RectTransform.
		var pos = world.worldCamera.WorldToScreenPoint(new Vector3(gObjPos.x + 0.4f, gObjPos.y + 0.3f, gObjPos.z));
		Vector2 posUIPos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(world.UIRoot.GetComponent<RectTransform>(), pos, world.worldCamera, out posUIPos);
		popTalk.transform.localPosition = posUIPos;
	}

	public void UpdateMovement()
	{
        // Sends nothing while disabled by entityDisable or before the KBEngine app exists.
        if (!entityEnabled || KBEngineApp.app == null) 
			return;

		// Sends the space ID, the position and only the yaw (Y Euler angle).
		KBEngine.Event.fireIn("updatePlayer", 
			spaceID, 
			gameObject.transform.position.x, 
			gameObject.transform.position.y,
			gameObject.transform.position.z, 
			gameObject.transform.rotation.eulerAngles.y);
	}

	public void TouchedToDeath()
	{
		// The die clip replays on every call, but the sound, the server notice and the restart
		// button happen only on the first.
		animator.Play("die");
		if (isDead)
		{
			return;
		}
		Utils.Singleton<BgmMgr>.Instance().PlayOnceSound("sounds/die");
		isDead = true;

		avatar.cellEntityCall.die();
		world.RestartBtn.gameObject.SetActive(true);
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
	
	public override void Update()
	{
		// Input runs first so the position report and the bubble both use this frame's position.
		UpdateInputControlHandle();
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
