// Unity stand-in: legacy Animation (states that run out their clip length in game time), Animator, clips, audio clips and sources, Android Java stubs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
    }

    public class Motion : Object
    {
    }

    /// <summary>A clip holds no curves here; only its length matters (settable, since no asset provides it).</summary>
    public sealed class AnimationClip : Motion
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }

        /// <summary>
        /// Poses nothing here; Unity applies the clip's curves to the object at the given time.
        /// </summary>
        public void SampleAnimation(GameObject go, float time)
        {
        }
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>
        /// Settable and empty until set here, while Unity fills it from the controller's states and
        /// makes it read-only.
        /// </summary>
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public sealed class AudioClip : Object
    {
    }

    /// <summary>Nothing is heard: a source holds its clip, volume and loop flag, and plays from Play until Stop.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Once started, isPlaying stays true until Stop even for a non-looping clip; in Unity it
        /// turns false when such a clip reaches its end.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }

    public sealed class AnimationState
    {
        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            this.clip = clip;
        }

        public string name { get; }
        public AnimationClip clip { get; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float length => clip != null ? clip.length : 0f;
    }

    /// <summary>Legacy animation: playing states advance by Time.deltaTime * speed and a Once clip stops at its end.</summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField] private List<AnimationClip> _clips = new List<AnimationClip>();
        [NonSerialized] private Dictionary<string, AnimationState> _states;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }

        private Dictionary<string, AnimationState> States
        {
            get
            {
                if (_states == null)
                {
                    _states = new Dictionary<string, AnimationState>();
                    foreach (AnimationClip c in _clips)
                    {
                        _states[c.name] = new AnimationState(c.name, c) { wrapMode = c.wrapMode };
                    }
                }
                return _states;
            }
        }

        public AnimationState this[string name] => States.TryGetValue(name, out AnimationState state) ? state : null;

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in States.Values)
                {
                    if (state.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsPlaying(string name) => this[name]?.enabled == true;

        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState other in States.Values)
            {
                other.enabled = false;
            }
            state.enabled = true;
            return true;
        }

        public void Stop(string name)
        {
            AnimationState state = this[name];
            if (state != null)
            {
                Stop(state);
            }
        }

        private static void Stop(AnimationState state)
        {
            state.enabled = false;
            state.time = 0f;
        }

        public IEnumerator GetEnumerator() => States.Values.GetEnumerator();

        private void Start()
        {
            if (playAutomatically && clip != null)
            {
                Play(clip.name);
            }
        }

        private void Update()
        {
            foreach (AnimationState state in States.Values)
            {
                if (!state.enabled)
                {
                    continue;
                }
                state.time += Time.deltaTime * state.speed;
                WrapMode mode = state.wrapMode == WrapMode.Default ? wrapMode : state.wrapMode;
                bool ended = state.speed >= 0f ? state.time >= state.length : state.time <= 0f;
                if (ended && (mode == WrapMode.Default || mode == WrapMode.Once))
                {
                    Stop(state);
                }
            }
        }
    }

    public sealed class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    }

    public class AndroidJavaObject : IDisposable
    {
        protected AndroidJavaObject()
        {
        }

        public void Call(string methodName, params object[] args) => throw NotAndroid();
        public ReturnType Call<ReturnType>(string methodName, params object[] args) => throw NotAndroid();
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => throw NotAndroid();
        public FieldType GetStatic<FieldType>(string fieldName) => throw NotAndroid();

        public void Dispose()
        {
        }

        private static Exception NotAndroid() => new NotSupportedException("Java objects are only available on Android.");
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            throw new NotSupportedException("AndroidJavaClass '" + className + "' is only available on Android.");
        }
    }
}

namespace UnityEngine.Experimental.Director
{
    public class AnimationPlayable
    {
    }

    public class AnimationMixerPlayable : AnimationPlayable
    {
    }
}
