/*
 * Plays one-shot clips on its own AudioSource, picking each clip from audioDictionary by name; the
 * most recent Awake takes the static Instance slot.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundController : MonoBehaviour
{
    public static SoundController Instance;

    public AudioSource audioSource;

    public LanbeRa.Umbracide.SerializableVars.AudioDictionary audioDictionary;

    private void Awake()
    {
        Instance = this;
        audioSource = GetComponent<AudioSource>();
    }

    public void PlaySound(string sName)
    {
        audioSource.PlayOneShot(audioDictionary.Find(sName));
    }
}
