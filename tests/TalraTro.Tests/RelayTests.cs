using System.Net;
using System.Security.Cryptography;
using TalraTro.Core;
using static TalraTro.Tests.TestRelay;

namespace TalraTro.Tests;

public class RelayTests
{
    static Message Join(string id, string secret, string token, bool control = true) =>
        new("join", id, secret, Operator, Control: control, Token: token);

    [Fact]
    public async Task ScreenIsSharedWithConsent()
    {
        await using var relay = await Start();
        var directory = TemporaryDirectory();
        string firstId;
        await using (var first = await relay.Host(new RecordingPlatform(), directory)) firstId = first.DeviceId;
        Assert.Single(Directory.GetFiles(directory, "*.token"));

        var platform = new RecordingPlatform();
        await using var agent = await relay.Host(platform, directory);
        Assert.Equal(firstId, agent.DeviceId);

        await using var viewer = new ViewerClient();
        await viewer.Connect(relay.Server, Join(agent.DeviceId, agent.Secret, await relay.SignIn()));
        await Until(() => agent.Requester == Operator, "the request");
        await agent.Decide(true);
        await Until(() => viewer.Active && viewer.Control && viewer.ReceivedFrame, "a frame");

        await viewer.Input(new Message("input", Action: "click", X: 0.5, Y: 0.25));
        await Until(() => platform.Inputs.Any(m => m.Action == "click" && m.Y == 0.25), "the input");

        await agent.End();
        await Until(() => !viewer.Active && !viewer.Connected, "the viewer to end");
        Assert.False(agent.Sharing);
    }

    [Fact]
    public async Task RefusalsReachTheViewer()
    {
        await using var relay = await Start();
        await using var agent = await relay.Host(new RecordingPlatform(), TemporaryDirectory());
        var token = await relay.SignIn();

        async Task<string> Refusal(Message join)
        {
            await using var viewer = new ViewerClient();
            await viewer.Connect(relay.Server, join);
            await Until(() => !viewer.Connected, "the relay's answer");
            Assert.False(viewer.Active);
            return viewer.Status;
        }

        var refused = new ViewerClient();
        await refused.Connect(relay.Server, Join(agent.DeviceId, agent.Secret, token));
        await Until(() => agent.Requester is not null, "the request");
        await agent.Decide(false);
        await Until(() => !refused.Connected, "the refusal");
        Assert.False(refused.Active);
        Assert.Contains("refused", refused.Status);
        await refused.DisposeAsync();

        Assert.Contains("Wrong", await Refusal(Join(agent.DeviceId, "wrong-code-123", token)));
        Assert.Contains("Sign in", await Refusal(Join(agent.DeviceId, agent.Secret, "not-a-login")));
        Assert.Contains("not online", await Refusal(Join(agent.DeviceId == "123456789" ? "987654321" : "123456789", agent.Secret, token)));
    }

    [Fact]
    public async Task FileGoesFromViewerToHost()
    {
        await using var relay = await Start();
        await using var agent = await relay.Host(new RecordingPlatform(), TemporaryDirectory());
        await using var viewer = new ViewerClient();
        await viewer.Connect(relay.Server, Join(agent.DeviceId, agent.Secret, await relay.SignIn()));
        await Until(() => agent.Requester is not null, "the request");
        await agent.Decide(true);
        await Until(() => viewer.Active && agent.Sharing, "the session");

        var content = RandomNumberGenerator.GetBytes(10_000);
        await viewer.Files.Offer(new MemoryStream(content), "report.bin", content.Length);
        await Until(() => agent.Files?.Pending is not null, "the offer");
        var target = Path.Combine(TemporaryDirectory(), "report.bin");
        await agent.Files!.Accept(target);
        await Until(() => agent.Files.CompletedPath == target && !viewer.Files.Busy, "the transfer");
        Assert.Equal(content, await File.ReadAllBytesAsync(target));
    }

    [Fact]
    public async Task FixedPasswordLetsAViewerJoin()
    {
        await using var relay = await Start();
        await using var agent = await relay.Host(new RecordingPlatform(), TemporaryDirectory());
        await Assert.ThrowsAsync<ArgumentException>(() => agent.SetPassword("short"));
        await agent.SetPassword("a-fixed-password");
        await Until(() => agent.FixedPassword, "the saved password");

        await using var viewer = new ViewerClient();
        await viewer.Connect(relay.Server, Join(agent.DeviceId, "a-fixed-password", await relay.SignIn()));
        await Until(() => agent.Requester == Operator, "the request");
    }

    [Fact]
    public async Task WebDeviceLinkResolvesToTheDevice()
    {
        await using var relay = await Start();
        await using var agent = await relay.Host(new RecordingPlatform(), TemporaryDirectory());
        var link = await agent.WebDeviceLink(relay.Server);
        var device = await relay.Http.GetFromJsonAsync(link, MessageJsonContext.Default.DeviceInfo);
        Assert.Equal(agent.DeviceId, device!.Id);
        Assert.Equal(HttpStatusCode.NotFound, (await relay.Http.GetAsync(link)).StatusCode);
    }

    [Fact]
    public async Task OperatorSignsInAndOut()
    {
        await using var relay = await Start();
        var failure = await Assert.ThrowsAsync<InvalidOperationException>(() => OperatorLogin.SignIn(relay.Server, Operator, "wrong password"));
        Assert.Equal("اسم المستخدم أو كلمة المرور غير صحيح.", failure.Message);

        var token = await relay.SignIn();
        Assert.Empty(await DeviceHistory.Get(relay.Server, token));
        await OperatorLogin.SignOut(relay.Server, token);
        await Assert.ThrowsAsync<InvalidOperationException>(() => DeviceHistory.Get(relay.Server, token));
    }

    [Fact]
    public async Task HistoryListsTheRegisteredDevice()
    {
        await using var relay = await Start();
        await using var agent = await relay.Host(new RecordingPlatform(), TemporaryDirectory());
        var device = Assert.Single(await DeviceHistory.Get(relay.Server, await relay.SignIn()));
        Assert.Equal(agent.DeviceId, device.Id);
        Assert.True(device.Online);
        Assert.Equal("test-pc", device.Name);
    }

    [Fact]
    public async Task DesktopReleaseReportsOnlyANewerVersion()
    {
        await using var relay = await Start();
        Assert.Null(await DesktopRelease.Check("1.0.0", relay.Server));
        await relay.Http.PostAsync("/admin/desktop-release?version=1.2.0", null);
        Assert.Equal("1.2.0", await DesktopRelease.Check("1.0.0", relay.Server));
    }
}
