/*
 * Modal scanner page whose caller awaits Result to get the detected QR text. CloseAsync completes
 * that result, with null meaning the scan was cancelled, and then pops the page on the main
 * thread.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Torvetia.App.Services;
using Torvetia.Core.Contracts;
using Torvetia.Core.Party;

namespace Torvetia.App;

/// <summary>Opens a native modal scanner page and returns the QR text that was detected.</summary>
public partial class ScannerPage : ContentPage
{
    public Task<string?> Result => _result.Task;

    /// <summary>Finishes the awaited <see cref="Result"/> (null cancels the scan flow) and navigates back.</summary>
    private Task CloseAsync(string? value)
    {
        // TrySetResult lets a second close go through without throwing.
        _result.TrySetResult(value);
        var navigation = Navigation;
        return MainThread.InvokeOnMainThreadAsync(async () => await navigation.PopModalAsync());
    }
}
