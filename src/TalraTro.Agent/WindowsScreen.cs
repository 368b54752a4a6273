using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TalraTro.Core;
using Message = TalraTro.Core.Message;

/// <summary>
/// The primary screen of this desktop session: frames are JPEG captures, and input arrives with
/// positions as fractions of that screen.
/// </summary>
internal sealed class WindowsScreen : IRemotePlatform
{
    public bool CanHost => true;
    // Input goes through Windows' SendInput; elsewhere (Mono) the screen is shared view-only.
    public bool CanControl => OperatingSystem.IsWindows();
    public string Description => "مشاركة الشاشة الرئيسية والتحكم بها بعد موافقتك.";
    public Task Prepare(bool control, CancellationToken ct) => Task.CompletedTask;
    public Task Stop() => Task.CompletedTask;

    public Task<byte[]> Capture(CancellationToken ct)
    {
        var bounds = Screen.PrimaryScreen!.Bounds;
        using var bitmap = new Bitmap(bounds.Width, bounds.Height);
        using (var graphics = Graphics.FromImage(bitmap)) graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
        using var stream = new MemoryStream();
        bitmap.Save(stream, ImageFormat.Jpeg);
        return Task.FromResult(stream.ToArray());
    }

    public Task Input(Message message, CancellationToken ct)
    {
        switch (message.Action)
        {
            case "move": Send(Move(message.X, message.Y)); break;
            case "click": Send(Move(message.X, message.Y), Mouse(LeftDown), Mouse(LeftUp)); break;
            case "rightClick": Send(Move(message.X, message.Y), Mouse(RightDown), Mouse(RightUp)); break;
            case "drag": Send(Move(message.X, message.Y), Mouse(LeftDown), Move(message.EndX, message.EndY), Mouse(LeftUp)); break;
            // The viewer sends a positive delta for scrolling down; the wheel turns towards the user.
            case "scroll": Send(Move(message.X, message.Y), Mouse(Wheel, -message.Delta * 120)); break;
            case "key":
                var key = Keys[Array.IndexOf(KeyNames, message.Key)];
                Send(Key(key, 0), Key(key, KeyUp));
                break;
            case "text":
                foreach (var character in message.Text!) Send(Key(0, Unicode, character), Key(0, Unicode | KeyUp, character));
                break;
        }
        return Task.CompletedTask;
    }

    static readonly string[] KeyNames = ["Enter", "Tab", "Escape", "Backspace", "Delete", "Home", "End", "ArrowLeft", "ArrowRight", "ArrowUp", "ArrowDown"];
    static readonly ushort[] Keys = [0x0D, 0x09, 0x1B, 0x08, 0x2E, 0x24, 0x23, 0x25, 0x27, 0x26, 0x28];
    const uint MoveFlag = 0x0001, LeftDown = 0x0002, LeftUp = 0x0004, RightDown = 0x0008, RightUp = 0x0010, Wheel = 0x0800, Absolute = 0x8000;
    const uint KeyUp = 0x0002, Unicode = 0x0004;

    // Absolute mouse positions run from 0 to 65535 across the primary screen.
    static INPUT Move(double x, double y) => new() { Type = 0, Union = { Mouse = new() { Dx = (int)(x * 65535), Dy = (int)(y * 65535), Flags = MoveFlag | Absolute } } };
    static INPUT Mouse(uint flags, int data = 0) => new() { Type = 0, Union = { Mouse = new() { Flags = flags, MouseData = data } } };
    static INPUT Key(ushort key, uint flags, char scan = '\0') => new() { Type = 1, Union = { Keyboard = new() { Vk = key, Scan = scan, Flags = flags } } };

    static void Send(params INPUT[] inputs)
    {
        if (SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<INPUT>()) != inputs.Length)
            throw new IOException("Windows refused the remote input.");
    }

    [DllImport("user32.dll", SetLastError = true)]
    static extern uint SendInput(uint count, INPUT[] inputs, int size);

    [StructLayout(LayoutKind.Sequential)]
    struct INPUT { public uint Type; public InputUnion Union; }

    [StructLayout(LayoutKind.Explicit)]
    struct InputUnion { [FieldOffset(0)] public MOUSEINPUT Mouse; [FieldOffset(0)] public KEYBDINPUT Keyboard; }

    [StructLayout(LayoutKind.Sequential)]
    struct MOUSEINPUT { public int Dx, Dy, MouseData; public uint Flags, Time; public IntPtr ExtraInfo; }

    [StructLayout(LayoutKind.Sequential)]
    struct KEYBDINPUT { public ushort Vk, Scan; public uint Flags, Time; public IntPtr ExtraInfo; }
}
