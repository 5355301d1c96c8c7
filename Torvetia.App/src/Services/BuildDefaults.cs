/*
 * Resolves build-time configuration: each key is read from the baked BuildValues.txt first, then
 * from the environment, then from a fixed fallback. The ad settings parse their numbers with
 * int.TryParse, so text that does not parse falls back to the same default as a missing key.
 */
namespace Torvetia.App.Services;

public static class BuildDefaults
{
    /// <summary>
    /// Loaded once, when the type is first used, and shared by every Get call.
    /// </summary>
    private static readonly Dictionary<string, string> Values = BuildValues.Load("BuildValues.txt");

    /// <summary>The build's server origin, e.g. from TORVETIA_API_URL.</summary>
    public static string ApiUrl => Get("TORVETIA_API_URL", "https://server.example");

    /// <summary>Carried into the shared deck client as the X-App-Key header. Empty means omit it.</summary>
    public static string AppKey => Get("TORVETIA_APP_KEY", "");

    /// <summary>Whether ads are switched on for this build.</summary>
    public static bool AdsEnabled =>
        string.Equals(Get("TORVETIA_ADS_ENABLED", "false"), "true", StringComparison.OrdinalIgnoreCase);

    /// <summary>Ad rules baked into the build.</summary>
    public static Torvetia.Core.Ads.AdSettings AdDefaults => new()
    {
        Enabled = true,
        AdUnit = Get("ADS_UNIT", "<ADMOB_AD_UNIT_ID>"),
        FreeArrows = int.TryParse(Get("ADS_FREE_ARROWS", "5"), out var f) ? f : 5,
        InterstitialEverySongs = int.TryParse(Get("ADS_EVERY_NTH", "81"), out var n) ? n : 81,
        AdModePoints = int.TryParse(Get("ADS_MODE_POINTS", "15"), out var p) ? p : 15,
        OnSplash = true,
        RewardedId = Get("ADS_REWARDED_ID", "<ADMOB_REWARDED_ID>"),
        BannerId = Get("ADS_BANNER_ID", "<ADMOB_BANNER_ID>"),
        InterstitialId = Get("ADS_INTERSTITIAL_ID", "<ADMOB_INTERSTITIAL_ID>"),
    };

    /// <summary>
    /// Internal so AppSettings can read extra keys through the same lookup order.
    /// </summary>
    internal static string Get(string key, string fallback)
    {
        // First the build's own baked value, so a running app never inherits
        // another build's environment.
        try
        {
            // Only a non-empty baked value wins; a missing or empty key, or any exception here,
            // falls through.
            if (Values.GetValueOrDefault(key) is { Length: > 0 } baked) return baked;
        }
        catch
        {
            // Off-device there's no baked resource — the environment fills the gap.
        }
        // The environment value is trimmed, so an unset or whitespace-only variable returns the
        // fallback.
        var raw = (Environment.GetEnvironmentVariable(key) ?? "").Trim();
        return raw.Length == 0 ? fallback : raw;
    }
}

/// <summary>The key=value lines baked into the app package at build time.</summary>
public static class BuildValues
{
    /// <summary>
    /// Reads the packaged file's key=value lines. Gives nothing where the package has no such file,
    /// as off the device, so the environment fills in.
    /// </summary>
    public static Dictionary<string, string> Load(string fileName)
    {
        var values = new Dictionary<string, string>();
        try
        {
            using var reader = new StreamReader(FileSystem.OpenAppPackageFileAsync(fileName).GetAwaiter().GetResult());
            while (reader.ReadLine() is { } line)
            {
                var at = line.IndexOf('=');
                if (at > 0 && !line.TrimStart().StartsWith('#'))
                    values[line[..at].Trim()] = line[(at + 1)..].Trim();
            }
        }
        catch
        {
            // No packaged file (or no package at all): nothing is baked.
        }
        return values;
    }
}
