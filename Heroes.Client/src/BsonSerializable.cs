/*
 * Wraps a value that is kept as BSON bytes in a Unity-serialized field and decoded lazily the
 * first time it is read. Each instance registers a weak reference in a shared static list, so all
 * live instances can be reached and serialized without the list keeping them alive.
 */
using Heroes.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class BsonSerializable
{
    /// <summary>
    /// Shared by every subclass; entries whose targets were collected stay in the list with a dead
    /// reference.
    /// </summary>
    public static List<WeakReference> Serializables = new List<WeakReference>();

    public BsonSerializable()
    {
        Serializables.Add(new WeakReference(this));
    }

    public abstract void Serialize();
}

[Serializable]
public class BsonSerializableProperty<T> : BsonSerializable
{
    [JsonProperty("value")]
    T _value;
    T _default;

    [SerializeField]
    byte[] _rawData;
    bool _autoLoad = true;

    public T Value
    {
        get
        {
            if (_autoLoad)
            {
                // For reference types, a null value triggers decoding from the raw bytes; for
                // value types this comparison is never true.
                if (_value == null) Deserialize();
                if (_value == null)
                {
                    // If decoding gives nothing, the constructor's default is used and kept.
                    _value = _default;
                }
            }
            return _value;
        }
        set
        {
            _value = value;
        }
    }

    public byte[] SerializedBytes
    {
        get { return _rawData; }
        set { _rawData = value; }
    }

    public bool IsAutoLoadEnabled
    {
        get { return _autoLoad; }
        // With auto-load off, Value returns the field as it is and never decodes or falls back to
        // the default.
        set { _autoLoad = value; }
    }

    public BsonSerializableProperty()
    {

    }

    public BsonSerializableProperty(T val)
    {
        _default = val;
    }

    public override void Serialize()
    {
        // A null value writes nothing, so the previous bytes are kept.
        if (_value != null)
        {
            _rawData = BsonHelper.ToBson<BsonSerializableProperty<T>>(this);
        }
    }

    public void Deserialize()
    {
        if (_rawData != null)
        {
            try
            {
                BsonSerializableProperty<T> property = BsonHelper.FromBson<BsonSerializableProperty<T>>(_rawData);
                // Only the value is copied from the decoded instance.
                _value = property._value;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                // After a failure the bytes are cleared, so the next read falls back to the
                // default instead of failing again.
                _rawData = null;
                _value = default(T);
            }
        }
    }
}
