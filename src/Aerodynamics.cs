/*
 * Simulates a gliding squirrel on a Rigidbody. Each FixedUpdate reads the control axes, samples a
 * wind field loaded from an image and finds the body-frame airspeed and angle of attack. It looks
 * up drag, lift and pitching-moment coefficients in piecewise-linear tables and applies forces and
 * torque according to the current flight phase. LateUpdate then places the visual model, tail,
 * minimap cone and laser lines from fields FixedUpdate left behind, while collision callbacks and
 * polling coroutines move the phase state machine, adjust energy E and end the round through
 * GameOver. Start must run before any physics step, because it allocates the trig and wind tables
 * and calls restartLevel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class Aerodynamics : MonoBehaviour {

    /// <summary>
    /// Entries in each trig table; the tables span [-2π, 2π), so one step is 4π/32768, about
    /// 0.00038 rad.
    /// </summary>
    const int lookupTableSize = 32768;
    const float pi2 = 2 * Mathf.PI;


    gyroControl controls;
    SquirrelSound sounds;
    SquirrelUI ui;
    public Renderer furMat;

    public LineRenderer laserRenderer;
    public LineRenderer laserRendererLast;

    public Rigidbody target;
    public Transform model;
    public Transform tail;
    public Transform tailTrim;
    public Vector3 tailRot;
    public Transform chest;
    public Transform masterFloor;
    public Transform collid;
    public Transform spawner;

    public Material minimap;
    public Transform minimapCone;
    public Material shadowMat;
    public Camera mainCam;
    public Transform trimNut;
    public GameObject boostParticle;
    public Transform windLabelTransform;

    /// <summary>
    /// Wing dimensions that FixedUpdate projects onto the drag and lift directions according to
    /// alpha.
    /// </summary>
    public float Sx;
    public float Sy;

    float Cx;
    float Cy;
    

    /// <summary>
    /// Per-step physics scratch: Y lift, X drag, Z lateral force and M torque (only M.z is set). Ve
    /// is world velocity, Vb is air-relative velocity in body axes, and alpha is the angle of
    /// attack in degrees.
    /// </summary>
    Vector3 Y;
    Vector3 X;
    Vector3 Z;
    Vector3 F;
    Vector3 M;
    float alpha;
    float pitch;
    Vector3 Ve;
    Vector3 Vb;
    Vector3 vNorm;
    Vector3 vRot;

    public Animator animBody;
    public Animator animTail;

    RaycastHit groundHit;
    RaycastHit obstacleHit;
    bool isVbRay = false;
    bool isLaser = false;

    /// <summary>
    /// Round score counters; restartLevel zeroes them and GameOver passes them to the final screen.
    /// </summary>
    int flyByCount = 0;
    float proxFlying = 0f;
    int landingsCount = 0;
    int badNutLayer;
    [HideInInspector]
    public bool isPoisoned = false;
    int nuts = 0;
    int badNuts = 0;
    public int nutsSpawned = 0;

    /// <summary>
    /// Dive input level, 0 or 1; FixedUpdate eases rocketMode toward it, so dive effects fade in
    /// over several steps.
    /// </summary>
    static float rocketValue = 0f;
    [HideInInspector]
    public static float forbidRun = 0;

    public static bool isLeftSide = true;
    /// <summary>
    /// True while RotateFull runs; it stops a second barrel roll from starting, and NutPicked
    /// ignores bad nuts while it is set.
    /// </summary>
    public static bool rotationProcess = false;

    Vector3 modelPos = Vector3.zero;
    Vector3 chestPos = Vector3.zero;
    Vector3 collPos = Vector3.zero;
    Vector3 touchShift = Vector3.zero;
    Vector3 touchShiftSet = Vector3.up * 0.05f;
    /// <summary>
    /// Drag coefficient against angle of attack in degrees, keyed by LUT_Cx_a: lowest (2.0) at 0°
    /// and symmetric up to 3.1 at ±60°.
    /// </summary>
    float[] LUT_Cx = { 3.1f, 2.8f, 2.3f, 2.1f, 2.0f, 2.1f, 2.3f, 2.8f, 3.1f };
    float[] LUT_Cx_a = { -60, -25f, -20f, -10f, 0f, 10f, 25f, 45f, 60f };
    /// <summary>
    /// Lift coefficient keyed by LUT_Cy_a: negative for negative alpha, peaking at 3.5 near 25° and
    /// falling to 0 at ±60°.
    /// </summary>
    float[] LUT_Cy = { 0f, -1.7f, -2.8f, -0.8f, 0.0f, 1.0f, 3.5f, 2.9f, 0.8f, 0f };
    float[] LUT_Cy_a = { -60, -40f, -20f, -10, 0.0f, 10, 25, 35, 45, 60 };
    /// <summary>
    /// Pitching-moment coefficient keyed by LUT_Mz_a; FixedUpdate scales it by an
    /// airspeed-dependent factor.
    /// </summary>
    float[] LUT_Mz = { 0.5f, 1.0f, 1, 1.5f, 0.1f, 0.1f, -0.1f, -1.0f, -2.5f, 0.2f, 1.0f, 0.5f };
    float[] LUT_Mz_a = { -85f, -60f, -40f, -20f, -5f, 0, 5, 20, 35, 45, 60, 85f };


    static float[] sinLUT;
    static float[] cosLUT;
    static float indexConst = 0f;

    /// <summary>
    /// 512×512 wind components read from the wind image; FixedUpdate indexes them by position ×
    /// 0.1, so each cell covers 10 world units and the grid covers x and y in [0, 5120).
    /// </summary>
    static float[,] windX;
    static float[,] windY;
    Texture2D windMap;
    /// <summary>
    /// Set when touching the finalLand layer and cleared on leaving contact; LateUpdate ends the
    /// round with success once the squirrel is in ready phase and nearly stopped.
    /// </summary>
    bool lastLandingArmed = false;

    // animations
    
    static int animID_alpha = Animator.StringToHash("alpha");
    static int animID_vbody = Animator.StringToHash("vbody");
    static int animID_eat = Animator.StringToHash("trigEat");
    static int animID_poisoned = Animator.StringToHash("trigPoison");
    static int animID_angry = Animator.StringToHash("trigAngry");
    static int animID_scary = Animator.StringToHash("trigScary");
    static int animID_angryType = Animator.StringToHash("angryType");
    static int animID_scaryType = Animator.StringToHash("scaryType");
    static int animID_rocket = Animator.StringToHash("rocket");
    static int animID_touchType = Animator.StringToHash("TouchType");
    static int animID_runAxis = Animator.StringToHash("runAxis");
    static int animID_energy = Animator.StringToHash("energy");

    public static bool makeAngry = false;

    public enum GameState { progress = 0, failEnd = -1, successEnd = +1}
    public GameState gameState = GameState.progress;

    /// <summary>
    /// The numeric order matters: FixedUpdate treats any phase above flight (touchdown, roll,
    /// ready, crash, standup) as a ground phase.
    /// </summary>
    enum FlightPhases { airborn = 0, flight = 1, touchdown = 2, roll = 3, ready = 4, crash = 5, standup = 6}
    FlightPhases flightPhase = FlightPhases.flight;
    enum TouchdownTypes { idle = 0, soft = 1, body = 2, hard = 3, crash = 4}
    TouchdownTypes touchType = TouchdownTypes.idle;

    /// <summary>
    /// Scans ind for the pair [ind[i], ind[i+1]) that holds value and interpolates the matching LUT
    /// entries. For Cy at alpha 15 the pair is 10..25, delta = 5/15 = 0.333, and the result is 1.0
    /// + 0.333 × 2.5 ≈ 1.83. Values at or beyond either end return the end entry. LUT must be at
    /// least as long as ind, and the arrays are only read.
    /// </summary>
    float getLUT(ref float[] LUT, ref float[] ind, float value)
    {
        int iMin = -1, iMax = -1;
        float delta = -1f;
        for (int i = 0; i < ind.Length - 1; i++)
        {
            if (value >= ind[i] && value < ind[i + 1])
            {
                delta = Mathf.InverseLerp(ind[i], ind[i + 1], value);
                iMin = i;
                iMax = i + 1;
                break;
            }
        }

        if (delta >= 0)
        {
            return Mathf.Lerp(LUT[iMin], LUT[iMax], delta);
        }

        
        // The scan's upper bound is exclusive, so a value equal to the last key lands here rather
        // than in the loop.
        if (value >= ind[ind.Length - 1])
        {

            return LUT[ind.Length - 1];
        }

        if (value <= ind[0])
        {
            return LUT[0];
        }
        // Reached only when every comparison fails, as with a NaN value.
        return -1f;
    }

    /// <summary>
    /// Fills both tables from -2π upward in equal steps; indexConst = 32768/(4π) ≈ 2607.6 entries
    /// per radian, so index 0 is -2π and index 16384 is 0.
    /// </summary>
    static void LUT_Init()
    {
        sinLUT = new float[lookupTableSize];
        cosLUT = new float[lookupTableSize];

        indexConst = lookupTableSize / (2 * pi2);

        float val = (-pi2);

        for (int i = 0; i < lookupTableSize; i++)
        {
            sinLUT[i] = Mathf.Sin(val);
            cosLUT[i] = Mathf.Cos(val);
            val += (2 * pi2) / (lookupTableSize);
        }
    }

    /// <summary>
    /// Shifts rad by 2π, scales it to an index and truncates, returning the tabulated value at or
    /// just below rad. rad = 0 gives index 16384, where sin ≈ 0. Callers must keep rad within [-2π,
    /// 2π) or the index leaves the array.
    /// </summary>
    public static float lSin(float rad)
    {
        int myIndex = (int)((rad + pi2) * indexConst);
        return (sinLUT[myIndex]);
    }

    public static float lCos(float rad)
    {
        int myIndex = (int)((rad + pi2) * indexConst);
        return (cosLUT[myIndex]);
    }

    static float lAbs(float val)
    {
        if (val < 0)
        {
            return -1 * val;
        }
        return val;
    }

    static float lClamp(float val, float min, float max)
    {
        if (val < min) return min;
        if (val > max) return max;
        return val;
    }

    /// <summary>
    /// Calls lSin/lCos with random angles in [-π, π]; LUT_Init must have run first.
    /// </summary>
    public void benchmark()
    {
        float a = 0;
        float b = 0;

        float timeStart = Time.realtimeSinceStartup;

        for (int i = 0; i < 100000000; i++)
        {
            a = Random.Range(-Mathf.PI, Mathf.PI);
            b = b + Mathf.Clamp(lSin(a), 0f, 1f) + Mathf.Clamp(lCos(a), 0f, 1f);
        }
    }

    /// <summary>
    /// Adds an AudioSource to this object with the given clip settings; minDistance 50 keeps it at
    /// full volume within 50 units.
    /// </summary>
    AudioSource AddAudio(AudioClip clip, bool loop, bool playAwake, float vol)
    {
        AudioSource newAudio = (AudioSource)gameObject.AddComponent("AudioSource");
        newAudio.clip = clip;
        newAudio.loop = loop;
        newAudio.playOnAwake = playAwake;
        newAudio.volume = vol;
        newAudio.minDistance = 50;
        return newAudio;
    }

    public AudioClip windSoundClip;
    AudioSource windSound;
	// Use this for initialization
	void Start () {
        // Allocated before the wind image is read into them below.
        windX = new float[512, 512];
        windY = new float[512, 512];

        layerGround = LayerMask.NameToLayer("ground");
        layerNuts = LayerMask.NameToLayer("nuts");
        badNutLayer = LayerMask.NameToLayer("WastedNut");
        layerFinal = LayerMask.NameToLayer("finalLand");
        // Copies the physics step so roundTime can advance by it in FixedUpdate.
        fixedInterval = Time.fixedDeltaTime;

        shadPropID = Shader.PropertyToID("_ScalePos");
        shadPropShadowID = Shader.PropertyToID("_shad_sw");

        controls = gameObject.GetComponent<gyroControl>();
        sounds = gameObject.GetComponent<SquirrelSound>();
        ui = gameObject.GetComponent<SquirrelUI>();
        LUT_Init();

        windSound = AddAudio(windSoundClip, true, true, 0f);
        windSound.Play();

        // FreezeAll with the X and Y position bits toggled off by XOR: on the ground the body
        // moves only in the x/y plane and cannot rotate.
        groundedConstraints = RigidbodyConstraints.FreezeAll;
        groundedConstraints ^= RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY;

        // flyConstraints ends up freezing rotation about X and Y only, leaving every position free
        // and rotation about z (pitch) free.
        flyConstraints = RigidbodyConstraints.None;
        flyConstraints = RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationX;

        Vector4 tempVec = Vector4.zero;
        // LoadImage resizes this texture to the image, which must supply 512×512 pixels for the
        // loop below.
        windMap = new Texture2D(4, 4);
        TextAsset textimg = (TextAsset)Resources.Load(LevelsData.currentWindName);

        windMap.LoadImage(textimg.bytes);
        for (int i = 0; i < 512; i++)
        {
            for (int j = 0; j < 512; j++)
            {
                tempVec = windMap.GetPixel(i, j);
                // Blue drives windX and green drives windY; each channel in 0..1 maps to -20..+20,
                // so 0.75 gives 10.
                windX[i, j] = (tempVec.z - 0.5f) * 40f;
                windY[i, j] = (tempVec.y - 0.5f) * 40f;
            }
        }

        // Chooses the fur texture by the saved "fur" index, defaulting to 0.
        furMat.sharedMaterial.mainTexture = Resources.Load<Texture2D>("CrazySquirrel_" + PlayerPrefs.GetInt("fur", 0));

        // Started once here. The four coroutines that stop when gameState leaves progress are
        // restarted by restartLevel; SoundWarnings and DiveCheckButton loop for the object's
        // lifetime.
        StartCoroutine(SoundWarnings());
        StartCoroutine(InterfaceUpdate());
        StartCoroutine(CastVerticalRay());
        StartCoroutine(CastVbodyRay());
        StartCoroutine(IProccessScary());
        StartCoroutine(DiveCheckButton());
        // Needs ui, the animators and the constraint masks set up above.
        restartLevel();
        System.GC.Collect();
	}

    /// <summary>
    /// Lateral z bounds; FixedUpdate fades the roll force as the body nears them.
    /// </summary>
    float posLeftMax = -10f;
    float posRightMax = 10f;
    Vector3 FxDir = Vector3.zero;
    Vector3 FyDir = Vector3.zero;

    /// <summary>
    /// Resets energy, counters and animator parameters and puts the squirrel in ready phase with
    /// grounded constraints, moving it to LevelsData.playerPos unless that is the zero vector.
    /// Polling coroutines are restarted only when the previous round had ended, so a call during
    /// progress starts no duplicates.
    /// </summary>
    public void restartLevel()
    {
        ui.closeFinalScreen();

        lastLandingArmed = false;
        E = 99.9f;
        animTail.speed = 1f;
        standupTorque = 0;
        roundTime = 0;
        kSpeedUpX = 1;
        kSpeedUpY = 1;
        kPoison = 1;
        rocketMode = 0;
        rocketValue = 0;
        flyByCount = 0;
        proxFlying = 0f;
        landingsCount = 0;
        nuts = 0;
        badNuts = 0;
        nutsSpawned = 0;
        // 9999 marks "no vertical-speed reference held" for the altitude-hold branch in
        // FixedUpdate.
        hRef = 9999;

        minimapScale = 0.25f;

        rotationProcess = false;

        animBody.SetFloat(animID_alpha, 0);
        animBody.SetFloat(animID_vbody, 0);
        animBody.SetFloat(animID_rocket, 0);
        animBody.SetFloat(animID_runAxis, 0);
        animTail.SetFloat(animID_alpha, 0);
        animTail.SetFloat(animID_vbody, 0);
        animTail.SetFloat(animID_rocket, 0);

        animBody.SetInteger(animID_touchType, 1);
        animTail.SetInteger(animID_touchType, 1);

        animBody.SetFloat(animID_energy, E);
        animTail.SetFloat(animID_energy, E);

        animBody.Play("Idle");
        animTail.Play("Idle");


        touchType = TouchdownTypes.soft;
        flightPhase = FlightPhases.ready;

        posLerpConst = 0.1f;
        forbidRun = 0;

        groundProximity = 0f;
        groundEffectMul = 1f;

        

        target.constraints = groundedConstraints;
        mainCam.GetComponent<CamSmoothFollow>().isFixedToPos = false;
        if (LevelsData.playerPos != Vector3.zero)
        {
            target.position = LevelsData.playerPos;
            target.velocity = Vector3.zero;
        }

        if (gameState != GameState.progress)
        {
            gameState = GameState.progress;
            StartCoroutine(InterfaceUpdate());
            StartCoroutine(CastVerticalRay());
            StartCoroutine(CastVbodyRay());
            StartCoroutine(IProccessScary());
        }

        ui.setNuts(nuts, nutsSpawned);
        // Clears the dive state and turns off the UI dive indicator.
        DiveReleased();

    }
    /// <summary>
    /// Extra body-relative force, applied only in free flight; RocketPicked sets x to 100 and
    /// RocketOff clears it.
    /// </summary>
    Vector3 xForce = Vector3.zero;


    Vector3 atmTurb = Vector3.zero;

    Vector3 Ve_lerp = Vector3.zero;

    /// <summary>
    /// Lift multiplier; a bad nut sets it to 0.2 and RetFromPoisoned brings it back to 1.
    /// </summary>
    float kPoison = 1.0f;
    /// <summary>
    /// Lift multiplier from ground distance, 1 to 1.5, set by CastVerticalRay.
    /// </summary>
    float groundEffectMul = 1.0f;

    /// <summary>
    /// Smoothing rate of the visual model toward the collider; AfterAirborn raises it after
    /// takeoff.
    /// </summary>
    float posLerpConst = 0.1f;
    

    Color dustColor = new Color(128/255f, 118/255f, 88/255f, 255f); // alpha

    Vector3 windCoord = Vector3.zero;
    Vector3 windRaw = Vector3.zero;
    Vector3 wind = Vector3.zero;

    /// <summary>
    /// Visual-only pass that reads fields FixedUpdate computed. Lerp factors are scaled by
    /// deltaTime × 60, so at 60 fps a factor of 0.1 applies as-is and the speed per second stays
    /// similar at other frame rates.
    /// </summary>
    void LateUpdate()
    {
        // Converted into this transform's local space, because modelPos is a local offset.
        chestPos = transform.InverseTransformPoint(chest.position);
        collPos = transform.InverseTransformPoint(collid.position);

        touchShift = Vector3.Lerp(touchShift, touchShiftSet, 0.1f * Time.deltaTime * 60f);

        switch (flightPhase)
        {
            case FlightPhases.ready:
                {
                    // Running animation speed grows with ground speed: VeMag 3 gives 1.99, clamped
                    // to 1..3.
                    animBody.speed = Mathf.Clamp(VeMag*0.33f + 1.0f, 1f, 3f);
                    animBody.SetFloat(animID_runAxis, runAxis);
                    animTail.SetFloat(animID_runAxis, runAxis);
                    
                    modelPos = Vector3.Lerp(modelPos, (collPos - 0.4f * Vector3.right), posLerpConst * Time.deltaTime * 60f);
                    // Clearing the flag keeps GameOver from firing again on later frames.
                    if (lastLandingArmed && VeMag < 0.2f)
                    {
                        GameOver(GameState.successEnd);
                        lastLandingArmed = false;
                    }

                    break;
                }
            case FlightPhases.standup:
                {
                    // A much slower follow (0.01) while the body is being righted.
                    modelPos = Vector3.Lerp(modelPos, (collPos - 0.4f * Vector3.right), 0.01f * Time.deltaTime * 60f);
                    animBody.speed = 1.0f;
                    break;
                }
            case FlightPhases.crash:
                {
                    animBody.speed = 1.0f;
                    break;
                }
            default :
                {
                    // Moves the model by the gap between collider and chest so the chest tracks
                    // the collider, lifted by touchShift.
                    modelPos = Vector3.Lerp(modelPos, modelPos + collPos - chestPos + touchShift, posLerpConst * Time.deltaTime * 60f);
                    animBody.speed = 1.0f;
                    break;
                }
        }

        // Rotates the wind label to point along the smoothed wind.
        float angle = Mathf.Atan2(wind.y, wind.x) * Mathf.Rad2Deg;
        windLabelTransform.localRotation = Quaternion.Euler(0,0,angle);

        animBody.SetFloat(animID_alpha, alpha_lerp);
        animBody.SetFloat(animID_vbody, VeMag);
        animBody.SetFloat(animID_rocket, rocketModeAnimBody);
        animTail.SetFloat(animID_alpha, alpha_lerp);
        animTail.SetFloat(animID_vbody, VeMag);
        animTail.SetFloat(animID_rocket, rocketModeAnimTail);
        // Tail animation speeds up with airspeed squared: 20 m/s (Vb2Mag 400) gives 1.6.
        animTail.speed = 1f + 0.0015f*Vb2Mag;

        // Bank angle plus the barrel-roll angle (stored in radians) plus roll noise; yaw follows a
        // quarter of the bank, and z carries the standup correction.
        model.localRotation = Quaternion.Euler(modelRotX + modelFullRotX * Mathf.Rad2Deg + rollNoize, -0.25f * (modelRotX), standupModelRotZ);
        model.localPosition = modelPos;


        // The tail leans by up to 45° following the sine of the barrel-roll angle, which stays
        // within ±2π, so lSin is valid here.
        float rotX = 45f * lSin(modelFullRotX);
        tail.localRotation =  Quaternion.Euler(0, tailAngle + brakeTailRotation, -0.75f * (modelRotX) + rotX);

        // Atan2(-x, y) measures the velocity heading from the +y axis, so the cone points along
        // the flight path.
        minimapCone.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(-Ve.x, Ve.y) * Mathf.Rad2Deg);



        if (isLaser)
        {
            laserRenderer.SetPosition(0, target.position);
            laserRenderer.SetPosition(1, LevelsData.currentClosest);

            laserRendererLast.SetPosition(0, target.position);
            laserRendererLast.SetPosition(1, LevelsData.lastLanding);
            
        }

        LevelsData.landingFindClosestIteration(target.position);

        // Dust becomes visible above about 1.33 speed and is opaque at 14.67; for example VeMag 10
        // gives alpha 0.65, and emission is 2 particles per unit of speed.
        dustColor.a = Mathf.Clamp(VeMag*0.075f -0.1f, 0f, 1f);
        dustParticle.emissionRate = VeMag * 2f;
        dustParticle.startColor = dustColor;

    }


    

    Vector3 turb = Vector3.zero;
    /// <summary>
    /// Picks new turb components in [-5, 5] every half second; FixedUpdate also overwrites turb
    /// every physics step with its own wider ranges.
    /// </summary>
    IEnumerator TurbulenceVariation()
    {
        while (true)
        {
            turb.x = Random.Range(-5f, 5f);
            turb.y = Random.Range(-5f, 5f);
            turb.z = Random.Range(-5f, 5f);
            
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Barrel roll. While the stick is held, each 0.01 s step adds 2π/40 in the chosen direction.
    /// On release the angle eases toward 1.15 × 2π, overshoots the ±2π wrap check, resets to 0, and
    /// the loop then ends because the angle is zero and the stick is centred. A new turn sound
    /// plays at each wrap if the stick is still held the same way.
    /// </summary>
    IEnumerator RotateFull(float side)
    {
        rotationProcess = true;
        bool processing = true;

        if (side < 0f)
        {
            side = -6.283185f;
        }
        else
        {
            side = 6.283185f;
        }

        float count = 40f;
        float i = 2f / count;
        float x = side / count;

        sounds.turnPlay();

        while (Mathf.Abs(rollAxis) > 0.7f || modelFullRotX != 0f)
        {
            if (rollAxis != 0)
            {
                modelFullRotX += x;
            }
            else
            {
                modelFullRotX = Mathf.Lerp(modelFullRotX, side * 1.15f, 0.05f);
            }

            if (modelFullRotX > (6.283184f))
            {
                modelFullRotX = 0;
                if (rollAxis < -0.7f) sounds.turnPlay();
            }
            if (modelFullRotX < (-6.283184f))
            {
                modelFullRotX = 0;
                if (rollAxis > 0.7f) sounds.turnPlay();
            }
            yield return new WaitForSeconds(0.01f);
        }

        rotationProcess = false;
        modelFullRotX = 0f;

        yield break;
    }

    /// <summary>
    /// Core physics step, in order: read axes, lateral force, barrel-roll start, wind sample,
    /// velocities, steering pitch command, aerodynamic coefficients and forces, phase-specific
    /// application, then energy-derived lift and wind sound.
    /// </summary>
    void FixedUpdate()
    {
        pitchAxis = controls.axesR.y;
        rollAxis = controls.axesR.x;
        runAxis = controls.axesR.z;

        // In ground phases roll is ignored, and running is limited to [-0.4, 1] and scaled by
        // forbidRun.
        if (flightPhase > FlightPhases.flight)
        {
            rollAxis = 0;
            runAxis = Mathf.Clamp(runAxis, -0.4f, 1f) * forbidRun;
        }

        // Fades grow with the square of the distance to each z bound and saturate 3.16 units away:
        // z = -9 gives deltaLeft 1 and a fade of 0.1. Positive roll pushes toward negative z, so
        // it uses leftFade.
        float currentZ = target.position.z;
        float deltaLeft = currentZ - posLeftMax;
        float deltaRight = posRightMax - currentZ;
        float leftFade = Mathf.Clamp(0.1f * (deltaLeft * deltaLeft), 0f, 1f);
        float rightFade = Mathf.Clamp(0.1f * (deltaRight * deltaRight), 0f, 1f);


        Zforce = -0.1f * rollAxis;
        if (rollAxis > 0)
        {
            Zforce *= leftFade;
        }

        if (rollAxis < 0)
        {
            Zforce *= rightFade;
        }

        // Visual bank eases toward -45° at full roll input.
        modelRotX = Mathf.Lerp(modelRotX, rollAxis * (-45f), 0.1f);

        // Pushing the stick past 0.7 starts one barrel roll, turning opposite to the roll sign.
        if (Mathf.Abs(rollAxis) > 0.7f && !rotationProcess)
        {
            if (rollAxis > 0) StartCoroutine(RotateFull(-1f));
            else StartCoroutine(RotateFull(1f));
        }

        // Position × 0.1 truncated picks the wind cell, so x and y must stay within [0, 5120).
        // After the round ends windRaw keeps its last sample.
        windCoord = target.position * 0.1f;
        if (gameState == GameState.progress) {
            windRaw.x = windX[(int)windCoord.x, (int)windCoord.y];
            windRaw.y = windY[(int)windCoord.x, (int)windCoord.y];
        }
        
        wind = Vector3.Lerp(wind, windRaw, 0.1f);
        Ve = target.velocity;
        // Air-relative velocity in body axes; alpha and the dynamic pressure both come from it.
        Vb = target.transform.InverseTransformDirection(Ve - wind);
        // Angular velocity in body axes, where omega.z is the pitch rate used for tail damping.
        Vector3 omega = rigidbody.transform.InverseTransformDirection(rigidbody.angularVelocity);
        Vb2Mag = Vb.sqrMagnitude;
        VbMag = Vb.magnitude;
        VeMag = Ve.magnitude;
        vNorm = Ve.normalized;

        Vector3 mpos = controls.followTouchPos;
        Vector3 thisScreenPos = mainCam.WorldToScreenPoint(target.position);
        Vector3 velScreenPos = mainCam.WorldToScreenPoint(target.position + vNorm * 3f);

        // Signed screen-space angle between the direction to the touch point and the velocity
        // direction. The cross product's z sets the sign, which is flipped again when the squirrel
        // is on the right half of the screen.
        aProj = Vector3.Angle(mpos - thisScreenPos, velScreenPos - thisScreenPos);
        Vector3 cross = Vector3.Cross(mpos - thisScreenPos, velScreenPos - thisScreenPos);
        if (cross.z < 0)
        {
            aProj *= -1;
        }

        if (thisScreenPos.x > Screen.width * 0.5f)
        {
            aProj *= -1;
            isLeftSide = false;
        }
        else
        {
            isLeftSide = true;
        }

        Debug.DrawLine(target.position, target.position + vNorm * 5f, Color.magenta);

        float rocketBoost = rocketValue + 1f;
        pidP = Mathf.Clamp(0.02f * rocketBoost * aProj, -1f, 1f);
        pidI = pidI + 0.0001f * rocketBoost * aProj;
        pidI = Mathf.Clamp(pidI, -0.5f, 0.5f);
        pidD = 0.4f * rocketBoost * (aProj - aProjPrev);

        // When followTouchPos.z is not negative, steering follows the touch point plus manual
        // pitch, and any manual pitch input zeroes the PID terms.
        if (mpos.z >= 0f)
        {
            pitchAxis = Mathf.Clamp(pidP + pidI + pidD, -1f, 1f) + controls.axesR.y;
            hRef = Ve.y;
            if (controls.axesR.y != 0)
            {
                pidP = 0f;
                pidI = 0f;
                pidD = 0f;
            }
        }
        else
        {
            // Otherwise vertical speed is held at hRef: hRef -2 with Ve.y -4 gives hPidD -0.1. The
            // sentinel disables the correction, manual input re-captures the reference, and alpha
            // above 35° drops it.
            if (hRef == 9999) {
                hPidD = 0;
            }
            else
            {
                if (controls.axesR.y != 0)
                {
                    hRef = Ve.y;
                }
                hPidD = 0.05f * (Ve.y - hRef);
            }

            if (alpha > 35) {
                hRef = 9999;
                hPidD = 0;
            }

            pitchAxis = hPidD + controls.axesR.y;
            pidI = 0;
            pidD = 0;
        }
        
        // Kept for the D term on the next step.
        aProjPrev = aProj;

        // Drag points against the air-relative velocity, and lift is that direction rotated -90°
        // about z.
        FxDir = -(target.velocity - wind).normalized;
        FyDir = Quaternion.Euler(0, 0, -90f) * FxDir;

        // Maps Euler z into (-180, 180].
        pitch = target.rotation.eulerAngles.z;
        if (pitch > 180f) {
            pitch -= 360f;
        }
        
        // With Vb = (10, -10, 0), alpha is 45°: air coming from below the body axis gives positive
        // alpha.
        alpha = Mathf.Atan2(-Vb.y, Vb.x) * Mathf.Rad2Deg;

        // Dive eases in at 5% per step. Animation values add groundProximity (≤ 0), the tail also
        // subtracts 3 × brake, and the tail value is floored at -2 below.
        rocketMode = Mathf.Lerp(rocketMode, rocketValue, 0.05f);
        rocketModeAnimBody = Mathf.Lerp(rocketModeAnimBody, rocketValue + groundProximity, 0.05f);
        rocketModeAnimTail = Mathf.Lerp(rocketModeAnimTail, rocketValue + groundProximity - 3f*brakeValue, 0.05f);
        brakeTailRotation = Mathf.Lerp(brakeTailRotation, -10.0f*brakeValue, 0.1f);
        // Cycles through 20 steps of π/10 and wraps to 0 before reaching 2π.
        if (brakeSin < 5.9690256f)
        {
            brakeSin += 0.31415926535f;
        }
        else
        {
            brakeSin = 0f;
        }

        if (rocketModeAnimTail < -2f) rocketModeAnimTail = -2f;

        // Full dive halves the drag and lift multipliers; braking adds up to 1 to the drag
        // multiplier.
        kSpeedUpX = 1.0f - rocketMode * 0.5f + brakeValue;
        kSpeedUpY = 1.0f - rocketMode * 0.5f;

        Cx = 1.0f * kSpeedUpX * getLUT(ref LUT_Cx, ref LUT_Cx_a, alpha);
        // Lift also scales with energy (kLift), poison and ground effect.
        Cy = 1.2f * kSpeedUpY * kLift * kPoison * groundEffectMul * getLUT(ref LUT_Cy, ref LUT_Cy_a, alpha);

        // Projected areas in radians (0.01745 per degree): at alpha 0 lift uses Sy and drag uses
        // Sx, and the two swap as alpha nears ±90°.
        float SxProj = lAbs(Sy * lCos(alpha * 0.01745f)) + lAbs(Sx * lSin(alpha * 0.01745f));
        float SyProj = lAbs(Sx * lCos(alpha * 0.01745f)) + lAbs(Sy * lSin(alpha * 0.01745f));

        // Magnitude = 0.5 × C × 0.125 × V² × area; Cy 1.83, Vb2Mag 100 and area 1 give about 11.4.
        Y = FyDir * 0.5f * Cy * 0.125f * Vb2Mag * SxProj;
        X = FxDir * 0.5f * Cx * 0.125f * Vb2Mag * SyProj;

        // Moment scale grows with airspeed: 0.375 at rest and 0.75 at Vb2Mag 100.
        float localLift = 6f* (Vb2Mag + 100f) * 0.000625f;
        
        // Pitch control gain is 4 up to |alpha| 15° and falls to 2.8 from |alpha| 40.7°, reducing
        // authority at high angles.
        float dampingFactor = 4 * Mathf.Clamp(60f / (lAbs(alpha) + 45f), 0.7f, 1f);

        // Tail damping opposes the pitch rate and grows with its square: -0.25 × ωz² for ωz ≥ 0
        // and +0.25 × ωz² for ωz < 0.
        float tailStabilization = -1f * 0.25f;

        if (omega.z < 0)
        {
            tailStabilization = 0.25f;
        }

        float tailStab = tailStabilization * omega.z*omega.z ;

        // standupTorque is nonzero only while PlayerStandUp rights the body.
        M.z = (tailStab) + localLift * getLUT(ref LUT_Mz, ref LUT_Mz_a, alpha) - dampingFactor * pitchAxis + standupTorque;

        

        // Within 2.5 units of z = 0, a centring force of up to 5 pushes the body toward the centre
        // line (z = 0.3 gives 3), with a dead zone inside 0.02.
        float slipForce = 0f;
        if (lAbs(currentZ) < 2.5f)
        {
            slipForce = Mathf.Clamp(currentZ * 10f, -5f, 5f);
        }

        if (lAbs(currentZ) < 0.02f)
        {
            slipForce = 0;
        }

        // Full roll gives 100 units of lateral force, damped by 20 × lateral speed.
        Z.z = Zforce * 1000f - 20f * Ve.z - slipForce;

        // New random turbulence every step, smoothed 25% per step.
        turb.x = Random.Range(-100f, 100f);
        turb.y = Random.Range(-100f, 100f);
        turb.z = Random.Range(-50f, 50f);

        atmTurb = Vector3.Lerp(atmTurb, turb, 0.25f);

        switch (flightPhase)
        {
            // No aerodynamic forces on the ground. Run force runAxis × (100 - 10 × VeMag) fades to
            // 0 at speed 10. The body tilts from 90° at rest to 20° at speed 8.75 and above, and a
            // reverse flag latched at near-zero speed keeps it upright when running backwards.
            case FlightPhases.ready:
                {
                    X = Vector3.zero;
                    Vector3 angles = Vector3.zero;
                    float zAngle = Mathf.Clamp(VeMag * 8f, 0f, 70f);
                    angles.z = 90f - zAngle;

                    X.x = runAxis * (100f - 10f*VeMag);

                    if (runAxis > 0 && VeMag < 0.1f) isReverse = false;
                    if (runAxis < 0 && VeMag < 0.1f) isReverse = true;
                    if (isReverse)
                    {
                        angles.z = 90f;
                        zAngle = 0f;
                    }

                    // Ground phases drop the altitude reference so holding starts fresh on the
                    // next flight.
                    hRef = 9999;

                    rollNoize = 0;

					target.AddForce(X, ForceMode.Force);
					target.rotation = Quaternion.Lerp(target.rotation, Quaternion.Euler(angles), 0.1f);
                    tailAngle = Mathf.Lerp(tailAngle, 0.3f * zAngle, 0.1f);
                    break;
				}
			// Only torque is applied; M includes standupTorque as well as the aerodynamic moment.
			case FlightPhases.standup:
			{
                hRef = 9999;

                rollNoize = 0;
                target.AddRelativeTorque(M);
                break;
			}
            case FlightPhases.crash:
                {
                    hRef = 9999;

                    break;
                }
            // Aerodynamic forces without torque or the extra body force.
            case FlightPhases.touchdown:
                {
                    hRef = 9999;

                    rollNoize = 0;
                    target.AddForce(X + Y + Z + atmTurb, ForceMode.Force);
                    break;
                }
        // Flight and airborn phases get the full force, torque and extra body force, with roll
        // noise eased toward a mean CastVbodyRay refreshes.
        default:
            {

                rollNoize = Mathf.Lerp(rollNoize, rollNoizeMean, 0.05f);

                target.AddRelativeTorque(M);
                target.AddForce(X + Y + Z + atmTurb, ForceMode.Force);
                target.AddRelativeForce(xForce);
                tailAngle = Mathf.Lerp(tailAngle, -30f*pitchAxis -10f, 0.1f);
                break;
            }
        }

        // Scales the animation angle down below Vb2Mag 0.5, so a near-still body does not show
        // large alpha swings.
        alpha_lerp = -alpha * Mathf.Clamp(2f * (Vb2Mag), 0f, 1f);

        Vector3 Ve_temp = Ve;
        Ve_temp.z = 0f;
        Ve_lerp = Vector3.Lerp(Ve_lerp, Ve_temp, 0.05f);

        // The spawner sits 3 smoothed-velocity lengths ahead in the x/y plane.
        spawner.position = target.transform.position + 3f * Ve_lerp;
        spawner.rotation = target.transform.rotation;

        // Energy maps to lift: E 0 gives 0.614, E 10 gives 0.838, and about E 50 and above reaches
        // the 1.0 cap.
        E = Mathf.Clamp(E, 0f, 100f);
        kLift = (Mathf.Clamp((Mathf.Log(E*16f + 24f) + 2.4f) * 11f, 60f, 100f)) * 0.01f;

        // Game-time seconds: the fixed step scaled by timeScale.
        roundTime += fixedInterval*Time.timeScale;

        // sound
        windSound.volume = 0.2f + lAbs(lSin(alpha * Mathf.Deg2Rad))*0.000625f*Vb2Mag;
        // Pitch rises with airspeed squared: 20 m/s gives 0.8 + 0.373 ≈ 1.17.
        windSound.pitch = 0.8f + 0.0009325f * Vb2Mag;
    }

    #region voices
    /// <summary>
    /// Random.Range with int bounds gives 0 or 1. Clearing makeAngry consumes the request that
    /// SoundWarnings polls for.
    /// </summary>
    public void MakeAngry()
    {
        int angryType = Random.Range(0, 2);
        animBody.SetFloat(animID_angryType, angryType);
        animBody.SetTrigger(animID_angry);
        sounds.StartAngry();
        makeAngry = false;
    }

    /// <summary>
    /// Every 0.1 s: above airspeed 10, alpha over 25° plays warning 2 and pauses 2 s, and alpha
    /// over 35° also plays warning 1 after that pause.
    /// </summary>
    IEnumerator SoundWarnings()
    {
        while (true)
        {
            if (VbMag > 10f)
            {
                if (alpha > 25f)
                {
                    sounds.StartWarn(2);
                    yield return new WaitForSeconds(2f);
                }

                if (alpha > 35f)
                {
                    sounds.StartWarn(1);
                    yield return new WaitForSeconds(2f);
                }
            }

            if (makeAngry)
            {
                MakeAngry();
            }

            yield return new WaitForSeconds(0.1f);
        }
    }
    #endregion



    /// <summary>
    /// Starts the PlayerStandUp sequence.
    /// </summary>
    public void AnimTrigStandUp()
    {
        StartCoroutine(PlayerStandUp());
    }

    public void ScaryEnable() {
        animBody.SetTrigger(animID_scary);
    }

    /// <summary>
    /// Disables running and waits until speed drops to 0.01 before triggering the standup
    /// animation. Below E 10 it stops there, leaving the phase unchanged. Otherwise high angular
    /// drag and a torque of 30 turn the body until its up axis is at least 89° from world up, with
    /// the model compensated for floor tilt. It then restores drag and grounded constraints, enters
    /// ready phase and counts a landing.
    /// </summary>
    IEnumerator PlayerStandUp()
    {
        forbidRun = 0f;
        while (VeMag > 0.01f)
        {
            yield return new WaitForSeconds(0.05f);
        }
        
        animBody.SetFloat(animID_energy, E);
        animTail.SetFloat(animID_energy, E);

        animBody.SetTrigger("trigStandUp");
        animTail.SetTrigger("trigStandUp");

        if (E < 10f) yield break;

        flightPhase = FlightPhases.standup;
        target.angularDrag = 30f;
        standupTorque = 30f;

        posLerpConst = 0.1f;

        float angle = 0f;

        while (angle < 89f)
        {
            angle = Vector3.Angle(target.transform.up, Vector3.up);
            
            yield return new WaitForSeconds(0.01f);
            standupModelRotZ = 90f - angle - (360f - masterFloor.localRotation.eulerAngles.x);
        }

        standupTorque = 0;
        target.angularDrag = 0.05f;

        target.constraints = groundedConstraints;

        standupModelRotZ = 0f;
        flightPhase = FlightPhases.ready;
        landingsCount++;
        yield break;
    }

    void TouchShiftClear()
    {
        touchShiftSet = Vector3.up * 0.05f;
    }

    /// <summary>
    /// Raises the model offset target to val and restores the default after time seconds via
    /// Invoke, so each call schedules its own clear.
    /// </summary>
    void TouchShiftSet(float val, float time)
    {
        touchShiftSet = val * Vector3.up;
        Invoke("TouchShiftClear", time);
    }

    /// <summary>
    /// Crash phase applies no forces in FixedUpdate, leaving the body to the physics engine.
    /// </summary>
    public void trigCrashLanding()
    {

        flightPhase = FlightPhases.crash;
    }
    /// <summary>
    /// Nuts are ignored here because triggers handle them. In ready phase a contact only arms the
    /// final landing and dust. Otherwise the touchdown is graded: descent slower than 2.5 with
    /// alpha over 10° and a soft landing still allowed means ready; the other cases cost 5, 3 or
    /// the full speed in energy (Ve.y -6 at speed 12 costs 12). Any non-soft contact blocks soft
    /// landing until AfterAirborn completes.
    /// </summary>
    void OnCollisionEnter(Collision coll)
    {
        int colLayer = coll.gameObject.layer;
        if (colLayer == layerNuts) return;
        dustParticle.enableEmission = true;

        if (colLayer == layerFinal)
        {
            lastLandingArmed = true;
        }

        // touch type

        if (flightPhase == FlightPhases.ready) return; 
        flightPhase = FlightPhases.touchdown;

        if (Ve.y > -2.5f && alpha > 10f && clearLandingPossible)
        {
            touchType = TouchdownTypes.soft;
            flightPhase = FlightPhases.ready;
            posLerpConst = 0.1f;
            forbidRun = 1f;
            target.constraints = groundedConstraints;
            animBody.SetInteger(animID_touchType, 1);
            animTail.SetInteger(animID_touchType, 1);
            TouchShiftSet(0.4f, 0.4f);
            landingsCount++;
        }

        else if (Ve.y > -4f && alpha > -20)
        {
            clearLandingPossible = false;
            touchType = TouchdownTypes.body;
            animBody.SetInteger(animID_touchType, 2);
            animTail.SetInteger(animID_touchType, 2);
            TouchShiftSet(0.2f, 0.2f);
            sounds.StartImpact();
            E -= 5;
        }
        else if (Ve.y > -5f && VeMag < 8)
        {
            clearLandingPossible = false;
            touchType = TouchdownTypes.body;
            animBody.SetInteger(animID_touchType, 2);
            animTail.SetInteger(animID_touchType, 2);
            TouchShiftSet(0.2f, 0.2f);
            sounds.StartImpact();
            E -= 3;
        }
        else
        {
            clearLandingPossible = false;
            TouchShiftSet(0.2f, 0.2f);
            touchType = TouchdownTypes.body;
            animBody.SetInteger(animID_touchType, 3);
            animTail.SetInteger(animID_touchType, 3);
            sounds.StartImpact();
            E -= VeMag;
        }
    }

    /// <summary>
    /// In ready phase the squirrel becomes airborne only if no ground lies within 5 units below, so
    /// rolling over bumps keeps it on the ground. Any other phase switches to airborn.
    /// </summary>
    void OnCollisionExit(Collision coll)
    {
        if (coll.gameObject.layer == layerNuts)  return;
        lastLandingArmed = false;
        dustParticle.enableEmission = false;

        // exit landing
        if (flightPhase == FlightPhases.ready)
        {
            if (!Physics.Raycast(target.position, Vector3.down, out groundHit, 5f)) 
            {
                flightPhase = FlightPhases.flight;
                touchType = TouchdownTypes.idle;
                animBody.SetInteger(animID_touchType, 0);
                animTail.SetInteger(animID_touchType, 0);
                target.constraints = flyConstraints;
                StartCoroutine(AfterAirborn());
            }

        }
        else
        {
            flightPhase = FlightPhases.airborn;
            touchType = TouchdownTypes.idle;
            animBody.SetInteger(animID_touchType, 0);
            animTail.SetInteger(animID_touchType, 0);
        }
    }

    bool afterAirbornProcess = false;

    /// <summary>
    /// Eases posLerpConst from 0.1 toward 1.1 by 1% per 0.01 s step; the gap shrinks from 1.0 to
    /// 0.6 in about 51 steps. It then enters flight and allows soft landings again.
    /// </summary>
    IEnumerator AfterAirborn()
    {
        // One easing at a time: the ground poll asks again every 0.1 s while the phase stays.
        if (afterAirbornProcess) yield break;
        afterAirbornProcess = true;
        while (posLerpConst < 0.5f)
        {
            posLerpConst = Mathf.Lerp(posLerpConst, 1.1f, 0.01f);
            yield return new WaitForSeconds(0.01f);
        }
        afterAirbornProcess = false;
        flightPhase = FlightPhases.flight;
        touchType = TouchdownTypes.idle;
        posLerpConst = 1f;

        clearLandingPossible = true;
        yield break;
    }

    bool clearLandingPossible = true;

    /// <summary>
    /// Every 0.1 s, casts 5 units down. groundProximity = -0.25 × (5 - d) clamped to [-1, 0] and is
    /// left unchanged while diving; ground effect adds up to 0.5 inside 2 units (d 0.5 gives
    /// 1.495); fast flight within 4 units adds (4 - d) × 0.1 per poll to proxFlying. With no ground
    /// in range, ground phases switch to flight constraints and start AfterAirborn.
    /// </summary>
    IEnumerator CastVerticalRay()
    {
        while (true)
        {
            if (Physics.Raycast(target.position, Vector3.down, out groundHit, 5f))
            {
                if (groundHit.collider.gameObject.layer != layerNuts)
                {
                    if (touchType == TouchdownTypes.body && VeMag < 0.01f)
                    {
                        touchType = TouchdownTypes.idle;
                    }

                    if (!isDiveEnabled)
                    {
                        groundProximity = Mathf.Clamp(-0.25f * (2f + 3f - groundHit.distance), -1f, 0f);
                    }
                    groundEffectMul = Mathf.Clamp(0.33f * (2f - groundHit.distance), 0f, 0.5f) + 1f;
                    if (VbMag > 15f)
                    {
                        proxFlying += Mathf.Clamp(4f - groundHit.distance, 0f, 5f)*0.1f;
                    }
                }
            }
            else
            {
                groundProximity = 0f;
                groundEffectMul = 1f;

                if (flightPhase == FlightPhases.ready || flightPhase == FlightPhases.airborn || flightPhase == FlightPhases.touchdown)
                {
                    animBody.SetInteger(animID_touchType, 0);
                    animTail.SetInteger(animID_touchType, 0);
                    StartCoroutine(AfterAirborn());
                    target.constraints = flyConstraints;
                }
            }

            if (gameState != GameState.progress)
                yield break;
            yield return new WaitForSeconds(0.1f);
        }
        
    }

    /// <summary>
    /// Every 0.1 s, casts ahead along velocity for 2.5 × airspeed. A non-nut hit brakes with 0.1 ×
    /// (VbMag - 20), starting at 20 and full at 30; a nut hit leaves brakeValue unchanged. The roll
    /// noise mean gets a new value every third poll.
    /// </summary>
    IEnumerator CastVbodyRay()
    {
        int noizeByp = 1;
        while (true)
        {
            if (Physics.Raycast(target.position, Ve.normalized, out obstacleHit, VbMag * 2.5f))
            {
                isVbRay = true;
                if (obstacleHit.collider.gameObject.layer != layerNuts)
                {
                    brakeValue = Mathf.Clamp(0.1f * (VbMag - 20f), 0f, 1f);
                }
            }
            else
            {
                isVbRay = false;
                brakeValue = 0f;
                brakeSin = 0f;
            }

            if (noizeByp < 0)
            {
                rollNoizeMean = Random.Range(-10f, 10f);
                noizeByp = 1;
            }
            else
            {
                noizeByp--;
            }


            if (gameState != GameState.progress)
                yield break;
            yield return new WaitForSeconds(0.1f);
        }

    }

    /// <summary>
    /// Uses the last CastVbodyRay hit; isVbRay guards that obstacleHit is current. Each scare
    /// pauses polling for 2 s.
    /// </summary>
    IEnumerator IProccessScary()
    {
        while (true)
        {
            if (isVbRay && obstacleHit.collider.gameObject.layer != layerNuts && VbMag > 20f) {
                int scaryType = sounds.StartScary();
                animBody.SetFloat(animID_scaryType, scaryType);
                animBody.SetTrigger(animID_scary);
                
				yield return new WaitForSeconds(2f);
            }

            if (gameState != GameState.progress)
                yield break;

            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Desktop only: exits at once on Android and iOS. Otherwise the held Jump button sets dive on
    /// each poll, overriding the UI dive state.
    /// </summary>
    IEnumerator DiveCheckButton()
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) yield break;
        while (true)
        {
            if (Input.GetButton("Jump"))
            {
                isDiveEnabled = true;
                rocketValue = 1f;
            }
            else
            {
                isDiveEnabled = false;
                rocketValue = 0f;
            }
            yield return new WaitForSeconds(0.1f);
        }
    }


    /// <summary>
    /// While isLaser is set, LateUpdate keeps both line endpoints updated.
    /// </summary>
    public void LaserPressed()
    {
        isLaser = true;
        laserRenderer.gameObject.SetActive(true);
        laserRendererLast.gameObject.SetActive(true);
        sounds.laserPlay();
    }

    public void LaserReleased()
    {
        isLaser = false;
        laserRenderer.gameObject.SetActive(false);
        laserRendererLast.gameObject.SetActive(false);
    }

    public void DivePressed()
    {
        sounds.clickPlay();
        isDiveEnabled = true;
        rocketValue = 1f;
        ui.setDive(true);
    }

    public void DiveReleased()
    {
        isDiveEnabled = false;
        rocketValue = 0f;
        ui.setDive(false);
    }

    /// <summary>
    /// Same as DivePressed, plus a blinking dive indicator.
    /// </summary>
    public void DiveDblClick()
    {
        sounds.clickPlay();
        isDiveEnabled = true;
        rocketValue = 1f;
        ui.setDive(true);
        StartCoroutine(ui.blinkDive());
    }

    /// <summary>
    /// Non-nut triggers crossed above speed 20 count as fly-bys, and the sound uses the speed.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        int colLayer = other.gameObject.layer;
        if (colLayer == layerNuts || colLayer == badNutLayer)
        {
            NutPicked(other);
        }
        else
        {
            if (VeMag > 20f)
            {
                flyByCount++;
                sounds.StartFlyBy(VeMag);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
    }

    /// <summary>
    /// state is not read. Applies 100 units of forward body force and schedules its removal 20 s
    /// later.
    /// </summary>
    void RocketPicked(bool state)
    {
        xForce.x = 100;
        Invoke("RocketOff", 20f);
    }

    void RocketOff()
    {
        xForce = Vector3.zero;
    }

    /// <summary>
    /// Fires the poison animation once per bad nut, because NutPicked sets the flag and this clears
    /// it.
    /// </summary>
    public void TrigPoisoned()
    {
        if (isPoisoned)
        {
            animBody.SetTrigger(animID_poisoned);
            isPoisoned = false;
        }
    }

    /// <summary>
    /// A bad nut is skipped during a barrel roll, including its eat animation; otherwise it costs 8
    /// energy and cuts lift to 0.2 until recovery. A good nut adds 8 energy, which FixedUpdate
    /// clamps to 100.
    /// </summary>
    public void NutPicked(Collider coll)
    {
        if (coll.gameObject.layer == badNutLayer)
        {
            if (rotationProcess) return;
            E -= 8;
            badNuts++;
            isPoisoned = true;
            kPoison = 0.2f;
            StartCoroutine(RetFromPoisoned());
        }
        else
        {
            nuts++;
            E += 8;
            isPoisoned = false;
            ui.setNuts(nuts, nutsSpawned);
        }
        animBody.SetTrigger(animID_eat);
        sounds.StartChomp();
    }

    public void boostPerkEnable()
    {
    }

    IEnumerator boostPerkCoroutine()
    {
        yield break;
    }

    /// <summary>
    /// After 1 s, kPoison eases toward 1.1 by 1% per 0.01 s; from 0.2 it reaches 1 in about 219
    /// steps and is then set to exactly 1.
    /// </summary>
    IEnumerator RetFromPoisoned()
    {
        sounds.StartPoisoned();
        yield return new WaitForSeconds(1f);
        while (kPoison < 1f)
        {
            kPoison = Mathf.Lerp(kPoison, 1.1f, 0.01f);
            yield return new WaitForSeconds(0.01f);
        }
        kPoison = 1;
        
        yield break;
    }

    public void NutSpawned()
    {
        ui.setNuts(nuts, nutsSpawned);
    }

    /// <summary>
    /// Switches the minimap zoom between 0.25 and 0.125.
    /// </summary>
    public void ToggleMinimapScale()
    {
        if (minimapScale > 0.13f)
        {
            minimapScale = 0.125f;
        }
        else
        {
            minimapScale = 0.25f;
        }
        sounds.clickPlay();
    }

    /// <summary>
    /// Every 0.1 s during progress: updates UI readouts and the minimap offset, where x 2560 at
    /// scale 0.25 gives 0.5 - 0.0625 = 0.4375. It then ends the round as a failure if the squirrel
    /// is below the terrain margin at x/10, below y 20, or past x 5100.
    /// </summary>
    IEnumerator InterfaceUpdate()
    {
        while (gameState == GameState.progress)
        {
            ui.setSpd(VbMag, VeMag, Ve.y, alpha);
            ui.setEnergy(E);
            ui.setFlyBy(landingsCount, flyByCount, proxFlying);
            ui.setPosIndy(Mathf.Clamp(target.transform.position.z, -9.9f, 9.9f));
            ui.setWind(wind.magnitude);

            // minimap update
            Vector4 scalePos = Vector4.zero;
            scalePos.x = minimapScale;
            scalePos.y = minimapScale;
            scalePos.z = target.position.x / 5120f - 0.25f * scalePos.x;
            scalePos.w = target.position.y / 5120f - 0.75f * scalePos.y;
            minimap.SetVector(shadPropID, scalePos);

            if (flightPhase == FlightPhases.ready)
            {
                shadowMat.SetFloat(shadPropShadowID, 0.5f);
            }
            else
            {
                shadowMat.SetFloat(shadPropShadowID, 0f);
            }

            float xMargin = target.position.x;
            float yMargin = target.position.y;

            if (CreateWorld.marginHeight[(int)(xMargin * 0.1f)] > yMargin || yMargin < 20 || (xMargin > 5100f))
            {
                GameOver(GameState.failEnd);
                yield break;
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Setting gameState stops the polling coroutines at their next check and freezes wind
    /// sampling; a fail also fixes the camera in place.
    /// </summary>
    public void GameOver(GameState state)
    {
        if (state == GameState.successEnd)
        {
            ui.setFinalScreen(true, nuts, badNuts, nutsSpawned, landingsCount, flyByCount, proxFlying);
        }
        if (state == GameState.failEnd)
        {
            sounds.FlyAway();
            ui.setFinalScreen(false, nuts, badNuts, nutsSpawned, landingsCount, flyByCount, proxFlying);
            mainCam.GetComponent<CamSmoothFollow>().isFixedToPos = true;
        }

        gameState = state;
    }

    float Zforce = 0f;

    float alpha_lerp;

    /// <summary>
    /// Clamped to 0..100 each physics step and mapped to the lift factor kLift.
    /// </summary>
    public float E; // energy level 0-100

    float roundTime = 0f;
    float fixedInterval = 0.02f;

    float kLift = 1f;
    float kSpeedUpX = 1f;
    float kSpeedUpY = 1f;

    float modelRotX = 0f;
    /// <summary>
    /// Barrel-roll angle in radians, 0 when no roll is in progress.
    /// </summary>
    float modelFullRotX = 0f;

    float tailAngle = 0f;

    float rollNoize = 0;
    float rollNoizeMean = 0;

    float pitchAxis = 0;
    float rollAxis = 0;
    float runAxis = 0;

    float rocketMode = 0;
    float rocketModeAnimBody = 0;
    float rocketModeAnimTail = 0;

	float groundProximity = 0;
	float brakeValue = 0;
    float brakeTailRotation = 0f;


    bool isDiveEnabled = false;

    /// <summary>
    /// Recomputed at the start of every FixedUpdate and read by LateUpdate and the coroutines.
    /// </summary>
    float Vb2Mag, VbMag, VeMag;

    float standupTorque = 0;
    float standupModelRotZ = 0f;

    bool isReverse = false;

    float minimapScale = 0.25f;

    AnimatorStateInfo currentState;
    RigidbodyConstraints flyConstraints;
    RigidbodyConstraints groundedConstraints;

    #region prop IDs

    int shadPropID;
    int shadPropShadowID;

    #endregion

    #region PIDs
    float pidI = 0;
    float pidP = 0;
    float pidD = 0;

    float hPidI = 0;
    float hPidP = 0;
    float hPidD = 0;

    float hRef = 9999;

    /// <summary>
    /// Degrees; aProjPrev holds the previous step's value for the derivative term.
    /// </summary>
    float aProj, aProjPrev;
    #endregion

    float brakeSin = 0;

    static int layerGround;
    static int layerNuts;
    static int layerFinal;

    public ParticleSystem dustParticle;
}
