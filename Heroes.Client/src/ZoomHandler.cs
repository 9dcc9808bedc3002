/*
 * Pans and zooms this object's transform so that a chosen point of the target area sits at the
 * viewport center. ValueNormalizer keeps timed samples of drag speed for inertia. Each Update,
 * ZoomHandler advances the double-click detector, any zoom animation, inertial gliding and the
 * margin pull-back. It then writes the transform from the offset and zoom held in ZoomData, and
 * finally reads mouse, multi-touch and scroll-wheel input. Target and viewport extents come from
 * their colliders' bounds, which Start reads once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the 200 newest values, newest first, each stamped with the time accumulated through
/// Update.
/// </summary>
public class ValueNormalizer
{
    private struct EventData
    {
        public float time;
        public float value;
    }
    private float _time = 0.0f;
    private LinkedList<EventData> _events = new LinkedList<EventData>();

    public void AddValue(float add)
    {
        EventData data = new EventData();
        data.time = _time;
        data.value = add;
        _events.AddFirst(data);
        while (_events.Count > 200)
            _events.RemoveLast();
    }

    public void Update(float dt)
    {
        _time += dt;
    }

    public void Clear()
    {
        _time = 0.0f;
        _events.Clear();
    }

    /// <summary>
    /// Divides the sum by timeRange rather than by the sample count, and returns 0 when nothing was
    /// counted.
    /// </summary>
    public float GetMiddle(float timeRange)
    {
        float sum = 0.0f;
        int count = 0;
        GetSumValueAndCount(ref sum, ref count, timeRange);

        if (count > 0)
            return sum / timeRange;
        return 0.0f;
    }

    /// <summary>
    /// Average per counted sample: samples 4 and 6 give 5. Returns 0 when there are no samples.
    /// </summary>
    public float GetMiddleOfCount(float timeRange)
    {
        float sum = 0.0f;
        int count = 0;
        GetSumValueAndCount(ref sum, ref count, timeRange);
 
        if (count > 0)
            return sum / count;
        return 0.0f;
    }

    /// <summary>
    /// Walks from the newest sample, adding each sample's time stamp to timeSum. It stops after the
    /// sample that brings the total to timeRange or more, and that sample is still counted.
    /// </summary>
    private void GetSumValueAndCount(ref float val, ref int count, float timeRange)
    {
        float timeSum = 0;
        foreach (EventData ev in _events)
        {
            timeSum += ev.time;
            val += ev.value;
            count++;
            if (timeSum >= timeRange)
                break;
        }
    }
}

public class ZoomHandler : MonoBehaviour
{
    /// <summary>
    /// The collider bounds of TargetRect define the zoomable area the offset is clamped to; those
    /// of VpRect give the viewport's size and center.
    /// </summary>
    [SerializeField]
    private GameObject TargetRect;
    [SerializeField]
    private GameObject VpRect;
    public enum ZoomModeType
    {
        /// <summary>
        /// ScaleToViewport picks a base scale at which zoom 1 fits the target's width to the
        /// viewport's width; OneByOne uses a base scale of 1.
        /// </summary>
        ScaleToViewport = 0,
        OneByOne = 1,
    }
    [SerializeField]
    private ZoomModeType ZoomMode = ZoomModeType.OneByOne;
    public float MinZoom = 1.0f;
    public float MaxZoom = 2.0f;
    /// <summary>
    /// How far the offset may go past its limits while dragging. After release it is pulled back
    /// within DEAD_ZONE_RETURN_TIME.
    /// </summary>
    public Vector2 Margin = Vector3.zero;
    /// <summary>
    /// Drag distance absorbed before the offset starts to move. Its square is also the speed below
    /// which inertia on release is dropped.
    /// </summary>
    public float DeadZone = 1.0f;
    public bool InertiaEnabled = true;
    public bool DoubleClickEnabled = false;
    public Camera Camera;

    /// <summary>
    /// offset is the target point shown at the viewport center and zoomFactor is the current zoom.
    /// The Prev, Target, start and end fields hold the endpoints of a running animation.
    /// </summary>
    class ZoomData
    {
        public float zoomFactorTarget;
        public float zoomFactorPrev;
        public float zoomFactor;
        public float scaleToVp;
        public Vector3 offsetTarget;
        public Vector3 offsetPrev;
        public Vector3 offset;

        public Vector3 startTransformPos;
        public float startTransformScale;
        public Vector3 endTransformPos;
        public float endTransformScale;

        public Vector3 transformPos;
        public float transformScale;

        public float zoomTime;
        public bool isZoomAnimActive;

        public ZoomData()
        {
            zoomFactor = 1.0f;
            zoomFactorPrev = 1.0f;
            zoomFactorTarget = 1.0f;
            isZoomAnimActive = false;
            zoomTime = 0.0f;
        }
    }

    private ZoomData _zoomData = new ZoomData();
    public float Zoom
    {
        get { return _zoomData.zoomFactor;}
        // Clamps the value to MinZoom..MaxZoom. The scale written here leaves out scaleToVp, and
        // UpdateLocationTransform replaces it on the next Update.
        set
        {
            float newScale = Mathf.Clamp(value, MinZoom, MaxZoom);
            _zoomData.zoomFactor = newScale;
            transform.localScale = new Vector3(_zoomData.zoomFactor, _zoomData.zoomFactor, 1.0f);
        }
    }
 
    /// <summary>
    /// True once the absorbed drag offset has a squared length above DeadZone, or while
    /// multi-touching.
    /// </summary>
    public bool IsDragging
    {
        get { return (_dragging == true && _offsetSum.sqrMagnitude > DeadZone) || _multiTouching; }
    }
    public Vector2 NormalizedPosition
    {
        // Offset's position from 0 to 1 per axis within its clamp range. With target x 0..20,
        // viewport width 10, scaleToVp 0.5 and zoom 2, half the view is 2.5 and the range is
        // 2.5..17.5, so offset x 10 gives 0.5.
        get
        {
            Vector3 vpSize = (_vpRect.max - _vpRect.min);
            vpSize = vpSize / (_zoomData.scaleToVp * _zoomData.zoomFactor * 2);

            Vector3 minPos = _zoomingObjSize.min;
            Vector3 maxPos = _zoomingObjSize.max;
            minPos += vpSize;
            maxPos -= vpSize;

            var normPos = new Vector2((_zoomData.offset - minPos).x / (maxPos - minPos).x, (_zoomData.offset - minPos).y / (maxPos - minPos).y);
            return normPos;
        }    
    }


    Bounds _vpRect;
    Bounds _zoomingObjSize;


    void Start ()
    {
        _zoomingObjSize = TargetRect.GetComponent<Collider>().bounds;
        _vpRect = VpRect.GetComponent<Collider>().bounds;

        // A viewport 10 wide and a target 20 wide give scaleToVp 0.5.
        if (ZoomMode == ZoomModeType.ScaleToViewport)
            _zoomData.scaleToVp = (_vpRect.max.x - _vpRect.min.x) / (_zoomingObjSize.max.x - _zoomingObjSize.min.x);
        else
            _zoomData.scaleToVp = 1.0f;
    }

    private bool _inputBlocked;

    bool _dragging;
    Vector3 _prevMousePos = new Vector3();
    Vector3 _lastPos = new Vector3();

    /// <summary>
    /// Per-frame drag speed magnitudes, averaged on release to size the inertia.
    /// </summary>
    ValueNormalizer _shifts = new ValueNormalizer();
    /// <summary>
    /// Drag movement absorbed by the dead zone. It is reset on release and when inertia stops.
    /// </summary>
    Vector3 _offsetSum = new Vector3();
    Vector3 _speed = new Vector3();
    /// <summary>
    /// Speed lost per second during inertia, set on release so the glide stops in
    /// DEFAULT_TIME_TO_STOP.
    /// </summary>
    float _deceleration = 0;

    /// <summary>
    /// Length used by the current zoom animation; it returns to the default when the animation
    /// ends.
    /// </summary>
    float _zoomAnimationLength = ZOOM_ANIMATION_LENGTH;

    private const float DOUBLE_CLICK_DETECT_TIME = 0.3f;
    private const float ZOOM_ANIMATION_LENGTH = 0.5f;
    private const float DEFAULT_TIME_TO_STOP = 0.5f;
    private const float DEAD_ZONE_RETURN_TIME = 0.25f;

    /// <summary>
    /// Reports a double click when the same button is released again within
    /// DOUBLE_CLICK_DETECT_TIME and within 20 pixels. Because Update resets the result on each
    /// call, IsDoubleClick is true only in the frame of detection.
    /// </summary>
    class InputEx
    {
        int _doubleClickButton;
        int _wasUpButton;
        float _timeElapsed;
        Vector3 _upMousePos;

        public bool IsDoubleClick(int button)
        {
            return _doubleClickButton == button;
        }

        public void ResetInput()
        {
            _doubleClickButton = -1;
            _wasUpButton = -1;
            _timeElapsed = 0;
            _upMousePos = Vector3.zero;
        }

        public void Update(float dt)
        {
            _doubleClickButton = -1;
            if (_timeElapsed > DOUBLE_CLICK_DETECT_TIME)
                _wasUpButton = -1;

            if (_wasUpButton >= 0)
            {
                _timeElapsed += dt;
                if (Input.GetMouseButtonUp(_wasUpButton))
                {
                    Vector3 offs = (_upMousePos - Input.mousePosition);
                    offs.z = 0;
                    // A squared distance of 400 is a 20-pixel radius. A release farther away
                    // restarts the timing from the new position.
                    if (offs.sqrMagnitude < 400)
                    {
                        float reminder = _timeElapsed - DOUBLE_CLICK_DETECT_TIME;
                        if (reminder <= 0)
                        {
                            _doubleClickButton = _wasUpButton;
                            _wasUpButton = -1;
                            _timeElapsed = 0;
                        }
                    }
                    else
                    {
                        _timeElapsed = 0;
                        _upMousePos = Input.mousePosition;
                    }
                }
            }
            else
            {
                // When several buttons are released in one frame, the highest index wins.
                for (int i = 0; i < 3; ++i)
                {
                    if (Input.GetMouseButtonUp(i))
                    {
                        _wasUpButton = i;
                        _upMousePos = Input.mousePosition;
                    }
                }
                _timeElapsed = 0;
            }
        }
    }

    InputEx _inputEx = new InputEx();

    void Update ()
    {
        if (!GameManager.IsInGameState||TargetRect == null || VpRect == null)
            return;

        // Closes a drag once input reports the mouse as neither down, held nor up, so the drag
        // cannot stay open.
        if (_dragging && !GameEngine.Input.IsMouseDown() && !GameEngine.Input.IsMouseUp() && !GameEngine.Input.IsMousePressed())
            OnKeyUp();
        // Runs before ProcessInput, so the detector fields, which start at 0, are set to -1 before
        // IsDoubleClick is read.
        _inputEx.Update(Time.deltaTime);

        if (_zoomData.isZoomAnimActive)
            PlayZoomAnim(Time.deltaTime);

        if (InertiaEnabled)
        {
            if (_dragging)
                UpdateSpeed(Time.deltaTime);

            if (!_dragging && _speed.sqrMagnitude > Mathf.Epsilon)
            {
                OnScrollBreak(Time.deltaTime);
            }
        }

        // Pulls an offset outside its limits back at Margin.magnitude / DEAD_ZONE_RETURN_TIME per
        // second; Margin (3, 4) gives 20 units per second. A pull-back also cancels inertia.
        if (!_dragging && Margin.sqrMagnitude > Mathf.Epsilon)
        {
            Vector3 targetOffset = _zoomData.offset;
            ClampOffset(ref targetOffset, _zoomData.zoomFactor, false);

            Vector3 offsetShift = targetOffset - _zoomData.offset;
            float maxDistance = Margin.magnitude * Time.deltaTime / DEAD_ZONE_RETURN_TIME;
            if (offsetShift.sqrMagnitude > maxDistance * maxDistance)
            {
                _speed = Vector3.zero;
                offsetShift.Normalize();
                offsetShift *= maxDistance;
                _zoomData.offset += offsetShift;
            }
            else if (offsetShift.sqrMagnitude > Mathf.Epsilon)
            {
                _zoomData.offset = targetOffset;
            }
        }

        UpdateLocationTransform();

        // While input is blocked, an open drag is dropped without inertia and the offset is
        // clamped within the margin.
        if (_inputBlocked)
        {
            if (_dragging)
            {
                _dragging = false;
                _offsetSum = Vector3.zero;
                ClampOffset(ref _zoomData.offset, _zoomData.zoomFactor, true);
            }
        }
        else
        {
            ProcessInput();
        }
    }

    void ProcessInput()
    {
        // A double click toggles the zoom: above the midpoint it goes to MinZoom, otherwise to
        // MaxZoom. With a range of 1 to 2, zoom 1.6 becomes 1 and zoom 1.2 becomes 2.
        if (DoubleClickEnabled && _inputEx.IsDoubleClick(0))
        {
            // keep position under ray
            Vector3 mousePoint = GetRayPos();
            mousePoint.z = 0.0f;
            float zoom = Zoom > MinZoom + 0.5f*(MaxZoom - MinZoom) ? MinZoom : MaxZoom;
            ZoomPointToCenter(mousePoint, zoom, true);
            return;
        }

        // A nonzero z of the input position is read as multi-touch, with z as the pinch distance
        // compared between frames.
        float mousePosZ = GameEngine.Input.MousePos.z;

        if (mousePosZ == 0)
        {
            // On leaving multi-touch, the previous ray position and the speed samples are reset so
            // the next drag does not jump.
            if (_multiTouching)
            {
                _prevMousePos = GetRayPos();
                _multiTouching = false;
                _shifts.Clear();
            }

            if (_dragging && GameEngine.Input.IsMousePressed())
            {
                Scroll();
            }
            if (GameEngine.Input.IsMouseUp())
            {
                OnKeyUp();
            }
            if (GameEngine.Input.IsMouseDown())
            {
                if (InertiaEnabled)
                {
                    _shifts.Clear();
                    _lastPos = GetRayPos();
                }
                _dragging = true;
            }
        }
        else
        {
            // Ray position in this object's local space; the zoom keeps this point in place.
            var tmp = transform.worldToLocalMatrix.MultiplyPoint3x4(GetRayPos());
            tmp.z = 0;

            // The first multi-touch frame only records the distance. Later frames scroll and scale
            // the zoom by the distance ratio: last 100 and now 120 turn zoom 1.5 into 1.8 before
            // clamping.
            if (_multiTouching)
            {
                Scroll();
                float zoomKoef = mousePosZ / _multiTouchLastDist;
                float zoomVal = Mathf.Clamp(_zoomData.zoomFactor * zoomKoef, MinZoom, MaxZoom);
                ZoomKeepPointPos(tmp, zoomVal, false);
            }
            else
            {
                _multiTouching = true;
            }
            _preMultiTouchRayPos = tmp;
            _multiTouchLastDist = mousePosZ;
        }

        // Records the ray position after this frame's scroll, so the next Scroll moves by one
        // frame's delta.
        if (GameEngine.Input.IsMouseDown() || GameEngine.Input.IsMousePressed() || GameEngine.Input.IsMouseUp())
        {
            _prevMousePos = GetRayPos();
            _prevMousePos.z = 0;
        }


        // Each wheel step zooms by 25 percent through the clamped Zoom setter, without keeping the
        // point under the cursor.
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll < 0)
            Zoom *= 0.75f;
        else if (scroll > 0)
            Zoom *= 1.25f;
    }

    /// <summary>
    /// Origin of the camera ray through the mouse position; with an orthographic Camera this is the
    /// world point under the cursor.
    /// </summary>
    Vector3 GetRayPos()
    {
        var ray = Camera.ScreenPointToRay(GameEngine.Input.MousePos);
        return ray.origin;
    }

    /// <summary>
    /// Keeps the viewport inside the target: half the viewport in target units is vpSize /
    /// (scaleToVp * zoom * 2). With target x 0..20, viewport 10, scaleToVp 0.5 and zoom 2 the range
    /// is 2.5..17.5. withDeadZone widens the range by Margin on each side.
    /// </summary>
    void ClampOffset(ref Vector3 offset, float zoom, bool withDeadZone)
    {
        Vector3 vpSize = (_vpRect.max - _vpRect.min);
        vpSize = vpSize / (_zoomData.scaleToVp * zoom * 2);

        Vector3 minPos = _zoomingObjSize.min;
        Vector3 maxPos = _zoomingObjSize.max;
        minPos += vpSize;
        maxPos -= vpSize;

        if (withDeadZone)
        {
            minPos.x -= Margin.x;
            minPos.y -= Margin.y;
            maxPos.x += Margin.x;
            maxPos.y += Margin.y;
        }
        offset.x = Mathf.Clamp(offset.x, minPos.x, maxPos.x);
        offset.y = Mathf.Clamp(offset.y, minPos.y, maxPos.y);
    }

    /// <summary>
    /// An animated call records start values and a clamped target, then precomputes the end
    /// transform for PlayZoomAnim. A non-animated call sets and clamps the offset and zoom at once.
    /// An animationLength of 0 or less uses ZOOM_ANIMATION_LENGTH.
    /// </summary>
    public void ZoomPointToCenter(Vector3 pos, float zoom, bool animated, float animationLength = 0)
    {
        if (animationLength > 0)
            _zoomAnimationLength = animationLength;
        else
            _zoomAnimationLength = ZOOM_ANIMATION_LENGTH;

        if (animated)
        {
            _zoomData.zoomFactorPrev = _zoomData.zoomFactor;
            _zoomData.zoomFactorTarget = zoom;
            _zoomData.offsetPrev = _zoomData.offset;
            _zoomData.offsetTarget = pos;
            _zoomData.offsetTarget.z = 0;
            _zoomData.zoomTime = 0;
            _zoomData.isZoomAnimActive = true;
            ClampOffset(ref _zoomData.offsetTarget, _zoomData.zoomFactorTarget, false);

            _zoomData.startTransformPos = transform.localPosition;
            _zoomData.startTransformScale = transform.localScale.x;
            ComputeTransformMatrix(ref _zoomData.endTransformPos, ref _zoomData.endTransformScale, _zoomData.offsetTarget, _zoomData.zoomFactorTarget);
        }
        else
        {
            _zoomData.offset = pos;
            _zoomData.offset.z = 0;
            _zoomData.zoomFactor = zoom;
            _zoomData.isZoomAnimActive = false;
            ClampOffset(ref _zoomData.offset, _zoomData.zoomFactor, false);
        }
    }

    public void Scroll()
    {
        Vector3 pos = GetRayPos();
        Vector3 offset = pos - _prevMousePos;
        offset.z = 0;
        ChangeOffset(offset);
    }

    /// <summary>
    /// Scales the last frame's velocity to the averaged sampled speed: an average of 10 with a
    /// velocity magnitude of 5 gives factor 2. The deceleration is then 10 / DEFAULT_TIME_TO_STOP,
    /// which is 20 per second.
    /// </summary>
    private void OnKeyUp()
    {
        _offsetSum = Vector3.zero;
        _dragging = false;

        if (InertiaEnabled)
        {
            var mouseShift = GetSpeed();
            _shifts.Clear();
            float zoomSp = GetSpeedValue(_speed);

            if (zoomSp >= Mathf.Epsilon)
            {
                float koef = mouseShift / zoomSp;
                _speed *= koef;
                float zoomShift = GetSpeedValue(_speed);
                if (Mathf.Abs(zoomShift) < DeadZone * DeadZone)
                    _speed = Vector3.zero;
                else
                    _deceleration = zoomShift / DEFAULT_TIME_TO_STOP;
            }
            else
            {
                _speed = Vector3.zero;
            }
        }
        else
        {
            ClampOffset(ref _zoomData.offset, _zoomData.zoomFactor, true);
        }
    }

    private float GetSpeed()
    {
        return _shifts.GetMiddleOfCount(1);
    }

    float GetSpeedValue(Vector3 shift)
    {
        return Mathf.Sqrt(shift.x * shift.x + shift.y * shift.y);
    }

    /// <summary>
    /// Interpolates linearly by zoomTime / length. zoomTime advances after use, so the first frame
    /// shows progress 0.
    /// </summary>
    private void PlayZoomAnim(float dt)
    {
        float progr = _zoomData.zoomTime / _zoomAnimationLength;

        _zoomData.transformPos = _zoomData.startTransformPos * (1.0f - progr) + _zoomData.endTransformPos * progr;
        _zoomData.transformScale = _zoomData.startTransformScale * (1.0f - progr) + _zoomData.endTransformScale * progr;

        float dZoom = _zoomData.zoomFactorTarget - _zoomData.zoomFactorPrev;
        _zoomData.zoomFactor = _zoomData.zoomFactorPrev + dZoom * progr;

        // At the end, values snap to the target and the active flag clears.
        // UpdateLocationTransform then rebuilds the transform from them, so progress past 1 is
        // never displayed.
        if (progr >= 1.0f)
        {
            _zoomData.zoomFactor = _zoomData.zoomFactorPrev = _zoomData.zoomFactorTarget;
            _zoomData.offset = _zoomData.offsetTarget;
            _zoomData.offsetPrev = _zoomData.offsetTarget;
            _zoomData.isZoomAnimActive = false;
            _zoomAnimationLength = ZOOM_ANIMATION_LENGTH;
        }
        _zoomData.zoomTime += dt;
    }

    private void UpdateSpeed(float dt)
    {
        _shifts.Update(dt);
        // The sample clock still advances when dt is 0, and the method then returns before
        // dividing by it.
        if (dt == 0)
            return;

        Vector3 pos = GetRayPos();
        Vector3 shift = pos - _lastPos;
        _lastPos = pos;
        shift.z = 0;
        // Velocity over the last frame; OnKeyUp keeps its direction for inertia.
        _speed = shift / dt;
        float model = GetSpeedValue(_speed);
        _shifts.AddValue(model);
    }

    /// <summary>
    /// Moves by speed * dt and reduces the speed magnitude linearly: speed 10, deceleration 20 and
    /// dt 0.1 leave 8, a factor of 0.8. When the remaining speed would reach zero or less, the
    /// glide stops.
    /// </summary>
    private void OnScrollBreak(float dt)
    {
        Vector3 shift = _speed * dt;
        ChangeOffset(shift);

        float part = GetSpeedValue(_speed);
        float rest = part - _deceleration * dt;
        if (rest > 0 && part >= Mathf.Epsilon)
        {
            float koef = rest / part;
            _speed *= koef;
        }
        else
        {
            _offsetSum = Vector3.zero;
            _speed = Vector3.zero;
        }
    }

    /// <summary>
    /// Converts the world delta into target units and negates it so the content follows the
    /// pointer. Until the absorbed total reaches DeadZone, movement only accumulates and is never
    /// applied afterwards.
    /// </summary>
    private void ChangeOffset(Vector3 offset)
    {
        Vector3 shift = -offset / (_zoomData.scaleToVp * _zoomData.zoomFactor);
        if (_offsetSum.sqrMagnitude >= DeadZone * DeadZone)
            _zoomData.offset += shift;
        else
            _offsetSum += offset;
        ClampOffset(ref _zoomData.offset, _zoomData.zoomFactor, true);
    }

    private void UpdateLocationTransform()
    {
        _zoomData.offset.z = 0;
        if( _zoomData.isZoomAnimActive )
        {
            transform.localPosition = _zoomData.transformPos;
            transform.localScale = new Vector3(_zoomData.transformScale, _zoomData.transformScale, 1.0f);
        }
        else
        {
            Vector3 targetPos = new Vector3();
            float targetScale = 0;
            ComputeTransformMatrix(ref targetPos, ref targetScale, _zoomData.offset, _zoomData.zoomFactor);
            transform.localPosition = targetPos;
            transform.localScale = new Vector3(targetScale, targetScale, 1.0f);
        }
    }

    /// <summary>
    /// The scale is scaleToVp * zoom, and the position puts offset at the viewport center: offset
    /// (4, 0), scale 2 and center (0, 0) give (-8, 0), so local x 4 lands at 0.
    /// </summary>
    private void ComputeTransformMatrix(ref Vector3 outPos, ref float outScale, Vector3 offset, float zoom)
    {
        outScale = _zoomData.scaleToVp * zoom;
        outPos = -offset * outScale;
        outPos = outPos + (_vpRect.min + (_vpRect.max - _vpRect.min) * 0.5f);
    }

    /// <summary>
    /// Chooses the offset that keeps pos at the same screen spot. With offset 0, pos 4 and zoom
    /// going from 1 to 2 the new offset is 2, and (4 - 2) * 2 equals (4 - 0) * 1. Clamping may
    /// still move it.
    /// </summary>
    void ZoomKeepPointPos(Vector3 pos, float zoom, bool animated)
    {
        Vector3 offs = pos - _zoomData.offset;
        Vector3 newOffs = offs * (zoom - _zoomData.zoomFactor) / zoom;
        Vector3 posToSet = _zoomData.offset + newOffs;
        ZoomPointToCenter(posToSet, zoom, animated);
        return;
    }

    /// <summary>
    /// Previous frame's pinch distance, used as the divisor for the next zoom ratio.
    /// </summary>
    private float _multiTouchLastDist;
    private bool _multiTouching = false;

    private Vector3 _preMultiTouchRayPos;
}
