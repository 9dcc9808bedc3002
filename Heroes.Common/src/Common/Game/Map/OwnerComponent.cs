/*
 * Records whether the player owns a map object and which Zone it belongs to; the zone is persisted
 * only as its object id. Activate resolves that id back to a Zone through the manager. Take marks
 * the object as owned once, notifying each IOwnerChanged sibling component and then weak-event
 * subscribers.
 */
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Game.Map
{
    public class OwnerComponent : Component
    {
		#region Private Fields
		[JsonProperty ("isMine")]
		bool _isMine;

		[JsonProperty ("zoneId")]
		ObjectId _zoneId;

		Zone _zone;
		#endregion

		#region Events
		WeakEvent<bool> _ownerChangedEvent;
		public event WeakEvent<bool>.EventDelegate OwnerChanged
		{
			add
			{
				if (_ownerChangedEvent == null)
				{
					_ownerChangedEvent = new WeakEvent<bool>();
				}
				_ownerChangedEvent.Add(value);
			}
			remove
			{
				_ownerChangedEvent.Remove(value);
			}
		}
		#endregion

        #region Public Methods

        public bool IsMineWithZone ()
        {
			// A zone owned by someone else overrides the object's own flag and returns false. With
			// no zone, or a zone without an Owner component, the object's own IsMine decides.
			if (Zone != null && Zone.Owner != null && !Zone.Owner.IsMine) {
				return false;
			}

			return IsMine;
        }
        #endregion

        #region Public Properties

        [JsonIgnore]
        public bool IsMine
        {
        	get { 
        		return _isMine;
        	}
        	set {
        		_isMine = value; 
        	}
        }

		[JsonIgnore]
		public Zone Zone
		{
			get { 
				return _zone; 
			}
			set {
				_zone = value;
				// The id is kept in step with the reference because only the id is serialized;
				// clearing the zone stores the default id.
				if( _zone != null )
				{
					_zoneId = _zone.NetObject.ObjId;
				}
				else
				{
					_zoneId = default (ObjectId);
				}
			}
		}

        public void Take ()
        {
        	// Taking an object that is already owned does nothing, so listeners such as production
        	// resets are not triggered again.
        	if (_isMine)
        		return;

        	_isMine = true;
        	foreach (IComponent component in NetObject.Components) {
        		IOwnerChanged ownerChanged = component as IOwnerChanged;
        		if (ownerChanged != null)
        		{
        			ownerChanged.OnOwnerChanged ();
        		}
        	}

			if (_ownerChangedEvent != null)
			{
				_ownerChangedEvent.Raise(_isMine);
			}
        }

        #endregion
        public override void Activate()
        {
            base.Activate();
            // Restores the zone reference from the serialized id.
            Manager.FindComponent<Zone>(_zoneId, out _zone);
        }

        public override void Think(Time time)
        {
            base.Think(time);
        }
    }
}
