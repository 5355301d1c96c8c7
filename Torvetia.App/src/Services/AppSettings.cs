namespace Torvetia.App.Services;

/// <summary>
/// A device-local override that wins over the build default. This does not involve
/// the server at all — the phone chooses where to connect.
/// </summary>
public sealed class AppSettings
{
    private IPreferences _prefs;

    public AppSettings(IPreferences preferences)
    {
        _prefs = preferences;
    }

    /// <summary>Whether this build lets the user edit the server settings.</summary>
    public static bool ServerEditable =>
        string.Equals(BuildDefaults.Get("TORVETIA_SERVER_EDITABLE", "false"), "true", StringComparison.OrdinalIgnoreCase);

    /// <summary>True for on-device-only use — no server address, or LocalStack switched on.</summary>
    public bool LocalMode =>
        Preferences.Default.Get("LocalStack", false)
        || string.IsNullOrEmpty(ApiUrl)
        || Preferences.Default.Get("StartPreview", false);

    public bool HasApiUrl => !string.IsNullOrWhiteSpace(ApiUrl);

    /// <summary>The server URL: a device override wins, then the build's default.</summary>
    public string ApiUrl
    {
        get => _prefs.Get("ApiUrl", DefaultApiUrl);
        set => _prefs.Set("ApiUrl", value?.Trim() ?? "");
    }

    /// <summary>The audio source this app plays at.</summary>
    public string SelectedService
    {
        get => Service.DeviceForApp(OperatingSystem.IsAndroid(), _prefs.Get<string>("SelectedService", null));
        set => _prefs.Set("SelectedService", value?.Trim() ?? "");
    }

    /// <summary>The App key sent to the server, when the build does not carry one.</summary>
    public string? AppKey
    {
        get => string.IsNullOrWhiteSpace(_prefs.Get("AppKey", "")) ? null : _prefs.Get("AppKey", "")!.Trim();
        set => _prefs.Set("AppKey", value?.Trim() ?? "");
    }

    /// <summary>This device's party credential, or null before the setup screen mints it.</summary>
    public string? DeviceCredential
    {
        get => _prefs.Get<string>("DeviceCredential", null);
        set { if (string.IsNullOrEmpty(value)) _prefs.Remove("DeviceCredential"); else _prefs.Set("DeviceCredential", value); }
    }

    /// <summary>The raw anonymous id, for display.</summary>
    public string DisplayDeviceId => PartyDeviceId.Get(_prefs);

    /// <summary>Device name + anonymous id, so the server can drop an offline device from the player list.</summary>
    public string DeviceId => Label == null ? DisplayDeviceId : $"{Label}|{DisplayDeviceId}";

    /// <summary>The device's model name, or null when the platform has nothing better.</summary>
    private static string Label =>
#if ANDROID
        Android.OS.Build.Model;
#elif IOS
        UIKit.UIDevice.CurrentDevice.Model;
#else
        null;
#endif

    /// <summary>The build's default server, or empty when none is baked in.</summary>
    private static string DefaultApiUrl => BuildDefaults.ApiUrl;
}

/// <summary>The music service a device plays on.</summary>
public static class Service
{
    /// <summary>The stored choice, else the platform's own: Spotify on Android, Apple Music elsewhere.</summary>
    public static string DeviceForApp(bool isAndroid, string? stored) =>
        !string.IsNullOrWhiteSpace(stored) ? stored
        : isAndroid ? Torvetia.Core.Contracts.MusicServices.Spotify : Torvetia.Core.Contracts.MusicServices.AppleMusic;
}

/// <summary>This device's anonymous id: made once, then kept in the preferences.</summary>
public static class PartyDeviceId
{
    private const string Key = "party.device-id";

    public static string Get(IPreferences prefs)
    {
        var id = prefs.Get<string?>(Key, null);
        if (string.IsNullOrEmpty(id))
        {
            id = Guid.NewGuid().ToString("N");
            prefs.Set(Key, id);
        }
        return id;
    }
}
