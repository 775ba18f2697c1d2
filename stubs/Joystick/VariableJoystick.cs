// Stand-in for the Joystick Pack: the variable stick, a plain Joystick here.
public class VariableJoystick : Joystick
{
}
