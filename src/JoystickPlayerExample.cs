/*
 * Pushes a Rigidbody across the ground plane from joystick input in each physics step.
 */
using UnityEngine;

public class JoystickPlayerExample : MonoBehaviour
{
    public float speed;
    public VariableJoystick variableJoystick;
    public Rigidbody rb;
    
    public void FixedUpdate()
    {
        // Vertical input drives world z and horizontal drives world x.
        Vector3 direction = Vector3.forward * variableJoystick.Vertical + Vector3.right * variableJoystick.Horizontal;
        // VelocityChange ignores mass. With speed 10, full input and a 0.02 s step, velocity grows
        // by 0.2 per step.
        rb.AddForce(direction * speed * Time.fixedDeltaTime, ForceMode.VelocityChange);
    }
}
