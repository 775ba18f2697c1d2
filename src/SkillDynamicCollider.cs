/*
 * Enables the polygon collider whose position in the component list matches the current sprite's
 * position in frameName and disables the others, the same way BossDynamicCollider does. It also
 * calls TouchedToDeath on the assigned player whenever the player's rigidbody touches one of these
 * colliders.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillDynamicCollider : MonoBehaviour {
    private Dictionary<string, int> nameMap = new Dictionary<string, int>();
    public string[] frameName;
    public PolygonCollider2D[] colliderList;
    private SpriteRenderer render;
    public PolygonCollider2D curCollider;
    public AnimationCurve Curve1;
    public AnimationCurve Curve2;
    public AnimationCurve Curve3;
    public AnimationCurve Curve4;
    public AnimationCurve Curve5;
    public PlayerEntity player;
    void Start () {
        render = transform.GetComponent<SpriteRenderer>();
        colliderList = transform.GetComponents<PolygonCollider2D>();
        for (int i = 0; i < frameName.Length; i++) {
            nameMap.Add(frameName[i], i);
        }
	}
	
	void Update () {
        for (int i = 0; i < colliderList.Length; i++) {
            if (nameMap[render.sprite.name] == i) {                
                colliderList[i].enabled = true;
                curCollider = colliderList[i];

            } else {          
                colliderList[i].enabled = false;
            }
            // Checked inside the collider loop, so TouchedToDeath runs once for each touching
            // collider every frame; with no player assigned, nothing is checked.
            if (player != null && player.rigidBody.IsTouching(colliderList[i])) {
                player.TouchedToDeath();
            }
        }
	}
}
