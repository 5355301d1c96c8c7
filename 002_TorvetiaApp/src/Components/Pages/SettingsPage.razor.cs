namespace Torvetia.App.Components.Pages;

public partial class SettingsPage
{
}
