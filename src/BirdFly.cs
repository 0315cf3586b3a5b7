/*
 * Drives a pooled bird that flies straight ahead, squeaks when spawned and returns itself to the
 * "Birds" pool. Awake builds one AudioSource per clip. OnSpawned resets the turn and the check
 * counter and schedules CheckVisibility, which reschedules itself while the renderer is visible. A
 * trigger contact sets a rotation that FixedUpdate then applies on every physics step, and it
 * plays a chomp.
 */
using UnityEngine;

public class BirdFly : MonoBehaviour {

    private Renderer ren;

    public AudioClip[] chomps;
    private AudioSource[] chompsAud;

    public AudioClip[] squeaksClips;
    private AudioSource[] squeaksAudio;

    /// <summary>
    /// Visibility checks left before a forced despawn. With 5, checks run at 3, 5, 7, 9 and 11
    /// seconds, so a bird lives at most 11 seconds after spawning.
    /// </summary>
    int tout = 5;
    Quaternion rot = Quaternion.identity;

    void Awake() {
        ren = this.GetComponentInChildren<Renderer>();

        foreach (AnimationState state in animation) {
            state.speed = 2;
        }

        chompsAud = new AudioSource[chomps.Length];
        for (int i=0;i<chomps.Length;i++) {
            chompsAud[i] = AddAudio( chomps[i], false, false, 1.0f, 5.0f );
        }	

	    squeaksAudio = new AudioSource[squeaksClips.Length];
		for (int i=0;i<squeaksClips.Length;i++) {
			squeaksAudio[i] = AddAudio( squeaksClips[i], false, false, 1.0f, 10.0f );
		}
	}

    void OnSpawned()
    {	//komunikaty
        // Range excludes its upper bound, so startI lies in 1..Length-2 and all three neighbouring
        // indices stay in range; at least three squeak clips are needed.
        int startI = Random.Range(1, squeaksAudio.Length-1);
        squeaksAudio[startI-1].PlayDelayed(1.0f);
        squeaksAudio[startI].PlayDelayed(2.0f);
        squeaksAudio[startI+1].PlayDelayed(3.0f);

        rot = Quaternion.identity;
        // A reused bird counts its visibility checks anew.
        tout = 5;

        Invoke("CheckVisibility", 3);
    }

    AudioSource AddAudio(AudioClip clip, bool loop, bool playAwake, float vol, float dist) {
        AudioSource audSource = gameObject.AddComponent("AudioSource") as AudioSource;
        audSource.clip = clip;
        audSource.loop = loop;
        audSource.playOnAwake = playAwake;
        audSource.volume = vol;
        audSource.minDistance = dist;
        return audSource;
    }

    void FixedUpdate()
    {
        rigidbody.position += 30.0f * transform.forward * Time.fixedDeltaTime;
        rigidbody.rotation *= rot;
    }

    void OnTriggerEnter(Collider other) {
       rot = Quaternion.Euler(-1.0f, 0.0f, 0.5f);
       int num = Mathf.Clamp (Random.Range (0, chomps.Length), 0, chomps.Length - 1);
       chompsAud[num].Play();
    }

    void CheckVisibility()
    {
        tout--;
        if (tout <= 0) {
            PathologicalGames.PoolManager.Pools["Birds"].Despawn(this.transform);
        } else {
        
            if (ren.isVisible) {
                Invoke("CheckVisibility", 2);
            } else {
                PathologicalGames.PoolManager.Pools["Birds"].Despawn(this.transform);
            }
        }
    }
}
