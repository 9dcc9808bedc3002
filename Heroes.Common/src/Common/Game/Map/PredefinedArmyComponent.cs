/*
 * Stores a predefined army from the balance as an integer id and looks it up in the balance table
 * on each read, so only the id is serialized.
 */
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using Component = Heroes.Common.NetworkFramework.Component;
using Time = Heroes.Common.NetworkFramework.Time;

namespace Heroes.Common.Game.Map
{
	public class PredefinedArmyComponent : Component
	{
		[JsonProperty( "army" )]
		private int _armyId;

		[JsonIgnore]
		public Balance.PredefinedArmy Army
		{
			get
			{
				return Balance.Balance.PredefinedArmy.GetData( _armyId );
			}
			set
			{
			    // Assigning null stores id 0.
			    if (value != null)
			        _armyId = value.GetId();
			    else
			        _armyId = 0;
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
