using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TalraTro.Core;

namespace TalraTro.Tests;

public class CoreTests
{
    [Fact]
    public void ValidInputKeepsTheRemoteWindowsActions()
    {
        Assert.True(Protocol.ValidInput(new Message("input", Action: "click", X: 1, Y: 0)));
        Assert.True(Protocol.ValidInput(new Message("input", Action: "drag", X: 0.1, Y: 0.2, EndX: 0.9, EndY: 1)));
        Assert.True(Protocol.ValidInput(new Message("input", Action: "scroll", Delta: -5)));
        Assert.True(Protocol.ValidInput(new Message("input", Action: "key", Key: "ArrowDown")));
        Assert.True(Protocol.ValidInput(new Message("input", Action: "text", Text: new string('x', 500))));

        Assert.False(Protocol.ValidInput(new Message("update", Action: "click")));
        Assert.False(Protocol.ValidInput(new Message("input", Action: "mouse_down")));
        Assert.False(Protocol.ValidInput(new Message("input", Action: "move", X: 1.01)));
        Assert.False(Protocol.ValidInput(new Message("input", Action: "click", Y: double.NaN)));
        Assert.False(Protocol.ValidInput(new Message("input", Action: "drag", EndX: -0.1)));
        Assert.False(Protocol.ValidInput(new Message("input", Action: "scroll", Delta: 0)));
        Assert.False(Protocol.ValidInput(new Message("input", Action: "scroll", Delta: 6)));
        Assert.False(Protocol.ValidInput(new Message("input", Action: "key", Key: "F13")));
        Assert.False(Protocol.ValidInput(new Message("input", Action: "text", Text: "")));
        Assert.False(Protocol.ValidInput(new Message("input", Action: "text", Text: new string('x', 501))));
    }

    [Fact]
    public void MessagesAndDevicesRoundTripInCamelCase()
    {
        var details = new DeviceDetails("10.0.0.2", "AABBCCDDEEFF", "user", "198.51.100.7");
        var message = new Message("registered", "123456789", "code-1234567", Details: details, FixedPassword: true);
        var json = JsonSerializer.Serialize(message, MessageJsonContext.Default.Message);
        Assert.Contains("\"fixedPassword\":true", json);
        Assert.Contains("\"localAddresses\":\"10.0.0.2\"", json);
        Assert.Equal(message, JsonSerializer.Deserialize(json, MessageJsonContext.Default.Message));

        DeviceInfo[] devices = [new("123456789", "pc", "Windows", DateTimeOffset.UnixEpoch, true, details, "1.0.0", true)];
        var list = JsonSerializer.Serialize(devices, MessageJsonContext.Default.DeviceInfoArray);
        Assert.Contains("\"backgroundService\":true", list);
        Assert.Equal(devices, JsonSerializer.Deserialize(list, MessageJsonContext.Default.DeviceInfoArray));
        Assert.False(JsonSerializer.Deserialize("[{\"id\":\"1\",\"name\":\"n\",\"platform\":\"p\",\"lastConnected\":\"2026-01-01T00:00:00Z\"}]",
            MessageJsonContext.Default.DeviceInfoArray)![0].Online);
    }

    static (byte[] Manifest, byte[] Signature) Sign(string json, string? keyPath = null)
    {
        using var rsa = RSA.Create();
        if (keyPath is null) rsa.KeySize = 3072;
        else rsa.ImportFromPem(File.ReadAllText(keyPath));
        var manifest = Encoding.UTF8.GetBytes(json);
        return (manifest, rsa.SignData(manifest, HashAlgorithmName.SHA256, RSASignaturePadding.Pss));
    }

    static readonly string StandInKey = Path.Combine(AppContext.BaseDirectory, "release-signing.key.pem");

    [Fact]
    public async Task ReleaseTrustAcceptsOnlyTheSignedManifest()
    {
        var hash = new string('a', 64);
        const string file = "TalraTro-Setup-x64-1.2.3.exe";
        var (manifest, signature) = Sign($"{{\"{file}\":\"{hash}\"}}", StandInKey);
        Assert.Equal(hash, ReleaseTrust.PackageHash("1.2.3", file, manifest, signature));

        var changed = manifest.ToArray(); changed[^3] = (byte)'b';
        Assert.Throws<CryptographicException>(() => ReleaseTrust.PackageHash("1.2.3", file, changed, signature));
        var (otherManifest, otherSignature) = Sign($"{{\"{file}\":\"{hash}\"}}");
        Assert.Throws<CryptographicException>(() => ReleaseTrust.PackageHash("1.2.3", file, otherManifest, otherSignature));
        Assert.Throws<InvalidDataException>(() => ReleaseTrust.PackageHash("1.2.3", "setup.exe", manifest, signature));
        Assert.Throws<InvalidDataException>(() => ReleaseTrust.PackageHash("1.2.3.4", "TalraTro-Setup-x64-1.2.3.4.exe", manifest, signature));
        Assert.Throws<InvalidDataException>(() => ReleaseTrust.PackageHash("1.2.3", "TalraTro-Mac-arm64-1.2.3.pkg", manifest, signature));

        var package = Path.GetTempFileName();
        await File.WriteAllTextAsync(package, "package");
        var expected = Convert.ToHexString(SHA256.HashData("package"u8)).ToLowerInvariant();
        await ReleaseTrust.VerifyPackage(package, expected, default);
        await File.AppendAllTextAsync(package, "!");
        await Assert.ThrowsAsync<CryptographicException>(() => ReleaseTrust.VerifyPackage(package, expected, default));
    }

    static string Id() => Guid.NewGuid().ToString("N");

    [Fact]
    public void ManagedCommandsAndReportsStayWithinTheirRules()
    {
        var soon = DateTimeOffset.UtcNow.AddMinutes(5);
        var hash = new string('0', 64);
        Assert.True(DeviceManagement.ValidCommand(new ManagedCommand(Id(), "inspect", soon)));
        Assert.True(DeviceManagement.ValidCommand(new ManagedCommand(Id(), "speed", soon, Ticket: Id(), Size: 4096)));
        Assert.True(DeviceManagement.ValidCommand(new ManagedCommand(Id(), "install", soon, Ticket: Id(), Hash: hash, Size: 10)));
        Assert.True(DeviceManagement.ValidCommand(new ManagedCommand(Id(), "uninstall", soon, "{" + Guid.NewGuid() + "}")));

        Assert.False(DeviceManagement.ValidCommand(new ManagedCommand(Id(), "inspect", DateTimeOffset.UtcNow.AddMinutes(-1))));
        Assert.False(DeviceManagement.ValidCommand(new ManagedCommand(Id(), "inspect", DateTimeOffset.UtcNow.AddMinutes(17))));
        Assert.False(DeviceManagement.ValidCommand(new ManagedCommand("not-hex", "inspect", soon)));
        Assert.False(DeviceManagement.ValidCommand(new ManagedCommand(Id(), "restart", soon)));
        Assert.False(DeviceManagement.ValidCommand(new ManagedCommand(Id(), "speed", soon, Ticket: Id(), Size: 4095)));
        Assert.False(DeviceManagement.ValidCommand(new ManagedCommand(Id(), "install", soon, Ticket: Id(), Hash: hash, Size: DeviceManagement.MaxPackage + 1)));
        Assert.False(DeviceManagement.ValidCommand(new ManagedCommand(Id(), "uninstall", soon, Guid.NewGuid().ToString())));

        var metrics = new ManagedMetrics(12.5, 1, 2, 3, 4, 5);
        Assert.True(DeviceManagement.ValidReport(new ManagedReport("completed", "ok", metrics, [], [], new ManagedNetwork(1, 2, 3))));
        Assert.False(DeviceManagement.ValidReport(new ManagedReport("done", "ok")));
        Assert.False(DeviceManagement.ValidReport(new ManagedReport("failed", new string('x', 601))));
        Assert.False(DeviceManagement.ValidReport(new ManagedReport("completed", "ok", metrics with { MemoryUsed = 3 })));
        Assert.False(DeviceManagement.ValidReport(new ManagedReport("completed", "ok", Programs: [new ManagedProgram("not-a-guid", "n", "1", "p")])));
        Assert.False(DeviceManagement.ValidReport(new ManagedReport("completed", "ok", Network: new ManagedNetwork(double.NaN, 0, 0))));
    }

    /// <summary>
    /// Two transfers wired to each other: each message reaches the other side in order, after the
    /// sender has let go of its own gate, as it does through the relay.
    /// </summary>
    static (FileTransfer Sender, FileTransfer Receiver) Pair(Func<Message, Message>? tamper = null)
    {
        FileTransfer? sender = null, receiver = null;
        Task toReceiver = Task.CompletedTask, toSender = Task.CompletedTask;
        sender = new FileTransfer(m => { toReceiver = toReceiver.ContinueWith(_ => receiver!.Handle(tamper?.Invoke(m) ?? m)).Unwrap(); return Task.CompletedTask; });
        receiver = new FileTransfer(m => { toSender = toSender.ContinueWith(_ => sender.Handle(m)).Unwrap(); return Task.CompletedTask; });
        return (sender, receiver);
    }

    [Fact]
    public async Task FileTransferDeliversVerifiedFilesOnly()
    {
        var (sender, receiver) = Pair();
        var content = RandomNumberGenerator.GetBytes(10_000);
        await sender.Offer(new MemoryStream(content), "notes.txt", content.Length);
        await TestRelay.Until(() => receiver.Pending?.Name == "notes.txt", "the offer");
        var target = Path.Combine(TestRelay.TemporaryDirectory(), "notes.txt");
        await receiver.Accept(target);
        await TestRelay.Until(() => !sender.Busy, "the transfer");
        Assert.Equal(target, receiver.CompletedPath);
        Assert.Equal(content, await File.ReadAllBytesAsync(target));

        await Assert.ThrowsAsync<InvalidDataException>(() => sender.Offer(new MemoryStream([1]), "con.txt", 1));
        Assert.False(FileTransfer.ValidOffer(new Message("file-offer", Id(), Name: "..\\evil", Hash: new string('0', 64))));

        var (skipping, receiving) = Pair(m => m.Kind == "file-chunk" && m.Sequence == 2 ? m with { Sequence = 3 } : m);
        await skipping.Offer(new MemoryStream(content), "notes.txt", content.Length);
        await TestRelay.Until(() => receiving.Pending is not null, "the offer");
        var other = Path.Combine(TestRelay.TemporaryDirectory(), "notes.txt");
        await receiving.Accept(other);
        await TestRelay.Until(() => !receiving.Busy && !skipping.Busy, "the cancel");
        Assert.StartsWith("تعذر نقل الملف", receiving.Status);
        Assert.False(File.Exists(other));
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(other)!));
    }
}
