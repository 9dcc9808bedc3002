/*
 * Forwards selection calls to an assignable Target and toggles the Backlight child of its own
 * object around them, keeping LevelPlate hidden. With no Target, Select fails and GetPosition
 * returns zero.
 */
using UnityEngine;

public class SelectorProxy : MonoBehaviour, ISelectable {
  public ISelectable Target { get; set; }

  public bool Select() {
    if ( Target == null ) {
      return false;
    }
    gameObject.SetVisible( "Backlight", true );
    gameObject.SetVisible( "LevelPlate", false );
    GameManager.GameModeSwitcher.GamePanel.HideAndResetAdditionalInfo();
    return Target.Select();
  }

  public void Deselect() {
    if ( Target == null ) {
      return;
    }
    gameObject.SetVisible( "Backlight", false );
    gameObject.SetVisible( "LevelPlate", false );
    Target.Deselect();
  }

  public Vector3 GetPosition() {
    if ( Target == null ) {
      return Vector2.zero;
    }
    return Target.GetPosition();
  }
}
