/*
 * Shows the cost of one item from ToSpend, with its matching icon child, and turns the text red
 * when Available holds less than that cost. It refreshes on each property change and every frame.
 */
using UnityEngine;
using Heroes.Common.Game;
using Heroes.Common.Operations;

public class ItemSpendPanel : AmountPanel
{
	private Item _item;
	private ItemStorage _toSpend;
	private ItemStorage _available;
	private Color? _originalColor;

	public ItemStorage ToSpend
	{
		get { return _toSpend; }
		set { _toSpend = value; UpdateData();}
	}

	public ItemStorage Available
	{
		get { return _available; }
		set { _available = value; UpdateData();}
	}

	protected void UpdateData()
	{
		// The first item with a positive count is taken on every refresh; the fallback to the
		// first entry applies only if no item has been picked yet.
		if (_toSpend != null)
		{
			foreach (var i in _toSpend.Items)
			{
				if (i.Value > 0)
				{
					_item = i.Key;
					break;
				}
			}
			if (_item == null)
			{
				foreach (var i in _toSpend.Items)
				{
					_item = i.Key;
					break;
				}
			}
		}
		if (_toSpend != null && _item != null)
		{
			int val = _toSpend.GetItemCount(_item);
			Amount = val;

			Icon = _item.ToString();

			// Under the child named after the item, all siblings are hidden and only that child is
			// shown.
			Utils.Process(gameObject, _item.ToString(), 
                (obj) => 
                { 
					for (int i = 0; i < obj.transform.parent.childCount; ++i)
						Utils.SetVisible(obj.transform.parent.GetChild(i).gameObject, false); 
					Utils.SetVisible(obj, true); 
				});
			// Capacity 0 makes the base panel show the bare number plus PostFix and a full
			// progress bar.
			Capacity = 0;
			if (Available != null)
			{
				if (!_originalColor.HasValue)
					_originalColor = TextColor;
				if (val <= Available.GetItemCount(_item))
					TextColor = _originalColor.Value;
				else
					TextColor = Color.red;
			}
		}
	}

	protected new void Update()
	{
		UpdateData();
		base.Update();
	}
}
