using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using TalraTro.Core;

namespace TalraTro.Tests;

/// <summary>The relay stand-in on a free loopback port, with one operator account.</summary>
public sealed class TestRelay : IAsyncDisposable
{
    public const string Operator = "operator", Password = "correct-horse-battery";
    readonly WebApplication app;
    public string Server { get; }
    public HttpClient Http { get; }

    TestRelay(WebApplication app)
    {
        this.app = app;
        Server = app.Urls.First();
        Http = new HttpClient { BaseAddress = new Uri(Server) };
    }

    public static async Task<TestRelay> Start()
    {
        var app = RelayServer.Build(["--urls", "http://127.0.0.1:0", "--operator", Operator + ":" + Password]);
        await app.StartAsync();
        return new TestRelay(app);
    }

    public Task<string> SignIn() => OperatorLogin.SignIn(Server, Operator, Password);

    public async ValueTask DisposeAsync()
    {
        Http.Dispose();
        await app.StopAsync();
        await app.DisposeAsync();
    }

    public static string TemporaryDirectory() =>
        Directory.CreateTempSubdirectory("talratro-test-").FullName;

    public static async Task Until(Func<bool> condition, string what)
    {
        for (var deadline = DateTime.UtcNow.AddSeconds(15); !condition(); await Task.Delay(50))
            if (DateTime.UtcNow > deadline) throw new TimeoutException("Timed out waiting for " + what);
    }

    /// <summary>An agent connected to this relay with its own state directory, once registered.</summary>
    public async Task<AgentClient> Host(IRemotePlatform platform, string directory, bool background = false, bool managed = false)
    {
        var agent = new AgentClient(platform, directory) { Background = background, Managed = managed };
        await agent.Connect(Server, "test-pc");
        await Until(() => agent.DeviceId != "—", "registration");
        return agent;
    }
}

/// <summary>A screen that hands out a fixed frame and records the input it is given.</summary>
public sealed class RecordingPlatform : IRemotePlatform
{
    public ConcurrentQueue<Message> Inputs { get; } = new();
    public bool CanHost => true;
    public bool CanControl => true;
    public string Description => "test screen";
    public Task Prepare(bool control, CancellationToken ct) => Task.CompletedTask;
    public Task<byte[]> Capture(CancellationToken ct) => Task.FromResult(new byte[] { 1, 2, 3 });
    public Task Input(Message message, CancellationToken ct) { Inputs.Enqueue(message); return Task.CompletedTask; }
    public Task Stop() => Task.CompletedTask;
}
