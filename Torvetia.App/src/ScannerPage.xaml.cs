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
    // Completed once, by the first read or by Cancel.
    private readonly TaskCompletionSource<string?> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public ScannerPage() => InitializeComponent();

    public Task<string?> Result => _result.Task;

    /// <summary>The reader goes on reporting while a code stays in view; only the first read closes the page.</summary>
    private async void OnBarcodesDetected(object? sender, ZXing.Net.Maui.Controls.BarcodeDetectionEventArgs e)
    {
        if (!_result.Task.IsCompleted && e.Results.FirstOrDefault()?.Value is { Length: > 0 } value)
            await CloseAsync(value);
    }

    private async void OnCancelClicked(object? sender, EventArgs e) => await CloseAsync(null);

    /// <summary>Finishes the awaited <see cref="Result"/> (null cancels the scan flow) and navigates back.</summary>
    private Task CloseAsync(string? value)
    {
        // TrySetResult lets a second close go through without throwing.
        _result.TrySetResult(value);
        var navigation = Navigation;
        return MainThread.InvokeOnMainThreadAsync(async () => await navigation.PopModalAsync());
    }
}
