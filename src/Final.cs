/*
 * Plays the boss finale as a sequence timed in real seconds while Time.timeScale is 0. It blocks
 * saving, fades music and portal audio, heals and places the player, swaps maps, then shows the
 * boss and resumes time. OnFirstDead pauses again, shows the Win canvas, destroys the boss and
 * stores the "CanInf" flag.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Final : MonoBehaviour
{
    public GameObject defaultMap;
    public GameObject abyssMap;

    public GameObject healthBarBoss;
    public GameObject portal;
    public GameObject powerCharge;
    public GameObject boss;
    public AudioClip loopClip;

    public Animator animator;
    public Transform playerPostion;
    public RuntimeAnimatorController animatorController;

    public MusicController musicController;
    public CinemachineVirtualCamera virtualCamera;
    public AdvanceAudioSource audioSource;

    public void StartFinal()
    {
        StartCoroutine(Final_C());
    }

    public IEnumerator Final_C()
    {
        // This blocker always returns true and is not removed here, so the game save stays blocked
        // from now on.
        SaveLoadManager.Find("SaveLoad_Game").AddBlocker(delegate
        {
            return true;
        });

        // Time is paused, so every wait until the boss appears uses WaitForSecondsRealtime.
        Time.timeScale = 0;

        UICanvasController.Instance.blockChange = true;

        audioSource.FadeIn(2);
        musicController.stop = true;

        StartCoroutine(Portal_C());

        yield return new WaitForSecondsRealtime(1.25f);

        portal.SetActive(false);
        Item.DestroyAll();


        PlayerController.Instance.healthController.Heal(PlayerController.Instance.healthController.maxHealth);
        PlayerController.Instance.transform.SetPositionAndRotation(playerPostion.position, playerPostion.rotation);

        yield return new WaitForSecondsRealtime(5.75f);

        virtualCamera.m_Lens.OrthographicSize = 7.5f;

        defaultMap.SetActive(false);
        abyssMap.SetActive(true);
        powerCharge.SetActive(true);

        yield return new WaitForSecondsRealtime(5.40f);

        healthBarBoss.SetActive(true);
        boss.SetActive(true);

        UICanvasController.Instance.blockChange = false;
        Time.timeScale = 1;

        // Uses scaled time once the game has resumed, waits out the remaining length of the intro
        // clip minus 10.75 seconds, then switches to the looping clip.
        yield return new WaitForSeconds(audioSource._audioSource.clip.length - 5.75f - 5f);
        audioSource.SetNewClip(loopClip);
    }

    public IEnumerator Portal_C()
    {
        AudioSource source = portal.GetComponent<AudioSource>();

        while (source.volume > 0)
        {
            Debug.Log(source.volume);
            // Lowers the portal volume by 1 per real second, so a full-volume source falls silent
            // in about one second even while paused.
            source.volume -= Time.unscaledDeltaTime;
            yield return null;
        }
    }

    public void OnFirstDead()
    {
        audioSource.FadeOut(1);
        StartCoroutine(OnFirstDead_C());
    }

    public IEnumerator OnFirstDead_C()
    {
        UICanvasController.Instance.blockChange = true;
        virtualCamera.Follow = boss.transform;

        // Unscaled update keeps this animator playing during the pause that follows.
        animator.updateMode = AnimatorUpdateMode.UnscaledTime; 
        Time.timeScale = 0;
        yield return new WaitForSecondsRealtime(0.5f);
        UICanvasController.Instance.SetActiveCanvas_IgnoreBlock("Win");
        
        yield return new WaitForSecondsRealtime(1f);

        Time.timeScale = 1;
        Destroy(boss);

        Win();
    }

    public void Win()
    {
        StartCoroutine(Win_C());
    }

    public IEnumerator Win_C()
    {

        UICanvasController.Instance.SetActiveCanvas_IgnoreBlock("Win");
        // Stores "CanInf" = 1 in PlayerPrefs.
        PlayerPrefs.SetInt("CanInf", 1);

        yield return new WaitForSecondsRealtime(1.25f);
    }
}
