// Stand-in for Xamarin.Essentials: the served package's netstandard build throws for every call
// the app makes, since it is the phone's own API. Preferences live in a file in the app data
// folder, the device details come from this machine, and the launcher writes the address it opens
// to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>
        /// A GalveTro folder under the user's local application data, created on first use.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "GalveTro");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }

    public static class Preferences
    {
        static readonly object Gate = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        static Dictionary<string, string> Load()
        {
            var file = FilePath;
            return File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
                : new Dictionary<string, string>();
        }

        public static string Get(string key, string defaultValue)
        {
            lock (Gate)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        /// <summary>
        /// A null value removes the key.
        /// </summary>
        public static void Set(string key, string value)
        {
            lock (Gate)
            {
                var values = Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }

        public static void Remove(string key) => Set(key, null);
    }

    public enum DeviceIdiom
    {
        Unknown,
        Phone,
        Tablet,
        Desktop
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    public readonly struct DevicePlatform
    {
        readonly string _name;

        public DevicePlatform(string name) => _name = name;

        public override string ToString() => _name ?? "Unknown";
    }

    public static class DeviceInfo
    {
        static string Dmi(string field)
        {
            var file = Path.Combine("/sys/devices/virtual/dmi/id", field);
            var value = File.Exists(file) ? File.ReadAllText(file).Trim() : string.Empty;
            return string.IsNullOrEmpty(value) ? "Unknown" : value;
        }

        public static string Model => Dmi("product_name");

        public static string Manufacturer => Dmi("sys_vendor");

        public static string Name => Environment.MachineName;

        public static string VersionString => Environment.OSVersion.Version.ToString();

        public static DevicePlatform Platform => new DevicePlatform(RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "Linux" : Environment.OSVersion.Platform.ToString());

        public static DeviceIdiom Idiom => DeviceIdiom.Desktop;

        public static DeviceType DeviceType => DeviceType.Physical;
    }

    public static class AppInfo
    {
        /// <summary>
        /// The version of the host program that runs the app.
        /// </summary>
        public static string VersionString => (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0)).ToString(3);
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"Launcher: {uri}");
            return Task.CompletedTask;
        }
    }
}
