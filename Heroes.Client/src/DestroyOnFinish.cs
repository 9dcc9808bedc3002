/*
 * Destroys its object on the first frame in which Utils.IsAnimationPlaying, called with an empty
 * name, returns false.
 */
using UnityEngine;

public class DestroyOnFinish : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
        if (!Utils.IsAnimationPlaying(this.gameObject, string.Empty))
        {
            Utils.Destroy(this.gameObject);
        }
    }
}
