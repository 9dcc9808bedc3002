/*
 * Reads pointer state from an input module. GetInputRaycastedDistance returns the distance of the
 * first pointer, in dictionary order, that has a valid raycast, and float.MaxValue if none has
 * one.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

class InputModuleHelper
{
	private IInputModule _inputModule;

	public InputModuleHelper(IInputModule module)
	{
		_inputModule = module;
	}

	public float GetInputRaycastedDistance()
	{
		foreach(var pair in _inputModule.PointerData)
		{
			if (pair.Value.pointerCurrentRaycast.isValid)
			{
				var result = pair.Value.pointerCurrentRaycast;
				return result.distance;
			}
		}

		return float.MaxValue;
	}

	/// <summary>
	/// The first pointer that has a raw press decides the result: true for a null target, or when
	/// the raw press or the press object lies under targetObj. With no pressed pointer, the result
	/// is false if any pointer is eligible for click, and true otherwise.
	/// </summary>
	public bool IsInputInside(GameObject targetObj)
	{
		bool eligible = false;
		foreach(var pair in _inputModule.PointerData)
		{
			if (pair.Value.eligibleForClick)
			{
				eligible = true;
			}

			if (pair.Value.rawPointerPress != null)
			{
				if (targetObj == null)
				{
					return true;
				}

				if (HasTargetInHierarhy(pair.Value.rawPointerPress.transform, targetObj.transform))
				{
					return true;
				}
				else if (pair.Value.pointerPress != null)
				{
					if (HasTargetInHierarhy(pair.Value.pointerPress.transform, targetObj.transform))
					{
						return true;
					}
				}

				return false;
			}
		}

		if (eligible)
		{
			return false;
		}

		return true;
	}

	bool HasTargetInHierarhy(Transform tr, Transform targetTr)
	{
		while(tr != null)
		{
			if (tr == targetTr)
			{
				return true;
			}

			tr = tr.parent;
		}

		return false;
	}



}


/// <summary>
/// Exposes the module's protected m_PointerData through IInputModule.PointerData.
/// </summary>
class StandAloneInputModule : StandaloneInputModule, IInputModule
{
	public Dictionary<int, PointerEventData> PointerData {get{ return m_PointerData; }}
}
