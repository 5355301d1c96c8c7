/*
 * Application root that holds a reference to the app's ad service.
 */
using Microsoft.Extensions.DependencyInjection;
using Torvetia.App.Services.Ads;
using Torvetia.UI;

namespace Torvetia.App;

public partial class App : Microsoft.Maui.Controls.Application
{
    private readonly IAdService _ads;
}
