// Stand-in for the UI label of the HUD kit the scripts were written with (NGUI's UILabel): it only
// keeps its text; nothing is drawn.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = string.Empty;
}
