// Stands in for the MAUI Essentials platform parts that throw on plain net10.0: FileSystem,
// Preferences, SecureStorage, AppInfo, DeviceInfo, Browser and FilePicker. Everything they keep lives in the data folder the host
// names; the app package is the program's output folder; the browser shows its pages on the Screen; the file picker
// picks the files that BM_EDITOR_PICKED_FILES names. Installed through the internal setters that Essentials has for each of them.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace HostStandIns;

public static class Essentials
{
    public static void Install(string dataRoot)
    {
        Set(typeof(FileSystem), "SetCurrent", new DataFolderFileSystem(dataRoot));
        Set(typeof(Preferences), "SetDefault", new JsonFileStore(Path.Combine(dataRoot, "preferences.json")));
        Set(typeof(SecureStorage), "SetDefault", new JsonFileStore(Path.Combine(dataRoot, "securestorage.json")));
        Set(typeof(AppInfo), "SetCurrent", new EntryAssemblyAppInfo());
        Set(typeof(Browser), "SetDefault", new ScreenBrowser());
        Set(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
        Set(typeof(FilePicker), "SetDefault", new NamedFilePicker());
    }

    private static void Set(Type type, string setter, object implementation)
        => type.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementation]);

    private sealed class DataFolderFileSystem(string dataRoot) : IFileSystem
    {
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(dataRoot, "cache")).FullName;

        public string AppDataDirectory => Directory.CreateDirectory(dataRoot).FullName;

        public Task<Stream> OpenAppPackageFileAsync(string filename)
            => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename)
            => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    /// <summary>
    /// Preferences (per shared name) and secure storage (one unnamed set) as JSON in one file each.
    /// </summary>
    private sealed class JsonFileStore : IPreferences, ISecureStorage
    {
        private readonly string _path;
        private readonly Dictionary<string, Dictionary<string, JsonElement>> _sets;

        public JsonFileStore(string path)
        {
            _path = path;
            _sets = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(path))!
                : [];
        }

        public bool ContainsKey(string key, string? sharedName = null)
        {
            lock (_sets) return Entries(sharedName).ContainsKey(key);
        }

        public void Remove(string key, string? sharedName = null)
        {
            lock (_sets) if (Entries(sharedName).Remove(key)) Save();
        }

        public void Clear(string? sharedName = null)
        {
            lock (_sets) if (_sets.Remove(sharedName ?? "")) Save();
        }

        public void Set<T>(string key, T value, string? sharedName = null)
        {
            lock (_sets)
            {
                Entries(sharedName)[key] = JsonSerializer.SerializeToElement(value);
                Save();
            }
        }

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
        {
            lock (_sets) return Entries(sharedName).TryGetValue(key, out var value) ? value.Deserialize<T>()! : defaultValue;
        }

        public Task<string?> GetAsync(string key) => Task.FromResult(Get<string?>(key, null, null));

        public Task SetAsync(string key, string value)
        {
            Set(key, value, null);
            return Task.CompletedTask;
        }

        bool ISecureStorage.Remove(string key)
        {
            lock (_sets)
            {
                var removed = Entries(null).Remove(key);
                if (removed) Save();
                return removed;
            }
        }

        public void RemoveAll() => Clear(null);

        private Dictionary<string, JsonElement> Entries(string? sharedName)
        {
            var name = sharedName ?? "";
            if (!_sets.TryGetValue(name, out var set))
            {
                _sets[name] = set = [];
            }
            return set;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, JsonSerializer.Serialize(_sets));
        }
    }

    private sealed class EntryAssemblyAppInfo : IAppInfo
    {
        private readonly AssemblyName _name = Assembly.GetEntryAssembly()!.GetName();

        public string PackageName => _name.Name!;
        public string Name => _name.Name!;
        public Version Version => _name.Version!;
        public string VersionString => Version.ToString(3);
        public string BuildString => Version.Revision.ToString();
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

        /// <summary>
        /// The host has no settings page to show.
        /// </summary>
        public void ShowSettingsUI()
        {
        }
    }

    /// <summary>
    /// This machine as the operating system describes it; model and maker from its firmware table where it has one.
    /// </summary>
    private sealed class HostDeviceInfo : IDeviceInfo
    {
        public string Model => Firmware("product_name");
        public string Manufacturer => Firmware("sys_vendor");
        public string Name => Environment.MachineName;
        public string VersionString => Version.ToString();
        public Version Version => Environment.OSVersion.Version;
        public DevicePlatform Platform { get; } = DevicePlatform.Create(Environment.OSVersion.Platform.ToString());
        public DeviceIdiom Idiom => DeviceIdiom.Desktop;
        public DeviceType DeviceType => DeviceType.Unknown;

        private static string Firmware(string name) =>
            File.Exists("/sys/class/dmi/id/" + name) ? File.ReadAllText("/sys/class/dmi/id/" + name).Trim() : "Unknown";
    }

    /// <summary>
    /// Nobody sits at the screen to pick: the picker picks the files that BM_EDITOR_PICKED_FILES names (separated by
    /// ':'), the first of them when it picks one, and is cancelled when it names none.
    /// </summary>
    private sealed class NamedFilePicker : IFilePicker
    {
        public async Task<FileResult?> PickAsync(PickOptions? options = null) => (await PickMultipleAsync(options)).FirstOrDefault();

        public Task<IEnumerable<FileResult?>> PickMultipleAsync(PickOptions? options = null)
            => Task.FromResult<IEnumerable<FileResult?>>((Environment.GetEnvironmentVariable("BM_EDITOR_PICKED_FILES") ?? "")
                .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries).Select(file => new FileResult(Path.GetFullPath(file))).ToList());
    }

    private sealed class ScreenBrowser : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            Screen.Show($"browser ({options.LaunchMode}): {uri}");
            return Task.FromResult(true);
        }
    }
}
