/*
 * Shows the hub tutorial tips one at a time while the game is paused. It runs on the first visit,
 * or whenever the "AllwaysShowGuide" pref is 1, and each full mouse click moves to the next tip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HubGuide : MonoBehaviour
{
    public GameObject[] tips;

    public void Start()
    {
        if (PlayerPrefs.GetInt("HubGuide") == 0 || PlayerPrefs.GetInt("AllwaysShowGuide") == 1)
            StartCoroutine(Tip_C());
    }

    public IEnumerator Tip_C()
    {
        yield return null;
        yield return null;

        UICanvasController.Instance.SetActiveCanvas("HubGuide");
        UICanvasController.Instance.blockChange = true;
        Time.timeScale = 0;
        tips[0].SetActive(true);

        // Waiting for the press and then the release makes one click advance exactly one tip.
        yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
        yield return new WaitUntil(() => Input.GetMouseButtonUp(0));

        for (int i = 1; i < tips.Length; i++)
        {
            tips[i - 1].SetActive(false);
            tips[i].SetActive(true);
            yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
            yield return new WaitUntil(() => Input.GetMouseButtonUp(0));
        }

        tips[tips.Length - 1].SetActive(false);

        // Recording the flag stops the guide on later visits unless the always-show pref is set.
        PlayerPrefs.SetInt("HubGuide", 1);
        UICanvasController.Instance.blockChange = false;
        UICanvasController.Instance.DisableCanvases();
    }
}
