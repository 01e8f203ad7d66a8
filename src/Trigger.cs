/*
 * Invokes an inspector-configured event when a collider whose GameObject is named Player enters
 * this trigger.
 */
using UnityEngine;
using UnityEngine.Events;

public class Trigger : MonoBehaviour
{
    public UnityEvent onEnter;

    private void OnTriggerEnter(Collider other)
    {
        if (other.name == "Player")
        {
            onEnter.Invoke();
        }
    }
}
