// Stand-in for Easy Save 3's ES3File: keys to values held in memory, written to disk as JSON by Sync
// ({"key": {"__type": type name, "value": value}}), read back from disk at construction.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

public class ES3File
{
    public ES3Settings settings;

    // Values are serialized when saved, so later changes to a saved object do not reach the file.
    readonly JObject cache = new JObject();

    static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        ContractResolver = new UnityStructResolver(),
        DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
        DateParseHandling = DateParseHandling.None,
        Formatting = Formatting.Indented,
    });

    public ES3File(string filePath)
    {
        settings = new ES3Settings(filePath);
        var fullPath = settings.FullPath;
        if (!File.Exists(fullPath))
        {
            return;
        }
        var text = File.ReadAllText(fullPath);
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
        {
            cache = JObject.Load(reader);
        }
    }

    public void Save<T>(string key, T value)
    {
        var type = value == null ? typeof(T) : value.GetType();
        cache[key] = new JObject
        {
            ["__type"] = type.FullName + ", " + type.Assembly.GetName().Name,
            ["value"] = value == null ? JValue.CreateNull() : JToken.FromObject(value, serializer),
        };
    }

    public T Load<T>(string key)
    {
        var entry = cache[key] as JObject;
        if (entry == null)
        {
            throw new KeyNotFoundException("Key \"" + key + "\" was not found in this ES3File. Use Load<T>(key, defaultValue) if you want to return a default value if the key does not exist.");
        }
        var stored = Type.GetType((string)entry["__type"] ?? "", false);
        var target = stored != null && typeof(T).IsAssignableFrom(stored) ? stored : typeof(T);
        return (T)entry["value"].ToObject(target, serializer);
    }

    public T Load<T>(string key, T defaultValue)
    {
        return KeyExists(key) ? Load<T>(key) : defaultValue;
    }

    public bool KeyExists(string key)
    {
        return cache.ContainsKey(key);
    }

    public void DeleteKey(string key)
    {
        cache.Remove(key);
    }

    public void Sync()
    {
        var fullPath = settings.FullPath;
        var directory = Path.GetDirectoryName(fullPath);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }
        using (var writer = new StringWriter())
        {
            serializer.Serialize(writer, cache);
            File.WriteAllText(fullPath, writer.ToString());
        }
    }

    // Unity's value types (Vector3, Color, ...) are stored by their public fields only; their computed
    // properties (normalized, magnitude, ...) would otherwise loop or be written needlessly.
    class UnityStructResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var properties = base.CreateProperties(type, memberSerialization);
            if (type.IsValueType && type.Namespace == "UnityEngine")
            {
                return properties.Where(p => type.GetField(p.UnderlyingName) != null).ToList();
            }
            return properties;
        }
    }
}
