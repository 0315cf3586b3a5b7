/*
 * Drives the Aerodynamics component through inputs, physics frames, trigger colliders, SendMessage
 * and its public buttons. Each test then checks the body, the animator parameters, HUD labels,
 * materials and audio sources. Most tests start from the inherited rig via Fly. Several call Build
 * partway through to compare two runs that differ only in one input or object. Build resets the
 * scene but not Input, Application.platform or the static Aerodynamics flags, so a later run
 * inherits those until the fixture's Dispose.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FlightTests : FlightTest
{
    /// <summary>
    /// This point is above the x = 1000 platform but 1500 units over its top, far from any ground.
    /// </summary>
    static readonly Vector3 high = new Vector3(1000f, 2000f, 0f);

    [Fact]
    public void GlideStepGivesLiftAndDragAndWindSoundFollowsAirspeed()
    {
        Fly(high, new Vector3(30f, 0f, 0f), 10f);
        PlayerLoop.Run(0.1f);

        Assert.True(body.velocity.y > 0f, "lift beats gravity");
        Assert.True(body.velocity.x < 30f, "drag slows the body");
        AudioSource wind = squirrel.GetComponents<AudioSource>().Single(s => s.clip == aero.windSoundClip);
        // Expected pitch is 0.8 + 0.0009325 · speed², checked to one decimal. At 30 units/s that
        // is 0.8 + 0.839 ≈ 1.64.
        Assert.Equal(0.8f + 0.0009325f * body.velocity.sqrMagnitude, wind.pitch, 1);
        Assert.True(wind.volume > 0.2f);
        // Drag has taken the speed below 30, and the label is expected to show a value starting
        // with 2.
        Assert.StartsWith("V 2", ui.speedLabel.text);
    }

    [Fact]
    public void UpdraftOfTheWindMapReachesTheHud()
    {
        // At x = 700 the wind of the world built by CreateWorld reaches the HUD within one second
        // as an updraft of 6.0.
        Fly(new Vector3(700f, 2000f, 0f), new Vector3(20f, 0f, 0f));
        PlayerLoop.Run(1f);
        Assert.Equal("Wind 6.0", ui.windLabel.text);
    }

    [Theory]
    [InlineData("LUT_Cy", 10f, 1.0f)]     // at a breakpoint
    [InlineData("LUT_Cy", 17.5f, 2.25f)]  // between 10 and 25
    [InlineData("LUT_Cy", 60f, 0f)]       // at the last breakpoint
    [InlineData("LUT_Cx", 90f, 3.1f)]     // past the top
    [InlineData("LUT_Cx", -90f, 3.1f)]    // past the bottom
    [InlineData("LUT_Mz", 40f, -1.15f)]   // between 35 and 45
    [InlineData("LUT_Mz", -85f, 0.5f)]
    public void CoefficientTablesInterpolateAndClamp(string table, float alpha, float expected)
    {
        // Each coefficient table has a breakpoint array of the same name plus "_a", and both are
        // private fields read by reflection.
        float[] lut = Private<float[]>(table), ind = Private<float[]>(table + "_a");
        object[] args = { lut, ind, alpha };
        // getLUT is private, so it is invoked with the table, its breakpoints and the angle. The
        // cases show linear blending between breakpoints: 17.5 lies halfway from 10 to 25, so the
        // result is the mean of the two entries. Angles outside the breakpoints clamp to the end
        // value, which is why ±90 both give 3.1.
        float value = (float)typeof(Aerodynamics).GetMethod("getLUT", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(aero, args);
        Assert.Equal(expected, value, 3);
    }

    /// <summary>The pitch rate after one step with this touch and pitch input, from the same state.</summary>
    float PitchRate(Vector3? touch, float pitch)
    {
        // The first frame lets the controller take in the input. The state is then reset, and the
        // second frame is measured, so every call sees the same body state and differs only in
        // input.
        Input.SetButton("mouse 0", touch.HasValue);
        if (touch.HasValue) Input.mousePosition = touch.Value;
        Input.SetAxis("Vertical", pitch);
        PlayerLoop.Frame();
        Set(high, new Vector3(30f, 0f, 0f), 5f);
        PlayerLoop.Frame();
        return body.angularVelocity.z;
    }

    [Fact]
    public void TouchSteersPitchThroughThePidAndManualPitchAddsOnTop()
    {
        // The camera puts the squirrel on the left half of the screen, flying to the right.
        cam.transform.position = high + new Vector3(5f, 0f, -20f);
        Fly(high, new Vector3(30f, 0f, 0f), 5f);

        float free = PitchRate(null, 0f);
        // Two touches share the same screen x, one higher on screen than the other.
        float above = PitchRate(new Vector3(900f, 500f, 0f), 0f);
        float below = PitchRate(new Vector3(900f, 220f, 0f), 0f);
        float pushed = PitchRate(null, 1f);
        // A call with no input after the pushed one must equal the baseline to two decimals, so
        // manual pitch leaves no lasting effect.
        float released = PitchRate(null, 0f);

        // The static isLeftSide is set from where the camera places the squirrel on screen.
        Assert.True(Aerodynamics.isLeftSide);
        Assert.True(above > free, "a touch above the path pulls the nose up");
        Assert.True(below < free, "a touch below pushes it down");
        Assert.True(pushed < free, "pitch input pushes the nose down");
        Assert.Equal(free, released, 2);
    }

    [Fact]
    public void VerticalSpeedHoldPullsUpWhenSinkingPastItsReference()
    {
        float[] rates = new float[2];
        for (int touched = 0; touched < 2; touched++)
        {
            // A fresh Build for each pass means the untouched pass (index 0) and the touched pass
            // (index 1) begin from identical scenes.
            Build();
            cam.transform.position = high + new Vector3(5f, 0f, -20f);
            Fly(high, new Vector3(30f, 0f, 0f), 5f);
            // A touch leaves its vertical speed as the hold's reference when it ends.
            Input.SetButton("mouse 0", touched == 1);
            PlayerLoop.Run(0.04f);
            Input.SetButton("mouse 0", false);
            PlayerLoop.Frame();
            // Both passes are then sinking at 10 units/s. Only the touched pass has a reference
            // left from level flight, so only its hold sees a sink to correct, and it pitches up
            // by more than 0.01.
            Set(high, new Vector3(30f, -10f, 0f), 5f);
            PlayerLoop.Frame();
            rates[touched] = body.angularVelocity.z;
        }
        Assert.True(rates[1] > rates[0] + 0.01f);
    }

    [Fact]
    public void RollStartsAFullRollWithTurnSoundsAndPushesSideways()
    {
        Fly(high, new Vector3(20f, 0f, 0f));
        Input.SetAxis("Horizontal", 1f);
        // Full right input held for 0.3 s starts the roll.
        PlayerLoop.Run(0.3f);

        Assert.True(Aerodynamics.rotationProcess);
        Assert.True(Playing(sound.turnClips));
        // The sideways push shows as a negative z velocity.
        Assert.True(body.velocity.z < -0.5f);
        Assert.True(ui.posIndy.localPosition.x < 0f, "the HUD's side marker follows");

        Input.SetAxis("Horizontal", 0f);
        // With the input released, two seconds are enough for the roll to finish and clear the
        // static flag.
        PlayerLoop.Run(2f);
        Assert.False(Aerodynamics.rotationProcess);
    }

    [Fact]
    public void RollPushFadesNearTheSideAndTheSpringPullsToTheCentre()
    {
        Fly(high, Vector3.zero);
        Input.SetAxis("Horizontal", 1f);
        PlayerLoop.Frame();
        // At z = −9.9, near the side, the held roll input must give no push below −0.1 units/s.
        Set(high + new Vector3(0f, 0f, -9.9f), new Vector3(20f, 0f, 0f));
        PlayerLoop.Frame();
        Assert.True(body.velocity.z > -0.1f, "no push at the side");

        // Build does not reset Input, so the roll input is released here before the two spring
        // runs.
        Input.SetAxis("Horizontal", 0f);
        Build();
        Fly(high + new Vector3(0f, 0f, 2f), new Vector3(20f, 0f, 0f));
        PlayerLoop.Run(0.1f);
        float pulled = body.position.z;
        Build();
        Fly(high + new Vector3(0f, 0f, 0.01f), new Vector3(20f, 0f, 0f));
        PlayerLoop.Run(0.1f);
        // The run starting 2 off centre must move toward z = 0 by more than the run starting at
        // 0.01, with a 0.001 margin. The near-centre start sits inside the dead zone and barely
        // moves.
        Assert.True(pulled - 2f < body.position.z - 0.01f - 0.001f, "the spring pulls toward z = 0 outside its dead zone");
    }

    [Fact]
    public void RunDrivesTheBodyOnTheGroundAndLeavingTheEdgeIsATakeoff()
    {
        // Running only starts once forbidRun is non-zero, as the next test shows with it left at
        // 0.
        Aerodynamics.forbidRun = 1f;
        Input.SetAxis("Horizontal", 1f);
        PlayerLoop.Run(1f);
        Assert.True(body.velocity.x > 3f);
        // On the ground the run freezes z position and all rotation.
        Assert.Equal(RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation, body.constraints);

        PlayerLoop.Run(5f);
        Assert.True(body.position.x > 131f);
        // Once off the edge past x = 131, only x and y rotation stay frozen, which is the airborne
        // set.
        Assert.Equal(RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY, body.constraints);
    }

    [Fact]
    public void RunIsHeldUntilAllowedAndABumpIsNoTakeoff()
    {
        Input.SetAxis("Horizontal", 1f);
        PlayerLoop.Run(0.5f);
        Assert.True(body.velocity.magnitude < 0.01f, "forbidRun 0 holds the run");

        // A step one unit down past the edge: ground stays within reach of the ray.
        GameObject step = Make("Step", "ground");
        // The collider centre at 497 puts the step's top at 499, spanning x from 130.1 to 189.9.
        step.transform.position = new Vector3(160f, 497f, 0f);
        step.AddComponent<Collider>().size = new Vector3(59.8f, 4f, 40f);
        Aerodynamics.forbidRun = 1f;
        PlayerLoop.Run(6f);
        Assert.True(body.position.x > 131f);
        // The ground constraints remain, so running down the step did not count as a takeoff.
        Assert.Equal(RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation, body.constraints);
    }

    [Fact]
    public void HardTouchdownCostsEnergyThenCrashAndStandUpCountALanding()
    {
        // The body starts 0.6 above the x = 1000 platform's top of 500, sinking at 8 units/s, so
        // one frame brings it down.
        Fly(new Vector3(1000f, 500.6f, 0f), new Vector3(10f, -8f, 0f));
        float energy = aero.E;
        PlayerLoop.Frame();

        Assert.Equal(3, aero.animBody.GetInteger("TouchType"));
        // A hard touchdown costs the whole speed: |(10, −8)| = √164 ≈ 12.8.
        Assert.Equal(energy - 12.8f, aero.E, 1);
        Assert.True(Playing(sound.impactClips));

        // SendMessage calls the animation-event handlers by name, crash landing first and then
        // stand-up.
        aero.SendMessage("trigCrashLanding");
        aero.SendMessage("AnimTrigStandUp");
        PlayerLoop.Run(5f);
        Assert.True(aero.animBody.GetBool("trigStandUp"));
        Assert.StartsWith("Landings 1 ", ui.flyByLabel.text);
        Assert.True(Vector3.Angle(body.transform.up, Vector3.up) >= 89f);
    }

    [Theory]
    [InlineData(5f, -1f, 30f, 1, 0f)]     // soft: slow sink, nose up
    [InlineData(10f, -3f, 0f, 2, 5f)]     // body
    [InlineData(5f, -4.5f, -40f, 2, 3f)]  // body, slow
    [InlineData(10f, -8f, 0f, 3, 12.8f)]  // hard: the whole speed
    public void TouchdownGrades(float vx, float vy, float pitch, int touchType, float cost)
    {
        Fly(new Vector3(1000f, 500.52f, 0f), new Vector3(vx, vy, 0f), pitch);
        float energy = aero.E;
        PlayerLoop.Frame();

        Assert.Equal(touchType, aero.animBody.GetInteger("TouchType"));
        Assert.Equal(energy - cost, aero.E, 1);
        // Only the soft grade (type 1) leaves the body with ground constraints.
        Assert.Equal(touchType == 1, body.constraints == (RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation));
    }

    static void Trigger(string layer, Vector3 at)
    {
        GameObject t = Make("Trigger", layer);
        t.transform.position = at;
        Collider c = t.AddComponent<Collider>();
        // Each trigger is a thin slab 2 wide and 20 by 20 across, placed across the flight path.
        c.size = new Vector3(2f, 20f, 20f);
        c.isTrigger = true;
    }

    [Fact]
    public void NutAddsEnergyAndCountsAndAFastPassIsAFlyBy()
    {
        // Energy starts at 50 so that one nut's +8 shows as 58.
        aero.E = 50f;
        Trigger("nuts", high + new Vector3(5f, 0f, 0f));
        // A trigger on the Default layer, 15 units ahead, is the pass counted as a fly-by at 25
        // units/s.
        Trigger("Default", high + new Vector3(15f, 0f, 0f));
        Fly(high, new Vector3(25f, 0f, 0f));
        PlayerLoop.Run(1f);

        Assert.Equal("1/0", ui.nutsLabel.text);
        Assert.Equal("Energy 58", ui.energyLabel.text);
        Assert.Contains("Fly-bys 1", ui.flyByLabel.text);
        Assert.True(Playing(sound.chompsClips));
    }

    [Fact]
    public void BadNutPoisonsButNotDuringARoll()
    {
        Trigger("WastedNut", high + new Vector3(5f, 0f, 0f));
        Fly(high, new Vector3(25f, 0f, 0f), 5f);
        float energy = aero.E;
        PlayerLoop.Run(0.5f);
        // A bad nut costs 8 energy and sets kPoison to 0.2, which returns to 1 within six seconds.
        Assert.Equal(energy - 8f, aero.E, 1);
        Assert.Equal(0.2f, Private<float>("kPoison"), 2);
        Assert.True(Playing(sound.poisonClips));
        PlayerLoop.Run(6f);
        Assert.Equal(1f, Private<float>("kPoison"));

        Build();
        Trigger("WastedNut", high + new Vector3(5f, 0f, 0f));
        Fly(high, new Vector3(25f, 0f, 0f), 5f);
        // Forcing the roll flag after Fly makes the same bad nut cost nothing and play no poison
        // sound.
        Aerodynamics.rotationProcess = true;
        energy = aero.E;
        PlayerLoop.Run(0.5f);
        Assert.Equal(energy, aero.E, 1);
        Assert.False(Playing(sound.poisonClips));
    }

    [Fact]
    public void DiveButtonsSetTheHudAndTheJumpKeyDivesOffMobile()
    {
        aero.DivePressed();
        Assert.True(ui.diveOn.activeSelf);
        Assert.True(Playing(sound.minimapClip));
        aero.DiveReleased();
        Assert.False(ui.diveOn.activeSelf);
        // A double click shows the dive HUD only after a delay: it is still off at 0.06 s and on
        // by 1.06 s.
        aero.DiveDblClick();
        PlayerLoop.Run(0.06f);
        Assert.False(ui.diveOn.activeSelf);
        PlayerLoop.Run(1f);
        Assert.True(ui.diveOn.activeSelf);
        aero.DiveReleased();

        Fly(high, new Vector3(20f, 0f, 0f));
        Input.SetButton("Jump", true);
        PlayerLoop.Run(0.5f);
        Assert.True(aero.animBody.GetFloat("rocket") > 0.1f);

        // Jump is still held, because Build leaves Input alone, so this run differs from the
        // previous one only in the platform.
        Application.platform = RuntimePlatform.Android;
        Build();
        Fly(high, new Vector3(20f, 0f, 0f));
        PlayerLoop.Run(0.5f);
        Assert.True(aero.animBody.GetFloat("rocket") < 0.05f, "the Jump key is not read on mobile");
    }

    [Fact]
    public void LaserDrawsToTheClosestAndTheLastLanding()
    {
        // The body starts 10 units behind and 10 units above landings[1], which makes that landing
        // the closest.
        Fly(LevelsData.landings[1] + new Vector3(-10f, 10f, 0f), new Vector3(10f, 0f, 0f));
        aero.LaserPressed();
        PlayerLoop.Run(0.2f);
        Assert.True(aero.laserRenderer.gameObject.activeSelf);
        Assert.Equal(body.position, aero.laserRenderer.GetPosition(0));
        Assert.Equal(LevelsData.landings[1], aero.laserRenderer.GetPosition(1));
        Assert.Equal(LevelsData.lastLanding, aero.laserRendererLast.GetPosition(1));
        Assert.True(Playing(sound.laserClip));

        aero.LaserReleased();
        // Releasing the button hides the line to the last landing.
        Assert.False(aero.laserRendererLast.gameObject.activeSelf);
    }

    [Fact]
    public void MinimapScaleTogglesAndShadowShowsOnTheGround()
    {
        PlayerLoop.Run(0.1f);
        Assert.Equal(0.25f, aero.minimap.GetVector("_ScalePos").x);
        // On the ground the shadow switch is 0.5, and in the air it is 0.
        Assert.Equal(0.5f, aero.shadowMat.GetFloat("_shad_sw"));

        // The toggle halves the minimap scale from 0.25 to 0.125.
        aero.ToggleMinimapScale();
        Fly(high, new Vector3(20f, 0f, 0f));
        PlayerLoop.Run(0.1f);
        Vector4 scalePos = aero.minimap.GetVector("_ScalePos");
        Assert.Equal(0.125f, scalePos.x);
        // With x near 1000 this is 1000/5120 − 0.25 · 0.125 ≈ 0.1953 − 0.0313 ≈ 0.164.
        Assert.Equal(body.position.x / 5120f - 0.25f * 0.125f, scalePos.z, 2);
        Assert.Equal(0f, aero.shadowMat.GetFloat("_shad_sw"));
    }

    [Fact]
    public void RoundFailsUnderTwentyAndRestartResetsIt()
    {
        // At x = 1500, between platforms, y = 19 is below the limit of 20.
        Fly(new Vector3(1500f, 19f, 0f), Vector3.zero);
        PlayerLoop.Run(0.2f);
        Assert.Equal(Aerodynamics.GameState.failEnd, aero.gameState);
        Assert.True(ui.finalScreen.activeSelf);
        Assert.Equal("Level failed", ui.finalTitleLabel.text);
        Assert.True(Playing(sound.flyawayClip));
        Assert.True(cam.GetComponent<CamSmoothFollow>().isFixedToPos);

        // restartLevel returns the state to progress, hides the final screen, unfixes the camera
        // and puts the body back at the start x.
        aero.restartLevel();
        PlayerLoop.Run(0.2f);
        Assert.Equal(Aerodynamics.GameState.progress, aero.gameState);
        Assert.False(ui.finalScreen.activeSelf);
        Assert.False(cam.GetComponent<CamSmoothFollow>().isFixedToPos);
        Assert.Equal(LevelsData.playerPos.x, body.position.x, 1);
    }

    [Theory]
    [InlineData(1000f, 450f)]   // below the platform's top, the terrain margin there
    [InlineData(3000f, 19f)]    // under y = 20
    [InlineData(5101f, 1000f)]  // past x = 5100
    public void RoundFailureRules(float x, float y)
    {
        Fly(new Vector3(x, y, 0f), Vector3.zero);
        PlayerLoop.Run(0.2f);
        Assert.Equal("Level failed", ui.finalTitleLabel.text);

        Build();
        // The control run sits 200 units back at y = 1000 (800, 2800 and 4901 for the three cases)
        // and stays in progress.
        Fly(new Vector3(x - 200f, 1000f, 0f), Vector3.zero);
        PlayerLoop.Run(0.2f);
        Assert.Equal(Aerodynamics.GameState.progress, aero.gameState);
    }

    [Fact]
    public void RestOnTheFinalLandingSucceeds()
    {
        // This is a soft, nose-up touchdown on the finalLand platform. The round has not finished
        // after 0.2 s but has succeeded by 2.2 s.
        Fly(new Vector3(2000f, 500.52f, 0f), new Vector3(3f, -1f, 0f), 30f);
        PlayerLoop.Run(0.2f);
        Assert.False(ui.finalScreen.activeSelf);
        PlayerLoop.Run(2f);
        Assert.Equal(Aerodynamics.GameState.successEnd, aero.gameState);
        Assert.Equal("Level complete", ui.finalTitleLabel.text);

        body.position = new Vector3(2000f, 19f, 0f);  // the round is over: no later failure
        PlayerLoop.Run(0.2f);
        Assert.Equal("Level complete", ui.finalTitleLabel.text);
    }

    [Fact]
    public void ObstacleAheadBrakesAndScaresAndTheVoicesSpeak()
    {
        Fly(high, new Vector3(25f, 0f, 0f));
        PlayerLoop.Run(0.2f);
        // The tail's rocket value without any obstacle is the baseline for the brake comparison
        // below.
        float tailWithoutBrake = aero.animTail.GetFloat("rocket");

        Build();
        GameObject wall = Make("Wall", "ground");
        // The wall is 40 units ahead, 1 thick and 50 by 50 across, on the ground layer.
        wall.transform.position = high + new Vector3(40f, 0f, 0f);
        wall.AddComponent<Collider>().size = new Vector3(1f, 50f, 50f);
        Fly(high, new Vector3(25f, 0f, 0f));
        PlayerLoop.Run(0.2f);
        Assert.True(aero.animBody.GetBool("trigScary"));
        Assert.True(Playing(sound.scaryClips));
        Assert.True(aero.animTail.GetFloat("rocket") < tailWithoutBrake - 0.2f, "the brake");

        // The static makeAngry flag is consumed: one frame's work sets the trigger, plays the
        // sound and clears the flag.
        Aerodynamics.makeAngry = true;
        PlayerLoop.Run(0.2f);
        Assert.False(Aerodynamics.makeAngry);
        Assert.True(aero.animBody.GetBool("trigAngry"));
        Assert.True(Playing(sound.angryClip));

        Build();
        // Flying at 40 degrees of pitch with no obstacle brings the warning voices.
        Fly(high, new Vector3(20f, 0f, 0f), 40f);
        PlayerLoop.Run(0.2f);
        Assert.True(Playing(sound.warnClips));
    }

    [Fact]
    public void RocketGivesForwardThrustForTwentySeconds()
    {
        Fly(high, new Vector3(20f, 0f, 0f));
        PlayerLoop.Run(0.1f);
        float plain = body.velocity.x;

        Build();
        Fly(high, new Vector3(20f, 0f, 0f));
        // The message argument true starts the rocket.
        aero.SendMessage("RocketPicked", true);
        PlayerLoop.Run(0.1f);
        // The expected gain is 100 / 5 · 0.1 = 2 units/s over the plain run.
        Assert.Equal(plain + 100f / body.mass * 0.1f, body.velocity.x, 1);

        PlayerLoop.Run(20f);
        // After 20 more seconds the private thrust vector is back to zero.
        Assert.Equal(Vector3.zero, Private<Vector3>("xForce"));
    }
}
