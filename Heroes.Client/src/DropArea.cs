/*
 * Receives UI drops and passes each valid dragged item to subscribers of OnDropEvent before ending
 * that item's drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class DropArea : MonoBehaviour, IDropHandler
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public event Action<DragItem> OnDropEvent;

    public void OnDrop(PointerEventData eventData)
    {
        DragItem draggable = eventData.pointerDrag.GetComponent<DragItem>();
        // Only an item whose drag icon is still alive counts as a drop.
        if (draggable && draggable.IsValid)
        {
            // Subscribers run while the icon still exists; FinishDrag then clears ActiveDragItem
            // and destroys the icon.
            OnDropEvent(draggable);
            draggable.FinishDrag();
        }
    }
}
