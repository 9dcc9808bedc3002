/*
 * Keeps one instance of prefab as a child, in edit mode too. Update rebuilds only when the
 * instance is missing, while Rebuild() always destroys the old instance and makes a new one.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PrefabInstance : MonoBehaviour
{
    public GameObject prefab;

    [HideInInspector]
    [SerializeField]
    GameObject _instantiated;

    public GameObject Instantiated { get { return _instantiated; } }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        Rebuild(false);
    }

    void Kill()
    {
        Utils.Destroy(_instantiated);
    }

    public void Rebuild() { Rebuild(true); }

    public void Rebuild(bool force)
    {
        var c = force;

        if (_instantiated == null)
            c = true;

        if (c)
        {
            Kill();

            // With no prefab, the old instance is still destroyed and nothing replaces it, so
            // Update tries again every frame.
            if (prefab != null)
            {
                _instantiated = Instantiate(prefab);
                _instantiated.transform.SetParent(transform, false);
                _instantiated.transform.localPosition = Vector3.zero;
            }
        }
    }

    void OnValidate()
    {
    }
}
