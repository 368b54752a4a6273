/*
 * Runs a background agent that stays connected to a relay server and carries out update and
 * management commands pushed from it. Main checks the arguments, then either hands control to the
 * Windows service host or runs in a console where Ctrl+C and SIGTERM cancel a shared token; both
 * paths reach Availability.Run. Run connects the agent and polls it every 250 ms. Update and
 * management events are pushed into a one-slot channel that RemoteUpdater drains one command at a
 * time. Cancellation ends the polling loop, completes the channel and waits for the updater to
 * finish.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Xml.Linq;
using System.Text.Json;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Channels;
using TalraTro.Core;
using System.Security.Cryptography;

/// <summary>Owns presence while TalraTro has no visible window; local UI may attach as an observer.</summary>
internal static class Program
{
    /// <summary>
    /// Returns 0 after a clean stop and 1 after bad usage or any exception, so a caller can tell
    /// failure from shutdown.
    /// </summary>
    static async Task<int> Main(string[] args)
    {
        // The list pattern requires exactly six arguments, with the literal flags at positions 2
        // and 4; position 0 is checked on the next line. A relative directory such as "state"
        // fails IsPathFullyQualified and prints the usage text.
        if (args is not [_, var server, "--state-directory", var directory, "--owner", var owner] ||
            args[0] != "--server" || !Path.IsPathFullyQualified(directory))
        {
            await Console.Error.WriteLineAsync("Usage: TalraTro.Service --server <HTTPS origin> --state-directory <absolute path> --owner <Windows SID or Mac UID>");
            return 1;
        }
        try
        {
            // The result is discarded, so this call only runs its checks on the server value
            // before anything starts; any exception it throws lands in the catch below and returns
            // 1.
            AgentClient.RelayUri(server);
            // A non-interactive process on Windows is being run by the service manager, and
            // ServiceBase.Run blocks until the service stops; every other case runs as a console
            // process.
            if (OperatingSystem.IsWindows() && !Environment.UserInteractive)
                ServiceBase.Run(new PresenceService(server, directory, owner));
            else using (var stop = new CancellationTokenSource())
            {
                // Setting Cancel keeps the process alive, so Run can unwind through its finally
                // block and wait for pending update work instead of being killed.
                Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
                // Cancelling the context suppresses the default SIGTERM termination for the same
                // reason; on Windows the registration is null, which a using declaration accepts.
                using var signal = OperatingSystem.IsWindows() ? null : PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Cancel(); });
                await Availability.Run(server, directory, owner, stop.Token);
            }
            return 0;
        }
        catch (Exception exception)
        {
            await Console.Error.WriteLineAsync("TalraTro availability service failed: " + exception.Message);
            return 1;
        }
    }
}

/// <summary>
/// Adapts Availability.Run to the service lifecycle: OnStart launches it without blocking, and
/// OnStop cancels the shared token and waits for it to finish.
/// </summary>
[SupportedOSPlatform("windows")]
/// <summary>Runs the machine tunnel before a user logs in; the desktop app remains an observer.</summary>
sealed class PresenceService : ServiceBase
{
    readonly string server;
    readonly string directory;
    readonly string owner;
    readonly CancellationTokenSource stop = new();
    Task? running;
    public PresenceService(string server, string directory, string owner)
    {
        ServiceName = "TalraTro";
        this.server = server;
        this.directory = directory;
        this.owner = owner;
    }
    protected override void OnStart(string[] args)
    {
        running = Availability.Run(server, directory, owner, stop.Token);
        // Only a faulted task ends the process with exit code 1; a run that ends through
        // cancellation does not trigger this continuation.
        running.ContinueWith(task => Environment.Exit(1), CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
    }
    /// <summary>
    /// Blocking here holds the stop request until Run's finally block has awaited the updater.
    /// </summary>
    protected override void OnStop() { stop.Cancel(); running?.GetAwaiter().GetResult(); }
}

/// <summary>Keeps management authority running even when no desktop observer is attached.</summary>
static class Availability
{
    public static async Task Run(string server, string directory, string owner, CancellationToken ct)
    {
        await using var agent = new AgentClient(new PresencePlatform(), directory) { Background = true, Managed = ManagedDevice.Enabled(server, owner) };
        // With capacity one and the default Wait mode, TryWrite returns false while a command sits
        // unread, so a second command arriving in that window is dropped. A command already being
        // processed has left the slot, so one more can queue behind it.
        var commands = Channel.CreateBounded<Message>(1);
        agent.UpdateRequested += command => commands.Writer.TryWrite(command);
        agent.ManagementRequested += command => commands.Writer.TryWrite(command);
        // The updater starts before Connect, so commands raised during connection are already
        // consumed.
        var updates = RemoteUpdater.Run(agent, commands.Reader, new ServiceSettings(server, directory, owner), ct);
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(250));
        try
        {
            // Each 250 ms tick calls Decide(false) only while a requester is set. Cancelling ct
            // makes WaitForNextTickAsync throw, and the filter below swallows it.
            await agent.Connect(server, Environment.MachineName);
            while (await timer.WaitForNextTickAsync(ct)) if (agent.Requester is not null) await agent.Decide(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
        finally
        {
            // If Connect throws without cancellation, ct stays live, and only completing the
            // writer lets ReadAllAsync end so that awaiting the updater can return.
            commands.Writer.TryComplete();
            await updates;
        }
    }
}

sealed record ServiceSettings(string Server, string Directory, string Owner);

/// <summary>Reports presence without exposing Windows Session 0 capture or input internals.</summary>
sealed class PresencePlatform : IRemotePlatform
{
    /// <summary>
    /// Advertises hosting but not control. Prepare always throws with the Description text, Capture
    /// yields no frame, and Input and Stop do nothing.
    /// </summary>
    public bool CanHost => true;
    public bool CanControl => false;
    public string Description => "متصل بخدمة الخلفية؛ مشاركة الشاشة تحتاج موافقة مستخدم سطح المكتب.";
    public Task Prepare(bool control, CancellationToken ct) => throw new NotSupportedException(Description);
    public Task<byte[]?> Capture(CancellationToken ct) => Task.FromResult<byte[]?>(null);
    public Task Input(Message message, CancellationToken ct) => Task.CompletedTask;
    public Task Stop() => Task.CompletedTask;
}

/// <summary>Mirrors the native Windows and macOS self-updaters without starting remote capture.</summary>
static class RemoteUpdater
{
    /// <summary>
    /// Redirects are not followed, so each file must be served at the exact URL requested. The
    /// 15-minute timeout covers large packages.
    /// </summary>
    internal static readonly HttpClient Http = new(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromMinutes(15) };
    /// <summary>
    /// Commands carrying a Command value go to ManagedDevice.Apply, and all others are treated as
    /// version updates. Listed exception types are reported to the panel with action "complete" and
    /// the loop continues.
    /// </summary>
    public static async Task Run(AgentClient agent, ChannelReader<Message> commands, ServiceSettings settings, CancellationToken ct)
    {
        try
        {
            await foreach (var command in commands.ReadAllAsync(ct))
            {
                try
                {
                    if (command.Command is { } management) await ManagedDevice.Apply(agent, management, settings, ct);
                    else await Apply(agent, command, settings, ct);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested) { break; }
                catch (Exception exception) when (exception is IOException or InvalidDataException or HttpRequestException or CryptographicException or InvalidOperationException or UnauthorizedAccessException or JsonException or System.ComponentModel.Win32Exception or TaskCanceledException)
                {
                    await Report(agent, command, "فشل التحديث: " + exception.Message, "complete");
                }
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
    }

    /// <summary>
    /// Status text is cut to 600 characters, so an 800-character message sends its first 600. Send
    /// failures only go to stderr, so they never abort the update.
    /// </summary>
    static async Task Report(AgentClient agent, Message command, string status, string? action = null)
    {
        try { if (agent.Connected) await agent.ReportUpdate(new Message("update-status", command.Id, Text: status[..Math.Min(status.Length, 600)], Action: action)); }
        catch (Exception exception) when (exception is System.Net.WebSockets.WebSocketException or ObjectDisposedException or OperationCanceledException)
        { await Console.Error.WriteLineAsync("Update status could not reach the panel: " + exception.Message); }
    }

    static async Task Apply(AgentClient agent, Message command, ServiceSettings settings, CancellationToken ct)
    {
        var version = command.Text;
        // An equal or older version, such as 2.1.0 against a current 2.1.0, is reported as
        // complete without downloading anything.
        if (Version.Parse(version) <= Version.Parse(DesktopRelease.Version))
            { await Report(agent, command, "الإصدار الحالي هو الأحدث: " + DesktopRelease.Version, "complete"); return; }
        // For example, version 2.2.0 gives "TalraTro-Setup-x64-2.2.0.exe" on Windows and
        // "TalraTro-Mac-arm64-2.2.0.pkg" elsewhere.
        var file = OperatingSystem.IsWindows() ? "TalraTro-Setup-x64-" + version + ".exe" : "TalraTro-Mac-arm64-" + version + ".pkg";
        await Report(agent, command, "جارٍ التحقق من توقيع إصدار TalraTro " + version);
        // The manifest is capped at 64 KiB and the signature at 1 KiB. PackageHash turns them into
        // the expected value that VerifyPackage checks later.
        var manifest = await ReadBounded(Download(settings, "release-" + version + ".json"), 64 * 1024, ct);
        var signature = await ReadBounded(Download(settings, "release-" + version + ".sig"), 1024, ct);
        var expected = ReleaseTrust.PackageHash(version, file, manifest, signature);
        var updates = OperatingSystem.IsWindows()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TalraTro", "updates")
            : "/Library/Application Support/TalraTro/updates";
        var directory = Path.Combine(updates, version);
        Directory.CreateDirectory(directory);
        // Only the updates folder is limited to owner read, write and execute; the version
        // subfolder keeps its default mode.
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(updates, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var package = Path.Combine(directory, file);
        await Report(agent, command, "جارٍ تنزيل حزمة التحديث المعتمدة…");
        // The package is streamed in 64 KiB chunks to a ".part" file. The header check rejects a
        // declared size over 1 GiB early, and the running total catches a missing or understated
        // length.
        using (var response = await Http.GetAsync(Download(settings, file), HttpCompletionOption.ResponseHeadersRead, ct))
        {
            response.EnsureSuccessStatusCode();
            if (response.Content.Headers.ContentLength is > 1024L * 1024 * 1024) throw new InvalidDataException("Update package exceeds 1 GB.");
            await using var input = await response.Content.ReadAsStreamAsync(ct);
            await using var output = File.Create(package + ".part");
            var buffer = new byte[64 * 1024]; long total = 0;
            while (await input.ReadAsync(buffer, ct) is > 0 and var size)
            { total += size; if (total > 1024L * 1024 * 1024) throw new InvalidDataException("Update package exceeds 1 GB."); await output.WriteAsync(buffer.AsMemory(0, size), ct); }
        }
        // Verification runs before the rename, so the final name only holds a checked file; the
        // move overwrites an earlier download of the same version.
        await ReleaseTrust.VerifyPackage(package + ".part", expected, ct);
        File.Move(package + ".part", package, true);
        await Report(agent, command, "تم التحقق من الحزمة؛ جارٍ التثبيت وإعادة تشغيل TalraTro…");
        if (OperatingSystem.IsWindows())
        {
            // The installer receives "--install-service" followed by the owner and the server;
            // disposing the Process releases only its handle.
            var start = new ProcessStartInfo(package) { UseShellExecute = false, WorkingDirectory = directory };
            start.ArgumentList.Add("--install-service");
            start.ArgumentList.Add(settings.Owner);
            start.ArgumentList.Add(settings.Server);
            using var installer = Process.Start(start) ?? throw new IOException("Unable to start installer.");
        }
        else
        {
            // The command Id makes the launchd label unique per request. The job runs the system
            // installer on the package at load, and a non-zero exit from launchctl is reported
            // through the update loop.
            var label = "com.example.talratro.update." + command.Id;
            var job = new XDocument(new XElement("plist", new XAttribute("version", "1.0"),
                new XElement("dict", new XElement("key", "Label"), new XElement("string", label),
                new XElement("key", "ProgramArguments"), new XElement("array", new[] { "/usr/sbin/installer", "-pkg", package, "-target", "/" }.Select(value => new XElement("string", value))),
                new XElement("key", "RunAtLoad"), new XElement("true"))));
            var plist = Path.Combine(directory, "install.plist");
            job.Save(plist);
            var start = new ProcessStartInfo("/bin/launchctl") { UseShellExecute = false };
            start.ArgumentList.Add("bootstrap"); start.ArgumentList.Add("system"); start.ArgumentList.Add(plist);
            using var installer = Process.Start(start) ?? throw new IOException("Unable to schedule installer.");
            await installer.WaitForExitAsync(ct);
            if (installer.ExitCode != 0) throw new IOException("macOS refused the update job.");
        }
    }

    /// <summary>Releases are served by the service's own server, under /downloads/.</summary>
    static Uri Download(ServiceSettings settings, string file) => new(new Uri(settings.Server), "/downloads/" + file);

    /// <summary>
    /// The buffer holds max + 1 bytes, so one extra byte shows the limit was exceeded. With max
    /// 1024, a 1025-byte body throws, while an exactly 1024-byte body is returned.
    /// </summary>
    static async Task<byte[]> ReadBounded(Uri file, int max, CancellationToken ct)
    {
        using var response = await Http.GetAsync(file, HttpCompletionOption.ResponseHeadersRead, ct);
        response.EnsureSuccessStatusCode();
        await using var stream = await response.Content.ReadAsStreamAsync(ct);
        var bytes = new byte[max + 1]; var offset = 0;
        while (offset < bytes.Length)
        {
            var size = await stream.ReadAsync(bytes.AsMemory(offset), ct);
            if (size == 0) break;
            offset += size;
        }
        if (offset > max) throw new InvalidDataException("Update metadata exceeds its size limit.");
        return bytes[..offset];
    }
}
