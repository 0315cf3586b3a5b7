/*
 * Owns the game's sound sources. Start adds one AudioSource per assigned clip to this object, each
 * with minimum distance 50, and starts one of two looping music tracks silently. Update then
 * copies the static musicVolume into both music sources every seventh frame, so other code sets
 * the volume through that field. The public play methods pick a clip, often pseudo-randomly, and
 * play it; the array-based ones index fixed slots, so each array needs enough clips.
 */
using UnityEngine;

public class SquirrelSound : MonoBehaviour {

	public AudioClip[] chompsClips;
	private AudioSource[] chompsAudio;

	public AudioClip[] poisonClips;
	private AudioSource[] poisonAudio;

	public AudioClip[] scaryClips;
	private AudioSource[] scaryAudio;

	public AudioClip[] impactClips;
	private AudioSource[] impactAudio;

	public AudioClip[] boostClips;
	private AudioSource[] boostAudio;

	public AudioClip[] warnClips;
	private AudioSource[] warnAudio;

	public AudioClip flyByClip;
	private AudioSource flyByAudio;

	public AudioClip angryClip;
	private AudioSource angryAudio;

	public AudioClip minimapClip;
	private AudioSource minimapAudio;

	public AudioClip flyawayClip;
	private AudioSource flyawayAudio;

    public AudioClip laserClip;
    private AudioSource laserAudio;

    public AudioClip[] turnClips;
    private AudioSource[] turnAudio;

    public AudioClip[] musicClips;
    private AudioSource[] musicAudio;
    public static float musicVolume;
    private int prevPlayNum;
    private int turnNum;

    /// <summary>
    /// Counts down 6..0, and the volume refresh runs when it reaches 0, once per seven frames.
    /// </summary>
    private int count = 6;

	AudioSource AddAudio (AudioClip clip, bool loop, bool playAwake, float vol) {
		AudioSource audSource = gameObject.AddComponent("AudioSource") as AudioSource;
		audSource.clip = clip;
		audSource.loop = loop;
		audSource.playOnAwake = playAwake;
		audSource.volume = vol;
		audSource.minDistance = 50.0f;
		return audSource;
	}

	void Start () {

		chompsAudio = new AudioSource[chompsClips.Length];
		for (int i=0;i<chompsClips.Length;i++) {
			chompsAudio[i] = AddAudio( chompsClips[i], false, false, 1.0f );
		}

		poisonAudio = new AudioSource[poisonClips.Length];
		for (int i=0;i<poisonClips.Length;i++) {
			poisonAudio[i] = AddAudio( poisonClips[i], false, false, 1.0f );
		}

		scaryAudio = new AudioSource[scaryClips.Length];
		for (int i=0;i<scaryClips.Length;i++) {
			scaryAudio[i] = AddAudio( scaryClips[i], false, false, 1.0f );
		}

		impactAudio = new AudioSource[impactClips.Length];
		for (int i=0;i<impactClips.Length;i++) {
			impactAudio[i] = AddAudio( impactClips[i], false, false, 1.0f );
		}

	//BOOSTOWANIE
		boostAudio = new AudioSource[boostClips.Length];
		for (int i=0;i<boostClips.Length;i++) {
			boostAudio[i] = AddAudio( boostClips[i], false, false, 1.0f );
		}

	//OSTRZEZENIA
		warnAudio = new AudioSource[warnClips.Length];
		for (int i=0;i<warnClips.Length;i++) {
			warnAudio[i] = AddAudio( warnClips[i], false, false, 1.0f );
		}

		musicAudio = new AudioSource[musicClips.Length];
		for (int i=0;i<musicClips.Length;i++) {
			// Music loops and starts at volume 0; Update raises it to musicVolume.
			musicAudio[i] = AddAudio( musicClips[i], true, false, 0.0f );
		}


		flyByAudio = AddAudio(flyByClip, false, false, 1.0f);
		angryAudio = AddAudio(angryClip, false, false, 1.0f);
		minimapAudio = AddAudio(minimapClip, false, false, 1.0f);
		flyawayAudio = AddAudio(flyawayClip, false, false, 1.0f);
        laserAudio = AddAudio(laserClip, false, false, 1.0f);

        turnAudio = new AudioSource[turnClips.Length];
        for (int i = 0; i < turnClips.Length; i++)
        {
            turnAudio[i] = AddAudio(turnClips[i], false, false, 0.3f);
        }

        //randomly start 1 of the 2 music tracks
        Random.seed = (int)(Time.time*1000.0f);
        // Range(0,100) yields 0..99, so 51..99 choose track 1 and 0..50 choose track 0, slightly
        // favouring track 0.
        int num = Random.Range(0,100);
        if (num > 50) {
            num = 1;
        } else {
            num = 0;
        }
        musicAudio[num].volume=0.0f;
        musicAudio[num].PlayDelayed(2.0f);

	}


    void Update() {

        if (count == 0) {
            musicAudio[0].volume = SquirrelSound.musicVolume;
            musicAudio[1].volume = SquirrelSound.musicVolume;
            count = 6;
        } else {
            count -=1;
        }

    }

	public void StartPoisoned() {
		// Random 0..99 times 0.0305 gives 0..3.02, which is clamped to 2 and truncated: 0..32
		// plays clip 0, 33..65 clip 1 and 66..99 clip 2. Scary, impact and chomp sounds use the
		// same mapping, so those arrays need three clips.
		int playNum = (int)Mathf.Clamp ( Random.Range (0, 100) * 0.0305f , 0.0f, 2.0f );
		poisonAudio[playNum].PlayDelayed(0.3f);
		poisonAudio[playNum].pitch=1.25f;
	}

	public int StartScary() {
		int playNum = (int)Mathf.Clamp ( Random.Range (0, 100) * 0.0305f , 0.0f, 2.0f );
		scaryAudio[playNum].Play();
        // The chosen index is returned so the caller knows which clip plays.
        return playNum;
	}

	public void StartImpact() {
		int playNum = (int)Mathf.Clamp ( Random.Range (0, 100) * 0.0305f , 0.0f, 2.0f );
		impactAudio[playNum].Play();
	}

	public void StartBoost() {
		boostAudio[0].Play();
		boostAudio[0].volume = 0.5f;
	}

	public void StartWarn(int type) {
        int timeout = 10;
        int playNum = prevPlayNum;
        // Redraws up to ten times to avoid repeating the previous warning; if all ten draws match,
        // the repeat plays anyway.
        while (playNum == prevPlayNum) {
		    // With factor 0.04 and clamp 3, each quarter of 0..99 maps to one of four clips: 0..24
		    // to 0, 25..49 to 1, 50..74 to 2 and 75..99 to 3.
		    playNum = (int)Mathf.Clamp ( Random.Range (0, 100) * 0.04f , 0.0f, 3.0f );
            timeout -=1;
            if (timeout <= 0) {
                break;
            }
        }
		warnAudio[playNum].Play();
        prevPlayNum = playNum;
	}

	public void StartChomp() {
		int playNum = (int)Mathf.Clamp ( Random.Range (0, 100) * 0.0305f , 0.0f, 2.0f );
		chompsAudio[playNum].Play();
	}

	public void StartFlyBy(float spd) {
		// Pitch rises with speed: spd 25 gives 1.5, below about 16.7 it stays 1, and above about
		// 33.3 it stays 2.
		flyByAudio.pitch = Mathf.Clamp (spd*0.06f, 1.0f, 2.0f); 
		flyByAudio.Play();
	}

	public void StartAngry() {
		angryAudio.Play();
	}

	public void clickPlay() {
		minimapAudio.Play();	
	}

	public void FlyAway() {
		flyawayAudio.Play();
	}

    public void laserPlay()
    {
        laserAudio.Play();      
    }


    public void turnPlay()
    {
        turnAudio[turnNum].Play();

        // turnNum cycles 0, 1, 2, so the three turn clips play in order.
        if (turnNum < 2)
        {
            turnNum += 1;
        }
        else
        {
            turnNum = 0;
        }
    }





}
