// Stand-in for Xamarin.Essentials Preferences: key/value settings kept in preferences.json in the app's folder.
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only bool, int and string values here; Xamarin.Essentials also keeps long, float, double and
    /// DateTime, and takes a sharedName.
    /// </summary>
    public static class Preferences
    {
        static readonly object gate = new object();
        static string loadedPath;
        static JsonObject values;

        public static bool Get(string key, bool defaultValue)
        {
            var node = Read(key);
            return node == null ? defaultValue : Kind(node, JsonValueKind.True, JsonValueKind.False).GetValue<bool>();
        }

        public static int Get(string key, int defaultValue)
        {
            var node = Read(key);
            return node == null ? defaultValue : Kind(node, JsonValueKind.Number).GetValue<int>();
        }

        public static string Get(string key, string defaultValue)
        {
            var node = Read(key);
            return node == null ? defaultValue : Kind(node, JsonValueKind.String).GetValue<string>();
        }

        public static void Set(string key, bool value) => Write(key, JsonValue.Create(value));

        public static void Set(string key, int value) => Write(key, JsonValue.Create(value));

        /// <summary>A null value removes the key, as on the phone.</summary>
        public static void Set(string key, string value) => Write(key, value == null ? null : JsonValue.Create(value));

        static JsonNode Read(string key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            lock (gate)
            {
                Load();
                return values.TryGetPropertyValue(key, out var node) ? node?.DeepClone() : null;
            }
        }

        static void Write(string key, JsonNode value)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            lock (gate)
            {
                Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                AppFolder.WriteAll(loadedPath, values.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        /// <summary>Reads the file again when the app's folder has changed (OMN3_HOME set anew).</summary>
        static void Load()
        {
            var path = System.IO.Path.Combine(AppFolder.Path, "preferences.json");
            if (path == loadedPath && values != null)
                return;
            values = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
            loadedPath = path;
        }

        /// <summary>A value stored as another type is an error, as on Android.</summary>
        static JsonValue Kind(JsonNode node, params JsonValueKind[] kinds)
        {
            var kind = node.GetValueKind();
            if (Array.IndexOf(kinds, kind) < 0)
                throw new InvalidCastException("Preference is stored as " + kind + ".");
            return node.AsValue();
        }
    }
}
