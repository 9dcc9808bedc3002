/*
 * Hides its GameObject when the scene starts, then removes this component.
 */
using UnityEngine;

public class HideOnLoad : MonoBehaviour 
{
	void Start () 
	{
        Utils.SetVisible(gameObject, false);
        Utils.Destroy(this);
	}
	
	void Update () 
	{
	
	}
}
