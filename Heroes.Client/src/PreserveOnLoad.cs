/*
 * Keeps the first copy of this object alive across scene loads and destroys any later copy with
 * the same name and parent.
 */
using UnityEngine;

public class PreserveOnLoad : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    {
        var name = gameObject.name;

        // The rename stops Find from returning this object itself.
        gameObject.name = gameObject.name + "_";
        var go = GameObject.Find(name);

        if (go != null && go.transform.parent == transform.parent)
        {
            Utils.Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        gameObject.name = name;
    }
}
