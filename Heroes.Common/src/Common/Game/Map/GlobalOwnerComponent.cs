/*
 * Stores the id of the user who owns the network object; Take sets that id and notifies every
 * component of the object that implements IOwnerChanged.
 */
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using Component = Heroes.Common.NetworkFramework.Component;
using Time = Heroes.Common.NetworkFramework.Time;


namespace Heroes.Common.Game.Map
{
	public class GlobalOwnerComponent : Component
	{
		[JsonProperty("userId")] private long _userId;

		public long UserId
		{
			get
			{
				return _userId;
			}
		}

		public void Take( long userId )
		{
			_userId = userId;
			// The id is set before the loop, so handlers that read UserId see the new owner;
			// taking with the same id still notifies.
			foreach( IComponent component in NetObject.Components )
			{
				IOwnerChanged changed = component as IOwnerChanged;
				if( changed != null )
					changed.OnOwnerChanged();
			}
		}

		public override void Activate()
		{
			base.Activate();
		}

		public override void Think( Time time )
		{
			base.Think( time );
		}
	}
}
