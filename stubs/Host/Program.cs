/*
 * Host stand-in: the phone and its web view are a host these machines lack. This short ASP.NET Core
 * Blazor Server program does the phone's part and no more: it gives MAUI Essentials the device's
 * part (HostDevice.cs), calls the app's own registration, puts its camera stand-in (HostCamera.cs) in
 * place of the app's scanner, and renders the app's Routes in a browser.
 * Settings come from the environment: TORVETIA_API_URL (the server), TORVETIA_INSTALLED_APPS
 * (the app schemes reported as installed, comma-separated), TORVETIA_PHOTOS (the media picker's
 * folder), TORVETIA_CARDS (the camera stand-in's folder) and TORVETIA_HOST_DATA (where
 * preferences and app data are kept).
 */
using Torvetia.App;
using Torvetia.App.Services;
using Torvetia.Host;

var data = Environment.GetEnvironmentVariable("TORVETIA_HOST_DATA") is { Length: > 0 } folder
    ? folder : Path.Combine(Path.GetTempPath(), "torvetia-host");
HostDevice.Install(data, AppContext.BaseDirectory, Path.Combine(data, "preferences.json"));
foreach (var scheme in (Environment.GetEnvironmentVariable("TORVETIA_INSTALLED_APPS") ?? "")
             .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
    HostDevice.Installed.Add(scheme);
HostDevice.PhotoFolder = Environment.GetEnvironmentVariable("TORVETIA_PHOTOS");
HostCamera.CardFolder = Environment.GetEnvironmentVariable("TORVETIA_CARDS");

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddTorvetia();
builder.Services.AddSingleton<IScannerService, HostCamera>();

var app = builder.Build();
app.UseStaticFiles();
app.UseAntiforgery();
app.MapRazorComponents<HostPage>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(MauiProgram).Assembly);
app.Run();
