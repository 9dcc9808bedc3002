/*
 * Component with empty Start and Update, so it changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreserveAnchors : MonoBehaviour
{

	void Start ()
	{
	}
	
	void Update ()
	{
	}
}
