/*
 * Shifts child parallax layers each frame from the device gyroscope's rotation plus an adjustable
 * test offset. Start stores each ParallaxObject's resting local position and turns the gyroscope
 * on. LateUpdate then recomputes every layer's position from that stored value, so offsets never
 * build up across frames.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParallaxManager : MonoBehaviour
{
    List<ParallaxObject> _objects;
    public Vector2 _testOffset;
    public Vector2 _effectScale = new Vector2(0.1f, 0.1f);

    private void Start()
    {
        _objects = Utils.FindComponents<ParallaxObject>(this.gameObject);
        _testOffset = Vector2.zero;
        if (_objects != null)
        {
            foreach (ParallaxObject obj in _objects)
            {
                obj.Init();
            }
        }
        if (SystemInfo.supportsGyroscope)
        {
            Gyroscope gyro = Input.gyro;
            gyro.enabled = true;
        }
    }

    private void LateUpdate()
    {
        UpdateTransformation();
    }

    private void UpdateTransformation()
    {
        if (_objects == null)
        {
            return;
        }
        // Rotation rates are taken raw and then clamped to [-1, 1] on each axis, so fast turns
        // saturate the shift instead of growing it.
        float sensitivity = 1.0f; // [0.0f, 1.0f]
        float xVal = -Input.gyro.rotationRate.y * sensitivity + _testOffset.x;
        float yVal = Input.gyro.rotationRate.x * sensitivity + _testOffset.y;
        
        xVal = Mathf.Clamp(xVal, -1.0f, 1.0f);
        yVal = Mathf.Clamp(yVal, -1.0f, 1.0f);

        float threshold = 0.001f;
        if (Mathf.Abs(xVal) < threshold)
        {
            xVal = 0.0f;
        }
        if (Mathf.Abs(yVal) < threshold)
        {
            yVal = 0.0f;
        }

        int maxLayer = int.MinValue;
        int minLayer = int.MaxValue;
        foreach (ParallaxObject obj in _objects)
        {
            maxLayer = Mathf.Max(maxLayer, obj.Layer);
            minLayer = Mathf.Min(minLayer, obj.Layer);
        }
        foreach (ParallaxObject obj in _objects)
        {
            Vector3 globalPos = obj.transform.parent.TransformPoint(obj.OriginalPos);

            // Layers scale linearly down to zero at the highest Layer value. With maxLayer 4 and
            // _effectScale 0.1, Layer 1 gets 0.1 * 3 / 4 = 0.075, so a clamped input of 1 moves it
            // 0.075 units. When maxLayer is 0, nothing moves.
            Vector2 layerScale = maxLayer != 0 ? _effectScale * (float)(maxLayer - obj.Layer) / maxLayer : Vector2.zero;
            Vector3 offset = new Vector3(xVal, yVal, 0.0f);
            offset.Scale(new Vector3(layerScale.x, layerScale.y, 0.0f));

            obj.transform.localPosition = obj.OriginalPos + offset;
        }
    }
}
