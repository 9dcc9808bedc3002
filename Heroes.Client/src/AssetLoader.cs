/*
 * Resolves assets through the download manager's bundles, falls back to Unity's Resources folder,
 * and loads scenes through SceneManager. The one-argument LoadAsset first picks a bundle whose
 * name prefixes the path. If none matches, it tries every bundle with the full path, and only then
 * calls Resources.Load. The two-argument LoadAsset looks the bundle up and cuts the path down to
 * its last segment. The generic overloads cast the untyped result to T.
 */
using UnityEngine;
using System;

public class AssetLoader
{
    public static T LoadAsset<T>(string bundle, string asset) where T : UnityEngine.Object
    {
        return (T)LoadAsset(bundle, asset, typeof(T));
    }

    public static UnityEngine.Object LoadAsset(string bundle, string asset, System.Type type)
    {
        AssetBundleWrapper assetBundle = null;

        if (GameManager.DownloadManager != null) {
            assetBundle = GameManager.DownloadManager.GetBundle(bundle);
        } else {
            // With no download manager, a wrapper with no bundle is made, so its LoadAsset below
            // returns null.
            assetBundle = new AssetBundleWrapper(bundle, null);
        }
        if (assetBundle != null) {
            // Bundles are searched by bare asset name, so "icons/sword" becomes "sword". Split
            // always yields at least one element, so the length check passes for any path.
            string[] pathParts = asset.Split(new char[] { '/' });
            if (pathParts.Length > 0) {
                string assetName = pathParts[pathParts.Length - 1];
                return assetBundle.LoadAsset(assetName, type);
            }
        }
        return null;
    }

    public static T LoadAsset<T>(string asset) where T : UnityEngine.Object
    {
        return (T)LoadAsset(asset, typeof(T));
    }

    public static UnityEngine.Object LoadAsset(string asset, System.Type type)
    {
        DownloadManager downloadManager = GameManager.DownloadManager;
        if (downloadManager != null) {
            // Bundles are walked from last to first, so a later bundle wins when several prefixes
            // match. With bundle "ui" and asset "ui/icons/sword", the remainder after "ui" and its
            // separator is "icons/sword". A prefix match returns its result even when that result
            // is null.
            for (int i = downloadManager.Bundles.Count - 1; i >= 0; --i) {
                if (asset.StartsWith(downloadManager.Bundles[i])) {
                    return LoadAsset(downloadManager.Bundles[i], asset.Substring(downloadManager.Bundles[i].Length + 1), type);
                }
            }
            // Reached only when no prefix matched. Each bundle that GetBundle returns is tried
            // with the full path, and the first non-null asset wins.
            for (int i = downloadManager.Bundles.Count - 1; i >= 0; --i) {
                var bundle = downloadManager.GetBundle(downloadManager.Bundles[i]);
                if (bundle != null) {
                    var result = LoadAsset(downloadManager.Bundles[i], asset, type);
                    if (result != null) {
                        return result;
                    }
                }
            }
        }
        // Reached when there is no download manager or when no bundle yielded the asset.
        // Resources.Load takes a path relative to a Resources folder, without extension.
        return UnityEngine.Resources.Load(asset, type);
    }

    public static void LoadScene(string scenePath, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        // The editor-specific loader is consulted only when the download manager is initialised
        // but disabled. In every other case, SceneManager loads the scene by path.
        if (GameManager.DownloadManager.IsInited && !GameManager.DownloadManager.IsEnabled) {
            if (TryLoadSceneEditorSpecific(scenePath, mode)) {
                return;
            }
        }

        UnityEngine.SceneManagement.SceneManager.LoadScene(scenePath, mode);
    }

    public static UnityEngine.AsyncOperation LoadSceneAsync(string scenePath, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        if (GameManager.DownloadManager.IsInited && !GameManager.DownloadManager.IsEnabled) {
            AsyncOperation async = TryLoadSceneEditorSpecificAsync(scenePath, mode);
            if (async != null) {
                return async;
            }
        }

        return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(scenePath, mode);
    }

    private static bool TryLoadSceneEditorSpecific(string scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        return false;
    }

    private static AsyncOperation TryLoadSceneEditorSpecificAsync(string scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        return null;
    }

    private static string FindSceneToLoad(string scene)
    {
        return null;
    }
}
