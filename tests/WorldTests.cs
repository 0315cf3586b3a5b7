/*
 * Scene tests that drive world components through PlayerLoop frames and check their outcomes: a
 * damped follow camera, cloud LOD steering of per-layer cull distances, markers that spawn pooled
 * fading clouds, crow and pigeon flocks circling their group, and pooled birds that fly, squeak,
 * tumble and return. Static helpers build targets, cameras, pools and inactive prefabs that the
 * tests combine. Cloud counts are static fields on CloudRT and CloudRT_Back, so their values carry
 * over between tests unless a test resets them.
 */
using System.Linq;
using PathologicalGames;
using UnityEngine;
using Xunit;

public class WorldTests : SceneTest
{
    static Rigidbody Target(Vector3 at, float yaw = 0f)
    {
        Rigidbody rb = Make("Target").AddComponent<Rigidbody>();
        // Gravity is off so the target stays where it is put; only the position, yaw or velocity
        // the test sets moves it.
        rb.useGravity = false;
        rb.position = at;
        rb.rotation = Quaternion.Euler(0f, yaw, 0f);
        return rb;
    }

    [Fact]
    public void CameraTrailsWithDampedYawAndHeightAndFixedModeOnlyTurns()
    {
        Rigidbody target = Target(Vector3.zero, 90f);
        Transform cam = Make("Camera").transform;
        // The camera starts 10 behind and 20 above a target whose yaw is 90°, so one frame shows
        // how far it moves toward both.
        cam.position = new Vector3(0f, 20f, -10f);
        CamSmoothFollow follow = cam.gameObject.AddComponent<CamSmoothFollow>();
        follow.targetRigid = target;
        follow.targetHeightRatio = 1f;
        PlayerLoop.Frame();

        // 6% of the way to the target's yaw, 4% of the way down to 5 above it.
        Vector3 behind = -(Quaternion.Euler(0f, 5.4f, 0f) * Vector3.forward * 10f);
        // 0.06 × 90° = 5.4°, and the 10-unit offset behind the target is turned by that yaw.
        Assert.Equal(behind.x, cam.position.x, 2);
        Assert.Equal(behind.z, cam.position.z, 2);
        // 20 − 0.04 × (20 − 5) = 19.4.
        Assert.Equal(19.4f, cam.position.y, 2);
        Vector3 aim = (Vector3.up * 5f - cam.position).normalized;
        // The camera's forward is checked against a point 5 above the target, within half a
        // degree.
        Assert.True(Vector3.Angle(cam.forward, aim) < 0.5f, "looks above the target");

        // In fixed mode the target jumps to x = 30, the position must stay exactly the same, and
        // only the view turns toward the target.
        follow.isFixedToPos = true;
        Vector3 before = cam.position;
        target.position = new Vector3(30f, 0f, 0f);
        PlayerLoop.Frame();
        Assert.Equal(before, cam.position);
        Assert.True(Vector3.Angle(cam.forward, target.position - cam.position) < 0.5f);

        follow.isFixedToPos = false;
        target.velocity = new Vector3(0f, 0f, 30f);  // heading now +z, yaw 0
        PlayerLoop.Run(2f);
        // After 2 s of motion along +z, only the horizontal part of the camera's forward is
        // compared, so its height does not affect the 10° tolerance.
        Assert.True(Vector3.Angle(Vector3.forward, new Vector3(cam.forward.x, 0f, cam.forward.z)) < 10f);
    }

    static CloudLOD Lod(out Camera cam)
    {
        GameObject go = Make("Camera");
        cam = go.AddComponent<Camera>();
        CloudLOD lod = go.AddComponent<CloudLOD>();
        // The label is assigned because every cloud LOD test reads the count text from it.
        lod.statLabel = Make("Stat").AddComponent<UILabel>();
        return lod;
    }

    [Theory]
    [InlineData(10, 5, 60f)]    // over the target: the distance shrinks 4 a step
    [InlineData(2, 5, 100f)]    // within the 5-cloud dead band: it stays
    [InlineData(0, 10, 140f)]   // under it: the distance grows
    public void CloudLodSteersTheMarkDistanceAndShowsTheCount(int clouds, int target, float expected)
    {
        CloudLOD lod = Lod(out Camera cam);
        CloudLOD.mainClouds = target;
        CloudRT.cloudsCount = clouds;
        PlayerLoop.Run(0.4f);  // ten steps

        // Each row starts at 100 and moves 4 per step for ten steps: 100 − 40 = 60 and 100 + 40 =
        // 140. The "clouds" layer is expected to sit 200 beyond the mark layer, and "Default" to
        // stay at 600.
        float[] d = cam.layerCullDistances;
        Assert.Equal(expected, d[LayerMask.NameToLayer("cloudsMark")]);
        Assert.Equal(expected + 200f, d[LayerMask.NameToLayer("clouds")]);
        Assert.Equal(600f, d[LayerMask.NameToLayer("Default")]);
        Assert.Equal("Clouds: " + clouds + "\n" + clouds + "/0", lod.statLabel.text);
    }

    [Fact]
    public void CloudLodClampsTheBackDistanceAtZero()
    {
        Lod(out Camera cam);
        CloudLOD.backClouds = 0;
        CloudRT_Back.cloudsCount = 3;
        PlayerLoop.Run(3f);
        // Repeated shrinking over 3 s would pass below zero, so the expected 0 shows the clamp,
        // and "bClouds" still sits 200 beyond it.
        Assert.Equal(0f, cam.layerCullDistances[LayerMask.NameToLayer("bCloudsMark")]);
        Assert.Equal(200f, cam.layerCullDistances[LayerMask.NameToLayer("bClouds")]);
        // The static count is set back to 0 so that later tests do not start with stale back
        // clouds.
        CloudRT_Back.cloudsCount = 0;
    }

    static Camera Watcher() { return Make("Camera").AddComponent<Camera>(); }

    static void Pool(string name, params Transform[] prefabs)
    {
        GameObject go = Make(name + "Pool");
        // AddComponent on an inactive object puts off Awake until SetActive(true), so the pool
        // already has its name and prefabs when it starts.
        go.SetActive(false);
        SpawnPool pool = go.AddComponent<SpawnPool>();
        pool.poolName = name;
        pool.prefabs.AddRange(prefabs);
        go.SetActive(true);
    }

    static Transform Prefab(string name, string layer)
    {
        GameObject go = Make(name, layer);
        // The template stays inactive so that only its spawned clones take part in the scene. Its
        // material lets the clones read and write "_trp".
        go.SetActive(false);
        go.AddComponent<Renderer>().sharedMaterial = new Material();
        return go.transform;
    }

    /// <summary>A seen marker (main or back layer) with the "Clouds" pool holding its cloud.</summary>
    Transform Marker(bool back, out Camera cam)
    {
        Transform cloud = Prefab("Cloud", "clouds");
        Pool("Clouds", cloud);
        // The marker sits 50 ahead on the main or back mark layer, straight in front of the camera
        // made below at the origin.
        GameObject marker = Make("Cloud", back ? "bCloudsMark" : "cloudsMark");
        marker.transform.position = new Vector3(0f, 0f, 50f);
        marker.AddComponent<Renderer>();
        if (back) marker.AddComponent<CloudRT_Back>(); else marker.AddComponent<CloudRT>();
        cam = Watcher();
        return cloud;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SeenMarkerSpawnsAFadingCloudAndDespawnsItOnceUnseen(bool back)
    {
        Transform prefab = Marker(back, out Camera cam);
        // Half a second into the fade, "_trp" should lie between its ends. By 1.5 s it should
        // reach 1.
        PlayerLoop.Run(0.5f);
        Transform cloud = GameObject.Find("Cloud(Clone)").transform;
        Assert.Equal(new Vector3(0f, 0f, 50f), cloud.position);
        Assert.Equal(1, back ? CloudRT_Back.cloudsCount : CloudRT.cloudsCount);
        float half = cloud.renderer.material.GetFloat("_trp");
        Assert.InRange(half, 0.1f, 0.9f);
        PlayerLoop.Run(1f);
        Assert.Equal(1f, cloud.renderer.material.GetFloat("_trp"));

        // Turning the camera around puts the marker behind it, so it is no longer seen.
        cam.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        PlayerLoop.Run(2f);
        Assert.True(cloud.gameObject.activeSelf, "held for 40 steps");
        Assert.Equal(1f, cloud.renderer.material.GetFloat("_trp"));
        PlayerLoop.Run(2f);
        // After 4 s unseen the cloud is back in the pool, and its counter has dropped to 0.
        Assert.False(cloud.gameObject.activeSelf);
        Assert.Equal(0, back ? CloudRT_Back.cloudsCount : CloudRT.cloudsCount);
    }

    [Fact]
    public void CloudSeenAgainDuringItsHoldIsNotCountedTwice()
    {
        Marker(false, out Camera cam);
        PlayerLoop.Run(1.5f);
        cam.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        PlayerLoop.Run(1f);
        // The marker comes back into view during the hold. The count must stay at 1 and the cloud
        // fully faded in.
        cam.transform.rotation = Quaternion.identity;
        PlayerLoop.Run(4f);

        Assert.Equal(1, CloudRT.cloudsCount);
        Assert.Equal(1f, GameObject.Find("Cloud(Clone)").transform.renderer.material.GetFloat("_trp"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CrowFlockCirclesItsGroupGlidingAndClimbing(bool lowPoly)
    {
        GameObject group = Make("Crows");
        group.transform.position = new Vector3(100f, 50f, 0f);
        CrowGroup crows = group.AddComponent<CrowGroup>();
        crows.forceLowPoly = lowPoly;
        PlayerLoop.Frame();

        // The group should create ten children, Crow0 to Crow9, at 100 to 200 from the centre
        // horizontally and within 10 of its height.
        Transform[] birds = Enumerable.Range(0, 10).Select(i => group.transform.FindChild("Crow" + i)).ToArray();
        Vector3 start = birds[0].localPosition;
        foreach (Transform bird in birds)
        {
            Vector3 flat = bird.localPosition;
            flat.y = 0f;
            Assert.InRange(flat.magnitude, 99.9f, 200.1f);
            Assert.InRange(bird.localPosition.y, -10f, 10f);
        }
        // Which object carries the Animation depends on forceLowPoly.
        Animation anim = lowPoly ? birds[0].animation : birds[0].FindChild("CrowLowPoly").animation;
        bool flew = false, glided = false;
        // Sixty half-second steps add up to 30 s, enough for both animations to play at some
        // point.
        for (int i = 0; i < 60; i++)  // a full glide down takes about 20 s, the climb about 4 s
        {
            PlayerLoop.Run(0.5f);
            flew |= anim.IsPlaying("crowFlying");
            glided |= anim.IsPlaying("crowGliding");
        }
        Assert.True(flew && glided);
        Assert.NotEqual(start, birds[0].localPosition);
    }

    [Fact]
    public void PigeonFlockCirclesItsGroup()
    {
        GameObject group = Make("Pigeons");
        group.AddComponent<PigeonGroup>().forceLowPoly = true;
        PlayerLoop.Frame();
        Transform pigeon = group.transform.FindChild("Pigeon9");
        Vector3 start = pigeon.localPosition;
        PlayerLoop.Run(1f);

        Assert.NotNull(pigeon.GetComponent<Pigeon>());
        Vector3 flat = pigeon.localPosition;
        flat.y = 0f;
        // The pigeon keeps a 200 radius and its height while moving 10 to 30 units along the
        // circle in one second.
        Assert.Equal(200f, flat.magnitude, 1);
        Assert.Equal(start.y, pigeon.localPosition.y);
        Assert.InRange((pigeon.localPosition - start).magnitude, 10f, 30f);
    }

    /// <summary>A bird from the "Birds" pool, flying along +z away from a camera at the origin.</summary>
    Transform Bird(out AudioClip[] squeaks, out AudioClip[] chomps)
    {
        Transform prefab = Prefab("Bird", "Default");
        Rigidbody rb = prefab.gameObject.AddComponent<Rigidbody>();
        rb.useGravity = false;
        // The trigger collider and the gravity-free body let the bird register a hit while flying
        // straight.
        prefab.gameObject.AddComponent<Collider>().isTrigger = true;
        prefab.gameObject.AddComponent<Animation>();
        BirdFly fly = prefab.gameObject.AddComponent<BirdFly>();
        fly.squeaksClips = squeaks = Clips(3);
        fly.chomps = chomps = Clips(2);
        Pool("Birds", prefab);
        Watcher();
        // Spawned 10 ahead of the camera at the origin and heading away along +z.
        return PoolManager.Pools["Birds"].Spawn("Bird", new Vector3(0f, 0f, 10f), Quaternion.identity);
    }

    static bool Playing(Transform bird, AudioClip[] clips)
    {
        // True when any AudioSource on the bird is playing one of the given clips.
        return bird.gameObject.GetComponents<AudioSource>().Any(s => clips.Contains(s.clip) && s.isPlaying);
    }

    [Fact]
    public void PooledBirdFliesSqueaksTumblesWhenHitAndReturnsWhenUnseen()
    {
        Transform bird = Bird(out AudioClip[] squeaks, out AudioClip[] chomps);
        PlayerLoop.Run(1.5f);
        // 10 + 30 × 1.5 = 55: the bird moves at 30 units a second.
        Assert.Equal(10f + 30f * 1.5f, bird.position.z, 1);
        Assert.True(Playing(bird, new[] { squeaks[0] }));

        GameObject rock = Make("Rock");
        // The solid rock one unit ahead is reached within the next 0.1 s.
        rock.transform.position = bird.position + Vector3.forward;
        rock.AddComponent<Collider>();
        PlayerLoop.Run(0.1f);
        Assert.True(Playing(bird, chomps));
        Quaternion tumbled = bird.rotation;
        PlayerLoop.Frame();
        // A change of rotation from one frame to the next shows the bird tumbling after the hit.
        Assert.NotEqual(tumbled.eulerAngles, bird.rotation.eulerAngles);
        PlayerLoop.Run(0.5f);
        Assert.True(Playing(bird, new[] { squeaks[1] }), "the second squeak at 2 s");

        // With the only camera gone, the bird is not seen at its next check and returns to the
        // pool.
        Object.Destroy(GameObject.Find("Camera"));
        PlayerLoop.Run(1f);
        Assert.False(bird.gameObject.activeSelf, "unseen at the 3 s check");
    }

    [Fact]
    public void PooledBirdTimesOutWhileStillSeen()
    {
        Transform bird = Bird(out _, out _);
        // Checks fall at 3, 5, 7, 9 and 11 s. At 10.9 s the bird is still out and visible, and by
        // 11.2 s it has timed out.
        PlayerLoop.Run(10.9f);
        Assert.True(bird.gameObject.activeSelf);
        Assert.True(bird.renderer.isVisible);
        PlayerLoop.Run(0.3f);
        Assert.False(bird.gameObject.activeSelf, "five checks: 3 s, then every 2 s");
        // Spawning again reuses the returned bird, and 3.1 s passes only its first check.
        bird = PoolManager.Pools["Birds"].Spawn("Bird", new Vector3(0f, 0f, 10f), Quaternion.identity);
        PlayerLoop.Run(3.1f);
        Assert.True(bird.gameObject.activeSelf, "a reused bird counts its checks anew");
    }
}
