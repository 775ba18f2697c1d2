/*
 * Abstract base for classes whose lifecycle methods are named like Unity's; the constructor stores
 * the given World for subclasses.
 */
using UnityEngine;

public abstract class BaseMono
{
    public World world;
	public abstract void Awake();
	
	public abstract void Start();
	
	public abstract void Update();
	
	public abstract void FixedUpdate();

	public abstract void OnDestory();
	
	public abstract void OnDisable();
	
	public abstract void OnEnable();
	
    public BaseMono(World world)
    {
		this.world = world;
    }
}
