/*
 * Enables the polygon collider whose position in the component list matches the current sprite's
 * position in frameName and disables the others, so the active hit shape follows the animation
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossDynamicCollider : MonoBehaviour {
    private Dictionary<string, int> nameMap = new Dictionary<string, int>();
    public string[] frameName;
    public PolygonCollider2D[] colliderList;
    private SpriteRenderer render;
    public PolygonCollider2D curCollider;
	void Start () {
        render = transform.GetComponent<SpriteRenderer>();
        // The component order here must match the order of frameName.
        colliderList = transform.GetComponents<PolygonCollider2D>();
        for (int i = 0; i < frameName.Length; i++) {
            nameMap.Add(frameName[i], i);
        }
	}
	
	// Update is called once per frame
	void Update () {
        for (int i = 0; i < colliderList.Length; i++) {
            // A sprite name missing from frameName makes this lookup throw.
            if (nameMap[render.sprite.name] == i) {                
                colliderList[i].enabled = true;
                curCollider = colliderList[i];

            } else {          
                colliderList[i].enabled = false;
            }
        }
	}
}
