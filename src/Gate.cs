using UnityEngine;

/// <summary>
/// On collision, moves the local player's avatar into space curSpaceId.
/// </summary>
public class Gate : MonoBehaviour {

    public uint curSpaceId = 3;
    KBEngine.Avatar avatar;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

	}

    void OnCollisionEnter2D(Collision2D col)
    {
        Debug.LogError("进入下一个空间");
        // Assumes the local player entity is a KBEngine.Avatar. Otherwise the cast yields null.
        avatar = KBEngine.KBEngineApp.app.player() as KBEngine.Avatar;

        avatar.EnterSpace(curSpaceId);
    }

    void OnTriggerEnter2D(Collider other)
    {
    }
}
