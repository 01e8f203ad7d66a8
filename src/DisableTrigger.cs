/*
 * Raises an inspector-configured event whenever this component or its GameObject becomes disabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class DisableTrigger : MonoBehaviour
{
    [SerializeField] private UnityEvent onDisable;


    private void OnDisable()
    {
        onDisable.Invoke();
    }
}
