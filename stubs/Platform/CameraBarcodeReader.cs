/*
 * Stand-in for the ZXing.Net.Maui camera code-reader view, which no registry serves for plain
 * net10.0. There is no camera here: the view never detects a code on its own. Detect() raises the
 * event a real camera raises when it reads a code.
 */
using Microsoft.Maui.Controls;

namespace ZXing.Net.Maui.Controls;

public class CameraBarcodeReaderView : View
{
    public event EventHandler<BarcodeDetectionEventArgs>? BarcodesDetected;

    public void Detect(string value) =>
        BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs([new BarcodeResult(value)]));
}

public sealed class BarcodeDetectionEventArgs(IReadOnlyList<BarcodeResult> results) : EventArgs
{
    public IReadOnlyList<BarcodeResult> Results { get; } = results;
}

public sealed record BarcodeResult(string Value);
