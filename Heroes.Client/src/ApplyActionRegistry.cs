/*
 * Holds a plain callback and a bool callback as public fields; nothing here invokes them.
 */
using UnityEngine;
using UnityEngine.Events;

public class ApplyActionRegistry : MonoBehaviour
{
    public UnityAction ButtonAction;
    public UnityAction<bool> ToggleAction;
}
