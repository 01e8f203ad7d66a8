/*
 * Binds one UI scrollbar to the exposed AudioMixer parameter named by soundGroupName and stores
 * its value in PlayerPrefs under that same name. A companion flag key marks the first run, which
 * seeds the value 0.8.
 */
using UnityEngine.Audio;
using UnityEngine;
using UnityEngine.UI;

public class AudioController : MonoBehaviour
{
    public string soundGroupName;
    public Scrollbar scrollbar;
    public AudioMixer audioMixer;

    public Image fillable;

    public void Start()
    {
        if (PlayerPrefs.GetInt(soundGroupName + "_isChanged") != 1)
        {
            PlayerPrefs.SetInt(soundGroupName + "_isChanged", 1);
            PlayerPrefs.SetFloat(soundGroupName, 0.8f);

            scrollbar.value = 0.8f;

            fillable.fillAmount = scrollbar.value;
        }
        else
        {
            scrollbar.value = PlayerPrefs.GetFloat(soundGroupName);
        }
        SetSoundLevel();
    }

    public void SetSoundLevel()
    {
        fillable.fillAmount = scrollbar.value;

        audioMixer.SetFloat(soundGroupName, GetRealSoundLevel(scrollbar.value));
        PlayerPrefs.SetFloat(soundGroupName, scrollbar.value);
    }

    public float GetRealSoundLevel(float scrollbarValue)
    {
        // Maps 0..1 linearly onto -80..20 dB, so the seeded 0.8 gives 0 dB.
        return -80 + (scrollbarValue * 100);
    }
}
