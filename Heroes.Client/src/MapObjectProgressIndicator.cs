/*
 * Shows a contract's progress bar and remaining time, refreshed every frame from Contract, which
 * must be set before Update runs. The icon stays hidden from Awake until SetIcon shows it.
 */
using UnityEngine;

public class MapObjectProgressIndicator : MonoBehaviour
{
	public void SetIcon(string icon)
	{
		Utils.SetVisible(gameObject, "Icon", true);
		Utils.SetSprite(gameObject, "Icon", icon, false);
	}

	public Heroes.Common.Game.Map.ContractBase Contract { get; set; }

	private void Awake()
	{
		Utils.SetVisible(gameObject, "Icon", false);
	}

	private void Update()
	{
		Utils.SetProgress(gameObject, "Progress", Contract.GetProgress());
		Utils.SetText(gameObject, "Text", Utils.FormatTime(Contract.GetTimeLeft()));
	}
}
