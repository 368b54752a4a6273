using AngleSharp.Dom;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using TalraTro.Core;
using TalraTro.Shared.Pages;
using static TalraTro.Tests.TestRelay;

namespace TalraTro.Tests;

/// <summary>The Home page as the native app renders it, signed in against the relay stand-in.</summary>
public class HomeTests
{
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    static async Task Dashboard(TestRelay relay, Func<IRenderedComponent<Home>, AgentClient, Task> job)
    {
        await using var agent = new AgentClient(new RecordingPlatform(), TemporaryDirectory());
        await using var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddSingleton(agent);
        var home = context.Render<Home>(parameters => parameters
            .Add(p => p.NativeApp, true)
            .Add(p => p.InitialServer, relay.Server)
            .Add(p => p.LoadSavedLogin, _ => Task.FromResult<LoginCredentials?>(new(Operator, Password))));
        await Until(() => agent.DeviceId != "—", "the page's agent to register");
        await job(home, agent);
    }

    static IReadOnlyList<IElement> Rows(IRenderedComponent<Home> home) => home.FindAll("div[role=button]");

    static async Task Pick(IRenderedComponent<Home> home, string id)
    {
        await home.InvokeAsync(() => home.Find("button[title='Show device list']").KeyDown("ArrowDown"));
        home.WaitForAssertion(() => Assert.Contains(Rows(home), row => row.TextContent.Contains(id)), Wait);
        await home.InvokeAsync(() => Rows(home).First(row => row.TextContent.Contains(id)).ClickAsync(new()));
    }

    static IElement Button(IRenderedComponent<Home> home, string text) => home.FindAll("button").First(b => b.TextContent.Trim() == text);

    /// <summary>Picks the remote device and opens a viewer with its fixed password, up to the request at the device.</summary>
    static async Task OpenViewer(IRenderedComponent<Home> home, AgentClient remote)
    {
        await Pick(home, remote.DeviceId);
        await home.InvokeAsync(() => home.Find("input[type=password]").Change("remote-password-1"));
        await home.InvokeAsync(() => Button(home, "Open Viewer").ClickAsync(new()));
        await Until(() => remote.Requester == Operator, "the request at the device");
    }

    [Fact]
    public async Task DeviceListShowsTheRelaysDevicesAndNarrows()
    {
        await using var relay = await Start();
        await using var online = await relay.Host(new RecordingPlatform(), TemporaryDirectory());
        string offline;
        await using (var gone = await relay.Host(new RecordingPlatform(), TemporaryDirectory())) offline = gone.DeviceId;
        await Dashboard(relay, async (home, agent) =>
        {
            await home.InvokeAsync(() => Button(home, "Refresh").ClickAsync(new()));
            home.WaitForAssertion(() => Assert.Equal(3, Rows(home).Count), Wait);
            Assert.Contains("Logged in as", home.Markup);
            Assert.Contains(online.DeviceId + " (Online)", home.Markup);

            await home.InvokeAsync(() => home.Find("input[placeholder='Search devices']").Input(online.DeviceId));
            Assert.Contains(online.DeviceId, Assert.Single(Rows(home)).TextContent);
            await home.InvokeAsync(() => home.Find("input[placeholder='Search devices']").Input(""));
            await home.InvokeAsync(() => home.Find("select").Change("offline"));
            Assert.Equal(offline + " (Offline)", Assert.Single(Rows(home)).QuerySelector("div")!.TextContent);
            await home.InvokeAsync(() => home.Find("select").Change("online"));
            Assert.Equal(2, Rows(home).Count);
        });
    }

    [Fact]
    public async Task OpenViewerAsksThePickedDevice()
    {
        await using var relay = await Start();
        await using var remote = await relay.Host(new RecordingPlatform(), TemporaryDirectory());
        await remote.SetPassword("remote-password-1");
        await Until(() => remote.FixedPassword, "the remote password");
        await Dashboard(relay, (home, _) => OpenViewer(home, remote));
    }

    [Fact]
    public async Task OpeningTheListShowsADeviceThatRegisteredLater()
    {
        await using var relay = await Start();
        await Dashboard(relay, async (home, _) =>
        {
            await using var late = await relay.Host(new RecordingPlatform(), TemporaryDirectory());
            await home.InvokeAsync(() => home.Find("button[title='Show device list']").Click());
            home.WaitForAssertion(() => Assert.Contains(Rows(home), row => row.TextContent.Contains(late.DeviceId + " (Online)")), Wait);
        });
    }

    [Fact]
    public async Task RefusedJoinShowsTheRelaysText()
    {
        await using var relay = await Start();
        await using var remote = await relay.Host(new RecordingPlatform(), TemporaryDirectory());
        await Dashboard(relay, async (home, _) =>
        {
            await Pick(home, remote.DeviceId);
            await home.InvokeAsync(() => home.Find("input[type=password]").Change("wrong-password-1"));
            await home.InvokeAsync(() => Button(home, "Open Viewer").ClickAsync(new()));
            home.WaitForAssertion(() => Assert.Equal("Wrong connection code or password.", home.Find(".md-alert-failed").TextContent), Wait);
        });
    }

    [Fact]
    public async Task PickedDeviceFollowsTheList()
    {
        await using var relay = await Start();
        var remote = await relay.Host(new RecordingPlatform(), TemporaryDirectory());
        await Dashboard(relay, async (home, _) =>
        {
            var id = remote.DeviceId;
            await Pick(home, id);
            Assert.False(Button(home, "Open Viewer").HasAttribute("disabled"));
            await remote.DisposeAsync();
            await ServiceTests.Device(relay, d => d.Device.Id == id && !d.Device.Online, "the device to go offline");
            await home.InvokeAsync(() => Button(home, "Refresh").ClickAsync(new()));
            home.WaitForAssertion(() => Assert.True(Button(home, "Open Viewer").HasAttribute("disabled")), Wait);
            Assert.Equal("Offline", home.Find(".md-box .md-badge").TextContent);
        });
    }

    [Fact]
    public async Task RemoteTextReachesTheDeviceThatGaveControl()
    {
        await using var relay = await Start();
        var screen = new RecordingPlatform();
        await using var remote = await relay.Host(screen, TemporaryDirectory());
        await remote.SetPassword("remote-password-1");
        await Until(() => remote.FixedPassword, "the remote password");
        await Dashboard(relay, async (home, _) =>
        {
            await OpenViewer(home, remote);
            Assert.True(remote.RequestedControl);
            await remote.Decide(true);
            home.WaitForAssertion(() => Button(home, "Viewer Open"), Wait);
            // Text goes once the first frame is in; until then the page asks to wait for it.
            for (var deadline = DateTime.UtcNow.AddSeconds(15); screen.Inputs.IsEmpty && DateTime.UtcNow < deadline; await Task.Delay(100))
                await home.InvokeAsync(() => home.Find("input[placeholder^='Type English']").Change("héllo 你好"));
            Assert.Equal("héllo 你好", Assert.Single(screen.Inputs).Text);
        });
    }

    [Fact]
    public async Task SavePasswordSetsTheAgentsFixedPassword()
    {
        await using var relay = await Start();
        await Dashboard(relay, async (home, agent) =>
        {
            await Pick(home, agent.DeviceId);
            await home.InvokeAsync(() => home.Find("input[type=password]").Change("home-password-1"));
            await home.InvokeAsync(() => Button(home, "Save password").ClickAsync(new()));
            await Until(() => agent.FixedPassword, "the saved password");

            await home.InvokeAsync(() => home.Find("input[type=password]").Change("short"));
            await home.InvokeAsync(() => Button(home, "Save password").ClickAsync(new()));
            home.WaitForAssertion(() => Assert.Equal("استخدم كلمة مرور من 12 إلى 128 حرفًا.", home.Find(".md-alert-failed").TextContent), Wait);
        });
    }

    [Fact]
    public async Task SwitchUserSignsOutAndEmptiesTheList()
    {
        await using var relay = await Start();
        await Dashboard(relay, async (home, agent) =>
        {
            await home.InvokeAsync(() => Button(home, "Refresh").ClickAsync(new()));
            home.WaitForAssertion(() => Assert.Single(Rows(home)), Wait);
            await home.InvokeAsync(() => Button(home, "Switch User").ClickAsync(new()));
            home.WaitForAssertion(() => Assert.Empty(Rows(home)), Wait);
            Assert.DoesNotContain(Operator, home.Find("aside").TextContent);
        });
    }
}
