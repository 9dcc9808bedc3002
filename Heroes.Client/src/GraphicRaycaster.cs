/*
 * Lets code set this raycaster's sort order priority at runtime through SortOrder.
 */
using UnityEngine;

internal class GraphicRaycaster : UnityEngine.UI.GraphicRaycaster
{
	public int SortOrder { get; set; }

	public override int sortOrderPriority
	{
		get { return SortOrder; }
	}
}
