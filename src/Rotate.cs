/*
 * Spins its GameObject about the y axis at 100 degrees per second, scaled by Time.deltaTime,
 * starting from its initial Euler angles.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    private Vector3 angle;

    void Start()
    {
        angle = gameObject.transform.eulerAngles;
    }

    void Update()
    {
        angle.y += Time.deltaTime * 100;
        gameObject.transform.eulerAngles = angle;
    }
}
