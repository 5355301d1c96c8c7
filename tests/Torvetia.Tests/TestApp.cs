/*
 * What every test starts from, as the program joins it: the host stand-in's device part installed
 * once (its package folder bakes TORVETIA_SERVER_EDITABLE=true), the server stand-in running
 * in-process on a free loopback port, and a bUnit context holding the app's own registration
 * pointed at that server, with the host's camera stand-in in place of the app's scanner.
 */
using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Torvetia.App;
using Torvetia.App.Services;
using Torvetia.Host;
using Torvetia.Server;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Torvetia.Tests;

public static class TestApp
{
    private static readonly Lazy<Task<string>> Server = new(async () =>
    {
        var app = ServerApp.Create(["--urls", "http://127.0.0.1:0"]);
        await app.StartAsync();
        return app.Urls.First();
    });

    [ModuleInitializer]
    internal static void Install() =>
        HostDevice.Install(Path.Combine(Path.GetTempPath(), "torvetia-tests", Guid.NewGuid().ToString("N")),
            Path.Combine(AppContext.BaseDirectory, "package"), null);

    /// <summary>Runs a step of a test on the renderer's thread, as a browser's event arrives: nothing
    /// renders between finding an element and firing its event, and the handlers have run up to
    /// their first wait when it returns.</summary>
    public static void Act<T>(this IRenderedComponent<T> page, Action step) where T : Microsoft.AspNetCore.Components.IComponent =>
        page.InvokeAsync(step).GetAwaiter().GetResult();

    /// <summary>The server stand-in's address.</summary>
    public static Task<string> ServerUrlAsync() => Server.Value;

    /// <summary>A bUnit context with the app's registration, its settings pointed at the server stand-in.</summary>
    public static async Task<BunitContext> ContextAsync()
    {
        var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddTorvetia();
        context.Services.AddSingleton<IScannerService, HostCamera>();
        // The same device preferences that the registered AppSettings reads.
        new AppSettings(Microsoft.Maui.Storage.Preferences.Default).ApiUrl = await ServerUrlAsync();
        return context;
    }
}
