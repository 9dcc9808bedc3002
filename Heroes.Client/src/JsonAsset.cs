/*
 * Loads and saves data as JSON. The loaders fetch a TextAsset through AssetLoader, either from the
 * default location or from a named bundle, and return null when the asset is not found. Found
 * assets are deserialized with the shared balance serializer settings. The savers build a path
 * under the project's data folder and write formatted JSON with a .json extension.
 */
using Heroes.Common;
using UnityEngine;
using Newtonsoft.Json;
using System;
using System.IO;

public class JsonAsset
{
    public static T Load<T>(string name)
    {
        return (T)Load(name, typeof(T));
    }
    public static T LoadFromBundle<T>(string bundle, string name)
    {
        return (T)LoadFromBundle(bundle, name, typeof(T));
    }

    public static object Load(string name, Type type)
    {
        var textAsset = AssetLoader.LoadAsset<TextAsset>(name);
        if (textAsset != null)
        {
            return LoadJson(name, textAsset.text, type);
        }
        return null;
    }

    public static object LoadFromBundle(string bundle, string name, Type type)
    {
        var textAsset = AssetLoader.LoadAsset<TextAsset>(bundle, name);
        if (textAsset != null)
        {
            return LoadJson(name, textAsset.text, type);
        }
        return null;
    }

    /// <summary>
    /// Only JSON reader errors are rewrapped, with the asset name added to the message; other
    /// exceptions pass through unchanged.
    /// </summary>
    public static object LoadJson(string filename, string jsonText, Type type)
    {
        try
        {
            var serializer = JsonSerializer.Create(BsonHelper.DefaultBalanceJsonSerializerSettings);

            using (var reader = new JsonTextReader(new StringReader(jsonText)))
            {
                return serializer.Deserialize(reader, type);
            }
        }
        catch (JsonReaderException ex)
        {
            throw new Exception("loading json asset failed: " + filename + "\n" + ex.Message);
        }
    }

    public static void SaveToBundle<T>(string bundle, string name, T data)
    {
        var path = Path.Combine(Application.dataPath, "Game/Bundles/" + bundle);
        path = Path.Combine(path, name);
        Save(path, data);
    }

    public static void SaveToResources<T>(string name, T data)
    {
        var path = Path.Combine(Application.dataPath, "Game/Resources");
        path = Path.Combine(path, name);
        Save(path, data);
    }

    /// <summary>
    /// The directory is everything before the last '/', and it is created before writing. ".json"
    /// is appended here, so path is passed without an extension.
    /// </summary>
    public static void Save<T>(string path, T data)
    {
        var directory = string.Empty;
        var pos = path.LastIndexOf('/');

        if (pos != -1)
            directory = path.Substring(0, pos);

        Directory.CreateDirectory(directory);
        string jsonText = BsonHelper.ToJsonFormatted(data);
        File.WriteAllText(path + ".json", jsonText);
    }
}
