using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TalraTro.Core;

internal sealed class WindowsRemoteWindow : Form
{
    private sealed class RemoteScreen : PictureBox
    {
        public RemoteScreen()
        {
            SetStyle(ControlStyles.Selectable, true);
            TabStop = true;
        }
    }

    readonly string server, deviceId, token, operatorName;
    ViewerClient? viewer;
    readonly RemoteScreen screen;
    readonly TextBox pairing, text;
    readonly CheckBox control;
    readonly Label status, transferStatus;
    readonly Button connect, sendFile, receiveFile, cancelFile, sendText;
    readonly ProgressBar progress;
    int drawing;
    long lastMove;
    Point? dragStart;
    bool closing;

    public WindowsRemoteWindow(string server, string deviceId, string token, string operatorName)
    {
        this.server = server; this.deviceId = deviceId; this.token = token; this.operatorName = operatorName;
        Text = "TalraTro — التحكم بالجهاز " + deviceId;
        ClientSize = new(1180, 760); MinimumSize = new(840, 560);
        AutoScaleMode = AutoScaleMode.Dpi; AutoScaleDimensions = new(96, 96);
        Font = new("Segoe UI", 10); RightToLeft = RightToLeft.Yes; RightToLeftLayout = true;
        StartPosition = FormStartPosition.CenterParent;
        screen = new RemoteScreen { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.FromArgb(21, 29, 38), TabStop = true, AccessibleName = "شاشة الجهاز البعيد" };
        pairing = new TextBox { Width = 220, MaxLength = 128, UseSystemPasswordChar = true, AccessibleName = "رمز الاتصال أو كلمة المرور الثابتة" };
        text = new TextBox { Width = 200, MaxLength = 500, AccessibleName = "نص لإرساله إلى الجهاز البعيد" };
        control = new CheckBox { Text = "طلب التحكم", Checked = true, AutoSize = true };
        status = new Label { AutoSize = true, Text = "أدخل رمز العميل ثم اتصل" };
        transferStatus = new Label { AutoSize = true, Text = "نقل الملفات يحتاج موافقة المستلم" };
        connect = new Button { Text = "اتصال", AutoSize = true, Tag = "primary" };
        sendFile = new Button { Text = "إرسال ملف", AutoSize = true };
        receiveFile = new Button { Text = "قبول وحفظ الملف", AutoSize = true };
        cancelFile = new Button { Text = "إلغاء النقل", AutoSize = true };
        sendText = new Button { Text = "إرسال النص", AutoSize = true };
        progress = new ProgressBar { Width = 160, Height = 18 };
        CreateContent();
        WindowsTray.Style(this);
        BindPointer();
        BindKeyboard();
        FormClosing += async (_, e) => { if (closing) return; e.Cancel = true; await Perform(Disconnect); closing = true; Close(); };
        FormClosed += (_, _) => screen.Image?.Dispose();
        RefreshSession();
    }

    void CreateContent()
    {
        var root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4, BackColor = Color.FromArgb(244, 247, 250), Padding = new(12) };
        root.RowStyles.Add(new(SizeType.AutoSize));
        root.RowStyles.Add(new(SizeType.AutoSize));
        root.RowStyles.Add(new(SizeType.Percent, 100));
        root.RowStyles.Add(new(SizeType.AutoSize));
        var end = new Button { Text = "إنهاء الجلسة", AutoSize = true, Tag = "danger" };
        var top = Row(new Label { Text = "الجهاز " + deviceId, AutoSize = true }, pairing, control, connect, end);
        root.Controls.Add(top, 0, 0); root.Controls.Add(Row(status), 0, 1); root.Controls.Add(screen, 0, 2);
        var footer = new TableLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, ColumnCount = 1 };
        footer.Controls.Add(Row(sendFile, receiveFile, cancelFile, progress, transferStatus));
        footer.Controls.Add(Row(text, sendText, new Label { Text = "Escape يحرر تركيز لوحة المفاتيح", AutoSize = true }));
        root.Controls.Add(footer, 0, 3);
        Controls.Add(root);
        connect.Click += async (_, _) => await Perform(Connect);
        end.Click += async (_, _) => await Perform(Disconnect);
        sendFile.Click += async (_, _) => await Perform(SendFile);
        receiveFile.Click += async (_, _) => await Perform(ReceiveFile);
        cancelFile.Click += async (_, _) => await Perform(() => viewer!.Files.Cancel());
        sendText.Click += async (_, _) => await Perform(async () => { await viewer!.Input(new("input") { Action = "text", Text = text.Text }); text.Clear(); });
        text.TextChanged += (_, _) => RefreshSession();
    }

    void BindPointer()
    {
        screen.MouseDown += (_, e) =>
        {
            screen.Focus(); if (e.Button == MouseButtons.Left) { dragStart = e.Location; screen.Capture = true; }
        };
        screen.MouseUp += async (_, e) => await Perform(() => PointerUp(e));
        screen.MouseMove += async (_, e) => { if (dragStart != null || Environment.TickCount64 - lastMove < 70 || !CanControl) return; lastMove = Environment.TickCount64; await Perform(() => Pointer("move", e.Location)); };
        screen.MouseWheel += async (_, e) => { if (ImagePoint(e.Location) is PointF p) await Perform(() => viewer!.Input(new("input") { Action = "scroll", X = p.X, Y = p.Y, Delta = -Math.Sign(e.Delta) * Math.Clamp(Math.Abs(e.Delta) / 120, 1, 5) })); };
        screen.MouseCaptureChanged += (_, _) => { if (!screen.Capture) dragStart = null; };
        Deactivate += (_, _) => { dragStart = null; screen.Capture = false; };
    }

    void BindKeyboard()
    {
        screen.PreviewKeyDown += (_, e) => { if (e.KeyCode == Keys.Tab || e.KeyCode is Keys.Left or Keys.Right or Keys.Up or Keys.Down) e.IsInputKey = true; };
        screen.KeyDown += async (_, e) => await Key(e);
        screen.KeyPress += async (_, e) => { if (!char.IsControl(e.KeyChar) && CanControl) { e.Handled = true; await Perform(() => viewer!.Input(new("input") { Action = "text", Text = e.KeyChar.ToString() })); } };
    }

    static FlowLayoutPanel Row(params Control[] controls)
    {
        var row = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, WrapContents = true, Padding = new(4) };
        row.Controls.AddRange(controls); return row;
    }

    bool CanControl => viewer is { Active: true, Control: true, ReceivedFrame: true } && screen.Image is not null;

    async Task Connect()
    {
        await Disconnect();
        viewer = new();
        viewer.Changed += OnChanged; viewer.Frame += OnFrame;
        connect.Enabled = pairing.Enabled = control.Enabled = false;
        try { await viewer.Connect(server, new("join") { Id = deviceId, Secret = pairing.Text, Name = operatorName, Control = control.Checked, Token = token }); pairing.Clear(); }
        catch { await Disconnect(); throw; }
        RefreshSession();
    }

    async Task Disconnect()
    {
        var old = viewer; viewer = null;
        if (old is not null) { old.Changed -= OnChanged; old.Frame -= OnFrame; await old.DisposeAsync(); }
        screen.Image?.Dispose(); screen.Image = null; dragStart = null; RefreshSession();
    }

    void OnChanged() => QueueUi(RefreshSession);

    bool QueueUi(Action action)
    {
        if (IsDisposed || !IsHandleCreated) return false;
        try { BeginInvoke(action); return true; }
        catch (InvalidOperationException) { return false; }
    }

    void RefreshSession()
    {
        status.Text = viewer?.Status ?? "الجلسة مغلقة — أدخل رمز العميل للاتصال";
        connect.Enabled = viewer is null or { Connected: false };
        pairing.Enabled = control.Enabled = viewer is null or { Connected: false };
        var files = viewer?.Files;
        sendFile.Enabled = viewer?.Active == true && files?.Busy == false;
        receiveFile.Enabled = files?.Pending is not null;
        cancelFile.Enabled = files?.Busy == true;
        sendText.Enabled = CanControl && text.TextLength > 0;
        transferStatus.Text = files?.Status ?? "نقل الملفات يحتاج موافقة المستلم";
        progress.Value = files is not null && files.Total > 0 ? (int)Math.Clamp(files.Transferred * 100 / files.Total, 0, 100) : 0;
        if (!CanControl) dragStart = null;
    }

    async Task Perform(Func<Task> action)
    {
        try { await action(); }
        catch (Exception exception) when (exception is IOException or InvalidOperationException or ArgumentException or System.Net.WebSockets.WebSocketException or OperationCanceledException or UnauthorizedAccessException)
        { status.Text = exception.Message; }
    }

    void OnFrame(ViewerClient source, byte[] bytes)
    {
        if (IsDisposed || !IsHandleCreated || Interlocked.Exchange(ref drawing, 1) != 0) return;
        if (!QueueUi(() => DrawFrame(source, bytes))) Volatile.Write(ref drawing, 0);
    }

    void DrawFrame(ViewerClient source, byte[] bytes)
    {
        try
        {
            if (!ReferenceEquals(viewer, source) || !source.Active) return;
            using var stream = new MemoryStream(bytes);
            using var image = Image.FromStream(stream);
            if (image.Width > 8192 || image.Height > 8192 || (long)image.Width * image.Height > 32_000_000)
                throw new InvalidDataException("صورة العميل أكبر من الحد المسموح.");
            var old = screen.Image; screen.Image = new Bitmap(image); old?.Dispose();
            RefreshSession();
        }
        catch (Exception exception) when (exception is ArgumentException or IOException or ExternalException) { status.Text = "تعذر عرض صورة العميل: " + exception.Message; }
        finally { Volatile.Write(ref drawing, 0); }
    }

    PointF? ImagePoint(Point location)
    {
        if (!CanControl || screen.Image is not { } image) return null;
        var scale = Math.Min((double)screen.ClientSize.Width / image.Width, (double)screen.ClientSize.Height / image.Height);
        var width = image.Width * scale; var height = image.Height * scale;
        var x = (location.X - (screen.ClientSize.Width - width) / 2) / width;
        var y = (location.Y - (screen.ClientSize.Height - height) / 2) / height;
        return x < 0 || x > 1 || y < 0 || y > 1 || !double.IsFinite(x) || !double.IsFinite(y) ? null : new PointF((float)x, (float)y);
    }

    Task Pointer(string action, Point location) => ImagePoint(location) is { } p ? viewer!.Input(new("input") { Action = action, X = p.X, Y = p.Y }) : Task.CompletedTask;

    async Task PointerUp(MouseEventArgs e)
    {
        var start = dragStart; dragStart = null; screen.Capture = false;
        if (ImagePoint(e.Location) is not { } p) return;
        if (e.Button == MouseButtons.Right) await Pointer("rightClick", e.Location);
        else if (e.Button == MouseButtons.Left && start is { } s && ImagePoint(s) is { } origin)
            await viewer!.Input(Math.Abs(e.X - s.X) + Math.Abs(e.Y - s.Y) > 5
                ? new("input") { Action = "drag", X = origin.X, Y = origin.Y, EndX = p.X, EndY = p.Y }
                : new("input") { Action = "click", X = p.X, Y = p.Y });
    }

    async Task Key(KeyEventArgs e)
    {
        if (!CanControl || e.Control || e.Alt) return;
        string? key = e.KeyCode switch
        {
            Keys.Enter => "Enter", Keys.Tab => "Tab", Keys.Escape => "Escape", Keys.Back => "Backspace",
            Keys.Delete => "Delete", Keys.Home => "Home", Keys.End => "End", Keys.Left => "ArrowLeft",
            Keys.Right => "ArrowRight", Keys.Up => "ArrowUp", Keys.Down => "ArrowDown", _ => null
        };
        if (key is null) return;
        e.SuppressKeyPress = true;
        await Perform(() => viewer!.Input(new("input") { Action = "key", Key = key }));
        if (e.KeyCode == Keys.Escape) connect.Focus();
    }

    async Task SendFile()
    {
        using var picker = new OpenFileDialog { Title = "إرسال ملف إلى العميل", CheckFileExists = true };
        if (picker.ShowDialog(this) != DialogResult.OK) return;
        var file = new FileInfo(picker.FileName);
        await viewer!.Files.Offer(File.OpenRead(file.FullName), file.Name, file.Length);
    }

    async Task ReceiveFile()
    {
        var offer = viewer?.Files.Pending; if (offer is null) return;
        using var picker = new SaveFileDialog { Title = "حفظ ملف العميل", FileName = offer.Name, OverwritePrompt = true };
        if (picker.ShowDialog(this) == DialogResult.OK) await viewer!.Files.Accept(picker.FileName);
    }
}
