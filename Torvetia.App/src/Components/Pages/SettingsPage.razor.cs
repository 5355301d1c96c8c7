using Torvetia.App.Services;

namespace Torvetia.App.Components.Pages;

public partial class SettingsPage
{
    protected override void OnInitialized()
    {
        _apiUrl = Settings.ApiUrl;
        _appKey = Settings.AppKey ?? "";
    }

    /// <summary>Calls the server at the typed address with the typed key, before anything is saved.</summary>
    private async Task TestAsync()
    {
        _testing = true;
        try
        {
            await Api.TestAsync(_apiUrl, _appKey, CancellationToken.None);
            _ok = true;
            _result = "The server answers.";
        }
        catch (ApiException e)
        {
            _ok = false;
            _result = e.Message;
        }
        finally
        {
            _testing = false;
        }
    }

    /// <summary>Stores the typed values; the server client uses them from its next call on.</summary>
    private void Save()
    {
        Settings.ApiUrl = _apiUrl;
        Settings.AppKey = _appKey;
        _ok = true;
        _result = "Saved.";
    }

    private Task BackAsync() => JS.GoBackAsync(Nav);
}
