/*
 * Application root that holds a reference to the app's ad service and opens the one window on the
 * main page.
 */
using Microsoft.Extensions.DependencyInjection;
using Torvetia.App.Services.Ads;
using Torvetia.UI;

namespace Torvetia.App;

public partial class App : Microsoft.Maui.Controls.Application
{
    private readonly IAdService _ads;

    public App(IAdService ads)
    {
        InitializeComponent();
        _ads = ads;
    }

    protected override Window CreateWindow(IActivationState? activationState) => new(new MainPage(_ads));
}
