/*
 * Looks up the prefabs assigned in the Inspector by their object name.
 */
using System.Collections.Generic;
using UnityEngine;

public class CachedPrefabs : MonoBehaviour
{
    Dictionary<string, GameObject> _prefabsDict = new Dictionary<string, GameObject>();

    public List<GameObject> Prefabs;

    private void Awake()
    {
        foreach (var prefab in Prefabs)
        {
            if (prefab != null)
            {
                // Null entries are skipped; two prefabs with the same name make Add throw during
                // Awake.
                _prefabsDict.Add(prefab.name, prefab);
            }
        }
    }

    public GameObject FindPrefab(string name)
    {
        // An unknown name throws KeyNotFoundException.
        return _prefabsDict[name];
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
