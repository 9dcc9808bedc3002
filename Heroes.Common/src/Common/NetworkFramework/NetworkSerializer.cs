/*
 * Keeps network objects and their components in per-manager dictionaries keyed by ObjectId, and
 * defines the Json.NET converters that persist them. A NetworkObjectsManager hands out ids from a
 * counter, creates and deletes objects, and sends think scheduling to its TimeEventQueue; each
 * object passes itself to its components on Initialize. After loading, OnDeserialized reattaches
 * objects to their manager. Initialize(Time) must run before Update or CurrentThinkTime, because
 * it creates the queue. NetworkObjectsManagerIndex searches several managers using the manager id
 * inside a NetworkId.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Globalization;

namespace Heroes.Common.NetworkFramework
{
	/// <summary>
	/// Identifies an object across managers by pairing the manager id with the per-manager object
	/// id; NetworkIdSerializer writes it as a two-property JSON object.
	/// </summary>
	[JsonConverter(typeof(NetworkIdSerializer))]
	public struct NetworkId
	{
		private int _mangerId;
		private int _id;

		public NetworkId(int netManager, int value)
		{
			_mangerId = netManager;
			_id = value;
		}

		public int ManagerId
		{
			get { return _mangerId; }
		}

		public int RawValue
		{
			get { return _id; }
		}

		/// <summary>
		/// Combines both parts with XOR, so for example (manager 1, id 2) and (manager 2, id 1)
		/// both hash to 3; Equals still tells them apart.
		/// </summary>
		public override int GetHashCode()
		{
			return _id ^ _mangerId;
		}

		public override bool Equals(object obj)
		{
			if (obj is NetworkId)
			{
				var n = (NetworkId)obj;
				return _id == n._id && _mangerId == n._mangerId;
			}
			return false;
		}
	}

	/// <summary>
	/// Counter for per-manager object ids; its last value is serialized, so ids keep rising after a
	/// reload instead of restarting.
	/// </summary>
	class ObjectIdGenerator
	{
		[JsonProperty("lastGeneratedId")]
		private int _lastGenerated;

		public ObjectIdGenerator()
		{
			_lastGenerated = 0;
		}

		/// <summary>
		/// Pre-increments, so a fresh generator hands out 1, 2, 3 and never 0; after three calls
		/// the stored value is 3 and the next id is 4.
		/// </summary>
		public ObjectId Acquire()
		{
			return new ObjectId(++_lastGenerated);
		}
	}

	public class NetworkObject
	{
		private NetworkObjectsManager _manager;

		/// <summary>
		/// Serialized as part of the object, so components come back from JSON before Initialize
		/// gives them their owner.
		/// </summary>
		[JsonProperty("components")]
		private List<IComponent> _components = new List<IComponent>();

		public List<IComponent> Components
		{
			get { return _components; }
		}

		/// <summary>
		/// Stays 0 until Initialize assigns the id handed out by the manager.
		/// </summary>
		private ObjectId _objectId = new ObjectId(0);

		public ObjectId ObjId
		{
			get { return _objectId; }
		}

		/// <summary>
		/// Built on each read from the manager's id, so it is only valid once Initialize has set a
		/// manager.
		/// </summary>
		public NetworkId NetId
		{
			get { return new NetworkId(_manager.Id, _objectId.RawValue); }
		}

		public NetworkObject()
		{

		}

		/// <summary>
		/// Called both by CreateObject and after loading; it rebinds every existing component to
		/// this object.
		/// </summary>
		public void Initialize(NetworkObjectsManager manager, ObjectId id)
		{
			_manager = manager;
			_objectId = id;
			foreach (var component in _components)
				component.Initialize(this);
		}

		public void Activate()
		{
			foreach (var component in _components)
				component.Activate();
		}

		public NetworkObjectsManager Manager
		{
			get { return _manager; }
		}

		public Time CurrentTime
		{
			get { return _manager.CurrentThinkTime; }
		}

		/// <summary>
		/// Returns the first component assignable to TComponent in list order, or the default value
		/// (null for reference types) when none matches.
		/// </summary>
		public TComponent GetComponent<TComponent>()
		{
			foreach (var component in _components)
			{
				if (component is TComponent)
					return (TComponent)component;
			}
			return default(TComponent);
		}

		/// <summary>
		/// The new component is initialized before it joins the list, so its owner is already set
		/// when anything iterates Components.
		/// </summary>
		public TComponent AddComponent<TComponent>() where TComponent : IComponent, new()
		{
			var c = new TComponent();
			c.Initialize(this);
			_components.Add(c);
			return c;
		}

		/// <summary>
		/// Removal comes first, then Deinitialize clears the component's think entry and its owner.
		/// </summary>
		public void RemoveComponent(IComponent component)
		{
			_components.Remove(component);
			component.Deinitialize();
		}
	}

	public class NetworkObjectsManager
	{
		/// <summary>
		/// JsonArray makes Json.NET write the dictionary as an array of key/value entries, so the
		/// ObjectId struct keys are written as values rather than as property names.
		/// </summary>
		[JsonArray]
		private class MyDict : Dictionary<ObjectId, NetworkObject>
		{
		}

		private TimeEventQueue _eventQueue;

		/// <summary>
		/// Set only through InitId; NetId values and NetworkObjectsManagerIndex lookups compare
		/// against it.
		/// </summary>
		private int _id;

		[JsonProperty("netIdGenerator")]
		private ObjectIdGenerator _objectIdGenerator = new ObjectIdGenerator();

		[JsonProperty("objects")]
		private MyDict _objects = new MyDict();

		[JsonIgnore]
		public object UserData { get; set; }

		public NetworkObjectsManager()
		{

		}

		public int Id
		{
			get { return _id; }
		}

		public void InitId(int id)
		{
			_id = id;
		}

		/// <summary>
		/// Creates the event queue before anything can schedule a think. It then initializes every
		/// object before activating any, so Activate code can reach other objects' initialized
		/// components.
		/// </summary>
		public void Initialize(Time time)
		{
			_eventQueue = new TimeEventQueue(time);

			foreach (var obj in _objects)
				obj.Value.Initialize(this, obj.Key);

			foreach (var obj in _objects)
				obj.Value.Activate();
		}

		public void Update(Time time)
		{
			_eventQueue.Update(time);
		}

		public Time CurrentThinkTime
		{
			get { return _eventQueue.CurrentThinkTime; }
		}

		public IEnumerable<NetworkObject> NetObjects
		{
			get { return _objects.Values; }
		}

		public void AddToThink(IThinkable thinkable, Time time)
		{
			_eventQueue.AddToThink(thinkable, time);
		}

		public void RemoveFromThink(IThinkable thinkable)
		{
			_eventQueue.RemoveFromThink(thinkable);
		}

		public NetworkObject FindObject(ObjectId id)
		{
			NetworkObject component;
			if (_objects.TryGetValue(id, out component))
				return component;
			return null;
		}

		public NetworkObject CreateObject()
		{
			var id = _objectIdGenerator.Acquire();
			var obj = new NetworkObject();
			obj.Initialize(this, id);
			_objects.Add(id, obj);
			return obj;
		}

		/// <summary>
		/// For an existing object, deinitializes its components, which also removes them from think
		/// scheduling, then removes the entry; returns false when the id is unknown.
		/// </summary>
		public bool DeleteObject(ObjectId id)
		{
			NetworkObject obj;
			if (_objects.TryGetValue(id, out obj))
				foreach (var component in obj.Components)
					component.Deinitialize();
			return _objects.Remove(id);
		}

		/// <summary>
		/// Returns true only when the object exists and has a component of type T; otherwise
		/// component is null.
		/// </summary>
		public bool FindComponent<T>(ObjectId id, out T component) where T : class
		{
			component = null;
			var obj = FindObject(id);
			if (obj != null)
			{
				component = obj.GetComponent<T>();
				if (component != null)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Runs after Json.NET fills the fields and binds each loaded object and its components to
		/// this manager; activation is left to Initialize(Time).
		/// </summary>
		[System.Runtime.Serialization.OnDeserialized]
		public void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
		{
			foreach (var obj in _objects)
				obj.Value.Initialize(this, obj.Key);
		}
	}

	public class NetworkObjectsManagerIndex
	{
		private List<NetworkObjectsManager> _managers = new List<NetworkObjectsManager>();

		public NetworkObjectsManagerIndex()
		{

		}

		public void AddToIndex(NetworkObjectsManager manager)
		{
			_managers.Add(manager);
		}

		public IEnumerable<NetworkObject> NetObjects
		{
			get
			{
				foreach (var manager in _managers)
					foreach (var obj in manager.NetObjects)
						yield return obj;
			}
		}

		/// <summary>
		/// Picks the first manager whose Id equals the id's manager part and looks up the raw value
		/// there; returns null when no manager matches.
		/// </summary>
		public NetworkObject FindObject(NetworkId id)
		{
			foreach (var manager in _managers)
			{
				if (manager.Id == id.ManagerId)
				{
					return manager.FindObject(new ObjectId(id.RawValue));
				}
			}
			return null;
		}

		/// <summary>
		/// As in FindObject, the search ends at the first manager with a matching Id, even if that
		/// manager lacks the object or the component.
		/// </summary>
		public bool FindComponent<T>(NetworkId id, out T component) where T : class
		{
			component = null;
			foreach (var manager in _managers)
			{
				if (manager.Id == id.ManagerId)
				{
					var obj = manager.FindObject(new ObjectId(id.RawValue));
					if (obj != null)
					{
						component = obj.GetComponent<T>();
						if (component != null)
							return true;
					}
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Collects every component of type T from all objects of all indexed managers, in index
		/// order, so one object can contribute several entries.
		/// </summary>
		public List<T> FindComponents<T>() where T : IComponent
		{
			var result = new List<T>();
			foreach (var obj in NetObjects)
			{
				foreach (var comp in obj.Components)
				{
					if (comp is T)
						result.Add((T)comp);
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Per-manager object id. It is serialized as a bare integer and used as the manager's
	/// dictionary key, which relies on the Equals and GetHashCode overrides.
	/// </summary>
	[JsonConverter(typeof(ObjectIdSerializer))]
	public struct ObjectId
	{
		private int _id;

		public ObjectId(int value)
		{
			_id = value;
		}

		public int RawValue
		{
			get { return _id; }
		}

		public override int GetHashCode()
		{
			return _id;
		}

		public override bool Equals(object obj)
		{
			if (obj is ObjectId)
			{
				var n = (ObjectId)obj;
				return _id == n._id;
			}
			return false;
		}

		public static bool operator ==(ObjectId a, ObjectId b)
		{
			return a._id == b._id;
		}

		public static bool operator !=(ObjectId a, ObjectId b)
		{
			return a._id != b._id;
		}
	}

	public class ObjectWrapper
	{
		[JsonProperty]
		private object _obj;

		public ObjectWrapper(object value)
		{
			_obj = value;
		}

		public object Value
		{
			get { return _obj; }
		}
	}

	public class NetworkIdSerializer : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var netId = (NetworkId)value;
			writer.WriteStartObject();
			writer.WritePropertyName("managerId");
			writer.WriteValue(netId.ManagerId);
			writer.WritePropertyName("netId");
			writer.WriteValue(netId.RawValue);
			writer.WriteEndObject();
		}

		/// <summary>
		/// Reads by position. Starting on the start-object token, it steps to the first property
		/// value (the manager id), then to the second (the object id), and ends on the end-object
		/// token. The properties must therefore come in the order WriteJson writes them.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			reader.Read();
			reader.Read();
			int managerId = Convert.ToInt32(reader.Value, CultureInfo.InvariantCulture);
			reader.Read();
			reader.Read();
			int netId = Convert.ToInt32(reader.Value, CultureInfo.InvariantCulture);
			reader.Read();
			return new NetworkId(managerId, netId);
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType.Equals(typeof(NetworkId));
		}
	}

	public class ObjectIdSerializer : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var id = (ObjectId)value;
			serializer.Serialize(writer, id.RawValue);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return new ObjectId((int)serializer.Deserialize(reader, typeof(int)));
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType.Equals(typeof(ObjectId));
		}
	}

	/// <summary>
	/// Writes a Time as its Seconds value and reads it back from an integer through
	/// Time.FromSeconds.
	/// </summary>
	public class NetworkTimeSerializer : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var id = (Time)value;
			serializer.Serialize(writer, id.Seconds);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return Time.FromSeconds((int)serializer.Deserialize(reader, typeof(int)));
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType.Equals(typeof(Time));
		}
	}
}
