/*
 * Shows an integer amount as text on a child named "Count" and as a fill on "Progress", with an
 * optional icon. The value lives in a ValueAnimator: setting Amount either snaps it or, when
 * Animated, tweens it. Update advances the animator each frame and redraws only when the rounded
 * value changes. Capacity, when set, adds a "/capacity" suffix and scales the progress bar.
 */
using UnityEngine;

public class AmountPanel : MonoBehaviour
{
	public delegate string StringDelegate(AmountPanel panel);

	private ICountToText _countToText = new CountToText();

	private ValueAnimator _amountAnimator = new ValueAnimator();
	private Transform _count;
	private int _capacity = 0;
	private string _postFix;
	private bool _animated = false;
	private string _icon;
	private bool _showCapacityInText = true;
	
	public bool Animated
	{
		get { return _animated; }
		set 
		{
			if (_animated != value)
			{
				_animated = value;
				UpdateText();
			}
		}
	}

	public int Amount
	{
		// Returns the target, so reading Amount during an animation gives the final value, not the
		// one on screen.
		get { return _amountAnimator.Target; }
		set 
		{
			// In animated mode only the difference is added to the target, and the text catches up
			// in Update as Current moves; in snap mode the text is redrawn only when the value
			// actually changes.
			if (Animated)
				_amountAnimator.AddValue(value - _amountAnimator.Target);
			else if (_amountAnimator.Current != value)
			{
				_amountAnimator.SetValue(value);
				UpdateText();
			}
		}
	}

	public int Capacity
	{
		get { return _capacity; }
		set 
		{
			if (_capacity != value)
			{
				_capacity = value;
				UpdateText();
			}
		}
	}

	public string PostFix
	{
		get { return _postFix; }
		set
		{
			if (_postFix != value)
			{
				_postFix = value;
				UpdateText();
			}
		}
	}

	public bool ShowCapacityInText
	{
		get { return _showCapacityInText; }
		// Unlike the other setters this does not redraw, so a change shows at the next UpdateText
		// call.
		set { _showCapacityInText = value; }
	}

	public ICountToText TextTranslater
	{
		get { return _countToText; }
		set { _countToText = value; UpdateText(); }
	}

	public string Icon
	{
		set { if (_icon != value) { _icon = value; Utils.SetSprite(gameObject, "Icon", value); } }
	}

	public Color TextColor
	{
		get { return _count != null ? Utils.GetColor(_count.gameObject) : Color.white; }
		set 
		{
			if (_count != null)
				Utils.SetColor(_count.gameObject, value);
		}
	}

	public Color IconColor
	{
		get
		{
			Transform icon = gameObject.transform.FindRec("Icon");
			return icon != null ? Utils.GetColor(icon.gameObject) : Color.white;
		}

		set
		{
			Transform icon = gameObject.transform.FindRec("Icon");
			if (icon != null)
				Utils.SetColor(icon.gameObject, value);
		}
	}

	private void Awake()
	{
		// The child must be found before the first UpdateText; if it is missing, text updates are
		// skipped but the progress bar is still set.
		_count = transform.FindRec("Count");
		UpdateText();
	}

	// Use this for initialization
	void Start ()
	{
	
	}

	// Update is called once per frame
	protected void Update ()
	{
		// The old rounded value is taken before stepping so that redraws happen only on a visible
		// change.
		int val = _amountAnimator.Current;
		_amountAnimator.Update(Time.deltaTime);
		if (val != _amountAnimator.Current)
			UpdateText();
	}

	protected void UpdateText()
	{
		int val = _amountAnimator.Current;
		if (_count)
		{
			// For example, a value of 30 with Capacity 120 shows "30/120" and a progress of 0.25;
			// with Capacity 0 the text is "30" plus PostFix and the bar is full.
			if (Capacity > 0 && _showCapacityInText)
			{
				Utils.SetText(_count.gameObject, _countToText.ToText(val) + "/" + _countToText.ToText(Capacity));
			}
			else
			{
				Utils.SetText(_count.gameObject, _countToText.ToText(val) + PostFix);
			}
		}
		if (Capacity != 0)
		{
			Utils.SetProgress(gameObject, "Progress", (float)val/(float)Capacity);
		}
		else
		{
			Utils.SetProgress(gameObject, "Progress", 1f);
		}
	}
}
