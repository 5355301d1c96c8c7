/*
 * Host stand-in for the phone's side of MAUI Essentials, which has no implementation on plain
 * net10.0. Install() puts these small stand-ins into Essentials' own static slots: preferences kept
 * in memory (and in a file when one is given), a launcher and a browser that print and record what
 * they open and report as installed the app schemes listed in Installed, a media picker that gives
 * the newest file of PhotoFolder, the app's folders, app and device info, and a main thread.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace Torvetia.Host;

public static class HostDevice
{
    /// <summary>URI schemes of the apps this device reports as installed, e.g. "spotify".</summary>
    public static HashSet<string> Installed { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Where the media picker takes its photo from: the newest file.</summary>
    public static string? PhotoFolder { get; set; }

    /// <summary>Every address the launcher or the browser opened, in order.</summary>
    public static List<string> Opened { get; } = [];

    public static void Install(string dataFolder, string packageFolder, string? preferencesFile)
    {
        Directory.CreateDirectory(dataFolder);
        Set(typeof(Preferences), "defaultImplementation", new HostPreferences(preferencesFile));
        Set(typeof(Launcher), "defaultImplementation", new HostLauncher());
        Set(typeof(Browser), "defaultImplementation", new HostLauncher());
        Set(typeof(MediaPicker), "defaultImplementation", new HostMediaPicker());
        Set(typeof(FileSystem), "currentImplementation", new HostFileSystem(dataFolder, packageFolder));
        Set(typeof(AppInfo), "currentImplementation", new HostAppInfo());
        Set(typeof(DeviceInfo), "currentImplementation", new HostDeviceInfo());
        // Every caller counts as the main thread: Blazor's own dispatcher already orders the work.
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [(Func<bool>)(() => true), (Action<Action>)(action => action())]);
    }

    /// <summary>The newest file of a folder, or null when it has none or is missing.</summary>
    internal static FileInfo? Newest(string? folder) =>
        folder is not null && Directory.Exists(folder)
            ? new DirectoryInfo(folder).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()
            : null;

    private static void Set(Type type, string field, object value) =>
        type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, value);

    private static void Record(Uri uri)
    {
        Console.WriteLine($"[device] open {uri}");
        lock (Opened) Opened.Add(uri.ToString());
    }

    private sealed class HostPreferences(string? file) : IPreferences
    {
        private readonly Dictionary<string, string> _values =
            file is not null && File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))!
                : [];

        public bool ContainsKey(string key, string? sharedName) { lock (_values) return _values.ContainsKey(key); }
        public void Remove(string key, string? sharedName) => Change(v => v.Remove(key));
        public void Clear(string? sharedName) => Change(v => v.Clear());

        public void Set<T>(string key, T value, string? sharedName) =>
            Change(v =>
            {
                if (value is null) v.Remove(key);
                else v[key] = Convert.ToString(value, CultureInfo.InvariantCulture)!;
            });

        public T Get<T>(string key, T defaultValue, string? sharedName)
        {
            lock (_values)
            {
                if (!_values.TryGetValue(key, out var text))
                    return defaultValue;
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
        }

        private void Change(Action<Dictionary<string, string>> change)
        {
            lock (_values)
            {
                change(_values);
                if (file is not null)
                    File.WriteAllText(file, JsonSerializer.Serialize(_values));
            }
        }
    }

    /// <summary>Opens web and store addresses and the installed apps' schemes; prints each.</summary>
    private sealed class HostLauncher : ILauncher, IBrowser
    {
        private static readonly string[] Always = ["http", "https", "market", "itms-apps"];

        public Task<bool> CanOpenAsync(Uri uri) =>
            Task.FromResult(Installed.Contains(uri.Scheme) || Always.Contains(uri.Scheme));

        public async Task<bool> OpenAsync(Uri uri)
        {
            if (!await CanOpenAsync(uri))
                return false;
            Record(uri);
            return true;
        }

        public Task<bool> OpenAsync(OpenFileRequest request) => Task.FromResult(false);
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => OpenAsync(uri);
    }

    private sealed class HostMediaPicker : IMediaPicker
    {
        public bool IsCaptureSupported => true;

        public Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options = null) => Task.FromResult(Newest());
        public Task<FileResult?> PickPhotoAsync(MediaPickerOptions? options = null) => Task.FromResult(Newest());

        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions? options = null) =>
            Task.FromResult(Newest() is { } file ? new List<FileResult> { file } : []);

        public Task<FileResult?> PickVideoAsync(MediaPickerOptions? options = null) => Task.FromResult<FileResult?>(null);
        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions? options = null) => Task.FromResult(new List<FileResult>());
        public Task<FileResult?> CaptureVideoAsync(MediaPickerOptions? options = null) => Task.FromResult<FileResult?>(null);

        private static FileResult? Newest() => HostDevice.Newest(PhotoFolder) is { } file ? new FileResult(file.FullName) : null;
    }

    private sealed class HostFileSystem(string dataFolder, string packageFolder) : IFileSystem
    {
        public string CacheDirectory => Path.Combine(dataFolder, "cache");
        public string AppDataDirectory => dataFolder;
        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(packageFolder, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(packageFolder, filename)));
    }

    private sealed class HostAppInfo : IAppInfo
    {
        public string PackageName => "torvetia.host";
        public string Name => "Torvetia";
        public string VersionString => "1.0";
        public Version Version => new(1, 0);
        public string BuildString => "1";
        public void ShowSettingsUI() => Console.WriteLine("[device] open the app's settings");
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    /// <summary>Stands in for an Android phone, so the store links are the Play Store's.</summary>
    private sealed class HostDeviceInfo : IDeviceInfo
    {
        public string Model => "Host stand-in";
        public string Manufacturer => "Torvetia";
        public string Name => Environment.MachineName;
        public string VersionString => "1.0";
        public Version Version => new(1, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }
}
