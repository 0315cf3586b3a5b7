/*
 * Formats the flight's numbers into HUD label text and switches its marks and end panel on and
 * off. Each setter rewrites one label or mark from the values passed in and keeps nothing between
 * calls, so callers send whole values every time. blinkDive is a coroutine for the caller to
 * start. setFinalScreen shows the end panel with a title and stats line, and closeFinalScreen
 * hides it.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The flight's HUD: speed, energy, nuts, landings and wind labels, the dive mark, the position
/// marker on its bar and the final screen.
/// </summary>
public class SquirrelUI : MonoBehaviour {

    public UILabel speedLabel;
    public UILabel energyLabel;
    public UILabel nutsLabel;
    public UILabel flyByLabel;
    public UILabel windLabel;

    public GameObject diveOn;
    public Transform posIndy;
    // Bar length per unit of z.
    public float posIndyScale = 10f;

    public GameObject finalScreen;
    public UILabel finalTitleLabel;
    public UILabel finalStatsLabel;

    public void setSpd(float vBody, float vEarth, float vy, float alpha)
    {
        // For example, setSpd(12.34f, 10f, -2.06f, 7.6f) gives "V 12.3 (10.0)  Vy -2.1  AoA 8",
        // because the "0" format rounds the angle to a whole number.
        speedLabel.text = "V " + vBody.ToString("0.0") + " (" + vEarth.ToString("0.0") + ")  Vy " + vy.ToString("0.0") + "  AoA " + alpha.ToString("0");
    }

    public void setEnergy(float energy)
    {
        energyLabel.text = "Energy " + energy.ToString("0");
    }

    public void setNuts(int nuts, int spawned)
    {
        // Shows collected over spawned, for example "2/3" when two of three nuts have been taken.
        nutsLabel.text = nuts + "/" + spawned;
    }

    public void setFlyBy(int landings, int flyBys, float proximity)
    {
        flyByLabel.text = "Landings " + landings + "  Fly-bys " + flyBys + "  Proximity " + proximity.ToString("0");
    }

    public void setWind(float wind)
    {
        windLabel.text = "Wind " + wind.ToString("0.0");
    }

    public void setPosIndy(float z)
    {
        // The marker moves only along local x. With the default scale of 10, z = 3 puts it at x
        // 30.
        posIndy.localPosition = new Vector3(z * posIndyScale, 0f, 0f);
    }

    public void setDive(bool state)
    {
        diveOn.SetActive(state);
    }

    // Blinks the dive mark and leaves it on.
    public IEnumerator blinkDive()
    {
        // Three off-on cycles of 0.1 s each take 0.6 s in all, and the mark ends switched on.
        for (int i = 0; i < 3; i++)
        {
            diveOn.SetActive(false);
            yield return new WaitForSeconds(0.1f);
            diveOn.SetActive(true);
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void setFinalScreen(bool success, int nuts, int badNuts, int spawned, int landings, int flyBys, float proximity)
    {
        finalScreen.SetActive(true);
        finalTitleLabel.text = success ? "Level complete" : "Level failed";
        finalStatsLabel.text = "Nuts " + nuts + "/" + spawned + "  Bad nuts " + badNuts + "  Landings " + landings + "  Fly-bys " + flyBys + "  Proximity " + proximity.ToString("0");
    }

    public void closeFinalScreen()
    {
        finalScreen.SetActive(false);
    }
}
