/*
 * Plays a clip through GameEngine.SoundManager from UI event callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PlaySound : MonoBehaviour
{
    public AudioClip _audioClip;
    public void Play()
    {
        GameEngine.SoundManager.PlaySound(_audioClip);
    }

    public void Play(bool state)
    {
        // Plays only if this object is the current selection and has a Toggle. A grouped toggle
        // plays only when turned on, so switching within a group sounds once rather than also for
        // the toggle turning off.
        var currentSelected = EventSystem.current.currentSelectedGameObject;
        if (currentSelected != gameObject) return;

        var toggle = GetComponent<Toggle>();
        if (toggle != null)
        {
            if (state || toggle.group == null)
            {
                GameEngine.SoundManager.PlaySound(_audioClip);
            }
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
