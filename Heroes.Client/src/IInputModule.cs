using System.Collections.Generic;
using UnityEngine.EventSystems;

/// <summary>
/// An input module that shows its pointers' data, by pointer id.
/// </summary>
public interface IInputModule
{
    Dictionary<int, PointerEventData> PointerData { get; }
}
