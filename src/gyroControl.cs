using UnityEngine;

/// <summary>
/// Reads the device for Aerodynamics: axesR holds roll (x), pitch (y) and run (z); followTouchPos
/// is the screen point held by the touch or mouse, with z = -1 while nothing steers.
/// </summary>
public class gyroControl : MonoBehaviour {

    public Vector3 axesR = Vector3.zero;
    public Vector3 followTouchPos = new Vector3(0f, 0f, -1f);

    void Update () {
        axesR.x = Input.GetAxis("Horizontal");
        axesR.y = Input.GetAxis("Vertical");
        // Running shares the horizontal axis; Aerodynamics ignores roll on the ground and run in the air.
        axesR.z = Input.GetAxis("Horizontal");

        if (Input.GetMouseButton(0))
        {
            followTouchPos = Input.mousePosition;
            followTouchPos.z = 0f;
        }
        else
        {
            followTouchPos.z = -1f;
        }
    }
}
