using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;
using TalraTro.Core;
using static TalraTro.Tests.TestRelay;

namespace TalraTro.Tests;

/// <summary>The built TalraTro.Service, run in console mode against the relay stand-in.</summary>
public class ServiceTests
{
    internal sealed record Listed(DeviceInfo Device, string Code, Message[] Reports);

    static Process Run(params string[] arguments)
    {
        var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "TalraTro.Service")) { RedirectStandardError = true };
        foreach (var argument in arguments) start.ArgumentList.Add(argument);
        return Process.Start(start)!;
    }

    internal static async Task<Listed> Device(TestRelay relay, Func<Listed, bool> condition, string what)
    {
        Listed? found = null;
        var web = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        for (var deadline = DateTime.UtcNow.AddSeconds(20); found is null; await Task.Delay(100))
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("Timed out waiting for " + what);
            found = (await relay.Http.GetFromJsonAsync<Listed[]>("/admin/devices", web))!.FirstOrDefault(condition);
        }
        return found;
    }

    /// <summary>Runs the service for one owner, with management consent when managed is set.</summary>
    static async Task Serve(TestRelay relay, bool managed, Func<string, Listed, Task> job)
    {
        var owner = "test-" + Guid.NewGuid().ToString("N");
        var consent = Path.Combine("/Library/Application Support/TalraTro/hosts", owner);
        if (managed) { Directory.CreateDirectory(consent); await File.WriteAllTextAsync(Path.Combine(consent, "managed"), relay.Server); }
        var directory = TemporaryDirectory();
        using var service = Run("--server", relay.Server, "--state-directory", directory, "--owner", owner);
        try
        {
            var device = await Device(relay, d => d.Device.Online && d.Device.BackgroundService, "the service to register");
            await job(directory, device);
        }
        finally
        {
            service.Kill();
            if (managed) Directory.Delete(consent, true);
        }
    }

    static Task Send(TestRelay relay, Listed device, string command) => relay.Http.PostAsync($"/admin/devices/{device.Device.Id}/{command}", null);

    static async Task<Message> Reported(TestRelay relay, Listed device, Func<Message, bool> condition) =>
        (await Device(relay, d => d.Device.Id == device.Device.Id && d.Reports.Any(condition), "a report")).Reports.First(condition);

    [Fact]
    public async Task BadArgumentsPrintTheUsage()
    {
        using var service = Run("--server", "https://relay.example", "--state-directory", "relative", "--owner", "x");
        var error = await service.StandardError.ReadToEndAsync();
        await service.WaitForExitAsync();
        Assert.Equal(1, service.ExitCode);
        Assert.StartsWith("Usage: TalraTro.Service", error);
    }

    [Fact]
    public async Task ServiceRegistersDeclinesViewersAndIgnoresUnconsentedManagement()
    {
        await using var relay = await Start();
        await Serve(relay, false, async (directory, device) =>
        {
            Assert.Single(Directory.GetFiles(directory, "*.token"));
            Assert.False(device.Device.Managed);
            await using var viewer = new ViewerClient();
            await viewer.Connect(relay.Server, new Message("join", device.Device.Id, device.Code, Operator, Token: await relay.SignIn()));
            await Until(() => !viewer.Connected, "the service to decline");
            Assert.Contains("refused", viewer.Status);

            await Send(relay, device, "manage?action=inspect");
            await Send(relay, device, "update?version=1.0.0");
            var listed = await Device(relay, d => d.Device.Id == device.Device.Id && d.Reports.Length > 0, "the update answer");
            Assert.All(listed.Reports, report => Assert.Equal("update-status", report.Kind));
        });
    }

    [Fact]
    public async Task UpdateVerifiesThePublishedPackage()
    {
        await using var relay = await Start();
        await Serve(relay, false, async (_, device) =>
        {
            await Send(relay, device, "update?version=1.0.0");
            Assert.StartsWith("الإصدار الحالي هو الأحدث", (await Reported(relay, device, m => m.Action == "complete")).Text);

            var version = "9.0." + Random.Shared.Next(1000, 60000);
            var file = $"TalraTro-Mac-arm64-{version}.pkg";
            var package = RandomNumberGenerator.GetBytes(200_000);
            await relay.Http.PostAsync($"/admin/releases/{version}?file={file}", new ByteArrayContent(package));
            await Send(relay, device, "update?version=" + version);
            // Off Windows the verified package is handed to launchd, which this machine lacks.
            await Reported(relay, device, m => m.Action == "complete" && m.Text!.StartsWith("فشل التحديث"));
            var downloaded = Path.Combine("/Library/Application Support/TalraTro/updates", version, file);
            try
            {
                Assert.Equal(package, await File.ReadAllBytesAsync(downloaded));
                var steps = (await Device(relay, d => d.Device.Id == device.Device.Id, "reports")).Reports.Select(m => m.Text).ToArray();
                Assert.Contains(steps, text => text!.StartsWith("تم التحقق من الحزمة"));
            }
            finally { Directory.Delete(Path.GetDirectoryName(downloaded)!, true); }

            var forged = "9.1." + Random.Shared.Next(1000, 60000);
            var forgedFile = $"TalraTro-Mac-arm64-{forged}.pkg";
            using var other = RSA.Create(3072);
            var manifest = JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, string> { [forgedFile] = Convert.ToHexString(SHA256.HashData(package)) });
            await relay.Http.PutAsync($"/admin/downloads/release-{forged}.json", new ByteArrayContent(manifest));
            await relay.Http.PutAsync($"/admin/downloads/release-{forged}.sig", new ByteArrayContent(other.SignData(manifest, HashAlgorithmName.SHA256, RSASignaturePadding.Pss)));
            await relay.Http.PutAsync($"/admin/downloads/{forgedFile}", new ByteArrayContent(package));
            await Send(relay, device, "update?version=" + forged);
            await Reported(relay, device, m => m.Action == "complete" && m.Text!.Contains("Release signature is not from TalraTro."));
            Assert.False(Directory.Exists(Path.Combine("/Library/Application Support/TalraTro/updates", forged, forgedFile)));
        });
    }

    [Fact]
    public async Task ReleaseWithoutThisPackageIsReportedAndTheUpdaterGoesOn()
    {
        await using var relay = await Start();
        await Serve(relay, false, async (_, device) =>
        {
            var version = "9.2." + Random.Shared.Next(1000, 60000);
            await relay.Http.PostAsync($"/admin/releases/{version}?file=TalraTro-Setup-x64-{version}.exe", new ByteArrayContent([1, 2, 3]));
            await Send(relay, device, "update?version=" + version);
            await Reported(relay, device, m => m.Action == "complete" && m.Text == "فشل التحديث: Signed release does not include this package.");
            await Send(relay, device, "update?version=1.0.0");
            await Reported(relay, device, m => m.Action == "complete" && m.Text!.StartsWith("الإصدار الحالي هو الأحدث"));
        });
    }

    [Fact]
    public async Task ManagedInspectReportsMetrics()
    {
        await using var relay = await Start();
        await Serve(relay, true, async (_, device) =>
        {
            Assert.True(device.Device.Managed);
            await Send(relay, device, "manage?action=inspect");
            var report = (await Reported(relay, device, m => m.Kind == "manage-report")).Report!;
            Assert.Equal("completed", report.Status);
            Assert.True(DeviceManagement.ValidReport(report));
            Assert.True(report.Metrics!.MemoryTotal > 0 && report.Metrics.DiskTotal > 0 && report.Metrics.UptimeSeconds > 0);
        });
    }
}
