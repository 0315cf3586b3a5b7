/*
 * Checks that SmokeVisual sets both trail start widths from the body's speed, with the body moving
 * at 100 units/s without gravity.
 */
using UnityEngine;
using Xunit;

public class SmokeTests : SceneTest
{
    [Fact]
    public void TrailWidthsFollowTheSquaredSpeed()
    {
        GameObject body = Make("Body");
        Rigidbody rb = body.AddComponent<Rigidbody>();
        rb.useGravity = false;
        // Gravity is off so the speed stays exactly 100 throughout the run.
        rb.velocity = new Vector3(100f, 0f, 0f);
        SmokeVisual smoke = body.AddComponent<SmokeVisual>();
        smoke.sp_L1_trail = Make("L", "Default", body.transform).AddComponent<TrailRenderer>();
        smoke.sp_R1_trail = Make("R", "Default", body.transform).AddComponent<TrailRenderer>();

        PlayerLoop.Run(0.1f);

        Assert.Equal(1f, smoke.sp_L1_trail.startWidth, 3);
        Assert.Equal(1f, smoke.sp_R1_trail.startWidth, 3);
        Assert.InRange(smoke.sp_L1_trail.endWidth, 0.1f, 3f);
    }
}
