/*
 * Animates a health bar split into segments of maximum points, draining toward a new value over
 * half a second. Init sets the value without animation, Animate sets the target and speed, and
 * Update steps toward the target.
 */
using UnityEngine;

public class HealthBarAnimator : MonoBehaviour {

    private float _cur;
    private float _to;
    private float _size;
    private float _speed;

    public HealthBarAnimator()
    {}

    public bool IsPlaying { get { return _cur != _to; } }

    public void Init(int cur, int maximum)
    {
        _cur = cur;
        _to = cur;
        _size = maximum;
    }
    public void Animate(int to)
    {
        _to = to;

        if (_to < 0)
            _to = 0;

        // A target in a lower segment restarts from the top of the target's segment: size 100, cur
        // 250, to 130 gives cur 200 and speed (200-130)/0.5 = 140 per second.
        if ((int)(_cur / _size) != (int)(_to / _size))
            _cur = _to - _to % _size + _size;

        float time = 0.5f;
        float dist = _cur - _to;
        _speed = dist / time;
    }

    private void Awake()
    {

    }
    private void Update()
    {
        if (_cur != _to)
        {
            _cur -= Time.deltaTime * _speed;

            if (_cur < _to)
                _cur = _to;
        }

        float progress = 0;

        // Maps 1..size into 0..0.99 within the current segment.
        if (_cur > 0)
            progress = (_cur - 1) % _size / _size;

        Utils.SetProgress(gameObject, "Progress", progress);
    }
};
