/*
 * Wraps the AudioSource on the same object with coroutine fades that step the volume once per
 * frame using unscaled time, so they keep running while the time scale is zero. The volume read in
 * Awake is the level every fade-in climbs back to. Swapping a clip fades out any playing audio,
 * waits for that fade to finish, assigns the clip, then fades in at speed 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AudioSource))]
public class AdvanceAudioSource : MonoBehaviour
{
    float _targetVolume;

    [HideInInspector] public AudioSource _audioSource;

    [HideInInspector] public bool isPlaying;

    private void Awake()
    {
        _audioSource = GetComponent<AudioSource>();
        // Read only once, so later changes to the source's volume do not move the fade-in target.
        _targetVolume = _audioSource.volume;
    }

    public void FadeIn(float speed) => StartCoroutine(FadeIn_C(speed));
    public IEnumerator FadeIn_C(float speed)
    {
        _audioSource.volume = 0;
        _audioSource.Play();

        isPlaying = true;
        
        while (_audioSource.volume < _targetVolume)
        {
            // Speed is volume units per second: with a target of 1 and speed 2, the climb takes
            // about half a second.
            _audioSource.volume += Time.unscaledDeltaTime * speed;

            yield return null;
        }

        isPlaying = false;
        _audioSource.volume = _targetVolume;
        
        yield return null;
    }

    public void FadeOut(float speed) => StartCoroutine(FadeOut_C(speed));
    public IEnumerator FadeOut_C(float speed = 1)
    {
        isPlaying = true;

        while (_audioSource.volume > 0)
        {
            _audioSource.volume -= Time.unscaledDeltaTime * speed;

            yield return null;
        }

        isPlaying = false;
        _audioSource.volume = 0;
        _audioSource.Stop();

        yield return null;
    }

    public void SetNewClip(AudioClip clip) => StartCoroutine(SetNewClip_C(clip));
    public IEnumerator SetNewClip_C(AudioClip clip)
    {
        if (_audioSource.isPlaying)
            yield return StartCoroutine(FadeOut_C());

        _audioSource.clip = clip;

        yield return StartCoroutine(FadeIn_C(1));
    }
}
