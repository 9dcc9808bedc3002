/*
 * Every LateUpdate, including in edit mode, sets this rect's width to its own preferred width plus
 * ExpandAmount times TargetTr's preferred width. For example, 100 + 0.5 × 80 = 140.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ExpandingGroup : MonoBehaviour
{
    public RectTransform TargetTr;
    public float ExpandAmount;

	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    void LateUpdate()
    {
        if (TargetTr != null)
        {
            var preferedTargetSize = LayoutUtility.GetPreferredSize(TargetTr, 0);

            var thisTr = GetComponent<RectTransform>();
            var preferedThisSize = LayoutUtility.GetPreferredSize(thisTr, 0);

            var thisSize = thisTr.sizeDelta;

            thisSize.x = preferedThisSize + preferedTargetSize * ExpandAmount;

            thisTr.sizeDelta = thisSize;
        }
    }
}
