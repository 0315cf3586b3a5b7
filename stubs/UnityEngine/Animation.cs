// Stand-in for the engine (Unity is not rebuilt): animators, legacy animations and audio keep what
// they are told; nothing is animated or heard.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int nameHash;
        public bool IsName(string name) { return nameHash == Animator.StringToHash(name); }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly HashSet<int> triggers = new HashSet<int>();
        AnimatorStateInfo state;
        public float speed = 1f;

        /// <summary>A stable hash of a parameter or state name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void SetFloat(int id, float value) { floats[id] = value; }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public float GetFloat(string name) { float v; floats.TryGetValue(StringToHash(name), out v); return v; }
        public void SetInteger(int id, int value) { ints[id] = value; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public int GetInteger(string name) { int v; ints.TryGetValue(StringToHash(name), out v); return v; }
        /// <summary>
        /// Triggers are only ever added to this set and never cleared, unlike Unity, where a
        /// trigger resets once a transition consumes it.
        /// </summary>
        public void SetTrigger(int id) { triggers.Add(id); }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>For a trigger: whether it has been set.</summary>
        public bool GetBool(string name) { return triggers.Contains(StringToHash(name)); }
        public void Play(string stateName) { state.nameHash = StringToHash(stateName); }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationState
    {
        public string name;
        public float normalizedTime;
        public float speed = 1f;
    }

    /// <summary>Legacy animation: an AnimationState per clip name, made when first asked for.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        string playing;

        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                // An unknown name makes a new state here, unlike Unity, where the indexer gives
                // null for a clip the component does not have.
                if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState { name = name };
                return s;
            }
        }

        /// <summary>
        /// fadeLength and mode are ignored, and the switch happens at once. Unity instead blends
        /// over fadeLength, with the old clip still playing while it fades out.
        /// </summary>
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { playing = this[animation].name; }
        public bool IsPlaying(string name) { return playing == name; }
        public IEnumerator GetEnumerator() { return new List<AnimationState>(states.Values).GetEnumerator(); }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float pitch = 1f;
        public float minDistance = 1f;
        float startsAt = -1f;

        public void Play() { PlayDelayed(0f); }
        public void PlayDelayed(float delay) { startsAt = Time.time + delay; }

        /// <summary>From the start of the play (after its delay) to the end of the clip, or for ever when looping.</summary>
        public bool isPlaying
        {
            get { return startsAt >= 0f && Time.time >= startsAt && clip != null && (loop || Time.time < startsAt + clip.length); }
        }
    }
}
