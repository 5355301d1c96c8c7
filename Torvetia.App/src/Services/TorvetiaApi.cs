/*
 * The app's HTTP client for the server. Every call goes to AppSettings.ApiUrl as it is at the time
 * of the call, with the X-App-Key header when a key is set, and turns any failure into an
 * ApiException carrying the HTTP status where a response came. DeckClient holds the party page's
 * deck calls.
 */
using System.Net.Http.Json;
using Torvetia.Core.Contracts;

namespace Torvetia.App.Services;

public sealed class TorvetiaApi
{
    /// <summary>
    /// Where the app's own pages sit under the web view's base address: this + "/party/" + mode is
    /// the party page, and this alone is the home page where a game is picked.
    /// </summary>
    public const string LocalFolder = "";

    private readonly AppSettings _settings;
    private readonly HttpClient _http = new();

    public TorvetiaApi(AppSettings settings)
    {
        _settings = settings;
        DeckClient = new DeckClient(this);
    }

    public DeckClient DeckClient { get; }

    /// <summary>The app's remote settings, with the ad settings.</summary>
    public Task<AppConfig> AppConfigAsync(CancellationToken ct) =>
        SendAsync<AppConfig>(HttpMethod.Get, "/v1/config", null, ct);

    /// <summary>Looks up a scanned card code or a pasted music link.</summary>
    public Task<ScanResponse> LookupAsync(string code, CancellationToken ct) =>
        SendAsync<ScanResponse>(HttpMethod.Get, $"{CardLookup.Path}/{Uri.EscapeDataString(code)}", null, ct);

    public Task<PreviewResponse> PreviewAsync(string isrc, Guid songId, CancellationToken ct) =>
        SendAsync<PreviewResponse>(HttpMethod.Get,
            $"/v1/preview?isrc={Uri.EscapeDataString(isrc)}&songId={songId}", null, ct);

    public Task<ReportResponse> ReportWrongSongAsync(ReportRequest report, CancellationToken ct) =>
        SendAsync<ReportResponse>(HttpMethod.Post, "/v1/report", JsonContent.Create(report, options: WireJson.Options), ct);

    /// <summary>One page of the party deck.</summary>
    public Task<DeckPage> PartyDeckAsync(DeckQuery query, CancellationToken ct) =>
        SendAsync<DeckPage>(HttpMethod.Get, "/v1/deck?" + QueryString(query)
            + $"&exclude={Uri.EscapeDataString(query.Exclude ?? "")}&limit={query.Limit}&seed={query.Seed}", null, ct);

    /// <summary>Calls the server at <paramref name="apiUrl"/> with <paramref name="appKey"/>, before they are saved.</summary>
    public Task TestAsync(string apiUrl, string? appKey, CancellationToken ct) =>
        SendAsync<AppConfig>(HttpMethod.Get, "/v1/config", null, ct, apiUrl, appKey);

    /// <summary>Asks for a snippet's audio; a failure throws ApiException with its status (415: not music).</summary>
    public async Task CheckAudioAsync(string url, CancellationToken ct) =>
        (await SendRawAsync(HttpMethod.Get, url, null, _settings.AppKey, ct)).Dispose();

    /// <summary>The server's address as the settings give it now, without a trailing slash.</summary>
    internal string BaseUrl => _settings.ApiUrl.TrimEnd('/');

    internal static string QueryString(DeckQuery query) =>
        $"libraries={Uri.EscapeDataString(string.Join(',', query.Libraries))}"
        + $"&modes={Uri.EscapeDataString(string.Join(',', query.Modes))}"
        + $"&search={Uri.EscapeDataString(query.Search ?? "")}";

    internal async Task<T> SendAsync<T>(HttpMethod method, string path, HttpContent? content, CancellationToken ct,
        string? apiUrl = null, string? appKey = null)
    {
        var baseUrl = (apiUrl ?? BaseUrl).Trim().TrimEnd('/');
        if (baseUrl.Length == 0)
            throw new ApiException("No server address is set.");
        using var response = await SendRawAsync(method, baseUrl + path, content, apiUrl is null ? _settings.AppKey : appKey, ct);
        try
        {
            return (await response.Content.ReadFromJsonAsync<T>(WireJson.Options, ct))!;
        }
        catch (System.Text.Json.JsonException e)
        {
            throw new ApiException("The server's answer could not be read.", response.StatusCode, e);
        }
    }

    private async Task<HttpResponseMessage> SendRawAsync(HttpMethod method, string url, HttpContent? content,
        string? deviceKey, CancellationToken ct)
    {
        // The build's key wins; the device's key is sent only when the build carries none.
        var key = BuildDefaults.AppKey is { Length: > 0 } baked ? baked : deviceKey;
        HttpResponseMessage response;
        try
        {
            using var request = new HttpRequestMessage(method, url) { Content = content };
            if (!string.IsNullOrWhiteSpace(key))
                request.Headers.Add("X-App-Key", key.Trim());
            response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
        }
        catch (Exception e) when (e is HttpRequestException or InvalidOperationException or UriFormatException
                                      || (e is TaskCanceledException && !ct.IsCancellationRequested))
        {
            throw new ApiException($"Can't reach the server ({e.Message}).", null, e);
        }

        if (response.IsSuccessStatusCode)
            return response;
        response.Dispose();
        throw new ApiException($"The server answered {(int)response.StatusCode} {response.ReasonPhrase}.",
            response.StatusCode);
    }
}

/// <summary>The party page's deck calls.</summary>
public sealed class DeckClient
{
    private readonly TorvetiaApi _api;

    internal DeckClient(TorvetiaApi api) => _api = api;

    public Task<DeckOptionsResponse> OptionsAsync() =>
        _api.SendAsync<DeckOptionsResponse>(HttpMethod.Get, "/v1/deck/options", null, CancellationToken.None);

    /// <summary>How many cards match the query.</summary>
    public Task<int> CountAsync(DeckQuery query, CancellationToken ct) =>
        _api.SendAsync<int>(HttpMethod.Get, "/v1/deck/count?" + TorvetiaApi.QueryString(query), null, ct);

    /// <summary>Matches a CD photo against the server's collection.</summary>
    public Task<PhotoScanResponse> ScanAsync(byte[] contents, string fileName, string contentType) =>
        _api.SendAsync<PhotoScanResponse>(HttpMethod.Post, "/v1/deck/scan",
            Photo(contents, fileName, contentType), CancellationToken.None);

    /// <summary>Keeps a photo as a reference of the song it shows.</summary>
    public Task EnrollAsync(byte[] contents, string fileName, string contentType, Guid masterSongId) =>
        _api.SendAsync<PhotoScanResponse>(HttpMethod.Post, $"/v1/deck/enroll?masterSongId={masterSongId}",
            Photo(contents, fileName, contentType), CancellationToken.None);

    /// <summary>The address of a card's snippet audio.</summary>
    public string AudioUrl(Guid masterSongId, string cdId) =>
        $"{_api.BaseUrl}/v1/deck/audio/{masterSongId}?cd={Uri.EscapeDataString(cdId)}";

    private static MultipartFormDataContent Photo(byte[] contents, string fileName, string contentType)
    {
        var file = new ByteArrayContent(contents);
        file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
        return new MultipartFormDataContent { { file, "photo", fileName } };
    }
}
