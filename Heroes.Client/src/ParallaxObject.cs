/*
 * Holds a parallax layer number and the local position captured by Init, which parallax offsets
 * are measured from.
 */
using UnityEngine;

public class ParallaxObject : MonoBehaviour
{
    public int Layer;

    public Vector3 OriginalPos
    {
        get
        {
            return _originalPos;
        }
    }

    private Vector3 _originalPos;

    public void Init()
    {
        _originalPos = transform.localPosition;
    }
}
