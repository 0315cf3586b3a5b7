using UnityEngine;

/// <summary>
/// Measures the terrain: marginHeight holds, for each 10 units of x over the 5120-unit map, the top
/// of the "ground" layer there (0 where there is none). Below it a round fails.
/// </summary>
public class CreateWorld : MonoBehaviour {

    public static float[] marginHeight = new float[512];

    // Awake, so the heights are there before the flight's first check in its Start.
    void Awake () {
        int groundMask = 1 << LayerMask.NameToLayer("ground");
        RaycastHit hit;
        for (int i = 0; i < marginHeight.Length; i++)
        {
            Vector3 top = new Vector3(i * 10f, 10000f, 0f);
            marginHeight[i] = Physics.Raycast(top, Vector3.down, out hit, 20000f, groundMask) ? hit.point.y : 0f;
        }
    }
}
