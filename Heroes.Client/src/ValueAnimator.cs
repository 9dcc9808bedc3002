using UnityEngine;

/// <summary>
/// Moves a float toward a target at a constant speed and exposes both as rounded ints. AddValue
/// sets the speed so the current gap closes in AnimLength seconds: current 10, target 40, length
/// 0.5 gives 60 per second. Update then steps the value and snaps it to the target on overshoot.
/// </summary>
public class ValueAnimator
{
	private float _current = float.MaxValue;
	private float _target = float.MaxValue;
	private float _incSpeed = 0;
	private float _animLength = 0;
	
	public int Current
	{
		get { return Mathf.RoundToInt(_current); }
	}

	public int Target
	{
		get { return Mathf.RoundToInt(_target); }
	}

	public float AnimLength
	{
		get { return _animLength; }
		set { _animLength = value; }
	}

	public void SetValue(int val)
	{
		_current = val;
		_target = val;
		_incSpeed = 0f;
	}

	public void AddValue(int val)
	{
		_target += val;
		_incSpeed = (_target - _current)/_animLength;
	}

	public void Stop()
	{
		// Freezes the value at its rounded current value, dropping any remaining motion.
		SetValue(Current);
	}

	public void Update(float dt)
	{
		if (_target != _current)
		{
			_current += _incSpeed*dt;
			if (_incSpeed > 0 && _current >= _target || _incSpeed < 0 && _current <= _target)
				_current = _target;
		}
	}
}
