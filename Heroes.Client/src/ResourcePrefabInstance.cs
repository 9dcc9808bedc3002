using UnityEngine;

/// <summary>
/// Loads a prefab by resource name and keeps one hidden, unsaved instance as a child while Enabled.
/// </summary>
[ExecuteInEditMode]
public class ResourcePrefabInstance : MonoBehaviour
{
    public string Resource;
    public bool Enabled = true;

    [HideInInspector]
    [SerializeField]
    GameObject _instantiated;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Enabled)
            Rebuild();
        else
            Kill();
    }

    void Kill()
    {
        Utils.Destroy(_instantiated);
    }

    public void Rebuild()
    {
        var c = false;

        // The instance is recreated when its name no longer matches Resource, which is how a
        // changed Resource is detected.
        if (_instantiated == null || _instantiated.name != Resource)
            c = true;

        if (c)
        {
            Kill();

            var loadedObject = AssetLoader.LoadAsset<GameObject>(Resource);
            if (loadedObject != null)
            {
                _instantiated = Instantiate(loadedObject);
                _instantiated.name = Resource; // we want to use it as name, so object could be checked to be recreated. It renames when it instantiatd. Don't do it twice.
                _instantiated.transform.parent = transform;
                _instantiated.transform.localPosition = Vector3.zero;
                // HideAndDontSave keeps the instance out of the scene file, so OnDestroy must
                // destroy it by hand.
                _instantiated.hideFlags = HideFlags.HideAndDontSave;
            }
        }
    }

    void OnValidate()
    {
    }

    void OnDestroy()
    {
        Kill();
    }
}
