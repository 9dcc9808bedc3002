/*
 * Wraps a loaded Unity AssetBundle together with its name and loads single assets from it by name
 * and type. It returns null instead of failing when the name is empty, when no bundle is held, or
 * when the bundle holds only streamed scenes.
 */
using System;
using UnityEngine;

public class AssetBundleWrapper
{
    string _bundleName;
    UnityEngine.AssetBundle _bundle;

    public AssetBundleWrapper(string name, UnityEngine.AssetBundle bundle)
    {
        _bundleName = name;
        _bundle = bundle;
    }

    public UnityEngine.AssetBundle Bundle {
        get { return _bundle; }
    }

    public UnityEngine.Object LoadAsset(string name, System.Type type)
    {
        if (string.IsNullOrEmpty(name)) {
            return null;
        }

        if (_bundle != null) {
            // Streamed scene bundles carry scenes rather than loadable assets, so LoadAsset is
            // never called on them.
            if (_bundle.isStreamedSceneAssetBundle) {
                return null;
            } else {
                return _bundle.LoadAsset(name, type);
            }
        } else {
            return null;
        }
    }

    public static string GetAssetPathFromAssetBundle(string bundleName, string assetName)
    {
        return null;
    }
}
