// The start: does the host's part that the engine and its scene would do. It builds the game's
// scene from the project's classes through the engine stand-in, wiring the fields the inspector
// would, then runs one round with device input and prints the HUD once a simulated second.
using System;
using System.Linq;
using PathologicalGames;
using UnityEngine;

static class Example
{
    /// <summary>
    /// Every scene object is made here, so its layer is chosen by name. CreateWorld masks its
    /// raycasts to the "ground" layer, so a platform given another layer is left out of the terrain
    /// heights.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, string layer = "Default")
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.layer = LayerMask.NameToLayer(layer);
        return go;
    }

    /// <summary>
    /// One helper makes both kinds of collider. The terrain, the platforms and the squirrel get
    /// solid boxes; the nuts and the bird get triggers.
    /// </summary>
    static Collider Box(GameObject go, Vector3 size, bool trigger = false)
    {
        Collider c = go.AddComponent<Collider>();
        c.size = size;
        c.isTrigger = trigger;
        return c;
    }

    /// <summary>
    /// Each clip has 44100 samples at 44100 Hz, so its length comes out as 1 second. Clips are
    /// named by event and index, for example "chomp0" to "chomp2" for a count of 3.
    /// </summary>
    static AudioClip[] Clips(string name, int count)
    {
        return Enumerable.Range(0, count).Select(i => AudioClip.Create(name + i, 44100, 1, 44100, false)).ToArray();
    }

    static UILabel Label(string name, Transform hud) { return Make(name, hud).AddComponent<UILabel>(); }

    // A pool is wired while inactive, so it registers itself once woken, as a scene's pool does.
    static void Pool(string name, params Transform[] prefabs)
    {
        GameObject go = Make(name + "Pool");
        go.SetActive(false);
        SpawnPool pool = go.AddComponent<SpawnPool>();
        pool.poolName = name;
        pool.prefabs.AddRange(prefabs);
        // Activating runs SpawnPool.Awake, which stores the pool in PoolManager.Pools under
        // poolName. The name and prefabs must therefore be set before this line, and the main loop
        // later finds the bird pool as "Birds".
        go.SetActive(true);
    }

    /// <summary>
    /// SpawnPool.Spawn finds a prefab by this name, so the name must match the string its caller
    /// passes, such as "Bird". The template stays inactive; Spawn activates the clones it makes.
    /// </summary>
    static Transform Prefab(string name, string layer)
    {
        GameObject go = Make(name, null, layer);
        go.SetActive(false);
        go.AddComponent<Renderer>().sharedMaterial = new Material();
        return go.transform;
    }

    static void Main()
    {
        // The terrain and the landing platforms, the last one the final landing.
        Box(Make("Ground", null, "ground"), new Vector3(10240f, 20f, 200f)).center = new Vector3(0f, -10f, 0f);
        // Only the last landing goes on the "finalLand" layer. The others are "ground", so
        // CreateWorld counts them as terrain.
        for (int i = 0; i < LevelsData.landings.Length; i++)
        {
            GameObject platform = Make("Landing" + i, null, i == LevelsData.landings.Length - 1 ? "finalLand" : "ground");
            // The box is 4 high and centred 2 below the landing point, so its top lies exactly at
            // the landing height. For example, the first landing at y 500 gives a centre at 498
            // and a top at 500.
            platform.transform.position = LevelsData.landings[i] + Vector3.down * 2f;
            Box(platform, new Vector3(59.8f, 4f, 40f));
        }
        // Added after the ground and platforms exist, because CreateWorld's Awake raycasts down
        // onto them. The column at x 100 meets the first platform's top at 500; columns clear of
        // every platform meet the ground box, whose top is at y 0.
        Make("World").AddComponent<CreateWorld>();

        // Nuts along the course: good ones, and a bad one.
        Vector3[] nuts = { new Vector3(238f, 339f, 0f), new Vector3(289f, 304f, 0f), new Vector3(462f, 180f, 0f) };
        for (int i = 0; i < nuts.Length; i++)
        {
            // The nut at index 1 goes on the "WastedNut" layer, and the other two go on "nuts".
            GameObject nut = Make("Nut" + i, null, i == 1 ? "WastedNut" : "nuts");
            nut.transform.position = nuts[i];
            Box(nut, new Vector3(4f, 30f, 20f), true);
        }

        // The pools: clouds named after their markers, and a bird.
        Transform bird = Prefab("Bird", "Default");
        // The template gets its body, trigger, Animation and BirdFly before the pool is made, so
        // each clone Spawn instantiates comes with them.
        Rigidbody birdBody = bird.gameObject.AddComponent<Rigidbody>();
        birdBody.useGravity = false;
        Box(bird.gameObject, new Vector3(4f, 4f, 4f), true);
        bird.gameObject.AddComponent<Animation>();
        BirdFly fly = bird.gameObject.AddComponent<BirdFly>();
        fly.chomps = Clips("chomp", 3);
        fly.squeaksClips = Clips("squeak", 3);
        Pool("Clouds", Prefab("Cloud", "clouds"), Prefab("CloudBack", "bClouds"));
        Pool("Birds", bird);

        // The squirrel.
        GameObject squirrel = Make("Squirrel");
        // playerPos is the first landing raised by 1, that is (100, 501, 0). With its 1-unit box,
        // the squirrel's bottom sits half a unit above the platform top at 500.
        squirrel.transform.position = LevelsData.playerPos;
        Rigidbody body = squirrel.AddComponent<Rigidbody>();
        body.mass = 5f;
        Box(squirrel, new Vector3(1f, 1f, 1f));
        squirrel.AddComponent<gyroControl>();

        SquirrelSound sound = squirrel.AddComponent<SquirrelSound>();
        sound.chompsClips = Clips("chomp", 3);
        sound.poisonClips = Clips("poison", 3);
        sound.scaryClips = Clips("scary", 3);
        sound.impactClips = Clips("impact", 3);
        sound.boostClips = Clips("boost", 1);
        sound.warnClips = Clips("warn", 4);
        sound.turnClips = Clips("turn", 3);
        sound.musicClips = Clips("music", 2);
        sound.flyByClip = Clips("flyBy", 1)[0];
        sound.angryClip = Clips("angry", 1)[0];
        sound.minimapClip = Clips("click", 1)[0];
        sound.flyawayClip = Clips("flyAway", 1)[0];
        sound.laserClip = Clips("laser", 1)[0];

        Transform hud = Make("HUD").transform;
        SquirrelUI ui = squirrel.AddComponent<SquirrelUI>();
        ui.speedLabel = Label("Speed", hud);
        ui.energyLabel = Label("Energy", hud);
        ui.nutsLabel = Label("Nuts", hud);
        ui.flyByLabel = Label("FlyBy", hud);
        ui.windLabel = Label("Wind", hud);
        ui.diveOn = Make("DiveOn", hud);
        ui.posIndy = Make("PosIndy", hud).transform;
        // The title and stats labels are children of finalScreen. The last line of Main reads
        // finalScreen.activeSelf, which SquirrelUI.setFinalScreen switches on.
        ui.finalScreen = Make("FinalScreen", hud);
        ui.finalTitleLabel = Label("FinalTitle", ui.finalScreen.transform);
        ui.finalStatsLabel = Label("FinalStats", ui.finalScreen.transform);

        SmokeVisual smoke = squirrel.AddComponent<SmokeVisual>();
        smoke.sp_L1_trail = Make("SmokeL", squirrel.transform).AddComponent<TrailRenderer>();
        smoke.sp_R1_trail = Make("SmokeR", squirrel.transform).AddComponent<TrailRenderer>();

        GameObject cam = Make("MainCamera");
        // The camera starts 5 units above and 10 units behind the start along z, at (100, 506,
        // -10).
        cam.transform.position = LevelsData.playerPos + new Vector3(0f, 5f, -10f);
        Camera camera = cam.AddComponent<Camera>();
        camera.farClipPlane = 3000f;
        CamSmoothFollow follow = cam.AddComponent<CamSmoothFollow>();
        follow.targetRigid = body;
        follow.followVelocity = false;  // a side view: the squirrel's heading, not its flight path
        // mainClouds and backClouds are static, so they are set on the class, not on lod. The
        // marker loop below makes 8 main markers and 4 back markers.
        CloudLOD lod = cam.AddComponent<CloudLOD>();
        lod.statLabel = Label("CloudStat", hud);
        CloudLOD.mainClouds = 4;
        CloudLOD.backClouds = 2;

        // Every reference Aerodynamics uses is assigned below, before the first PlayerLoop.Frame.
        // These include the body, the camera, the model with its Animator, a tail child with
        // another Animator, the laser lines, the minimap pieces and the wind arrow.
        Aerodynamics aero = squirrel.AddComponent<Aerodynamics>();
        aero.target = body;
        aero.mainCam = camera;
        aero.Sx = 0.15f;
        aero.Sy = 4f;
        aero.E = 100f;
        aero.model = Make("Model", squirrel.transform).transform;
        aero.animBody = aero.model.gameObject.AddComponent<Animator>();
        aero.tail = Make("Tail", aero.model).transform;
        aero.animTail = aero.tail.gameObject.AddComponent<Animator>();
        aero.chest = Make("Chest", aero.model).transform;
        aero.masterFloor = Make("MasterFloor", squirrel.transform).transform;
        aero.collid = Make("Collider", squirrel.transform).transform;
        aero.spawner = Make("Spawner").transform;
        aero.furMat = Make("Fur", aero.model).AddComponent<Renderer>();
        aero.furMat.sharedMaterial = new Material();
        aero.dustParticle = Make("Dust", squirrel.transform).AddComponent<ParticleSystem>();
        aero.laserRenderer = Make("Laser", hud).AddComponent<LineRenderer>();
        aero.laserRendererLast = Make("LaserLast", hud).AddComponent<LineRenderer>();
        aero.minimap = new Material();
        aero.minimapCone = Make("MinimapCone", hud).transform;
        aero.shadowMat = new Material();
        aero.windLabelTransform = Make("WindArrow", hud).transform;
        aero.windSoundClip = Clips("wind", 1)[0];

        // Cloud markers along the course in front of the camera, every third one on the back layer.
        float[] courseX = { 150f, 180f, 210f, 260f, 300f, 360f, 420f, 500f, 590f, 680f, 760f, 840f };
        float[] courseY = { 470f, 380f, 340f, 335f, 290f, 215f, 190f, 165f, 115f, 85f, 60f, 35f };
        for (int i = 0; i < courseX.Length; i++)
        {
            // i % 3 == 2 picks indices 2, 5, 8 and 11, so four of the twelve markers are back
            // markers.
            bool back = i % 3 == 2;
            GameObject marker = Make(back ? "CloudBack" : "Cloud", null, back ? "bCloudsMark" : "cloudsMark");
            // Each marker sits 15 above its course point, at z 60 in front or z 150 behind. For
            // example, index 2 lands at (210, 355, 150).
            marker.transform.position = new Vector3(courseX[i], courseY[i] + 15f, back ? 150f : 60f);
            marker.AddComponent<Renderer>();
            if (back) marker.AddComponent<CloudRT_Back>(); else marker.AddComponent<CloudRT>();
        }

        // Both groups sit at z 300, the crows at x 900 and the pigeons at x 1500.
        GameObject crows = Make("Crows");
        crows.transform.position = new Vector3(900f, 400f, 300f);
        crows.AddComponent<CrowGroup>();
        GameObject pigeons = Make("Pigeons");
        pigeons.transform.position = new Vector3(1500f, 300f, 300f);
        pigeons.AddComponent<PigeonGroup>();

        // The round: the start button lets the squirrel run, and the nut spawner reports its nuts.
        PlayerLoop.Frame();
        Aerodynamics.forbidRun = 1f;
        // The nut count is set to the three nuts placed above before NutSpawned is called.
        aero.nutsSpawned = nuts.Length;
        aero.NutSpawned();

        // Each pass simulates one second, so the round gets at most 180 seconds. The condition is
        // checked before every pass, so the loop stops on the first pass after gameState leaves
        // progress.
        for (int second = 1; second <= 180 && aero.gameState == Aerodynamics.GameState.progress; second++)
        {
            // Run off the platform, dive for speed, lift the nose a little, then a roll and the Jump
            // key's dive; the HUD's laser button on the way, and a bird ahead.
            Input.SetAxis("Horizontal", second <= 5 || second == 25 ? 1f : 0f);
            // SetAxis is called on every pass, so the nose input is -0.2 for second 13 alone and 0
            // before and after.
            Input.SetAxis("Vertical", second == 13 ? -0.2f : 0f);
            Input.SetButton("Jump", second == 28);
            // The laser is pressed at second 18 and released at second 20, so it is held through
            // two simulated seconds.
            if (second == 18) aero.LaserPressed();
            if (second == 20) aero.LaserReleased();
            // The bird appears 60 units ahead of the squirrel in +x, facing -x toward it. The
            // Pools lookup throws KeyNotFoundException if "Birds" was never registered, and Spawn
            // throws for an unknown prefab name.
            if (second == 23) PoolManager.Pools["Birds"].Spawn("Bird", body.position + new Vector3(60f, 0f, 0f), Quaternion.LookRotation(Vector3.left));
            // The inputs set above remain as they are while this call advances one simulated
            // second.
            PlayerLoop.Run(1f);
            // The cloud stat label's line breaks become spaces, so each second prints as one row.
            Console.WriteLine("{0,3}s  pos {1}  {2} | {3} | nuts {4} | {5} | {6} | {7}", second, body.position,
                ui.speedLabel.text, ui.energyLabel.text, ui.nutsLabel.text, ui.flyByLabel.text, ui.windLabel.text,
                lod.statLabel.text.Replace("\n", " "));
        }

        // If the 180 seconds run out without setFinalScreen having been called, the round is
        // reported as unfinished.
        Console.WriteLine(ui.finalScreen.activeSelf ? ui.finalTitleLabel.text + ": " + ui.finalStatsLabel.text : "The round did not end.");
    }
}
