/*
 * Base component attached to a NetworkObject. Initialize stores the owning object, and Manager,
 * CurrentThinkTime and the think calls all go through it. Deinitialize unschedules thinking before
 * it drops the owner, because Manager needs that owner to exist.
 */
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.NetworkFramework
{
	public class Component : IComponent, IThinkable
	{
		private NetworkObject _netObj;

		public virtual void Initialize(NetworkObject obj)
		{
			_netObj = obj;
		}

		public virtual void Deinitialize()
		{
			RemoveFromThink();
			_netObj = null;
		}

		public virtual void Activate()
		{
			
		}
		
		public NetworkObject NetObject
		{
			get { return _netObj; }
		}

		public NetworkObjectsManager Manager
		{
			get { return _netObj.Manager; }
		}

		public Time CurrentThinkTime
		{
			get { return _netObj.CurrentTime; }
		}

		public virtual void Think(Time time)
		{
			
		}

		public void AddToThink(Time time)
		{
			Manager.AddToThink(this, time);
		}

		public void RemoveFromThink()
		{
			Manager.RemoveFromThink(this);
		}
	}
}
