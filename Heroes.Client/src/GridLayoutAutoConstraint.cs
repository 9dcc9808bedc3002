/*
 * Every LateUpdate, sets the GridLayoutGroup's constraintCount to the number of active children
 * not marked ignoreLayout, capped at MaxConstraint: 3 such children with a cap of 5 give 3, and 7
 * give 5.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class GridLayoutAutoConstraint : MonoBehaviour {

    public int MaxConstraint = 0;

	// Use this for initialization
	void Start ()
    {
	
	}
    void LateUpdate()
    {
        ForceUpdateLayout();
    }

    public void ForceUpdateLayout()
    {
        // A MaxConstraint of zero or less leaves the grid untouched.
        if (MaxConstraint > 0)
        {
            var layoutGroup = GetComponent<GridLayoutGroup>();
            if (layoutGroup == null)
            {
                return;
            }

            int count = 0;
            for (int i = 0; i < layoutGroup.transform.childCount; ++i)
            {
                var child = layoutGroup.transform.GetChild(i);

                var layoutElement = child.GetComponent<LayoutElement>();
                if (layoutElement != null && layoutElement.ignoreLayout)
                {
                    continue;
                }

                if (child.gameObject.activeSelf)
                {
                    count++;
                }
            }

            // With no counted children, the constraint becomes 0.
            layoutGroup.constraintCount = Mathf.Min(count, MaxConstraint);
        }
    }
}
