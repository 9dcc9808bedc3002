/*
 * Alternates between Span1 and Span2 under Target, or under this object when Target is unset. The
 * choice depends on this object's sibling index plus Offset, and is made only while some sibling
 * of Span1 whose name starts with "Span" is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpanSelector : MonoBehaviour
{
    int _offset = 0;

    public int Offset
    {
        get
        {
            return _offset;
        }
        set
        {
            _offset = value;
        }
    }
    public Transform Target;
    /// <summary>
    /// Separate from MonoBehaviour.enabled; when false, LateUpdate still runs but does nothing.
    /// </summary>
    bool _enabled = true;
    public bool Enabled
    {
        get
        {
            return _enabled;
        }
        set
        {
            _enabled = value;
        }
    }
    
    void Start () 
    {
	}

    void LateUpdate () 
    {
        if (_enabled)
        {
            Transform target = Target;
            if (target == null)
            {
                target = transform;
            }

            Transform span = target.FindRec("Span1");

            if (span == null)
            {
                return;
            }

            bool isActive = false;
            // determine active spanclicker
            for (int i = 0; i < span.parent.childCount; ++i)
            {
                Transform trans = span.parent.GetChild(i);
                if (trans.name.StartsWith("Span") && trans.gameObject.activeSelf)
                {
                    isActive = true;
                    break;
                }
            }

            if (isActive)
            {
                // Example: sibling index 3 with Offset 0 gives 3 % 2 = 1, then 2, so "Span2" is
                // passed to SetVisible and HideSiblings.
                int id = (transform.GetSiblingIndex() + _offset) % 2; // id 0/1
                id = id + 1; // id 1/2
                target.gameObject.SetVisible("Span" + id).HideSiblings();
            }
        }
	}
}
