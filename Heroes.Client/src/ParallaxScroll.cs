/*
 * Shifts this object horizontally in proportion to how far its resting position lies from the
 * center of the enclosing MyScrollRect. The shift is recomputed every LateUpdate from the position
 * captured in Start.
 */
using UnityEngine;

public class ParallaxScroll : MonoBehaviour
{
    public float Amount = 1.0f;
    private Vector3 _originalPos;

    private void Start()
    {
        _originalPos = transform.localPosition;
    }

    private void LateUpdate()
    {
        UpdateTransformation();
    }

    private void UpdateTransformation()
    {
        Canvas canvas = Utils.FindComponentInParent<Canvas>(this.gameObject);
        UnityEngine.UI.MyScrollRect myScrollRect = Utils.FindComponentInParent<UnityEngine.UI.MyScrollRect>(this.gameObject);
        Vector2 normalizedPos = myScrollRect.normalizedPosition;
        Vector3 globalPos = transform.parent.TransformPoint(_originalPos);
        Vector3 centerPos = myScrollRect.transform.TransformPoint(myScrollRect.GetComponent<RectTransform>().rect.center);
        
        // Example: 200 units right of center in a rect 800 wide, with Amount 1, gives a local
        // shift of 0.25.
        float dx = globalPos.x - centerPos.x;
        dx /= myScrollRect.GetComponent<RectTransform>().rect.size.x;
        dx *= Amount;

        transform.localPosition = _originalPos + new Vector3(dx, 0.0f, 0.0f);
    }
}
