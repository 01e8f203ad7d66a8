/*
 * Raises an inspector-configured event each time this component or its GameObject becomes enabled.
 */
using UnityEngine;
using UnityEngine.Events; 
public class EnableTrigger : MonoBehaviour
{
    [SerializeField] private UnityEvent onEnable;

    private void OnEnable()
    {
        onEnable.Invoke();
    }

}
