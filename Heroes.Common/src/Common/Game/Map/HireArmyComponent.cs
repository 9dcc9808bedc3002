/*
 * Implements a contract that adds a squad of units to the object's army. The contract length is
 * the sum of unit build times over the squad's non-empty cells, and the price is the sum of their
 * unit build prices. Init stores the squad and resets the contract. On finish, the squad is merged
 * cell by cell into a clone of the current army, and that result replaces the army. The profile's
 * hire counter for the army type is then incremented, the component removes itself, and
 * subscribers are raised.
 */
using Newtonsoft.Json;

using Heroes.Common.Balance;

namespace Heroes.Common.Game.Map
{
    public class HireArmyComponent : ContractBase
    {
    	[JsonProperty]
    	ArmySquad _armyToHire;

        WeakEvent<HireArmyComponent> _onFinishedEvent;

        public event WeakEvent<HireArmyComponent>.EventDelegate OnFinishedEvent
        {
            add
            {
                if (_onFinishedEvent == null)
                {
                    _onFinishedEvent = new WeakEvent<HireArmyComponent>();
                }
                _onFinishedEvent.Add(value);
            }
            remove
            {
                _onFinishedEvent.Remove(value);
            }
        }

        #region Public Properties
        
        public ArmySquad ArmyToHire
        {
        	get { return _armyToHire; }
        }

        #endregion

        static NetworkFramework.Time ComputeHireTime (ArmySquad army)
        {
        	NetworkFramework.Time time = NetworkFramework.Time.FromSeconds (0);

        	for (int i = 0; i < army.CellsCount; i++) {
        		BuildQueueElem cellData = army.GetCellData (i);

        		if (cellData.Count > 0) {
        			// Each non-empty cell adds one unit's build time whatever its Count. A cell of
        			// 5 units with a 30s build time adds 30s, not 150s.
        			time += (cellData.Item as Unit).BalanceData.BuildTime;
        		}
        	}

        	return time;
        }

        public static ItemStorage ComputeHirePrice (ArmySquad army)
		{
			ItemStorage price = new ItemStorage ();

			for (int i = 0; i < army.CellsCount; i++) {
				BuildQueueElem cellData = army.GetCellData (i);

				if (cellData.Count > 0) {
					Unit unit = cellData.Item as Unit;

					// Price is likewise added once per non-empty cell; units whose balance has no
					// build price add nothing.
					if (unit.BalanceData.BuildPrice != null) {
						price.Add (unit.BalanceData.BuildPrice);
					}
				}
			}

			return price;
		}

        public void Init (ArmySquad armyToHire)
        {
            _armyToHire = armyToHire;
            Reset ();
        }

        public override NetworkFramework.Time GetLength ()
        {
            return ComputeHireTime (_armyToHire);
        }

        public override ItemStorage GetOriginalPrice ()
        {
            return ComputeHirePrice (_armyToHire);
        }

        public ArmyContainerBase GetFinalArmy ()
        {
        	// The merge works on a clone, so the live army container stays untouched until
        	// UpdateArmy applies the result.
        	ArmyContainerBase finalArmy = NetObject.GetComponent<IArmy> ().GetArmyContainer ().Clone ();

        	for (int i = 0; i < _armyToHire.CellsCount; i++) {
        		BuildQueueElem hireCellData = _armyToHire.GetCellData (i);
				if (hireCellData.Count > 0) {
					BuildQueueElem finalArmyCellData = finalArmy.GetCellData (i);
					// A cell already holding a different item is left as it is, and those hired
					// units do not appear in the result. An empty cell or a matching item gets the
					// summed count: 3 present plus 2 hired gives 5.
					if (finalArmyCellData.Count > 0 && finalArmyCellData.Item != hireCellData.Item) {
						continue;
					}

					finalArmy.SetCellData (i, new BuildQueueElem {
						Item = hireCellData.Item,
						Count = finalArmyCellData.Count + hireCellData.Count
					});
				}
        	}

        	return finalArmy;
        }

        /// <summary>
        /// Marks this contract as one that boost acceleration applies to.
        /// </summary>
        public override bool UseBoostAcceleration ()
        {
            return true;
        }

        protected override void OnFinish ()
        {
        	IArmy army = NetObject.GetComponent<IArmy> ();

        	ArmyContainerBase finalArmy = GetFinalArmy ();
        	army.UpdateArmy (finalArmy);

			Map map = Manager.UserData as Map;

			int armyTypeCount;
			// A missing key starts the count at 0, so the first hire for an army type stores 1.
			if (!map.UserProfile.Counters.HireArmyCounters.TryGetValue (army.GetArmyType (), out armyTypeCount))
            {
            	armyTypeCount = 0;
            }
            armyTypeCount++;
			map.UserProfile.Counters.HireArmyCounters[army.GetArmyType()] = armyTypeCount;

			// The component detaches before subscribers run, so handlers see the object without
			// it.
			NetObject.RemoveComponent (this);

            if (_onFinishedEvent != null)
            {
                _onFinishedEvent.Raise(this);
            }
        }

        public override void Activate ()
        {
            base.Activate ();
        }
    }
}
