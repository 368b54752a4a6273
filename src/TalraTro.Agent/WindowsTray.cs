using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TalraTro.Agent;
using TalraTro.Core;

/// <summary>
/// The app's window behind its notification-area icon: hosts this PC after the user's consent, and
/// lets a signed-in operator open the remote window for another device.
/// </summary>
internal sealed class WindowsTray : Form
{
    readonly string server;
    readonly AgentClient agent = new(new WindowsScreen());
    readonly NotifyIcon icon;
    readonly EventWaitHandle open, exit;
    readonly RegisteredWaitHandle openWait, exitWait;
    readonly Label status, device, code, requester, passwordStatus, transferStatus, operatorStatus, release;
    readonly TextBox password, username, operatorPassword, remoteDevice;
    readonly CheckBox remember;
    readonly Button accept, reject, endSession, savePassword, acceptFile, cancelFile, sendFile, signIn, openRemote, panel;
    string? token;
    bool exiting, closed;

    public WindowsTray(string serverUrl)
    {
        server = serverUrl;
        Text = "TalraTro";
        Icon = SystemIcons.Application;
        ClientSize = new(620, 560); MinimumSize = new(560, 480);
        AutoScaleMode = AutoScaleMode.Dpi; AutoScaleDimensions = new(96, 96);
        Font = new("Segoe UI", 10); RightToLeft = RightToLeft.Yes; RightToLeftLayout = true;
        StartPosition = FormStartPosition.CenterScreen;
        status = new Label { AutoSize = true };
        device = new Label { AutoSize = true, Font = new("Segoe UI", 14, FontStyle.Bold) };
        code = new Label { AutoSize = true, Font = new("Segoe UI", 14, FontStyle.Bold) };
        requester = new Label { AutoSize = true };
        passwordStatus = new Label { AutoSize = true };
        transferStatus = new Label { AutoSize = true };
        operatorStatus = new Label { AutoSize = true, Text = "سجّل الدخول للتحكم بجهاز آخر" };
        release = new Label { AutoSize = true };
        password = new TextBox { Width = 200, MaxLength = 128, UseSystemPasswordChar = true, AccessibleName = "كلمة المرور الثابتة" };
        username = new TextBox { Width = 150, MaxLength = 64, AccessibleName = "اسم المستخدم" };
        operatorPassword = new TextBox { Width = 150, MaxLength = 128, UseSystemPasswordChar = true, AccessibleName = "كلمة مرور المشغّل" };
        remoteDevice = new TextBox { Width = 150, MaxLength = 9, AccessibleName = "معرّف الجهاز البعيد" };
        remember = new CheckBox { Text = "تذكّرني", AutoSize = true };
        accept = new Button { Text = "قبول", AutoSize = true, Tag = "primary" };
        reject = new Button { Text = "رفض", AutoSize = true, Tag = "danger" };
        endSession = new Button { Text = "إنهاء الجلسة", AutoSize = true, Tag = "danger" };
        savePassword = new Button { Text = "حفظ كلمة المرور", AutoSize = true };
        acceptFile = new Button { Text = "قبول وحفظ الملف", AutoSize = true };
        cancelFile = new Button { Text = "إلغاء النقل", AutoSize = true };
        sendFile = new Button { Text = "إرسال ملف", AutoSize = true };
        signIn = new Button { Text = "تسجيل الدخول", AutoSize = true, Tag = "primary" };
        openRemote = new Button { Text = "فتح نافذة التحكم", AutoSize = true, Tag = "primary" };
        panel = new Button { Text = "جهازي في اللوحة", AutoSize = true };
        CreateContent();
        Style(this);

        var startAtLogin = new ToolStripMenuItem("التشغيل مع تسجيل الدخول") { Checked = WorkstationInstall.StartsAtLogin };
        startAtLogin.Click += async (_, _) => await Perform(() => { WorkstationInstall.ToggleStartAtLogin(); startAtLogin.Checked = WorkstationInstall.StartsAtLogin; return Task.CompletedTask; });
        var menu = new ContextMenuStrip { RightToLeft = RightToLeft.Yes };
        menu.Items.Add("فتح TalraTro", null, (_, _) => ShowWindow());
        menu.Items.Add(startAtLogin);
        menu.Items.Add("خروج", null, (_, _) => Exit());
        icon = new NotifyIcon { Icon = SystemIcons.Application, Text = "TalraTro", Visible = true, ContextMenuStrip = menu };
        icon.DoubleClick += (_, _) => ShowWindow();

        // A second start of the app signals the first one to show itself; setup signals it to exit.
        open = new EventWaitHandle(false, EventResetMode.AutoReset, WorkstationInstall.OpenEventName);
        exit = new EventWaitHandle(false, EventResetMode.AutoReset, WorkstationInstall.ExitEventName);
        openWait = ThreadPool.RegisterWaitForSingleObject(open, (_, _) => QueueUi(ShowWindow), null, Timeout.Infinite, false);
        exitWait = ThreadPool.RegisterWaitForSingleObject(exit, (_, _) => QueueUi(Exit), null, Timeout.Infinite, true);

        agent.Changed += () => QueueUi(RefreshView);
        Load += async (_, _) =>
        {
            if (SavedLogin.Read(server) is { } saved) { username.Text = saved.Username; operatorPassword.Text = saved.Password; remember.Checked = true; }
            await Perform(() => agent.Connect(server, Environment.MachineName));
            await Perform(async () =>
            {
                if (await DesktopRelease.Check(server: server) is { } newer) release.Text = "إصدار جديد متاح: " + newer + " — " + DesktopRelease.InstallUrl;
            });
        };
        FormClosing += async (_, e) =>
        {
            if (closed) return;
            e.Cancel = true;
            // Closing the window keeps this PC reachable from the notification area.
            if (!exiting && e.CloseReason == CloseReason.UserClosing) { Hide(); return; }
            await agent.DisposeAsync();
            closed = true;
            Close();
        };
        RefreshView();
    }

    void CreateContent()
    {
        var root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, AutoScroll = true, Padding = new(12) };
        root.ColumnStyles.Add(new(SizeType.Percent, 100));
        root.Controls.Add(Row(status));
        root.Controls.Add(Row(new Label { Text = "معرّف الجهاز", AutoSize = true }, device, new Label { Text = "رمز الاتصال", AutoSize = true }, code));
        root.Controls.Add(Row(requester, accept, reject, endSession));
        root.Controls.Add(Row(new Label { Text = "كلمة مرور ثابتة", AutoSize = true }, password, savePassword, passwordStatus));
        root.Controls.Add(Row(acceptFile, sendFile, cancelFile, transferStatus));
        root.Controls.Add(Row(username, operatorPassword, remember, signIn, operatorStatus));
        root.Controls.Add(Row(new Label { Text = "الجهاز البعيد", AutoSize = true }, remoteDevice, openRemote, panel));
        root.Controls.Add(Row(release));
        Controls.Add(root);
        accept.Click += async (_, _) => await Perform(() => agent.Decide(true));
        reject.Click += async (_, _) => await Perform(() => agent.Decide(false));
        endSession.Click += async (_, _) => await Perform(agent.End);
        savePassword.Click += async (_, _) => await Perform(async () => { await agent.SetPassword(password.Text); password.Clear(); });
        acceptFile.Click += async (_, _) => await Perform(AcceptFile);
        cancelFile.Click += async (_, _) => await Perform(() => agent.Files!.Cancel());
        sendFile.Click += async (_, _) => await Perform(SendFile);
        signIn.Click += async (_, _) => await Perform(SignIn);
        openRemote.Click += (_, _) => new WindowsRemoteWindow(server, remoteDevice.Text.Trim(), token!, username.Text.Trim()).Show(this);
        panel.Click += async (_, _) => await Perform(async () => Process.Start(new ProcessStartInfo(await agent.WebDeviceLink(server)) { UseShellExecute = true })?.Dispose());
        remoteDevice.TextChanged += (_, _) => RefreshView();
    }

    static FlowLayoutPanel Row(params Control[] controls)
    {
        var row = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, WrapContents = true, Padding = new(4) };
        row.Controls.AddRange(controls); return row;
    }

    /// <summary>The app's look: a light surface, flat buttons, and colours for "primary" and "danger" tags.</summary>
    public static void Style(Form form)
    {
        form.BackColor = Color.FromArgb(244, 247, 250);
        foreach (var button in Descendants(form).OfType<Button>())
        {
            button.FlatStyle = FlatStyle.Flat;
            button.Padding = new(8, 2, 8, 2);
            (button.BackColor, button.ForeColor) = button.Tag switch
            {
                "primary" => (Color.FromArgb(0, 102, 204), Color.White),
                "danger" => (Color.FromArgb(196, 43, 28), Color.White),
                _ => (Color.White, Color.FromArgb(21, 29, 38))
            };
            button.FlatAppearance.BorderColor = Color.FromArgb(180, 190, 200);
        }
    }

    static IEnumerable<Control> Descendants(Control parent) => parent.Controls.Cast<Control>().SelectMany(child => Descendants(child).Prepend(child));

    void RefreshView()
    {
        status.Text = agent.Error is { } error ? agent.Status + " — " + error : agent.Status;
        device.Text = agent.DeviceId;
        code.Text = agent.Secret;
        requester.Text = agent.Requester is { } name ? name + (agent.RequestedControl ? " يطلب عرض شاشتك والتحكم بها" : " يطلب عرض شاشتك") : "لا يوجد طلب";
        accept.Enabled = reject.Enabled = agent.Requester is not null;
        endSession.Enabled = agent.Sharing;
        savePassword.Enabled = agent.Connected && !agent.Sharing && agent.Requester is null;
        passwordStatus.Text = agent.PasswordStatus.Length > 0 ? agent.PasswordStatus : agent.FixedPassword ? "كلمة المرور الثابتة مفعّلة" : "";
        var files = agent.Files;
        acceptFile.Enabled = files?.Pending is not null;
        cancelFile.Enabled = files?.Busy == true;
        sendFile.Enabled = agent.Sharing && files?.Busy == false;
        transferStatus.Text = files?.Status ?? "";
        openRemote.Enabled = token is not null && remoteDevice.Text.Trim().Length == 9;
        panel.Enabled = agent.Connected;
        icon.Text = "TalraTro — " + agent.Status[..Math.Min(agent.Status.Length, 50)];
    }

    async Task SignIn()
    {
        var credentials = new LoginCredentials(username.Text.Trim(), operatorPassword.Text);
        token = await OperatorLogin.SignIn(server, credentials.Username, credentials.Password);
        SavedLogin.Save(server, remember.Checked ? credentials : null);
        operatorStatus.Text = "تم تسجيل الدخول: " + credentials.Username;
        RefreshView();
    }

    async Task AcceptFile()
    {
        var offer = agent.Files?.Pending; if (offer is null) return;
        using var picker = new SaveFileDialog { Title = "حفظ ملف المشغّل", FileName = offer.Name, OverwritePrompt = true };
        if (picker.ShowDialog(this) == DialogResult.OK) await agent.Files!.Accept(picker.FileName);
    }

    async Task SendFile()
    {
        using var picker = new OpenFileDialog { Title = "إرسال ملف إلى المشغّل", CheckFileExists = true };
        if (picker.ShowDialog(this) != DialogResult.OK) return;
        var file = new FileInfo(picker.FileName);
        await agent.Files!.Offer(File.OpenRead(file.FullName), file.Name, file.Length);
    }

    async Task Perform(Func<Task> action)
    {
        try { await action(); }
        catch (Exception exception) when (exception is IOException or InvalidOperationException or ArgumentException or NotSupportedException or System.Net.Http.HttpRequestException or System.Net.WebSockets.WebSocketException or OperationCanceledException or UnauthorizedAccessException or TimeoutException or System.ComponentModel.Win32Exception)
        { status.Text = exception.Message; }
    }

    bool QueueUi(Action action)
    {
        if (IsDisposed || !IsHandleCreated) return false;
        try { BeginInvoke(action); return true; }
        catch (InvalidOperationException) { return false; }
    }

    void ShowWindow()
    {
        Show();
        if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
        Activate();
    }

    void Exit()
    {
        exiting = true;
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            openWait.Unregister(null);
            exitWait.Unregister(null);
            open.Dispose();
            exit.Dispose();
            icon.Dispose();
        }
        base.Dispose(disposing);
    }
}
