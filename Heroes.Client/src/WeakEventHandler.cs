using UnityEngine;


/// <summary>
/// Empty component with no behaviour; Start and Update do nothing.
/// </summary>
public class WeakEventHandler : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update()
	{

	}

	
}
