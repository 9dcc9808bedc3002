/*
 * Frame-driven float animator run by Unity's Update. It moves Current toward Target at a constant
 * speed chosen so the gap closes in AnimLength seconds, which defaults to 1. It raises
 * OnValueChanged on Reset and on every frame in which the value moves.
 */
using System;
using UnityEngine;

public class ValueAnimatorV2 : MonoBehaviour
{
	public event Action<float> OnValueChanged;

	private float _current = 0.0f;
	private float _target = 0.0f;
	private float _incSpeed = 0;
	
	private float _animLength = 1.0f;
	
	public float Current
	{
		get { return _current;}
	}

	public float Target
	{
		get { return _target; }
	}

	public float AnimLength
	{
		get { return _animLength; }
		set { _animLength = value; }
	}
	
	public bool IsAnimating
	{
		get { return _current != _target; }
	}

	public void Reset(float val)
	{
		_current = val;
		_target = val;
		_incSpeed = 0f;

		if (OnValueChanged != null)
		{
			OnValueChanged(_current);
		}
	}

	public void SetValue(float val)
	{
		// Animates to an absolute value by adding the difference from the current target, so speed
		// is recomputed from the gap that is left.
		AddValue(val - _target);
	}

	public void AddValue(float val)
	{
		_target += val;
		_incSpeed = (_target - _current)/_animLength;
	}

	public void Stop()
	{
		// Snaps the target to where the value is now and notifies listeners.
		Reset(Current);
	}
	
	void Update()
	{
		if (_target != _current)
		{
			_current += _incSpeed*Time.deltaTime;
			// The overshoot check clamps to the target, so the last frame reports the exact target
			// value.
			if (_incSpeed > 0 && _current >= _target || _incSpeed < 0 && _current <= _target)
				_current = _target;

			if (OnValueChanged != null)
			{
				OnValueChanged(_current);
			}
		}
	}
}
