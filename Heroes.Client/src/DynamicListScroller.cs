/*
 * Loads list items page by page into a scroll rect. Init sets the rect up, Reset clears everything
 * and fires the first request, and Update asks for more whenever the view nears the end of the
 * content or the content does not overflow. Each request runs the caller's RequestItemsDelegate as
 * a coroutine, and the delegate hands items back through Request.Respond, which stacks each item
 * below the previous one and treats null as the end of the list. _currentRequestId marks older
 * requests as stale: their Respond destroys the item and throws AbortExeption, which
 * RequestCoroutine catches to stop. In inverse mode the content is flipped vertically and each
 * item is flipped back, so the list grows the other way and the scroll position is corrected as
 * items arrive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Heroes.Common.Tools;

public class DynamicListScroller : MonoBehaviour
{
	private MyScrollRect _scrollRect;
	private RectTransform _contentObj;

	private float _spacing;
	private RequestItemsDelegate _requestFn;
	private int _requestSize;
	private List<GameObject> _items = new List<GameObject>();

	private int _lastOffset = 0;
	private bool _finished = false;
	private bool _requesting = false;
	private int _loadedItemsInRequest = 0;
	private int _currentRequestId = 0;
	private bool _inverse = false;

	public List<GameObject> Items { get { return _items; } }
	public MyScrollRect ScrollRect { get{ return _scrollRect; } }

	public delegate IEnumerator RequestItemsDelegate(Request request);

	public void Init(RequestItemsDelegate requestFn, int requestSize, bool inverse = false, bool useCustomLayoutAlg = true)
	{
		_inverse = inverse;

		if (_scrollRect == null)
		{
			// Components are looked up only on the first Init; later calls keep them and only
			// replace the delegate and the page size.
			_scrollRect = Utils.FindComponent<MyScrollRect>(gameObject, "ScrollRect");
			if (inverse)
			{
				var scale = _scrollRect.content.localScale;
				// Negating the y scale flips the content, and each added item gets the same flip
				// so it shows upright.
				_scrollRect.content.localScale = new Vector3(scale.x, -1f*Mathf.Abs(scale.y), scale.z);
				_scrollRect.content.pivot = new Vector2(_scrollRect.content.pivot.x, 0f);
			}


			// With the custom layout, the layout group and size fitter are switched off so that
			// Respond places items itself, reusing the group's spacing.
			if (useCustomLayoutAlg)
			{
				_contentObj = _scrollRect.transform.ForceFindRec("Content").GetComponent<RectTransform>();

				var groupComponent = _contentObj.gameObject.GetComponent<HorizontalOrVerticalLayoutGroup>();
				if (groupComponent)
				{
					_spacing = groupComponent.spacing;
					groupComponent.enabled = false;
				}

				var sizeFitterComponent = _contentObj.gameObject.GetComponent<ContentSizeFitter>();
				if (sizeFitterComponent)
				{
					sizeFitterComponent.enabled = false;
				}
			}
		}

		_requestFn = requestFn;
		_requestSize = requestSize;

		Reset();
	}

	public void Reset()
	{
		foreach (var item in _items)
			Utils.Destroy(item);
		_items.Clear();
		
		_lastOffset = 0;
		_finished = false;
		_requesting = false;
		_loadedItemsInRequest = 0;

		// Bumping the id makes any request still running stale, so its next Respond aborts instead
		// of adding to the cleared list.
		++_currentRequestId;

		if (_scrollRect != null)
		{
			if (_contentObj != null)
			{
				_contentObj.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0f);
			}

			Canvas.ForceUpdateCanvases();

			_scrollRect.normalizedPosition = new Vector2(0f, 0f);
		}

		RequestMoreItems();
	}

	/// <summary>
	/// Counts the item toward _lastOffset so the next page request skips it. It is placed after any
	/// leading inactive siblings: with children [inactive, inactive, active], index becomes 2.
	/// </summary>
	public void InsertToFront(GameObject item)
	{
		_lastOffset++;
		_loadedItemsInRequest ++;
		_items.Insert(0, item);

		int index = 0;

		for (int i = 0; i < item.transform.parent.childCount; ++i)
		{
			if (!item.transform.parent.GetChild(i).gameObject.activeSelf)
			{
				index = i+1;
			}
			else
			{
				break;
			}
		}

		item.transform.SetSiblingIndex(index);

		if (_inverse)
		{
			item.transform.localScale = Vector3.Scale(item.transform.localScale, new Vector3(1f, -1f, 1f));
				
		}
	}

	/// <summary>
	/// Only items held in _items are destroyed; _lastOffset is left as it is, so later request
	/// offsets do not change.
	/// </summary>
	public void Remove(GameObject item)
	{
		int i = _items.FindIndex(x => (x == item));
		if (i != -1)
		{
			Utils.Destroy(item);
			_items.RemoveAt(i);
		}
	}

	void OnDestroy()
	{
		foreach (var item in _items)
			Utils.Destroy(item);
		_items.Clear();
	}

	void Update()
	{
		if (_scrollRect != null && _requestFn != null)
		{
			if (_inverse)
			{
				var size = _scrollRect.normalizedViewportSize;
				// Requests when the position is within one normalized viewport of the top end:
				// with a viewport of 0.2, any position above 0.8 triggers.
				if ( _scrollRect.normalizedPosition[1] > 1f-size[1] || !_scrollRect.IsOverflow((int)RectTransform.Axis.Vertical))
				{
					RequestMoreItems();
				}
			}
			else
			{
				var size = _scrollRect.normalizedViewportSize;
				// Mirror of the inverse case: requests when the position is below the normalized
				// viewport size, near the bottom end.
				if ( _scrollRect.normalizedPosition[1] < size[1] || !_scrollRect.IsOverflow((int)RectTransform.Axis.Vertical))
				{
					RequestMoreItems();
				}
			}
		}
	}

    private void RequestMoreItems()
    {
        // Only one request runs at a time. _requesting is cleared in Respond once _requestSize
        // items of this request have arrived, and _finished is set by a null item.
        if (!_finished && !_requesting && _requestFn != null)
        {
            _requesting = true;
            ++_currentRequestId;
            _loadedItemsInRequest = 0;
            var request = new Request(this, _currentRequestId, _lastOffset, _requestSize);

            // The coroutine runs on GameManager.Instance rather than on this component, so Respond
            // checks itself whether the scroller is still alive.
            GameManager.Instance.StartCoroutine(RequestCoroutine(request));
        }
    }

	/// <summary>
	/// Steps the delegate's enumerator manually so AbortExeption thrown from Respond can end the
	/// loop. Only YieldInstruction values are passed on to Unity; other yielded values cause no
	/// wait here.
	/// </summary>
	private IEnumerator RequestCoroutine(Request request)
	{
		var coroutine = new Heroes.Common.Tools.Coroutine(_requestFn(request));

		while (!coroutine.IsFinished)
		{
			YieldInstruction yieldInstr = null;
			try
			{
				yieldInstr = coroutine.Process() as YieldInstruction;
			}
			catch (AbortExeption)
			{
				break;
			}

			if (yieldInstr != null)
			{
				yield return yieldInstr;
			}
		}
	}
    public class AbortExeption : System.Exception
	{
		public AbortExeption() {}
	}
	/// <summary>
	/// Handle given to the delegate: Offset is the number of items loaded so far, and Count is the
	/// page size.
	/// </summary>
	public class Request
	{
		private DynamicListScroller _scroller;

		private int _requestId;
		private float _beginTime;

		public int Offset { get; private set; }
		public int Count { get; private set; }

		public Request(DynamicListScroller scroller, int requestId, int offset, int count)
		{
			_scroller = scroller;
			_requestId = requestId;
			Offset = offset;
			Count = count;
		}

		public void Respond(GameObject item)
		{
			if (!Utils.IsAlive(_scroller))
			{
				Utils.Destroy(item);
				throw new AbortExeption();
			}

			if (_requestId != _scroller._currentRequestId)
			{
				Utils.Destroy(item);
				throw new AbortExeption();
			}

			if (item == null)
			{
				_scroller._finished = true;

				if (_scroller._items.Count == 0 && _scroller._contentObj != null)
				{
					_scroller._contentObj.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0f);
				}
			}
			else
			{
				// The content size is captured before layout so the inverse branch can measure how
				// much the content grew.
				var prevSize = _scroller._scrollRect.content.rect.size;

				bool forceUpdated = false;

				if (_scroller._contentObj != null)
				{
					var itemRt = item.GetComponent<RectTransform>();

					// Forces the preferred height and rebuilds the canvases so the item's rect
					// holds its real height before it is read.
					var fitterComponent = item.RequireComponent<ContentSizeFitter>();
					fitterComponent.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

					Canvas.ForceUpdateCanvases();
					forceUpdated = true;


					var itemRect = itemRt.rect;
					itemRect.width = _scroller._contentObj.rect.width;

					float pos = 0f;
					if (_scroller._items.Count > 0)
					{
						var prevItem = _scroller._items[_scroller._items.Count - 1].GetComponent<RectTransform>();
						// The top of the new item is the previous item's top plus its height and
						// the spacing. For example, a previous item at y -100 with height 50 and
						// spacing 10 gives pos = |-100 - 60| = 160.
						pos = Mathf.Abs(prevItem.localPosition[1] - (prevItem.rect.size[1] + _scroller._spacing));
					}

					itemRt.pivot = new Vector2(0f, 1f);
					itemRt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0f, itemRect.width);
					itemRt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, pos, itemRect.height);
					// The content height is extended down to the bottom of the new item.
					_scroller._contentObj.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, pos+itemRt.rect.height);

				}

				++_scroller._lastOffset;
				++_scroller._loadedItemsInRequest;
				_scroller._items.Add(item);


				if (_scroller._inverse)
				{
					if (!forceUpdated)
					{
						Canvas.ForceUpdateCanvases();
					}

					var curSize = _scroller._scrollRect.content.rect.size;

					var delta = curSize - prevSize;

					item.transform.localScale = Vector3.Scale(item.transform.localScale, new Vector3(1f, -1f, 1f));

					if (!_scroller.ScrollRect.IsOverflow((int)RectTransform.Axis.Vertical))
					{
						_scroller.ScrollRect.normalizedPosition = new Vector2(0f, 0f);
					}
					else
					{
						float cur = _scroller._scrollRect.verticalNormalizedPosition;
						// Converts the growth in pixels into a normalized offset so the visible
						// items stay put. For example, with content 1000, view 400, growth 100 and
						// position 0.5, the new value is 0.5 - 100/600 ≈ 0.333. Velocity is saved
						// and restored around the change so scrolling momentum continues.
						float newVal = cur - delta.y / (_scroller._scrollRect.content.rect.size.y - _scroller._scrollRect.viewRect.rect.size.y);

						var curVel = _scroller._scrollRect.velocity;
						_scroller._scrollRect.customVerticalNormalizedPosition = newVal;
						_scroller._scrollRect.velocity = curVel;
					}
				}

				if (_scroller._loadedItemsInRequest >= _scroller._requestSize)
				{
					_scroller._requesting = false;
				}
			}
		}

		/// <summary>
		/// Throttles a delegate between items. The first call only starts the timer. Later calls,
		/// once there are more than 10 items or forceWait is set, wait twice the elapsed time
		/// (clamped to 0–0.5 s, so at most 1 s) and then restart the timer. For example, 0.3 s
		/// elapsed gives a 0.6 s wait.
		/// </summary>
		public IEnumerator Wait(bool forceWait = false)
		{
			if (_beginTime == 0.0f)
			{
				_beginTime = Time.realtimeSinceStartup;
				yield break;
			}

			float curTime = Time.realtimeSinceStartup;

			float elapsedTime = Mathf.Clamp(curTime - _beginTime, 0.0f, 0.5f);
			if (_scroller._items.Count > 10 || forceWait)
			{
				_beginTime = 0.0f;
				yield return new WaitForSeconds(elapsedTime * 2.0f);
			}
		}
	}
}
