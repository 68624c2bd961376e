/*
 * Drives an enemy's audio through four sources. Clips are fired as one-shots on voice, and the
 * core source is started only when idle. Working pitch and music volume are lowered while stunned,
 * and ShutDown stops all four.
 */
using UnityEngine;

public class EnemySounds : MonoBehaviour
{
    [SerializeField] private AudioSource voice, working, core, music;
    [SerializeField] private AudioClip low, medium, high, hum, burst, abrupt, crash;
    [SerializeField] private AudioClip[] noises;
    [SerializeField] private float stunnedPitch = 0.5f;
    [SerializeField] private float stunnedVolume = 0.3f;

    /// <summary>
    /// Baselines captured at Start. The stunned settings scale these, so repeated calls never
    /// compound: pitch 1.2 gives 0.6 stunned and 1.2 again after.
    /// </summary>
    private float workingPitch, musicVolume;

    private void Start()
    {
        workingPitch = working.pitch;
        musicVolume = music.volume;
    }

    public void PlayLow()
    {
        voice.PlayOneShot(low);
    }

    public void PlayMedium()
    {
        voice.PlayOneShot(medium);
    }

    public void PlayHigh()
    {
        voice.PlayOneShot(high);
    }

    public void PlayHum()
    {
        voice.PlayOneShot(hum);
    }

    public void PlayBurst()
    {
        voice.PlayOneShot(burst);
    }

    public void PlayAbrupt()
    {
        voice.PlayOneShot(abrupt);
    }

    public void PlayCrash()
    {
        voice.PlayOneShot(crash);
    }

    public void PlayRandomNoise()
    {
        // Integer Range excludes its top, so the index runs 0 to Length - 1; the array needs at
        // least one clip.
        voice.PlayOneShot(noises[Random.Range(0, noises.Length)]);
    }

    public void PlayCore()
    {
        if (!core.isPlaying)
        {
            core.Play();
        }
    }

    public void ReleaseCore()
    {
        core.Stop();
    }

    public void ChangeWorkingPitch(bool stunned)
    {
        working.pitch = stunned ? workingPitch * stunnedPitch : workingPitch;
    }

    public void ChangeMusicVolume(bool stunned)
    {
        music.volume = stunned ? musicVolume * stunnedVolume : musicVolume;
    }

    public void ShutDown()
    {
        voice.Stop();
        working.Stop();
        core.Stop();
        music.Stop();
    }
}
