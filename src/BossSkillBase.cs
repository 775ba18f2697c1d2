/*
 * Base for boss skill sets: StartSkill receives an index and an end callback from BossEntity. Both
 * virtual hooks and all lifecycle overrides here are empty, so subclasses supply the behaviour.
 */
using UnityEngine;
using static Helper;

public class BossSkillBase : BaseMono
{
    public BossSkillBase(World world) : base(world)
    {

    }
    public virtual void StartSkill(int index,DoTweenTimerCallBack cb)
    {

    }

    public virtual void InitSkillRoot()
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

    public override void Update()
    {

    }
}
