using System.Diagnostics;
using static TalraTro.Tests.TestRelay;

namespace TalraTro.Tests;

/// <summary>The Agent's net48 build, run under Mono and Xvfb as the README starts it.</summary>
public class AgentTests
{
    [Fact]
    public async Task AgentRegistersThisPcUnderMono()
    {
        await using var relay = await Start();
        // The Agent is built beside the tests, in the same configuration (bin/<configuration>/net48).
        var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        var agent = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src/TalraTro.Agent/bin", configuration, "net48/TalraTro.Agent.exe"));
        // Its own home keeps the device token it saves apart from this machine's.
        var home = TemporaryDirectory();
        using var process = Process.Start(new ProcessStartInfo("xvfb-run") { ArgumentList = { "-a", "mono", agent, relay.Server }, Environment = { ["HOME"] = home } })!;
        try
        {
            var device = await ServiceTests.Device(relay, d => d.Device.Online, "the Agent to register");
            Assert.False(device.Device.BackgroundService);
            Assert.Equal(Environment.MachineName, device.Device.Name);
            string[] tokens = [];
            await Until(() => (tokens = Directory.GetFiles(home, "*.token", SearchOption.AllDirectories)).Length == 1, "the saved token");
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(tokens[0]));
        }
        finally { process.Kill(true); }
    }
}
