/*
 * Sets up a squirrel rig and level platforms so that flight tests start from a known scene. Build
 * clears the player loop and seeds the random draws. It then places three ground colliders, wires
 * every reference that Aerodynamics, SquirrelSound, SquirrelUI and the camera follower read, and
 * runs half a second of frames. The constructor calls Build once, and a test may call it again for
 * a second, comparable run. Fly, Set, Playing and Private are the ways tests steer the body and
 * inspect the result afterwards.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// The squirrel wired as the scene wires it, standing on the level's start platform, with a still
/// camera; it settles there in the first half second. Platforms at x = 1000 ("ground") and x = 2000 ("finalLand"), tops at y = 500.
/// </summary>
public abstract class FlightTest : SceneTest
{
    /// <summary>
    /// Every Build overwrites these fields, so a reference copied before a later Build still points
    /// into the cleared scene.
    /// </summary>
    protected GameObject squirrel;
    protected Rigidbody body;
    protected Aerodynamics aero;
    protected SquirrelUI ui;
    protected SquirrelSound sound;
    protected Camera cam;

    protected FlightTest() { Build(); }

    /// <summary>A fresh scene with the same random draws, so two builds differ only by what a test does.</summary>
    protected void Build()
    {
        // Clearing first lets a second Build in the same test start from an empty scene instead of
        // stacking a second rig on the first.
        PlayerLoop.Clear();
        Random.seed = 1;
        // This is the start platform, placed on the first entry of LevelsData.landings, where the
        // squirrel stands at LevelsData.playerPos.
        Platform(LevelsData.landings[0], "ground");
        Platform(new Vector3(1000f, 500f, 0f), "ground");
        Platform(new Vector3(2000f, 500f, 0f), "finalLand");
        Make("World").AddComponent<CreateWorld>();

        squirrel = Make("Squirrel");
        squirrel.transform.position = LevelsData.playerPos;
        body = squirrel.AddComponent<Rigidbody>();
        // RocketGivesForwardThrustForTwentySeconds divides by this mass: a force of 100 over 5 kg
        // for 0.1 s adds 2 units/s.
        body.mass = 5f;
        squirrel.AddComponent<Collider>();
        squirrel.AddComponent<gyroControl>();

        sound = squirrel.AddComponent<SquirrelSound>();
        sound.chompsClips = Clips(3);
        sound.poisonClips = Clips(3);
        sound.scaryClips = Clips(3);
        sound.impactClips = Clips(3);
        sound.boostClips = Clips(1);
        // Warnings get one clip more than the other sets, the same shape SoundTests.Sound builds.
        sound.warnClips = Clips(4);
        sound.turnClips = Clips(3);
        sound.musicClips = Clips(2);
        sound.flyByClip = Clips(1)[0];
        sound.angryClip = Clips(1)[0];
        sound.minimapClip = Clips(1)[0];
        sound.flyawayClip = Clips(1)[0];
        sound.laserClip = Clips(1)[0];

        ui = squirrel.AddComponent<SquirrelUI>();
        ui.speedLabel = Label();
        ui.energyLabel = Label();
        ui.nutsLabel = Label();
        ui.flyByLabel = Label();
        ui.windLabel = Label();
        ui.diveOn = Make("DiveOn");
        ui.posIndy = Make("PosIndy").transform;
        ui.finalScreen = Make("FinalScreen");
        ui.finalTitleLabel = Label();
        ui.finalStatsLabel = Label();

        cam = Make("Camera").AddComponent<Camera>();
        CamSmoothFollow follow = cam.gameObject.AddComponent<CamSmoothFollow>();
        follow.targetRigid = body;
        follow.bypass = true;

        aero = squirrel.AddComponent<Aerodynamics>();
        aero.target = body;
        aero.mainCam = cam;
        aero.Sx = 0.15f;
        aero.Sy = 4f;
        aero.model = Make("Model", "Default", squirrel.transform).transform;
        aero.animBody = aero.model.gameObject.AddComponent<Animator>();
        aero.tail = Make("Tail", "Default", aero.model).transform;
        aero.animTail = aero.tail.gameObject.AddComponent<Animator>();
        // One transform fills five references at once, so each of them is non-null without extra
        // objects.
        aero.chest = aero.masterFloor = aero.collid = aero.minimapCone = aero.windLabelTransform = aero.tail;
        aero.spawner = Make("Spawner").transform;
        aero.furMat = aero.model.gameObject.AddComponent<Renderer>();
        aero.furMat.sharedMaterial = new Material();
        aero.dustParticle = squirrel.AddComponent<ParticleSystem>();
        aero.laserRenderer = Make("Laser").AddComponent<LineRenderer>();
        aero.laserRendererLast = Make("LaserLast").AddComponent<LineRenderer>();
        aero.minimap = new Material();
        aero.shadowMat = new Material();
        aero.windSoundClip = Clips(1)[0];
        // The settling run comes only after every field is wired, so the first frames already see
        // a complete rig.
        PlayerLoop.Run(0.5f);  // settles on the platform
    }

    /// <summary>
    /// The collider is 4 high and centred 2 below the given point, so its top face sits exactly at
    /// top. For example, (1000, 500) gives a centre at y 498 and a span from 496 to 500.
    /// </summary>
    protected static void Platform(Vector3 top, string layer)
    {
        GameObject p = Make("Platform", layer);
        p.transform.position = top + Vector3.down * 2f;
        p.AddComponent<Collider>().size = new Vector3(59.8f, 4f, 40f);
    }

    static UILabel Label() { return Make("Label").AddComponent<UILabel>(); }

    /// <summary>Leaves the start platform (a takeoff), then sets the body's state in the air.</summary>
    protected void Fly(Vector3 position, Vector3 velocity, float pitch = 0f)
    {
        // For one frame the body is 50 units above the target, clear of the platform, so that
        // frame counts as leaving the ground. Set then puts it where the test wants it.
        body.position = new Vector3(position.x, position.y + 50f, position.z);
        PlayerLoop.Frame();
        Set(position, velocity, pitch);
    }

    protected void Set(Vector3 position, Vector3 velocity, float pitch = 0f)
    {
        // Rotation is only about z, with pitch in degrees. Angular velocity is zeroed so the next
        // frame's spin comes from the controls alone, which is what PitchRate measures.
        body.position = position;
        body.velocity = velocity;
        body.rotation = Quaternion.Euler(0f, 0f, pitch);
        body.angularVelocity = Vector3.zero;
    }

    /// <summary>Whether one of these clips' sources on the squirrel is playing.</summary>
    protected bool Playing(params AudioClip[] clips)
    {
        // Clips are compared by reference to each source's clip. An empty argument list gives
        // false.
        return squirrel.GetComponents<AudioSource>().Any(s => clips.Contains(s.clip) && s.isPlaying);
    }

    protected T Private<T>(string field)
    {
        // Static is included so fields such as kPoison or xForce are found whether they are static
        // or not. A misspelt name makes GetField return null, and the call then throws.
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;
        return (T)typeof(Aerodynamics).GetField(field, flags).GetValue(aero);
    }
}
