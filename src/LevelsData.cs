using UnityEngine;

/// <summary>
/// The level's data: its wind map, the start, and the landing spots, the last of them the final one.
/// </summary>
public static class LevelsData {

    // Resources path of the wind map, a 512 x 512 PNG stored as a TextAsset.
    public static string currentWindName = "Levels/Wind_1";

    public static Vector3[] landings = {
        new Vector3(100f, 500f, 0f),
        new Vector3(1500f, 350f, 0f),
        new Vector3(2800f, 250f, 0f),
        new Vector3(4000f, 150f, 0f),
        new Vector3(4900f, 80f, 0f)
    };

    // The start stands on the first platform; zero would keep the scene's position.
    public static Vector3 playerPos = landings[0] + Vector3.up * 1f;
    public static Vector3 lastLanding = landings[landings.Length - 1];
    public static Vector3 currentClosest = landings[0];

    static int nextLanding = 0;

    /// <summary>
    /// Checks one more landing spot each call, so one pass over the spots finds the one nearest to
    /// playerPos, and later calls follow it as the player moves.
    /// </summary>
    public static void landingFindClosestIteration(Vector3 playerPos)
    {
        Vector3 spot = landings[nextLanding];
        if ((spot - playerPos).sqrMagnitude < (currentClosest - playerPos).sqrMagnitude)
        {
            currentClosest = spot;
        }
        nextLanding = (nextLanding + 1) % landings.Length;
    }
}
