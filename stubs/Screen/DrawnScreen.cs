// Stand-in for a real screen, which this machine does not have: an IRemotePlatform for the examples
// host that draws a small picture of the input it receives, the pointer position and the last text.
using SkiaSharp;
using TalraTro.Core;

namespace TalraTro.HomeHost;

public sealed class DrawnScreen : IRemotePlatform
{
    const int Width = 640, Height = 360;
    readonly Lock gate = new();
    double x = 0.5, y = 0.5;
    string text = "";

    public bool CanHost => true;
    public bool CanControl => true;
    public string Description => "Drawn stand-in screen";
    public Task Prepare(bool control, CancellationToken ct) => Task.CompletedTask;
    public Task Stop() => Task.CompletedTask;

    public Task<byte[]> Capture(CancellationToken ct)
    {
        using var surface = SKSurface.Create(new SKImageInfo(Width, Height));
        surface.Canvas.Clear(new SKColor(21, 29, 38));
        using var paint = new SKPaint { Color = SKColors.White, IsAntialias = true };
        using var font = new SKFont(SKTypeface.Default, 24);
        lock (gate)
        {
            surface.Canvas.DrawCircle((float)(x * Width), (float)(y * Height), 8, paint);
            surface.Canvas.DrawText(text, 16, Height - 24, SKTextAlign.Left, font, paint);
        }
        using var image = surface.Snapshot();
        using var png = image.Encode(SKEncodedImageFormat.Png, 100);
        return Task.FromResult(png.ToArray());
    }

    public Task Input(Message message, CancellationToken ct)
    {
        lock (gate)
        {
            if (message.Action == "text") text = message.Text ?? "";
            else if (message.Action == "drag") (x, y) = (message.EndX, message.EndY);
            else if (message.Action is "move" or "click" or "rightClick" or "scroll") (x, y) = (message.X, message.Y);
        }
        return Task.CompletedTask;
    }
}
