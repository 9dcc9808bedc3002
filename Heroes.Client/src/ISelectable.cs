using UnityEngine;

/// <summary>
/// A map object the ObjectSelector can select. Select returns false when the object refuses the
/// selection.
/// </summary>
public interface ISelectable
{
    bool Select();
    void Deselect();
    Vector3 GetPosition();
}
