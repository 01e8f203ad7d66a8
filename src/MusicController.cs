/*
 * Crossfades an explore source and a combat source each frame, choosing between them by whether
 * EnemyController.count is above zero. The active track eases toward full volume, or toward 0.25
 * while UICanvasController reports an open canvas (any value but -1), and the other track eases
 * toward silence. Setting stop fades both tracks out. The fades use unscaled time, so they
 * continue while the game is paused.
 */
using UnityEngine;

public class MusicController : MonoBehaviour
{
    public AudioSource audioSource1;//for explore mode
    public AudioSource audioSource2;//for combat mode

    bool restartCombat;
    public bool stop;

    private void Update()
    {
        if (stop)
        {
            // Lerp with t = unscaledDeltaTime closes a fixed fraction of the remaining gap each
            // frame, about 1.7% at 60 fps, so on its own it never reaches zero; the snap below 0.1
            // finishes the fade.
            audioSource1.volume = Mathf.Lerp(audioSource1.volume, 0, Time.unscaledDeltaTime);
            audioSource2.volume = Mathf.Lerp(audioSource2.volume, 0, Time.unscaledDeltaTime);
            audioSource1.volume = audioSource1.volume < 0.1f ? 0 : audioSource1.volume;
            audioSource2.volume = audioSource2.volume < 0.1f ? 0 : audioSource2.volume;
            return;
        }
        if (EnemyController.count > 0)
        {
            if (restartCombat)
            {
                // Restarts the combat track from the beginning whenever combat follows a frame
                // with no enemies.
                audioSource2.Play();
                restartCombat = false;
            }
            if (UICanvasController.Instance.curActiveCanvas != -1)
            {
                audioSource2.volume = Mathf.Lerp(audioSource2.volume, 0.25f, Time.unscaledDeltaTime);
            }
            else
            {
                audioSource2.volume = Mathf.Lerp(audioSource2.volume, 1, Time.unscaledDeltaTime);
            }
            audioSource1.volume = Mathf.Lerp(audioSource1.volume, 0, Time.unscaledDeltaTime);
            audioSource1.volume = audioSource1.volume < 0.1f ? 0 : audioSource1.volume;
        }
        else
        {
            restartCombat = true;
            if (UICanvasController.Instance.curActiveCanvas != -1)
            {
                audioSource1.volume = Mathf.Lerp(audioSource1.volume, 0.25f, Time.unscaledDeltaTime);
            }
            else
            {
                audioSource1.volume = Mathf.Lerp(audioSource1.volume, 1, Time.unscaledDeltaTime);
            }
            audioSource2.volume = Mathf.Lerp(audioSource2.volume, 0, Time.unscaledDeltaTime);
            audioSource2.volume = audioSource2.volume < 0.1f ? 0 : audioSource2.volume;
        }
    }
}
