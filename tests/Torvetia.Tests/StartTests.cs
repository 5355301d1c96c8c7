/*
 * Job 1, the start: the app built through MauiProgram opens its window on the main page, and every
 * service a page injects comes from that container.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Torvetia.App;
using Torvetia.UI;
using Xunit;

namespace Torvetia.Tests;

public class StartTests
{
    [Fact]
    public void App_opens_its_window_on_the_main_page_and_every_injected_service_resolves()
    {
        var app = MauiProgram.CreateMauiApp();

        var application = app.Services.GetRequiredService<IApplication>();
        var window = (Window)application.CreateWindow(new ActivationState(new MauiContext(app.Services)));
        Assert.IsType<MainPage>(window.Page);

        var injected = typeof(MauiProgram).Assembly.GetTypes()
            .Where(t => typeof(ComponentBase).IsAssignableFrom(t))
            .SelectMany(t => t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(p => p.IsDefined(typeof(InjectAttribute)))
            .Select(p => p.PropertyType)
            // The web view itself hands in the script runtime and the navigation manager.
            .Where(t => t.Namespace is not ("Microsoft.JSInterop" or "Microsoft.AspNetCore.Components"))
            .Distinct()
            .ToList();
        Assert.NotEmpty(injected);
        // MudBlazor's own services need the web view's navigation manager to be made: registered is enough.
        var registered = app.Services.GetRequiredService<IServiceProviderIsService>();
        Assert.All(injected, type => Assert.True(type.Namespace == "MudBlazor"
            ? registered.IsService(type) : app.Services.GetService(type) is not null, type.Name));
    }
}
