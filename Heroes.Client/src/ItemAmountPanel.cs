/*
 * Displays the count of one item held in Storage, with an optional per-item capacity read from a
 * second storage. UpdateData runs on every property change and again each frame before the base
 * animation step, so the panel follows the storages live.
 */
using UnityEngine;
using Heroes.Common.Game;
using Heroes.Common.Operations;

public class ItemAmountPanel : AmountPanel
{
	private Item _item;
	private ItemStorage _storage;
	private ItemStorage _itemCapacity;
	
	public Item Item
	{
		get { return _item; }
		set { _item = value; UpdateData();}
	}

	public ItemStorage Storage
	{
		get { return _storage; }
		set { _storage = value; UpdateData();}
	}

	public ItemStorage ItemCapacity
	{
		get { return _itemCapacity; }
		set { _itemCapacity = value; UpdateData(); }
	}

	protected void UpdateData()
	{
		// An item is chosen only while none is set: first the first entry with a non-zero count,
		// else the first entry at all. Once chosen, it stays fixed.
		if (Storage != null && _item == null)
		{
			foreach (var i in Storage.Items)
			{
				if (i.Value != 0)
				{
					_item = i.Key;
					break;
				}
			}
			if (_item == null && Storage.Items.Count > 0)
			{
				foreach (var i in Storage.Items)
				{
					_item = i.Key;
					break;
				}
			}
		}
		if (_item != null)
		{
			Icon = _item.GetIcon();
			Utils.SetTextId(gameObject, "Name", _item.GetName());
		}

		if (Storage != null && _item != null)
		{
			int val = Storage.GetItemCount(_item);
			Amount = val;
			if (ItemCapacity != null)
			{
				Capacity = ItemCapacity.GetItemCount(_item);
			}
		}
	}

	protected new void Update()
	{
		// Data is refreshed before the base step so the animator sees the new Amount in the same
		// frame.
		UpdateData();
		base.Update();
	}
}
