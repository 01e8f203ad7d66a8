/*
 * Destroys its GameObject after time seconds, read once in Awake.
 */
using UnityEngine;

public class DestroyTimer : MonoBehaviour
{
    public float time;

    private void Awake()
    {
        Destroy(gameObject, time);
    }
}
