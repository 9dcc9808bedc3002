/*
 * Makes graphic raycasts always miss this object, so pointer events reach whatever lies beneath
 * it.
 */
using UnityEngine;

public class IgnoreRaycast : MonoBehaviour, ICanvasRaycastFilter
{
    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        return false;
    }
}
