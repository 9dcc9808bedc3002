/*
 * Keeps at most one ISelectable selected on the map and lets clicking the Content child clear the
 * selection. Select always deselects the current object and destroys the selection frame first,
 * then selects the new object only if its own Select returns true.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectSelector : MonoBehaviour {
  private ISelectable _selectedObject = null;
  private GameObject _selectionFrame = null;
  private bool _selectedByUser = false;

  public GameObject SelectionFramePrefab;

  public ISelectable Selection {
    get {
      return _selectedObject;
    }
  }

  public bool IsSelectedByUser {
    get {
      return _selectedByUser;
    }
  }

  public void Select( ISelectable selectable, bool selectedByUser = false ) {
    var prevSelection = _selectedObject;
    _selectedByUser = selectedByUser;

    if ( _selectedObject != null ) {
      _selectedObject.Deselect();
      _selectedObject = null;
    }
    Destroy( _selectionFrame );

    // Passing the object that is already selected acts as a toggle: it was just deselected above
    // and is not selected again, so the selection ends up null.
    if ( selectable != null && prevSelection != selectable && selectable.Select() ) {
      _selectedObject = selectable;
    }
  }

  void Start() {
    Transform content = transform.FindRec( "Content" );
    content.gameObject.RequireComponent<Button>();
    content.gameObject.ApplyClickAction( () => Select( null ) );
  }
	
  // Update is called once per frame
  void Update() {
    if ( !GameManager.IsInGameState ) {
      return;
    }
  }
}
