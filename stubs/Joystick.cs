// Stands in for the touch joystick component the game takes from an asset package: it holds the
// stick's deflection on each axis (-1..1), which the host sets from touch input.
using UnityEngine;

public class Joystick : MonoBehaviour
{
    internal float horizontal, vertical;

    public float Horizontal { get { return this.horizontal; } }
    public float Vertical { get { return this.vertical; } }
}
