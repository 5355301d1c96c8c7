/*
 * Stand-in for the ZXing.Net.Maui camera code-reader view, which no registry serves for plain
 * net10.0. There is no camera here: the view never detects a code.
 */
using Microsoft.Maui.Controls;

namespace ZXing.Net.Maui.Controls;

public class CameraBarcodeReaderView : View
{
    public event EventHandler<BarcodeDetectionEventArgs>? BarcodesDetected { add { } remove { } }
}

public sealed class BarcodeDetectionEventArgs(IReadOnlyList<BarcodeResult> results) : EventArgs
{
    public IReadOnlyList<BarcodeResult> Results { get; } = results;
}

public sealed record BarcodeResult(string Value);
