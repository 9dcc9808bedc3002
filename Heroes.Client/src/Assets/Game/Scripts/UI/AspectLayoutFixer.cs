/*
 * Acts as a Unity layout element whose minimum width equals its RectTransform's sizeDelta height.
 * Every other size, flexibility and priority value is zero, and the two calculate methods do
 * nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Game.Scripts.UI
{
	[ExecuteInEditMode]
	class AspectLayoutFixer : UIBehaviour, UnityEngine.UI.ILayoutElement
	{

		#region ILayoutElement Members

		public void CalculateLayoutInputHorizontal()
		{
		}

		public void CalculateLayoutInputVertical()
		{
		}

		public float flexibleHeight
		{
			get { return 0; }
		}

		public float flexibleWidth
		{
			get { return 0; }
		}

		public int layoutPriority
		{
			get { return 0; }
		}

		public float minHeight
		{
			get { return 0; }
		}

		public float minWidth
		{
			get { return GetComponent<RectTransform>().sizeDelta.y; }
		}

		public float preferredHeight
		{
			get { return 0; }
		}

		public float preferredWidth
		{
			get { return 0; }
		}

		#endregion
	}
}
