using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Microsoft.Win32;
using TalraTro.Core;

/// <summary>Carries out the management commands an owner consented to, and answers each with one report.</summary>
static class ManagedDevice
{
    // The service fetches everything through the updater's one client.
    static HttpClient Http => RemoteUpdater.Http;

    /// <summary>
    /// Consent is a file named managed in the owner's machine folder whose text is the relay origin;
    /// the Windows installer writes it for --install-management and deletes it for --disable-management.
    /// </summary>
    public static bool Enabled(string server, string owner)
    {
        var folder = OperatingSystem.IsWindows()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TalraTro", "hosts", owner)
            : Path.Combine("/Library/Application Support/TalraTro/hosts", owner);
        var file = Path.Combine(folder, "managed");
        try { return File.Exists(file) && AgentClient.RelayUri(File.ReadAllText(file).Trim()) == AgentClient.RelayUri(server); }
        catch (Exception exception) when (exception is ArgumentException or IOException or UnauthorizedAccessException) { return false; }
    }

    public static async Task Apply(AgentClient agent, ManagedCommand command, ServiceSettings settings, CancellationToken ct)
    {
        ManagedReport report;
        try
        {
            report = command.Action switch
            {
                "inspect" => new("completed", "اكتمل فحص الجهاز", await Metrics(ct),
                    OperatingSystem.IsWindows() ? Programs() : null, OperatingSystem.IsWindows() ? Errors() : null),
                "speed" => new("completed", "اكتمل اختبار الشبكة", Network: await Speed(command, settings, ct)),
                "install" => await Install(command, settings, ct),
                "uninstall" => await Uninstall(command, ct),
                _ => new("failed", "إجراء غير مدعوم.")
            };
        }
        catch (Exception exception) when (exception is not OperationCanceledException || !ct.IsCancellationRequested)
        {
            // Every failure inside an action is answered, so the panel stops waiting and the
            // command loop goes on.
            report = new("failed", Limit("فشل الإجراء: " + exception.Message, 600));
        }
        await agent.ReportUpdate(new Message("manage-report", command.Id, Report: report));
    }

    static string Limit(string value, int length) => value[..Math.Min(value.Length, length)];

    static Uri Ticket(ServiceSettings settings, ManagedCommand command) => new(new Uri(settings.Server), "/managed/" + command.Ticket);

    static async Task<ManagedMetrics> Metrics(CancellationToken ct)
    {
        // The GC reads the machine's physical memory and its load at each collection.
        GC.Collect();
        var memory = GC.GetGCMemoryInfo();
        var disk = new DriveInfo(OperatingSystem.IsWindows() ? Path.GetPathRoot(Environment.SystemDirectory)! : "/");
        return new ManagedMetrics(await Cpu(ct), Math.Min(memory.MemoryLoadBytes, memory.TotalAvailableMemoryBytes), memory.TotalAvailableMemoryBytes,
            disk.AvailableFreeSpace, disk.TotalSize, Environment.TickCount64 / 1000);
    }

    /// <summary>
    /// Windows: the busy share of all processor time over half a second. macOS and other Unix
    /// systems: the one-minute load average against the processor count.
    /// </summary>
    static async Task<double> Cpu(CancellationToken ct)
    {
        if (!OperatingSystem.IsWindows())
        {
            var load = new double[1];
            return getloadavg(load, 1) == 1 ? Math.Clamp(load[0] / Environment.ProcessorCount * 100, 0, 100) : 0;
        }
        GetSystemTimes(out var idle, out var kernel, out var user);
        await Task.Delay(500, ct);
        GetSystemTimes(out var idle2, out var kernel2, out var user2);
        // Kernel time includes idle time.
        double total = kernel2 - kernel + user2 - user;
        return total <= 0 ? 0 : Math.Clamp((total - (idle2 - idle)) / total * 100, 0, 100);
    }

    [DllImport("kernel32", SetLastError = true)]
    static extern bool GetSystemTimes(out long idle, out long kernel, out long user);

    [DllImport("libc")]
    static extern int getloadavg(double[] load, int count);

    /// <summary>Installed Windows Installer products, whose uninstall keys are braced product codes.</summary>
    [SupportedOSPlatform("windows")]
    static ManagedProgram[] Programs()
    {
        var programs = new List<ManagedProgram>();
        foreach (var path in new[] { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall" })
        {
            using var uninstall = Registry.LocalMachine.OpenSubKey(path);
            foreach (var product in uninstall?.GetSubKeyNames() ?? [])
            {
                if (!DeviceManagement.ValidProduct(product) || programs.Count == 200 || programs.Any(p => p.Product == product)) continue;
                using var key = uninstall!.OpenSubKey(product);
                if (key?.GetValue("DisplayName") is not string name) continue;
                programs.Add(new(product, Limit(name, 180), Limit(key.GetValue("DisplayVersion") as string ?? "", 80), Limit(key.GetValue("Publisher") as string ?? "", 180)));
            }
        }
        return [.. programs];
    }

    /// <summary>The 30 most recent critical and error events of the System log.</summary>
    [SupportedOSPlatform("windows")]
    static ManagedError[] Errors()
    {
        var errors = new List<ManagedError>();
        using var reader = new EventLogReader(new EventLogQuery("System", PathType.LogName, "*[System[(Level=1 or Level=2)]]") { ReverseDirection = true });
        for (var record = reader.ReadEvent(); record is not null && errors.Count < 30; record = reader.ReadEvent())
            using (record)
                errors.Add(new(record.TimeCreated ?? DateTimeOffset.MinValue, Limit(record.ProviderName ?? "", 160), record.Id,
                    Limit(record.FormatDescription() ?? "", 600)));
        return [.. errors];
    }

    static async Task<ManagedNetwork> Speed(ManagedCommand command, ServiceSettings settings, CancellationToken ct)
    {
        var clock = Stopwatch.StartNew();
        double latency, download;
        using (var response = await Http.GetAsync(Ticket(settings, command), HttpCompletionOption.ResponseHeadersRead, ct))
        {
            latency = clock.Elapsed.TotalMilliseconds;
            response.EnsureSuccessStatusCode();
            await using var stream = await response.Content.ReadAsStreamAsync(ct);
            var buffer = new byte[64 * 1024]; long total = 0;
            while (total < command.Size && await stream.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, command.Size - total)), ct) is > 0 and var size)
                total += size;
            download = Mbps(total, clock.Elapsed - TimeSpan.FromMilliseconds(latency));
        }
        clock.Restart();
        using (var upload = await Http.PostAsync(Ticket(settings, command), new ByteArrayContent(RandomNumberGenerator.GetBytes((int)command.Size)), ct))
            upload.EnsureSuccessStatusCode();
        return new ManagedNetwork(download, Mbps(command.Size, clock.Elapsed), latency);
    }

    static double Mbps(long bytes, TimeSpan time) => bytes * 8 / Math.Max(time.TotalSeconds, 0.001) / 1_000_000;

    static async Task<ManagedReport> Install(ManagedCommand command, ServiceSettings settings, CancellationToken ct)
    {
        if (!OperatingSystem.IsWindows()) return new("failed", "تثبيت الحزم يحتاج Windows Installer على Windows.");
        var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TalraTro", "managed");
        Directory.CreateDirectory(directory);
        var package = Path.Combine(directory, command.Id + ".msi");
        try
        {
            using (var response = await Http.GetAsync(Ticket(settings, command), HttpCompletionOption.ResponseHeadersRead, ct))
            {
                response.EnsureSuccessStatusCode();
                var limit = Math.Min(command.Size, DeviceManagement.MaxPackage);
                if (response.Content.Headers.ContentLength > limit) throw new InvalidDataException("الحزمة أكبر من الحجم المعلن.");
                await using var input = await response.Content.ReadAsStreamAsync(ct);
                await using var output = File.Create(package);
                var buffer = new byte[64 * 1024]; long total = 0;
                while (await input.ReadAsync(buffer, ct) is > 0 and var size)
                { total += size; if (total > limit) throw new InvalidDataException("الحزمة أكبر من الحجم المعلن."); await output.WriteAsync(buffer.AsMemory(0, size), ct); }
            }
            await ReleaseTrust.VerifyPackage(package, command.Hash!, ct);
            return await Msiexec(ct, "/i", package, "/qn", "/norestart");
        }
        finally { File.Delete(package); }
    }

    static Task<ManagedReport> Uninstall(ManagedCommand command, CancellationToken ct) => OperatingSystem.IsWindows()
        ? Msiexec(ct, "/x", command.Product!, "/qn", "/norestart")
        : Task.FromResult(new ManagedReport("failed", "إزالة البرامج تحتاج Windows Installer على Windows."));

    static async Task<ManagedReport> Msiexec(CancellationToken ct, params string[] arguments)
    {
        var start = new ProcessStartInfo("msiexec.exe") { UseShellExecute = false };
        foreach (var argument in arguments) start.ArgumentList.Add(argument);
        using var installer = Process.Start(start) ?? throw new IOException("Unable to start msiexec.");
        await installer.WaitForExitAsync(ct);
        // 3010 means success with a restart still needed.
        return installer.ExitCode is 0 or 3010
            ? new("completed", installer.ExitCode == 0 ? "اكتمل الإجراء" : "اكتمل الإجراء؛ يلزم إعادة التشغيل")
            : new("failed", "أنهى msiexec العمل بالرمز " + installer.ExitCode);
    }
}
