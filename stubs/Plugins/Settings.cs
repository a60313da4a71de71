// Stand-in for Xam.Plugins.Settings (no registry here serves it): key/value settings kept in memory.
using System.Collections.Generic;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue);
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, string value);
        void Clear();
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new MemorySettings();

        class MemorySettings : ISettings
        {
            /// <summary>
            /// Nothing is written to platform storage, so values are gone when the process ends,
            /// while the plugin keeps them across launches.
            /// </summary>
            readonly Dictionary<string, object> values = new Dictionary<string, object>();

            T Get<T>(string key, T defaultValue)
            {
                lock (values)
                    return values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
            }

            bool Set(string key, object value)
            {
                lock (values)
                    values[key] = value;
                return true;
            }

            public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue);
            public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue);
            public bool AddOrUpdateValue(string key, bool value) => Set(key, value);
            public bool AddOrUpdateValue(string key, string value) => Set(key, value);

            public void Clear()
            {
                lock (values)
                    values.Clear();
            }
        }
    }
}
