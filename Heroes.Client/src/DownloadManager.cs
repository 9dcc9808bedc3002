/*
 * Downloads a platform manifest, then asset bundles and images, over UnityWebRequest, running each
 * transfer as a coroutine on this component. Init resets all state and, when enabled with primary
 * addresses, starts DownloadConfig. DownloadConfig races manifest requests across primary and
 * later secondary mirrors and records the winning mirror as the bundle base URL. RequireBundle
 * then fetches bundles by the hash the manifest lists, while DownloadImage fills a small texture
 * cache that Update trims. GetDownloadProgress and IsDownloading read the same request
 * collections, and manifest and bundle failures are raised through OnError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class DownloadManager : MonoBehaviour
{
    private bool _enabled;

    private List<string> _primaryDownloadAddresses;
    private List<string> _secondaryDownloadAddresses;

    private string _bundlesUrl;
    private string _platform;

    private Manifest _manifest;

    /// <summary>
    /// Texture cache keyed by URL; an entry flagged Downloading is a placeholder that other
    /// requests for the same URL wait on.
    /// </summary>
    private Dictionary<string, ImageCache> _imageCache = new Dictionary<string, ImageCache>();

    private List<KeyValuePair<string, UnityWebRequest>> _manifestDownloads;
    private Dictionary<string, AssetBundleWrapper> _loadedBundles;
    /// <summary>
    /// Maps a bundle name to its request; a null value marks a bundle queued but not yet sending,
    /// which still counts for IsDownloading.
    /// </summary>
    private Dictionary<string, UnityWebRequest> _loadingBundles;
    /// <summary>
    /// Every bundle requested since the last reset, whether or not downloading is enabled or
    /// succeeded; RequireBundle uses it to skip duplicates.
    /// </summary>
    private List<string> _requiredBundles;
    /// <summary>
    /// Texture requests in flight, used to cap concurrent image downloads.
    /// </summary>
    private List<UnityWebRequest> _imageDownloads;

    private class ImageCache
    {
        public Texture2D Texture;
        public Heroes.Common.NetworkFramework.Time TimeAdded;
        public bool Downloading;
    }

    public DownloadManager()
    {
        Reset();
    }

    public List<string> Bundles
    {
        get { return _requiredBundles; }
    }

    public event Action OnError;

    public bool IsManifestDownloaded
    {
        get { return _manifest != null; }
    }

    public Manifest Manifest
    {
        get { return _manifest; }
    }

    /// <summary>
    /// Disposes pending requests and unloads loaded bundles together with their loaded assets, then
    /// starts with empty collections; the image cache, address lists and _enabled are kept.
    /// </summary>
    private void Reset()
    {
        if (_manifestDownloads != null)
        {
            foreach (var manifestDownload in _manifestDownloads)
            {
                if (manifestDownload.Value != null)
                    manifestDownload.Value.Dispose();
            }
            _manifestDownloads = null;
        }

        if (_loadingBundles != null)
        {
            foreach (var bundles in _loadingBundles)
            {
                if (bundles.Value != null)
                    bundles.Value.Dispose();
            }
        }

        if (_imageDownloads != null)
        {
            foreach (var request in _imageDownloads)
            {
                request.Dispose();
            }
        }

        if (_loadedBundles != null)
        {
            foreach (var bundleCached in _loadedBundles)
            {
                if (bundleCached.Value.Bundle != null)
                    bundleCached.Value.Bundle.Unload(true);
            }            
        }

        _loadedBundles = new Dictionary<string, AssetBundleWrapper>();
        _loadingBundles = new Dictionary<string, UnityWebRequest>();
        _requiredBundles = new List<string>();
        _imageDownloads = new List<UnityWebRequest>();

        _manifest = null;
        _bundlesUrl = null;
    }



    public void Init(List<string> primaryDownloadAddresses, List<string> secondaryDownloadAddresses, bool enabled)
    {
        // Stopping coroutines strands image entries still flagged Downloading; they are dropped so
        // later requests for those URLs download again instead of waiting forever on a
        // placeholder.
        StopAllCoroutines();
        var stoppedImages = new List<string>();
        foreach (var pair in _imageCache)
        {
            if (pair.Value.Downloading)
                stoppedImages.Add(pair.Key);
        }
        foreach (var key in stoppedImages)
            _imageCache.Remove(key);
        Reset();
        _enabled = enabled;
        if (_enabled)
        {
            _primaryDownloadAddresses = primaryDownloadAddresses;
            _secondaryDownloadAddresses = secondaryDownloadAddresses;


            if (Application.platform == RuntimePlatform.Android)
                _platform = "Android";
            else
                _platform = "Standalone";


            // Without primary addresses the manager stays disabled, so IsReady reports true and
            // bundles are only recorded.
            if (_primaryDownloadAddresses != null && _primaryDownloadAddresses.Count > 0)
                StartCoroutine(DownloadConfig());
            else
                _enabled = false;
        }
    }

    /// <summary>
    /// Records a bundle once; with downloading disabled it is only listed in Bundles.
    /// </summary>
    public void RequireBundle(string bundle)
    {
        if (_requiredBundles.Contains(bundle))
            return;

        _requiredBundles.Add(bundle);
        
        if (_enabled)
        {
            // The placeholder lets IsDownloading and progress see the bundle before the coroutine
            // creates its request.
            _loadingBundles[bundle] = null;
            StartCoroutine(DownloadBundleCoroutine(bundle));
        }
    }

    private IEnumerator DownloadBundleCoroutine(string bundle)
    {
        Hash128 hash = new Hash128();
        Manifest.AssetBundle bundleDesc;
        // A bundle missing from the manifest keeps the default, invalid hash, so it is dropped
        // without a download or OnError.
        if (_manifest.AssetBundles.TryGetValue(bundle, out bundleDesc))
            hash = Hash128.Parse(bundleDesc.Hash);

        if (!hash.isValid)
        {
            Debug.Log("Asset bundle missed: " + bundle + " / " + hash);
            _loadingBundles.Remove(bundle);
            yield break;
        }
        
        Debug.Log("Beginning to load " + bundle + " / " + hash);
        // Passing the manifest hash lets Unity's cache serve an unchanged bundle; CRC 0 skips the
        // checksum check.
        using (var request = UnityWebRequest.GetAssetBundle(_bundlesUrl + "/" + bundle, hash, 0))
        {
            Debug.Log("starting download from url: " + request.url);
            _loadingBundles[bundle] = request;
            yield return request.Send();
            // The entry is removed before validation so a failed bundle no longer counts as
            // downloading; ValidateResult then raises OnError.
            _loadingBundles.Remove(bundle);

            if (!ValidateResult(request))
            {
                Debug.LogError("can't load bundle: " + bundle);
                yield break;
            }

            Debug.Log("finished download from url: " + request.url);
            // The content is taken before the using block disposes the request.
            var loadedAssetBundle = DownloadHandlerAssetBundle.GetContent(request);
            _loadedBundles[bundle] = new AssetBundleWrapper(bundle, loadedAssetBundle);
        }
    }

    public AssetBundleWrapper GetBundle(string bundle)
    {
        AssetBundleWrapper assetBundleWrapper;
        if (_loadedBundles.TryGetValue(bundle, out assetBundleWrapper))
            return assetBundleWrapper;

        return null;
    }

    /// <summary>
    /// True after an enabled Init with a non-null primary list, because Reset does not clear the
    /// addresses.
    /// </summary>
    public bool IsInited {
        get
        {
            return _primaryDownloadAddresses != null;
        }
    }

    public bool IsEnabled
    {
        get { return _enabled; }
    }

    public bool IsReady()
    {
        if (!_enabled)
            return true;

        // When enabled, readiness needs both Unity's cache to be usable and a manifest to have
        // arrived.
        return Caching.ready && _manifest != null;
    }

    public bool IsDownloading()
    {
        return _loadingBundles != null && _loadingBundles.Count > 0;
    }

    public void GetDownloadProgress(out float progress, out string progressText)
    {
        // While the manifest race runs, progress comes from the first request in list order that
        // has not errored, not from the fastest one.
        if (_manifestDownloads != null && _manifestDownloads.Count > 0)
        {
            progress = 0;
            foreach (var request in _manifestDownloads)
            {
                if (!request.Value.isError)
                {
                    progress = request.Value.downloadProgress;
                    break;
                }
            }
            progressText = GameEngine.Localization.GetTextForce("load_progress_checking_for_update");
        }
        else if (_loadingBundles.Count > 0)
        {
            // Progress is the minimum over sending requests, and placeholders are skipped, so a
            // list of only placeholders reads 1; e.g. two bundles at 0.3 and 0.8 report 0.3.
            var value = 1.0f;
            foreach (var request in _loadingBundles.Values)
            {
                if (request != null)
                    value = Mathf.Min(value, request.downloadProgress);
            }
            progress = value;
            progressText = GameEngine.Localization.GetTextForce("load_progress_downloading_data");
        }
        else
        {
            progress = 1;
            progressText = string.Empty;
        }
    }

    public void DownloadImage(string url, Action<Texture2D> onResult)
    {
        StartCoroutine(DoDownloadImage(url, onResult));
    }

    /// <summary>
    /// Requests are coalesced per URL: a caller finding the URL mid-download polls each frame until
    /// it finishes, then reuses the cached texture; if that download failed, the entry is gone and
    /// this caller starts its own.
    /// </summary>
    private IEnumerator DoDownloadImage(string url, Action<Texture2D> onResult)
    {
        ImageCache cache;
        for (;;)
        {
            _imageCache.TryGetValue(url, out cache);

            if (cache != null && cache.Downloading)
                yield return new WaitForEndOfFrame();
            else
                break;
        }
        if (cache != null)
        {
            onResult(cache.Texture);
            yield break;
        }

        // TimeAdded is in whole seconds of Environment.TickCount, the age Update uses to pick
        // which textures to drop.
        _imageCache.Add(url, new ImageCache() { Downloading = true, TimeAdded = Heroes.Common.NetworkFramework.Time.FromSeconds(Environment.TickCount / 1000) });

        // Waits while more than four downloads run, so at most five texture requests are in
        // flight.
        while (_imageDownloads.Count > 4)
            yield return new WaitForEndOfFrame();

        UnityWebRequest request = null;
        try
        {
            request = UnityWebRequest.GetTexture(Uri.EscapeUriString(url));
            _imageDownloads.Add(request);
            yield return request.Send();

            // Image failures don't raise OnError; the placeholder is removed so a later call can
            // retry, and the caller receives null.
            if (!ValidateResult(request, false))
            {
                _imageCache.Remove(url);
                onResult(null);
                yield break;
            }

            _imageCache[url].Downloading = false;
            _imageCache[url].Texture = DownloadHandlerTexture.GetContent(request);

            onResult(_imageCache[url].Texture);
        }
        finally
        {
            // Runs on both success and failure, freeing a slot for the wait above.
            _imageDownloads.Remove(request);
        }
    }

    private void Update()
    {
        // With more than 30 entries, finished ones are evicted oldest first until 20 remain, and
        // their textures are destroyed; e.g. 35 entries with 3 downloading give 32 candidates, and
        // the 15 oldest go. Downloading entries are never evicted.
        if (_imageCache.Count > 30)
        {
            var cacheList = new List<KeyValuePair<string, ImageCache>>();
            foreach (var pair in _imageCache)
            {
                if (!pair.Value.Downloading)
                    cacheList.Add(pair);
            }

            cacheList.Sort((left, right) => left.Value.TimeAdded.CompareTo(right.Value.TimeAdded));
            foreach (var pair in cacheList)
            {
                if (_imageCache.Count > 20)
                {
                    _imageCache.Remove(pair.Key);
                    Utils.Destroy(pair.Value.Texture);
                }
                else
                {
                    break;
                }
            }
        }
    }

    private void AddManifestDownloadRequests(List<string> addresses)
    {
        if (addresses == null)
            return;

        foreach (var primaryAddress in addresses)
        {
            // The manifest path is address/platform/platform.json, e.g. Android/Android.json under
            // each mirror.
            var request = UnityWebRequest.Get(primaryAddress + "/" + _platform + "/" + _platform + ".json");
            Debug.Log("starting download from url: " + request.url);
            _manifestDownloads.Add(new KeyValuePair<string, UnityWebRequest>(primaryAddress, request));
            // Requests are sent without waiting; DownloadConfig polls isDone on them each frame.
            request.Send();
        }
    }
    private IEnumerator DownloadConfig()
    {
        Debug.Log("Loading Manifest");

        _manifestDownloads = new List<KeyValuePair<string, UnityWebRequest>>();
        AddManifestDownloadRequests(_primaryDownloadAddresses);

        // Secondary mirrors join once, after five seconds of real time or as soon as every primary
        // request has failed.
        var secondarySpawned = false;
        var startedTime = Time.realtimeSinceStartup;
        const float secondarySpawnDelay = 5.0f;
        while (true)
        {
            // After the secondaries join, an empty list means every mirror failed, and the loop
            // ends with no manifest.
            if (secondarySpawned)
            {
                if (_manifestDownloads.Count == 0)
                    break;
            }
            else
            {
                if (_manifestDownloads.Count == 0 || Time.realtimeSinceStartup - startedTime > secondarySpawnDelay)
                {
                    Debug.Log("adding secondary download addresses");
                    AddManifestDownloadRequests(_secondaryDownloadAddresses);
                    secondarySpawned = true;
                }
            }
            
            

            var success = false;
            // The first finished valid response in list order wins; failed ones are disposed and
            // removed, and i-- keeps the index on the entry that moved into the slot.
            for (int i = 0; i < _manifestDownloads.Count; i++)
            {
                var pair = _manifestDownloads[i];
                if (pair.Value.isDone)
                {
                    // One mirror failing is not reported through OnError while others remain.
                    if (ValidateResult(pair.Value, false))
                    {
                        Debug.Log("finished download from url: " + pair.Value.url);
                        success = true;
                        _manifest = (Manifest)JsonAsset.LoadJson("manifest", pair.Value.downloadHandler.text, typeof(Manifest));
                        // Bundles are then fetched from the winning mirror's platform folder.
                        _bundlesUrl = pair.Key + "/" + _platform + "";
                        Debug.Log("choosen bundlesUrl: " + _bundlesUrl);
                        break;
                    }
                    else
                    {
                        Debug.Log("failed download from url: " + pair.Value.url);
                        pair.Value.Dispose();
                        _manifestDownloads.RemoveAt(i);
                        i--;
                    }
                }
            }
            if (success)
            {
                // The losing requests may still be running and are disposed here.
                foreach (var download in _manifestDownloads)
                {
                    download.Value.Dispose();
                }
                _manifestDownloads = null;
                break;
            }
             
            yield return new WaitForEndOfFrame();
        }

        // OnError fires here only when every manifest mirror failed.
        if (_manifest == null)
        {
            Debug.LogError("There was an error loading manifest");
            OnError();
        }
        else
        {
            Debug.Log("Manifest loaded successfully");
        }
    }

    /// <summary>
    /// Logs request errors; with spawnOnError left true, as for bundles, a failure also raises
    /// OnError.
    /// </summary>
    private bool ValidateResult(UnityWebRequest request, bool spawnOnError = true)
    {
        if (request.isError)
        {
            Debug.Log($"UnityWebRequest failed. Url: {request.url}, status: {request.responseCode}, error: {request.error}");
            if (spawnOnError)
                OnError();
            return false;
        }

        return true;
    }
}
