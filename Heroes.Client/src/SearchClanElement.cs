/*
 * Holds one clan search result row. Init stores the clan and fills the row from it through
 * GameUtils.SetClanInfo.
 */
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Operations;


public class SearchClanElement : MonoBehaviour
{
	public void Init(ClanInfo clan)
	{
		_clan = clan;
		GameUtils.SetClanInfo(gameObject, clan);
	}

	void Start()
	{
	}

	void Update()
	{
	}

	#region Private members

	private ClanInfo _clan;

	#endregion
}
