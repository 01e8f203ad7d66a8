/*
 * Hides the object unless PlayerPrefs CanInf is 1, and stores the toggle under Infinity as 1 or 0.
 */
using UnityEngine;

public class ToggleController : MonoBehaviour
{
    private void Update()
    {
        gameObject.SetActive(PlayerPrefs.GetInt("CanInf") == 1);
    }

    public void OnValueChange(bool newValue)
    {
        PlayerPrefs.SetInt("Infinity", newValue ? 1 : 0);
    }
}
