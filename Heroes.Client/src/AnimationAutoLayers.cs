/*
 * Plays the clips referenced by the object's Animator controller by sampling them directly, and
 * switches the Animator itself off. Each clip that is played or given a length gets a State that
 * holds its own time, length and loop flag. Update advances the playing states, then
 * SampleAnimations poses the object from every state in list order, so a later state overrides an
 * earlier one on properties they share. Every public entry point calls Awake first, so the
 * component works even when it is called before Unity has run Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationAutoLayers : MonoBehaviour
{
    /// <summary>
    /// Holds every clip the controller references, or an empty array when there is no Animator;
    /// clip names are the keys for all lookups.
    /// </summary>
    private AnimationClip[] _clips;

    /// <summary>
    /// Holds states in sampling order; Play moves a clip's state to the end, so that clip is
    /// sampled last and wins.
    /// </summary>
    private List<State> _states = new List<State>();

    /// <summary>
    /// Playback record for one clip: Time runs from 0 up to CustomLength, which is a duration in
    /// seconds separate from the clip's real length.
    /// </summary>
    private class State
    {
        private AnimationClip _clip;
        private float _time;
        private float _customLength;
        private bool _playing;
        private bool _loop;

        public State(AnimationClip clip)
        {
            _clip = clip;
            // Starting at the clip's own length gives normal speed until SetAnimationLength
            // changes it.
            _customLength = clip.length;
        }

        public AnimationClip Clip
        {
            get
            {
                return _clip;
            }
        }

        public float Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
            }
        }

        public float CustomLength
        {
            get
            {
                return _customLength;
            }
            set
            {
                _customLength = value;
            }
        }

        public bool IsPlaying
        {
            get
            {
                return _playing;
            }
            set
            {
                _playing = value;
            }
        }

        public bool Loop
        {
            get
            {
                return _loop;
            }
            set
            {
                _loop = value;
            }
        }
    }

    private void Awake()
    {
        // The null check makes repeated calls cheap, which matters because every public method
        // calls Awake.
        if (_clips == null)
        {
            if (GetComponent<Animator>() != null)
            {
                _clips = GetComponent<Animator>().runtimeAnimatorController.animationClips;
                // Disabling the Animator stops it from overwriting the poses sampled here.
                GetComponent<Animator>().enabled = false;
            }
            else
            {
                _clips = new AnimationClip[0];
            }
        }
    }

    /// <summary>
    /// Returns an existing state first, otherwise creates one for a matching clip and appends it.
    /// A state is created only when the flag is set and a clip matches. Returns null for an
    /// unknown name.
    /// </summary>
    private State GetState(string animName, bool createIfNotExist)
    {
        foreach (State state in _states)
        {
            if (state.Clip.name == animName)
            {
                return state;
            }
        }

        if (!createIfNotExist)
        {
            return null;
        }

        foreach (AnimationClip clip in _clips)
        {
            if (clip.name == animName)
            {
                State state = new State(clip);
                _states.Add(state);
                return state;
            }
        }
        return null;
    }

    public void Play(string animName)
    {
        Awake();

        // A name that is not among the clips is ignored.
        foreach (AnimationClip clip in _clips)
        {
            if (clip.name == animName)
            {
                // Any existing state for the clip is dropped and a fresh one is appended. Play
                // therefore restarts at time 0 with Loop false and CustomLength reset, so SetLoop
                // and SetAnimationLength only take effect when called after Play.
                for (int i = 0; i < _states.Count; i++)
                {
                    State state = _states[i];
                    if (state.Clip.name == animName)
                    {
                        _states.RemoveAt(i);
                        break;
                    }
                }
                State s = new State(clip);
                s.IsPlaying = true;
                _states.Add(s);

                // Sampling right away shows the start pose without waiting for Update.
                SampleAnimations();
                break;
            }
        }
    }

    public void Stop(string animName)
    {
        Awake();

        foreach (AnimationClip clip in _clips)
        {
            if (clip.name == animName)
            {
                for (int i = 0; i < _states.Count; i++)
                {
                    State state = _states[i];
                    if (state.Clip.name == animName)
                    {
                        // This only stops advancing; the state stays in the list and is still
                        // sampled at its current time, so it holds the pose.
                        state.IsPlaying = false;
                    }
                }
                break;
            }
        }
    }

    public void SetLoop(string animName, bool loop)
    {
        Awake();

        foreach (AnimationClip clip in _clips)
        {
            if (clip.name == animName)
            {
                for (int i = 0; i < _states.Count; i++)
                {
                    State state = _states[i];
                    if (state.Clip.name == animName)
                    {
                        // Only states that already exist are changed, so this does nothing before
                        // the clip has been played or given a length.
                        state.Loop = loop;
                    }
                }
                break;
            }
        }
    }

    public bool IsAnimationPlaying(string animName)
    {
        if (!this.gameObject.activeInHierarchy)
        {
            return false;
        }

        Awake();
        foreach (State state in _states)
        {
            // A null or empty name matches any state. The test looks at time only, not IsPlaying,
            // so a stopped state that has not reached its length still counts.
            if (string.IsNullOrEmpty(animName) || state.Clip.name == animName)
            {
                if (state.Time < state.CustomLength)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public float GetAnimationTime(string animName)
    {
        Awake();
        State state = GetState(animName, false);
        if (state != null)
        {
            return state.Time;
        }
        return 0;
    }

    public void SetAnimationLength(string animName, float length)
    {
        Awake();
        // If needed, this creates a non-playing state at time 0, which is then sampled and poses
        // the object at the clip's start.
        State state = GetState(animName, true);
        if (state != null)
        {
            state.CustomLength = length;
        }
        SampleAnimations();
    }

    public float GetAnimationLength(string animName)
    {
        Awake();
        State state = GetState(animName, false);
        if (state != null)
        {
            return state.CustomLength;
        }
        // With no state, the clip's own length is returned, and 0 is returned for an unknown name.
        foreach (AnimationClip clip in _clips)
        {
            if (clip.name == animName)
            {
                return clip.length;
            }
        }
        return 0;
    }

    public void SetAnimationTime(string animName, float time)
    {
        Awake();
        foreach (State state in _states)
        {
            if (state.Clip.name == animName)
            {
                // Time is clamped to the state's length; a clip without a state is left unchanged.
                state.Time = Mathf.Min(time, state.CustomLength);
            }
        }
        SampleAnimations();
    }

    public void Update()
    {
        Awake();
        bool updated = false;
        foreach (State state in _states)
        {
            if (state.IsPlaying)
            {
                if (state.Loop)
                {
                    // Looping wraps by remainder: with length 1 and time 0.95, a 0.1 s frame gives
                    // 1.05 and then 0.05.
                    state.Time += Time.deltaTime;
                    state.Time = state.Time % state.CustomLength;
                    updated = true;
                }
                else if (state.Time < state.CustomLength)
                {
                    // Non-looping states stop at exactly CustomLength, and that is what makes
                    // IsAnimationPlaying turn false.
                    state.Time += Time.deltaTime;
                    state.Time = Mathf.Min(state.Time, state.CustomLength);
                    updated = true;
                }
            }
        }
        if (updated)
        {
            SampleAnimations();
        }
    }

    private void SampleAnimations()
    {
        foreach (State state in _states)
        {
            // Maps state time onto the clip's timeline: with clip length 2, CustomLength 4 and
            // Time 1, the clip is sampled at 0.5, so it plays at half speed.
            state.Clip.SampleAnimation(this.gameObject, state.Time / state.CustomLength * state.Clip.length);
        }
    }
}
