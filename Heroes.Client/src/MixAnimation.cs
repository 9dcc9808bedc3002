using UnityEngine;
using UnityEngine.Experimental.Director;

/// <summary>
/// Only creates a mixer in Start. The clips and the mixer are not connected anywhere in this class.
/// </summary>
[RequireComponent(typeof(Animator))]
public class MixAnimation : MonoBehaviour {

    public AnimationClip clip0;
    public AnimationClip clip1;
    public AnimationClip clip2;

    AnimationMixerPlayable m_Mixer;

	// Use this for initialization
	void Start () {
        m_Mixer = new AnimationMixerPlayable();

	}

    int k = 1;
	// Update is called once per frame
	void Update ()
    {
	
	}
}
