/*
 * SkillData pairs an action string with a skill string, and SkillDataList holds a list of them.
 * SkillEntity implements every BaseMono lifecycle method with an empty body.
 */
using System.Collections.Generic;

public class SkillData
{
	public string action;
	public string skill;
}

public class SkillDataList
{
	public List<SkillData> SkillData;
}


public class SkillEntity : BaseMono
{
	public SkillEntity(World world):base(world)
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
