/*
 * Keeps a hosting device registered with a relay over a WebSocket and acts on the relay's
 * messages: connection requests, session start and end, remote input, file transfer, password
 * changes, browser links, and update and management commands for a background agent. Connect
 * starts KeepConnected on a background task. Each pass of that loop opens a socket, locks and
 * reads the per-relay token file, sends "register" and runs Receive until the link drops. Screen
 * frames flow from Stream only after Decide accepts a request and the relay then sends "started".
 * ClearSession, End, the "ended" message and DisconnectCore reset the shared session fields, and
 * connectionGate serializes Connect against Disconnect.
 */
using System.IO;
using System.Net.WebSockets;
using System.Security.Principal;
using System.Text.Json;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography;

namespace TalraTro.Core;

/// VPS signaling, registration visible to users, and approval/control only after consent
public sealed class AgentClient(IRemotePlatform platform, string? stateDirectory = null) : IAsyncDisposable
{
    public const string DefaultServer = "https://relay-server.example";
    /// <summary>
    /// Current relay connection; replaced on every reconnection pass and null between passes and
    /// after a disconnect.
    /// </summary>
    Peer? peer;
    /// <summary>
    /// Cancels the whole reconnect loop; its lifetime runs from Connect to DisconnectCore, across
    /// many socket connections.
    /// </summary>
    CancellationTokenSource? lifetime;
    /// <summary>
    /// Linked to the receive token, so cancelling it or dropping the connection stops the current
    /// Stream and aborts pending input.
    /// </summary>
    CancellationTokenSource? capture;
    /// <summary>
    /// The KeepConnected task, which DisconnectCore awaits so teardown finishes before fields are
    /// cleared.
    /// </summary>
    Task? receiving;
    Task? streaming;
    /// <summary>
    /// Allows one Connect or Disconnect at a time, so two reconnect loops never run side by side.
    /// </summary>
    readonly SemaphoreSlim connectionGate = new(1);
    /// <summary>
    /// Set only by an accepted Decide; "started", input, file messages and frame sending all
    /// require it.
    /// </summary>
    bool approved;
    bool allowControl;
    /// <summary>
    /// Id of the latest "request"; Decide checks it after the consent prompt so it never answers a
    /// request that has been replaced.
    /// </summary>
    string? requestId;
    string? registrationFile;
    /// <summary>
    /// Exclusive lock on "&lt;token&gt;.lock", held from before "register" until "registered" or
    /// ClearSession, so two processes never enrol the same relay identity together.
    /// </summary>
    FileStream? registrationLock;

    public bool Background { get; init; }
    public event Action<Message>? UpdateRequested;
    public bool Managed { get; set; }
    public event Action<Message>? ManagementRequested;
    public bool ConnectionEnabled
    {
        // Reads the field once, so a concurrent DisconnectCore setting it to null cannot cause a
        // null dereference between the two checks.
        get { var x = lifetime; return x != null && !x.IsCancellationRequested; }
    }
    // Windows service and foreground app share this per-device folder with the current user allowed.
    public static string DeviceStateDirectory
    {
        get
        {
            // The machine folder is used only if it already exists; otherwise state goes to the
            // per-user local application data folder.
            var shared = MachineDeviceDirectory;
            if (shared != null && Directory.Exists(shared)) return shared;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "TalraTro", "devices");
        }
    }
    public static string? MachineDeviceDirectory
    {
        get
        {
            // On Windows the folder is keyed by the current account's SID, on macOS by the user
            // name; other platforms get null and always use the per-user folder.
            if (OperatingSystem.IsWindows()) return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TalraTro", "hosts",
                WindowsIdentity.GetCurrent().User!.Value);
            // User-managed Macs are launched by that user; do not depend on a per-user LaunchAgent deployment.
            return (OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst()) ? Path.Combine("/Library/Application Support/TalraTro/hosts", Environment.UserName) : null;
        }
    }
    // File transfers require explicit session consent and run alongside streaming and input.
    public FileTransfer? Files { get; private set; }
    public event Action? Changed;
    /// Available only when the platform can independently share its active screen and receive input.
    public bool CanHost => platform.CanHost;
    public bool CanControl => platform.CanControl;
    public string Description => platform.Description;
    public string DevicePlatform
    {
        get
        {
            if (OperatingSystem.IsWindows()) return "Windows";
            if (OperatingSystem.IsMacCatalyst() || OperatingSystem.IsMacOS()) return "macOS";
            if (OperatingSystem.IsAndroid()) return "Android";
            // Any platform not matched above is reported as "iOS".
            return "iOS";
        }
    }
    /// <summary>
    /// Replaced by ReadDeviceDetails on every connection pass and by the relay's copy when
    /// "registered" arrives.
    /// </summary>
    public DeviceDetails Details { get; private set; } = new("", "", Environment.UserName, "");
    public string Status { get; private set; } = "غير متصل";
    public string? Error { get; private set; }
    public string DeviceId { get; private set; } = "—";
    public string Secret { get; private set; } = "—";
    public string? Requester { get; private set; }
    public bool FixedPassword { get; private set; }
    public string PasswordStatus { get; private set; } = "";
    public bool RequestedControl { get; private set; }
    public bool Connected => peer?.Socket.State == WebSocketState.Open;
    public bool Sharing { get; private set; }
    private void Notify() => Changed?.Invoke();

    public static Uri RelayUri(string url)
    {
        // Device secrets must never traverse an unencrypted network.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Scheme is not ("https" or "http")
            || uri.UserInfo != "" || uri.AbsolutePath != "/" || uri.Query != "" || uri.Fragment != ""
            || uri.Scheme == "http" && !uri.IsLoopback)
            throw new ArgumentException("أدخل عنوان HTTPS للخادم؛ HTTP مسموح محليًا فقط.");
        var builder = new UriBuilder(uri) { Scheme = uri.Scheme == "https" ? "wss" : "ws", Path = "/relay" };
        return builder.Uri;
    }
    /// <summary>
    /// Validates first, then returns once the first connection attempt has either sent "register"
    /// or failed. A failed first attempt does not throw; its message is left in Error while the
    /// loop keeps retrying.
    /// </summary>
    public async Task Connect(string url, string name)
    {
        if (!CanHost) throw new NotSupportedException(Description);
        var uri = RelayUri(url);
        if (string.IsNullOrWhiteSpace(name) || name.Length > 80) throw new ArgumentException("اسم الجهاز مطلوب، حتى 80 حرفًا.");
        // Continuations run asynchronously, so completing this from the loop does not run the
        // caller's code inline on the loop's thread.
        var firstAttempt = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        await connectionGate.WaitAsync();
        try
        {
            // Tears down any earlier loop before starting a new one, so only one loop and one set
            // of session fields are ever live.
            await DisconnectCore();
            Error = null;
            lifetime = new CancellationTokenSource();
            var token = lifetime.Token;
            // Reconnect forever; VPS restarts must not require anybody to reopen TalraTro.
            receiving = Task.Run(() => KeepConnected(uri, name, firstAttempt, token));
        }
        finally { connectionGate.Release(); }
        // Awaited after releasing the gate, so Disconnect can run while the first attempt is still
        // in progress.
        await firstAttempt.Task;
    }

    async Task KeepConnected(Uri uri, string name, TaskCompletionSource firstAttempt, CancellationToken ct)
    {
        // Zero on the first pass. Failures before registration wait 2, 4, 8, 16, 30, 30… seconds.
        // After a pass that sent "register", delay is reset to 2 and doubled on disconnect, so the
        // next retry waits 4 seconds.
        int delay = 0;
        try
        {
            while (!ct.IsCancellationRequested)
            {
                if (delay > 0) await Task.Delay(TimeSpan.FromSeconds(delay), ct);
                using var socket = new ClientWebSocket();
                socket.Options.KeepAliveInterval = TimeSpan.FromSeconds(20);
                socket.Options.KeepAliveTimeout = TimeSpan.FromSeconds(20);
                try
                {
                    Status = "جارٍ الاتصال بالخادم…"; Notify();
                    // The 15 second limit also bounds the waits for an enrolled token and for the
                    // registration lock below; expiry surfaces as an OperationCanceledException
                    // that is recorded in Error and retried.
                    using var connectTimeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
                    connectTimeout.CancelAfter(TimeSpan.FromSeconds(15));
                    await socket.ConnectAsync(uri, connectTimeout.Token);
                    peer = new Peer(socket);
                    var connectedPeer = peer;
                    // Captures this pass's peer, so file transfer messages are never sent over a
                    // later connection.
                    Files = new FileTransfer(m => connectedPeer.Send(m, ct));
                    Files.Changed += Notify;
                    var directory = stateDirectory ?? DeviceStateDirectory;
                    // True for a foreground app when the shared machine folder exists. In that
                    // case it neither creates the folder nor takes the lock, and it only reads the
                    // token that the background service wrote.
                    bool readOnlyIdentity = !Background && stateDirectory == null && directory == MachineDeviceDirectory;
                    if (!readOnlyIdentity)
                    {
                        Directory.CreateDirectory(directory);
                        // On Unix-like systems the folder is restricted to owner read, write and
                        // execute.
                        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(directory,
                            UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                    }
                    // One token per relay: the file name is the 64-character hex SHA-256 of the
                    // relay URI plus ".token", so switching servers does not reuse another
                    // server's identity.
                    registrationFile = Path.Combine(directory,
                        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(uri.AbsoluteUri))) + ".token");
                    // The service intentionally creates its initial
                    // token without granting the user write access. The
                    // service directory already exists and is user-
                    // readable; wait for enrollment instead of trying to
                    // create a second empty identity in the read-only
                    // service directory.
                    if (readOnlyIdentity)
                        while (!File.Exists(registrationFile))
                            await Task.Delay(100, connectTimeout.Token);
                    // FileShare.None makes the open fail with IOException while another process
                    // holds the lock; it retries every 100 ms until the connect timeout ends the
                    // pass.
                    while (!readOnlyIdentity && registrationLock == null)
                    {
                        ct.ThrowIfCancellationRequested();
                        try
                        {
                            registrationLock = File.Open(registrationFile + ".lock", new FileStreamOptions
                            {
                                Mode = FileMode.OpenOrCreate, Access = FileAccess.ReadWrite, Share = FileShare.None,
                                UnixCreateMode = OperatingSystem.IsWindows() ? null : UnixFileMode.UserRead | UnixFileMode.UserWrite
                            });
                        }
                        catch (IOException)
                        {
                            await Task.Delay(100, connectTimeout.Token);
                        }
                    }
                    // A missing token file is sent as null in the register message.
                    string? registration = File.Exists(registrationFile) ? await File.ReadAllTextAsync(registrationFile, ct) : null;
                    // Only the background agent reads and sends the ".previous" token; it is
                    // deleted once the relay issues a new token.
                    string? rollbackRegistration = Background && File.Exists(registrationFile + ".previous")
                        ? await File.ReadAllTextAsync(registrationFile + ".previous", ct) : null;
                    Details = ReadDeviceDetails();
                    // The background agent identifies itself and reports Managed; a foreground app
                    // always reports unmanaged.
                    await peer.Send(new Message("register", null, null, name, DevicePlatform, CanControl,
                        Background ? "background" : null, 0, 0, DesktopRelease.Version, null, 0, 0, 0, registration, 0, 0, null, null, null, false, false, Details, rollbackRegistration,
                        Background && Managed), ct);
                    Status = "جارٍ تسجيل الجهاز"; Notify();
                    firstAttempt.TrySetResult();
                    // Reached only after "register" was sent, so a pass that reached the relay
                    // restarts the backoff.
                    delay = 2;
                    await Receive(ct);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
                catch (Exception x) when (x is WebSocketException or IOException or OperationCanceledException or JsonException or UnauthorizedAccessException)
                {
                    Error = x.Message;
                }
                finally
                {
                    // Runs after every pass, successful or not, so no session state or lock
                    // survives into the next connection.
                    await ClearSession();
                    firstAttempt.TrySetResult();
                }
                if (ct.IsCancellationRequested) return;
                // Math.Max lifts the first retry from 0 to 2 seconds; Math.Min caps every wait at
                // 30.
                delay = Math.Min(30, Math.Max(2, delay * 2));
                Status = "انقطع الاتصال — إعادة المحاولة تلقائيًا خلال " + delay + " ثوانٍ";
                Notify();
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { return; }
        finally { firstAttempt.TrySetResult(); }
    }

    /// <summary>
    /// Collects IPv4 addresses and MAC strings from adapters that are up and not loopback, joined
    /// with ", " and cut to 256 characters. MACs must be 12 characters, must not equal either
    /// listed value and are de-duplicated. If the network query fails, only the user name is
    /// returned.
    /// </summary>
    static DeviceDetails ReadDeviceDetails()
    {
        // Truncates without padding; for example, Limit("abcdef", 3) gives "abc", and shorter
        // strings are returned unchanged.
        static string Limit(string value, int length) =>
            value[..Math.Min(value.Length, length)];
        try
        {
            var adapters = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .ToArray();
            var ips = adapters.SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            var macs = adapters.Select(n => n.GetPhysicalAddress().ToString())
                .Where(s => s.Length == 12 && s is not ("020000000000" or "000000000000")).Distinct();
            return new DeviceDetails(
                Limit(string.Join(", ", ips), 256),
                Limit(string.Join(", ", macs), 256),
                Limit(Environment.UserName, 80), "");
        }
        catch (Exception x) when (x is NetworkInformationException or PlatformNotSupportedException)
        {
            return new DeviceDetails("", "", Limit(Environment.UserName, 80), "");
        }
    }

    /// <summary>
    /// Captures the request's id and control flag before awaiting, because the consent prompt in
    /// Prepare can outlast the request. The answer is sent only if the same request is still
    /// pending afterwards.
    /// </summary>
    public async Task Decide(bool accept)
    {
        if (Requester is null || peer is null) return;
        bool control = RequestedControl;
        Error = null;
        string decisionId = requestId!;
        if (accept)
        {
            // Prepare may prompt the user; abort if the request changed or
            // was cancelled while that prompt was open.
            try { await platform.Prepare(control, lifetime!.Token); }
            catch (Exception x)
            {
                // A request cleared by a dropped connection is not answered, on this or a new one.
                if (Requester is not null && requestId == decisionId)
                {
                    await peer!.Send(new Message("reject", decisionId, null, null, null, false, null, 0, 0, null, null, 0, 0, 0, null, 0, 0, null, null, null), default);
                    Requester = null;
                    Error = x.Message; Status = x.Message; Notify();
                }
                await platform.Stop();
                return;
            }
        }
        // Covers both a replaced request and one cleared by "ended" or a dropped connection while
        // Prepare ran.
        if (Requester is null || requestId != decisionId) { await platform.Stop(); return; }
        approved = accept;
        // Control needs all three: acceptance, a request for control, and platform support.
        allowControl = accept && control && CanControl;
        await peer.Send(new Message(accept ? "accept" : "reject", decisionId, null, null, null, false, null, 0, 0, null, null, 0, 0, 0, null, 0, 0, null, null, null), default);
        Requester = null;
        // Acceptance only arms the session; capture starts when the relay later sends "started".
        if (!accept) { Status = "تم رفض الطلب"; await platform.Stop(); }
        Notify();
    }

    /// <summary>
    /// Allowed only while connected and idle. The relay reports the outcome later as
    /// "password-saved" or "error", which Receive copies into PasswordStatus.
    /// </summary>
    public async Task SetPassword(string password)
    {
        if (!Connected || Sharing || Requester is not null) throw new InvalidOperationException("اتصل بالخادم وأغلق الجلسة قبل تغيير كلمة المرور.");
        // Length 0 or 12 to 128 is accepted; for example, 11 or 129 characters throw.
        if (password.Length is not (0 or >= 12 and <= 128)) throw new ArgumentException("استخدم كلمة مرور من 12 إلى 128 حرفًا.");
        PasswordStatus = "جارٍ حفظ الإعداد…"; Notify();
        await peer!.Send(new Message("password-set", null, password, null, null, false, null, 0, 0, null, null, 0, 0, 0, null, 0,
            0, null, null, null), default);
    }

    /// <summary>
    /// Pending reply for WebDeviceLink, completed, failed or cancelled from Receive, ClearSession
    /// or DisconnectCore.
    /// </summary>
    TaskCompletionSource<string>? browserLink;
    string? browserLinkRequest;

    public async Task<string> WebDeviceLink(string server)
    {
        // Called only for its validation; the returned relay URI is discarded.
        RelayUri(server);
        if (!Connected || DeviceId == "—")
            throw new InvalidOperationException("اتصل بالخادم أولًا لعرض جهازك في اللوحة.");
        // Only one link request may be pending at a time.
        if (browserLink is not null) throw new InvalidOperationException("جارٍ فتح لوحة جهازك.");
        var reply = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        browserLink = reply;
        browserLinkRequest = Guid.NewGuid().ToString("N");
        try
        {
            await peer!.Send(new Message("device-link", browserLinkRequest, null, null, null, false, null, 0, 0, null, null, 0, 0, 0, null, 0, 0, null, null, null, false, false, null, null, false, null, null), default);
            string code = await reply.Task.WaitAsync(TimeSpan.FromSeconds(15));
            return new UriBuilder(server) { Path = "/my-device/link", Query = "code=" + code }.Uri.AbsoluteUri;
        }
        finally { browserLink = null; browserLinkRequest = null; }
    }

    /// <summary>
    /// Stops locally before telling the relay: the stream is awaited before platform.Stop, so no
    /// frame is captured after the platform stops.
    /// </summary>
    public async Task End()
    {
        approved = false; allowControl = false; Sharing = false;
        if (Files is not null) await Files.Reset();
        capture?.Cancel();
        if (streaming is not null) { try { await streaming; } catch (OperationCanceledException) { } }
        await platform.Stop();
        if (Connected) await peer!.Send(new Message("end"), default);
        Requester = null; Status = "تم إيقاف الجلسة"; Notify();
    }

    /// <summary>
    /// Until "registered" arrives, each read shares one 15 second deadline; after that, reads wait
    /// only on the connection token. A closed socket or any non-cancellation failure ends the
    /// method, and the loop then reconnects.
    /// </summary>
    async Task Receive(CancellationToken ct)
    {
        var socket = peer!.Socket;
        // The relay must confirm the registration within 15 seconds; once it
        // has, the link stays open for as long as the connection itself does.
        using var readTimeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
        readTimeout.CancelAfter(TimeSpan.FromSeconds(15));
        bool registered = false;
        while (!ct.IsCancellationRequested)
        {
            try
            {
                var (message, _) = await Protocol.Receive(socket,
                    registered ? ct : readTimeout.Token);
                // A null message means the socket closed.
                if (message is null) break;
                // File messages are handled only inside an approved, active session; otherwise no
                // switch case matches them and they are ignored.
                if (message.Kind.StartsWith("file-", StringComparison.Ordinal) && approved && Sharing)
                {
                    if (Files is not null) await Files.Handle(message);
                    continue;
                }
                switch (message.Kind)
                {
                    case "manage" when Background && Managed && message.Command is { } command && DeviceManagement.ValidCommand(command):
                        // Only a managed background agent forwards validated management commands.
                        ManagementRequested?.Invoke(message);
                        break;
                    // Update requests are raised only for the background agent and only with a
                    // 32-hex id and a version that ReleaseTrust accepts.
                    case "update" when Background && message.Id is { Length: 32 } updateId
                        && updateId.All(Uri.IsHexDigit) && message.Text is { } version
                        && ReleaseTrust.ValidVersion(version):
                        UpdateRequested?.Invoke(message);
                        break;
                    // Matches only the reply to the current WebDeviceLink call.
                    case "device-link" when message.Id == browserLinkRequest:
                        var link = message.Text;
                        if (link?.Length == 64 && link.All(Uri.IsHexDigit))
                            browserLink?.TrySetResult(link);
                        else
                            browserLink?.TrySetException(new InvalidDataException("رابط الجهاز غير صالح."));
                        break;
                    case "registered":
                        registered = true;
                        Error = null;
                        Details = message.Details ?? Details;
                        FixedPassword = message.FixedPassword;
                        DeviceId = message.Id!; Secret = message.Secret!;
                        Status = "جاهز لاستقبال طلب";
                        // The token is written only while this process holds the lock, so a
                        // read-only foreground app never writes. It goes to a ".tmp" file first
                        // and is then moved over the token file, so a crash never leaves a
                        // half-written token.
                        if (message.Token is not null && registrationFile is not null && registrationLock is not null)
                        {
                            var temporary = registrationFile + ".tmp";
                            using (var stream = File.Open(temporary, new FileStreamOptions
                            {
                                Mode = FileMode.Create, Access = FileAccess.Write,
                                UnixCreateMode = OperatingSystem.IsWindows() ? null : UnixFileMode.UserRead | UnixFileMode.UserWrite
                            }))
                            using (var writer = new StreamWriter(stream)) await writer.WriteAsync(message.Token);
                            File.Move(temporary, registrationFile, true);
                            File.Delete(registrationFile + ".previous");
                        }
                        // Releasing the lock after registration lets another process take it on
                        // its next connection.
                        registrationLock?.Dispose();
                        registrationLock = null;
                        break;
                    // A new request overwrites any pending one; its id is what Decide checks after
                    // the prompt.
                    case "request":
                        requestId = message.Id;
                        Requester = message.Name; RequestedControl = message.Control; Status = "طلب اتصال جديد"; break;
                    // Ignored unless this side accepted.
                    case "started" when approved:
                        Sharing = true;
                        Status = allowControl ? "الشاشة والتحكم مشتركان" : "عرض الشاشة فقط";
                        // A repeated start replaces the running stream, which is stopped first.
                        capture?.Cancel();
                        if (streaming is not null) { try { await streaming; } catch (OperationCanceledException) { } }
                        capture?.Dispose();
                        capture = CancellationTokenSource.CreateLinkedTokenSource(ct);
                        streaming = Stream(capture.Token);
                        break;
                    case "input" when approved && Sharing && allowControl && Protocol.ValidInput(message):
                        // Cancellation caused by the stream stopping is swallowed; other failures
                        // reach the outer catch and end the connection.
                        try { await platform.Input(message, capture!.Token); } catch (OperationCanceledException) when (capture?.IsCancellationRequested == true) { }
                        break;
                    case "ended":
                        approved = false; allowControl = false; Sharing = false;
                        if (Files is not null) await Files.Reset();
                        Requester = null; capture?.Cancel();
                        if (streaming is not null) { try { await streaming; } catch (OperationCanceledException) { } }
                        await platform.Stop();
                        Status = "انتهت الجلسة — جاهز لاتصال جديد";
                        break;
                    case "password-saved":
                        FixedPassword = message.FixedPassword;
                        PasswordStatus = FixedPassword ? "كلمة المرور الثابتة مفعّلة" : "أُلغيت كلمة المرور الثابتة";
                        break;
                    case "error":
                        // Also fails any pending browser-link call, because the relay's error is
                        // not tied to a request id.
                        browserLink?.TrySetException(new InvalidOperationException(message.Text));
                        PasswordStatus = message.Text ?? "تعذر الحفظ"; Status = message.Text ?? "تعذر الاتصال"; break;
                }
                // Raised after every message, including kinds that no case handled.
                Notify();
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { break; }
            catch (Exception x) { Status = "انقطع الاتصال: " + x.Message; break; }
        }
    }

    /// <summary>
    /// Runs after every connection pass: releases the lock, fails any pending link, ends the
    /// session and awaits the stream before stopping the platform, then drops the peer and shows
    /// placeholder identity values.
    /// </summary>
    async Task ClearSession()
    {
        registrationLock?.Dispose();
        registrationLock = null;
        browserLink?.TrySetException(new IOException("انقطع اتصال الجهاز بالخادم."));
        approved = false; allowControl = false; Sharing = false;
        if (Files is not null) await Files.Reset();
        Requester = null;
        capture?.Cancel();
        if (streaming is not null)
        {
            try { await streaming; } catch (OperationCanceledException) { }
        }
        await platform.Stop();
        peer?.Dispose();
        peer = null;
        DeviceId = Secret = "—";
        Notify();
    }

    /// <summary>
    /// Captures once immediately, then about three times a second (every 333 ms). Null or empty
    /// frames are skipped, and frames are sent only while approved; a frame over
    /// Protocol.MaxMessage throws. If a capture takes longer than a tick, the next capture follows
    /// at once instead of several piling up.
    /// </summary>
    async Task Stream(CancellationToken ct)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(333));
        try
        {
            do
            {
                byte[]? frame = await platform.Capture(ct);
                if (frame is not null && frame.Length is > 0 and <= Protocol.MaxMessage && approved)
                    await peer!.Send(frame, WebSocketMessageType.Binary, ct);
                else if (frame is not null && frame.Length > Protocol.MaxMessage) throw new InvalidDataException("حجم الشاشة يتجاوز الحد المسموح.");
            }
            while (await timer.WaitForNextTickAsync(ct));
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
        catch (Exception x)
        {
            // Failure inside the host client MUST NOT crash a WinForms UI
            // thread. A remote client only needs to know that this session ended.
            approved = false; allowControl = false; Sharing = false;
            if (Files is not null) await Files.Reset();
            Error = x.Message; Status = x.Message; capture?.Cancel(); await platform.Stop();
            try { await peer!.Send(new Message("end"), default); }
            catch (Exception peerEx) when (peerEx is WebSocketException or OperationCanceledException or ObjectDisposedException) { peer?.Dispose(); }
            Notify();
        }
    }

    public async Task Disconnect() { await connectionGate.WaitAsync(); try { await DisconnectCore(); } finally { connectionGate.Release(); } }
    // Peer, connection loop, and video are cancelled together:
    // reconnect is intentionally by user request, device identification is maintained here.
    async Task DisconnectCore()
    {
        browserLink?.TrySetCanceled();
        approved = false;
        lifetime?.Cancel();
        capture?.Cancel();
        peer?.Dispose();
        if (receiving is not null) { try { await receiving; } catch (OperationCanceledException) { } }
        await platform.Stop();
        peer = null; receiving = null; streaming = null;
        capture?.Dispose(); capture = null;
        lifetime?.Dispose(); lifetime = null;
        DeviceId = Secret = "—"; Requester = null; Sharing = false;
        Status = "غير متصل"; Notify();
    }
    public async ValueTask DisposeAsync() => await Disconnect();

    /// <summary>
    /// Update status is dropped without error when there is no connection.
    /// </summary>
    public Task ReportUpdate(Message status) => peer is null ? Task.CompletedTask
        : peer.Send(status, default);
}
