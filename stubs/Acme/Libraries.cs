// Stand-in for the maker's data, localization and utility libraries (Acme.Cloud.DataService,
// Acme.Localization, Acme.Utils): values kept in memory and saved to a JSON file, strings read from a data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Acme.Cloud.DataService.Interfaces;

namespace Acme.Cloud.DataService.Interfaces
{
    public interface IDataService
    {
        bool Has(string key);
        int GetInt(string key);
        void SetInt(string key, int value);
        bool GetBool(string key);
        void SetBool(string key, bool value);
        T GetObject<T>(string key);
        void SetObject<T>(string key, T value);
        void Save();
    }
}

namespace Acme.Cloud.DataService
{
    public class LocalDataService : IDataService
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };
        private readonly string _path;
        private readonly Dictionary<string, string> _values;

        public LocalDataService(string path = null)
        {
            _path = path;
            _values = path != null && File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        public bool Has(string key) => _values.ContainsKey(key);
        public int GetInt(string key) => GetObject<int>(key);
        public void SetInt(string key, int value) => SetObject(key, value);
        public bool GetBool(string key) => GetObject<bool>(key);
        public void SetBool(string key, bool value) => SetObject(key, value);
        public T GetObject<T>(string key) => Has(key) ? JsonSerializer.Deserialize<T>(_values[key], Options) : default;
        public void SetObject<T>(string key, T value) => _values[key] = JsonSerializer.Serialize(value, Options);

        public void Save()
        {
            if (_path != null) File.WriteAllText(_path, JsonSerializer.Serialize(_values));
        }
    }
}

namespace Acme.Localization.Controllers
{
    public class LocalizationManager
    {
        private readonly Dictionary<string, string> _strings;

        public LocalizationManager(string path)
        {
            _strings = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
        }

        public string Get(string key) => _strings.TryGetValue(key, out var value) ? value : key;
        public string Get(string key, string field) => Get(key + "." + field);
    }
}

namespace Acme.Utils
{
    public static class TimeUtil
    {
        public static string GetHMSFromSecons(int seconds) => TimeSpan.FromSeconds(seconds).ToString(@"hh\:mm\:ss");
    }
}
