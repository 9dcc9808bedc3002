/*
 * Map window that exposes the Map component on its own object and decides what back navigation
 * does.
 */
using UnityEngine;

public class MapWindow : Window
{
	private Map _map;

	public Map Map
	{
		get
		{
			return _map;
		}
	}

	protected override void OnInitialize()
	{
		base.OnInitialize();

		_map = GetComponent<Map>();

		Layer = WindowLayers.Map;
	}

    /// <summary>
    /// Checked in order: quit while the initial tutorial is pending, else clear a selection, else
    /// return from any other map to the castle map, else quit.
    /// </summary>
    public override void GoBack()
    {
        if (GameManager.TutorialManager.ShouldShowTutorial(TutorialId.Initial))
        {
            Utils.Quit();
            return;
        }

		if (_map.GetComponent<ObjectSelector>().Selection != null)
		{
			_map.Select(null);
		}
		else if (_map.MapData != GameManager.NetworkConnection.PrivateProfile.MapManager.CastleMap)
		{
			GameManager.GameModeSwitcher.OpenMap(GameManager.NetworkConnection.PrivateProfile.MapManager.CastleMap, null);
		}
		else
		{
			Utils.Quit();
		}
    }
}
