/*
 * Generic key/value pair whose private fields are marked SerializeField so Unity's serializer
 * stores both. Instances are immutable once constructed.
 */
using UnityEngine;
using System;
using Heroes.Common;
using Heroes.Library; 
using System.Linq;
using System.Text;

[Serializable]
public struct KeyValuePairThatSerializesProperly<TKey, TValue>
{
    [SerializeField]
	private TKey key;
	[SerializeField]
	private TValue value;
	
	public KeyValuePairThatSerializesProperly(TKey key, TValue value)
	{
		this.key = key;
		this.value = value;
	}
	
	public TValue Value 
	{ 
		get 
		{
			return this.value; 
		}
		set 
		{
			// The setters throw NotSupportedException, so values are set only through the
			// constructor.
			throw new NotSupportedException();
		}
	}
	
	public TKey Key
	{
		get 
		{
			return this.key; 
		}
		set 
		{
			throw new NotSupportedException();
		}
	}

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append('[');
		// A null member prints as empty; for example, key 5 with a null value gives [5, ].
		if (this.Key != null)
		{
            sb.Append(this.Key.ToString());
		}
		sb.Append(", ");
		if (this.Value != null)
		{
            sb.Append(this.Value.ToString());
		}
		sb.Append(']');
		return sb.ToString();
	}
}
