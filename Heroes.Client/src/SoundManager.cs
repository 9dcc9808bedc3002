using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the game's music and sounds through two audio sources on the engine object. The music and
/// sound volumes are the player's settings and are kept in PlayerPrefs, in percent.
/// </summary>
public class SoundManager : MonoBehaviour
{
    private const string MusicVolumeKey = "music_volume";
    private const string SoundVolumeKey = "sound_volume";
    private const int DefaultVolumePercent = 60;

    private AudioSource _musicSource;
    private AudioSource _soundSource;
    private Coroutine _musicFade;

    public float MusicVolume
    {
        get { return PlayerPrefs.GetInt(MusicVolumeKey, DefaultVolumePercent) / 100f; }
        set
        {
            SaveVolume(MusicVolumeKey, value);
            // A running fade ends at the new volume by itself.
            if (_musicFade == null)
            {
                MusicSource.volume = MusicVolume;
            }
        }
    }

    public float SoundVolume
    {
        get { return PlayerPrefs.GetInt(SoundVolumeKey, DefaultVolumePercent) / 100f; }
        set { SaveVolume(SoundVolumeKey, value); }
    }

    private AudioSource MusicSource
    {
        get
        {
            if (_musicSource == null)
            {
                _musicSource = gameObject.AddComponent<AudioSource>();
                _musicSource.loop = true;
            }
            return _musicSource;
        }
    }

    private AudioSource SoundSource
    {
        get
        {
            if (_soundSource == null)
            {
                _soundSource = gameObject.AddComponent<AudioSource>();
            }
            return _soundSource;
        }
    }

    /// <summary>
    /// Plays the sound asset of that name (for example "General/collect_gold"); a missing asset
    /// plays nothing.
    /// </summary>
    public void PlaySound(string name)
    {
        PlaySound(AssetLoader.LoadAsset(name, typeof(AudioClip)) as AudioClip);
    }

    public void PlaySound(AudioClip clip)
    {
        if (clip == null || SoundVolume <= 0f)
        {
            return;
        }
        SoundSource.PlayOneShot(clip, SoundVolume);
    }

    /// <summary>
    /// Fades the playing music out and the new clip in, each over fadeTime seconds. The clip
    /// already playing goes on undisturbed.
    /// </summary>
    public void PlayMusic(AudioClip clip, float fadeTime)
    {
        if (clip == MusicSource.clip && MusicSource.isPlaying && _musicFade == null)
        {
            return;
        }
        StartFade(clip, fadeTime);
    }

    public void StopMusic(float fadeTime)
    {
        StartFade(null, fadeTime);
    }

    private void StartFade(AudioClip clip, float fadeTime)
    {
        if (_musicFade != null)
        {
            StopCoroutine(_musicFade);
        }
        _musicFade = StartCoroutine(FadeMusic(clip, fadeTime));
    }

    private IEnumerator FadeMusic(AudioClip clip, float fadeTime)
    {
        AudioSource source = MusicSource;
        if (source.isPlaying)
        {
            float startVolume = source.volume;
            for (float t = 0f; t < fadeTime; t += Time.deltaTime)
            {
                source.volume = Mathf.Lerp(startVolume, 0f, t / fadeTime);
                yield return null;
            }
            source.Stop();
        }
        source.clip = clip;
        if (clip != null)
        {
            source.volume = 0f;
            source.Play();
            for (float t = 0f; t < fadeTime; t += Time.deltaTime)
            {
                source.volume = Mathf.Lerp(0f, MusicVolume, t / fadeTime);
                yield return null;
            }
            source.volume = MusicVolume;
        }
        _musicFade = null;
    }

    private static void SaveVolume(string key, float volume)
    {
        PlayerPrefs.SetInt(key, Mathf.RoundToInt(Mathf.Clamp01(volume) * 100f));
        PlayerPrefs.Save();
    }
}
