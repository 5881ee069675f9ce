// Stand-in for Vintage Story's API (Vintagestory.API.Datastructures): JSON attributes and tree attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;

namespace Vintagestory.API.Datastructures
{
    /// <summary>Wraps a JSON value. The indexer never returns null; keys ignore case.</summary>
    public class JsonObject
    {
        public readonly JToken Token;

        public JsonObject(JToken token) { Token = token; }

        public JsonObject this[string key] =>
            new(Token is JObject obj && obj.TryGetValue(key, StringComparison.OrdinalIgnoreCase, out JToken value) ? value : null);

        public bool Exists => Token != null && Token.Type != JTokenType.Null;

        public int AsInt(int defaultValue = 0) => As(defaultValue);
        public float AsFloat(float defaultValue = 0) => As(defaultValue);
        public bool AsBool(bool defaultValue = false) => As(defaultValue);
        public string AsString(string defaultValue = null) => As(defaultValue);
        public T AsObject<T>(T defaultValue = default) => As(defaultValue);

        private T As<T>(T defaultValue)
        {
            if (!Exists) return defaultValue;
            try { return Token.ToObject<T>(); }
            catch (Exception) { return defaultValue; }
        }

        public override string ToString() =>
            Token is JValue value ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : Token?.ToString() ?? "";
    }

    public interface IAttribute { }

    public interface ITreeAttribute : IAttribute
    {
        IAttribute this[string key] { get; set; }
        bool HasAttribute(string key);
        int GetInt(string key, int defaultValue = 0);
        long GetLong(string key, long defaultValue = 0);
        float GetFloat(string key, float defaultValue = 0);
        double GetDouble(string key, double defaultValue = 0);
        bool GetBool(string key, bool defaultValue = false);
        string GetString(string key, string defaultValue = null);
        ITreeAttribute GetTreeAttribute(string key);
        ItemStack GetItemstack(string key);
        void SetInt(string key, int value);
        void SetLong(string key, long value);
        void SetFloat(string key, float value);
        void SetDouble(string key, double value);
        void SetBool(string key, bool value);
        void SetString(string key, string value);
        void SetItemstack(string key, ItemStack stack);
        ITreeAttribute Clone();
    }

    public class TreeAttribute : ITreeAttribute
    {
        private readonly SortedDictionary<string, object> values = new();

        public IAttribute this[string key]
        {
            // Values stored by the Set methods are kept here as plain values, not attribute
            // objects, so this indexer gives null for them, unlike the game's TreeAttribute, which
            // stores and returns an attribute object for each.
            get => values.GetValueOrDefault(key) as IAttribute;
            set => values[key] = value;
        }

        public bool HasAttribute(string key) => values.ContainsKey(key);

        /// <summary>
        /// Any stored IConvertible is converted, so GetInt reads a stored long or numeric string
        /// and throws on a non-numeric string, whereas the game's GetInt reads only an int
        /// attribute and otherwise gives the default.
        /// </summary>
        private T Get<T>(string key, T defaultValue) =>
            values.TryGetValue(key, out object value) && value is IConvertible
                ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;

        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public long GetLong(string key, long defaultValue = 0) => Get(key, defaultValue);
        public float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public double GetDouble(string key, double defaultValue = 0) => Get(key, defaultValue);
        public bool GetBool(string key, bool defaultValue = false) => Get(key, defaultValue);
        public string GetString(string key, string defaultValue = null) => Get(key, defaultValue);
        public ITreeAttribute GetTreeAttribute(string key) => values.GetValueOrDefault(key) as ITreeAttribute;
        public ItemStack GetItemstack(string key) => (values.GetValueOrDefault(key) as ItemStack)?.Clone();

        public void SetInt(string key, int value) => values[key] = value;
        public void SetLong(string key, long value) => values[key] = value;
        public void SetFloat(string key, float value) => values[key] = value;
        public void SetDouble(string key, double value) => values[key] = value;
        public void SetBool(string key, bool value) => values[key] = value;
        public void SetString(string key, string value) => values[key] = value;
        public void SetItemstack(string key, ItemStack stack) => values[key] = stack?.Clone();

        public ITreeAttribute Clone()
        {
            var copy = new TreeAttribute();
            foreach (var (key, value) in values)
            {
                copy.values[key] = value switch { ITreeAttribute tree => tree.Clone(), ItemStack stack => stack.Clone(), _ => value };
            }
            return copy;
        }

        public override string ToString() =>
            "{" + string.Join(", ", values.Select(e => e.Key + ": " + Convert.ToString(e.Value, CultureInfo.InvariantCulture))) + "}";
    }
}
