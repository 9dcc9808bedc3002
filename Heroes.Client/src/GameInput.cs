/*
 * Per-frame snapshot of the primary pointer, refreshed by GameEngine.Update. It holds a phase for
 * mouse button 0 and a position whose z carries the distance between two touches, for pinch input.
 * MouseOffset compares this frame's position with the previous one. The previous position is reset
 * when a pinch starts or stops or a touch begins, so those frames report no jump.
 */
using UnityEngine;

public class GameInput
{
    Vector3 _mousePos;
    Vector3 _mousePrevPos;

    public bool IsMouseDown()
    {
        return _buttonsState == ButtonState.Down;
    }

    public bool IsMousePressed()
    {
        return _buttonsState == ButtonState.Pressed;
    }

    public bool IsMouseUp()
    {
        return _buttonsState == ButtonState.Up;
    }

    public bool IsMouseDepressed()
    {
        return _buttonsState == ButtonState.None;
    }

    ButtonState _buttonsState = ButtonState.None;

    public Vector3 MousePos { get{ return _mousePos; } }
    public Vector3 MouseOffset { get { return _mousePos - _mousePrevPos; } }

    /// <summary>
    /// Down and Up each last the single frame Unity reports them, Pressed covers the frames between
    /// them, and None covers everything else.
    /// </summary>
    enum ButtonState
    {
        Down,
        Pressed,
        Up,
        None
    }

    float _testTouchDist = 100;
    public void Update() 
    {
        _mousePrevPos = _mousePos;
        if (Input.GetMouseButtonDown(0))
        {
            _buttonsState = ButtonState.Down;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            _buttonsState = ButtonState.Up;
        }
        else if (Input.GetMouseButton(0))
        {
            _buttonsState = ButtonState.Pressed;
        }
        else _buttonsState = ButtonState.None;

        _mousePos.x = Input.mousePosition.x; _mousePos.y = Input.mousePosition.y; _mousePos.z = 0;
		if (Input.touches.Length == 2)
		{
			_mousePos = Vector3.zero;
			// With exactly two touches, the position is their midpoint and z is their distance.
			// For example, touches at (0,0) and (6,8) give (3,4) with z 10.
			_mousePos = (Input.touches[0].position + Input.touches[1].position) * 0.5f;
			_mousePos.z = (Input.touches[0].position - Input.touches[1].position).magnitude;
		}

        if ((_mousePos.z != 0 && _mousePrevPos.z == 0) ||
            (_mousePos.z == 0 && _mousePrevPos.z != 0))
        {
            _mousePrevPos.x = _mousePos.x;
            _mousePrevPos.y = _mousePos.y;
        }

		if (Input.touches.Length > 0 && Input.touches[0].phase == TouchPhase.Began)
        {
			_mousePrevPos = _mousePos;
        }

        // Holding Home fakes a pinch distance of _testTouchDist; PageUp and PageDown change it by
        // one per press.
        if (Input.GetKey(KeyCode.Home))
        {
            _mousePos.z = _testTouchDist;
        }
        if (Input.GetKeyDown(KeyCode.PageUp)) _testTouchDist += 1;
        if (Input.GetKeyDown(KeyCode.PageDown)) _testTouchDist -= 1;
    }
}
