// Unity stand-in: Resources and AssetBundle loading asset files from folders, TextAsset, Caching and Hash128.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        [NonSerialized] private readonly byte[] _bytes;

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes;
        }

        public string text
        {
            get
            {
                // A UTF-8 byte order mark is dropped, as Unity does.
                bool bom = _bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF;
                return bom ? Encoding.UTF8.GetString(_bytes, 3, _bytes.Length - 3) : Encoding.UTF8.GetString(_bytes);
            }
        }

        public override string ToString() => text;
    }

    /// <summary>Turns asset files into objects: text files into TextAsset, PNG/JPEG images into Texture2D or Sprite.</summary>
    internal static class AssetFiles
    {
        private static readonly HashSet<string> s_textExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".txt", ".json", ".xml", ".bytes", ".csv", ".html", ".htm", ".yaml", ".fnt", ".md",
        };

        private static readonly HashSet<string> s_imageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".png", ".jpg", ".jpeg" };

        /// <summary>Files in folder named like the asset (without extension), best fitting the requested type first.</summary>
        public static Object LoadFromFolder(string folder, string assetName, Type type)
        {
            if (!Directory.Exists(folder))
            {
                return null;
            }
            foreach (string file in Directory.GetFiles(folder))
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(file), assetName, StringComparison.OrdinalIgnoreCase))
                {
                    Object asset = Load(file, type);
                    if (asset != null)
                    {
                        return asset;
                    }
                }
            }
            return null;
        }

        public static Object Load(string file, Type type)
        {
            type ??= typeof(Object);
            string extension = Path.GetExtension(file);
            Object asset = null;
            if (type.IsAssignableFrom(typeof(TextAsset)) && (s_textExtensions.Contains(extension) || type == typeof(TextAsset)))
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            else if (s_imageExtensions.Contains(extension) && type.IsAssignableFrom(typeof(Texture2D)))
            {
                asset = Texture2D.FromImage(File.ReadAllBytes(file));
            }
            else if (s_imageExtensions.Contains(extension) && type == typeof(Sprite))
            {
                Texture2D texture = Texture2D.FromImage(File.ReadAllBytes(file));
                texture.name = Path.GetFileNameWithoutExtension(file);
                asset = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            if (asset != null)
            {
                asset.name = Path.GetFileNameWithoutExtension(file);
            }
            return asset;
        }
    }

    public sealed class Resources
    {
        private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();
        private static string s_rootFolder;

        private Resources()
        {
        }

        /// <summary>The folder the client's Resources live in; by default Application.dataPath/Game/Resources.</summary>
        public static string RootFolder
        {
            get => s_rootFolder ?? Path.Combine(Application.dataPath, "Game", "Resources");
            set
            {
                s_rootFolder = value;
                s_loaded.Clear();
            }
        }

        /// <summary>Loads "folder/name" (no extension) from RootFolder; the same path and type give the same object.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = path + "|" + systemTypeInstance;
            if (s_loaded.TryGetValue(key, out Object cached) && cached)
            {
                return cached;
            }
            string relative = path.Replace('\\', '/');
            string folder = Path.Combine(RootFolder, Path.GetDirectoryName(relative) ?? string.Empty);
            Object asset = AssetFiles.LoadFromFolder(folder, Path.GetFileName(relative), systemTypeInstance);
            if (asset != null)
            {
                s_loaded[key] = asset;
            }
            return asset;
        }

        /// <summary>
        /// This stub only drops the asset from its cache, so a later Load reads the file again;
        /// Unity instead frees the asset's memory, and objects still pointing at it are reloaded
        /// from disk.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(s_loaded))
            {
                if (ReferenceEquals(pair.Value, assetToUnload))
                {
                    s_loaded.Remove(pair.Key);
                }
            }
        }

        /// <summary>
        /// Unlike Unity, which unloads unreferenced assets over later frames, this stub only
        /// empties its cache and returns an operation that is already done; it destroys no asset.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            s_loaded.Clear();
            return new AsyncOperation { _done = true };
        }
    }

    /// <summary>A bundle is a folder of asset files (or a zip of one, extracted to the temp dir).</summary>
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
        [NonSerialized] private readonly string _folder;
        [NonSerialized] private readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        private AssetBundle(string folder)
        {
            _folder = folder;
            name = Path.GetFileName(folder.TrimEnd('/', '\\'));
        }

        /// <summary>
        /// Local bundles by name, standing for Unity's bundle cache: a download of a bundle whose name is a
        /// folder (or zip) here is served from it without the network. Unset: bundles come from their URL.
        /// </summary>
        public static string RootFolder { get; set; }

        /// <summary>
        /// Fixed to false in this stub; Unity reports true for a bundle built from scenes.
        /// </summary>
        public bool isStreamedSceneAssetBundle => false;

        /// <summary>Loads a bundle from a folder, or from a zip file holding one.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            string folder = Directory.Exists(path) ? path : File.Exists(path) ? ExtractZip(path) : null;
            if (folder == null)
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            // Loading the same bundle again gives a second bundle here, while Unity refuses with
            // an error and returns null.
            var bundle = new AssetBundle(folder);
            s_loaded.Add(bundle);
            return bundle;
        }

        internal static string FindInRoot(string bundleName)
        {
            if (string.IsNullOrEmpty(RootFolder) || string.IsNullOrEmpty(bundleName))
            {
                return null;
            }
            string folder = Path.Combine(RootFolder, bundleName);
            return Directory.Exists(folder) ? folder : File.Exists(folder + ".zip") ? folder + ".zip" : null;
        }

        internal static string ExtractZip(string zipFile)
        {
            string target = Path.Combine(Application.temporaryCachePath, "bundles",
                ((uint)zipFile.GetHashCode()).ToString("x8", CultureInfo.InvariantCulture) + "_" + File.GetLastWriteTimeUtc(zipFile).Ticks);
            if (!Directory.Exists(target))
            {
                ZipFile.ExtractToDirectory(zipFile, target, true);
            }
            return target;
        }

        /// <summary>
        /// Finds the asset by its path inside the bundle, or by its bare name in whichever folder of the
        /// bundle it sits, as Unity does; without extension, ignoring case.
        /// </summary>
        public Object LoadAsset(string name, Type type)
        {
            string key = name + "|" + type;
            if (_assets.TryGetValue(key, out Object cached) && cached)
            {
                return cached;
            }
            string relative = name.Replace('\\', '/');
            Object asset = AssetFiles.LoadFromFolder(Path.Combine(_folder, Path.GetDirectoryName(relative) ?? string.Empty), Path.GetFileName(relative), type);
            if (asset == null && !relative.Contains('/') && Directory.Exists(_folder))
            {
                foreach (string folder in Directory.GetDirectories(_folder, "*", SearchOption.AllDirectories))
                {
                    if ((asset = AssetFiles.LoadFromFolder(folder, relative, type)) != null)
                    {
                        break;
                    }
                }
            }
            if (asset != null)
            {
                _assets[key] = asset;
            }
            return asset;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in _assets.Values)
                {
                    DestroyImmediate(asset);
                }
            }
            _assets.Clear();
            s_loaded.Remove(this);
            _destroyed = true;
        }
    }

    public sealed class Caching
    {
        private Caching()
        {
        }

        public static bool ready => true;
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        private readonly uint _u0;
        private readonly uint _u1;
        private readonly uint _u2;
        private readonly uint _u3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
            _u0 = u32_0;
            _u1 = u32_1;
            _u2 = u32_2;
            _u3 = u32_3;
        }

        public bool isValid => _u0 != 0 || _u1 != 0 || _u2 != 0 || _u3 != 0;

        /// <summary>Reads 32 hex digits; anything unreadable gives the invalid (all-zero) hash.</summary>
        public static Hash128 Parse(string hashString)
        {
            if (hashString == null || hashString.Length != 32)
            {
                return new Hash128();
            }
            var parts = new uint[4];
            for (int i = 0; i < 4; i++)
            {
                if (!uint.TryParse(hashString.Substring(i * 8, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parts[i]))
                {
                    return new Hash128();
                }
            }
            return new Hash128(parts[0], parts[1], parts[2], parts[3]);
        }

        public override string ToString() => $"{_u0:x8}{_u1:x8}{_u2:x8}{_u3:x8}";
        public bool Equals(Hash128 other) => _u0 == other._u0 && _u1 == other._u1 && _u2 == other._u2 && _u3 == other._u3;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(_u0, _u1, _u2, _u3);
    }
}
