// Stand-in for the TalraTro relay server, which is not part of this repository. It does what
// shared/relay-protocol.md lists (read off the clients), keeps all state in memory, and adds a few
// /admin endpoints for whoever runs it: send update and manage to a device, read its reports, publish
// a signed release and set the version /api/desktop-release answers. Not the real relay.
//
//   dotnet run --project stubs/Relay -- --urls http://127.0.0.1:5080 --operator alice:correct-horse
using System.Net.WebSockets;
using System.Security.Cryptography;
using TalraTro.Core;

RelayServer.Build(args).Run();

public sealed class RelayServer
{
    sealed class Device
    {
        public required string Id;
        public required string Token;
        public string Name = "", Platform = "", Code = "";
        public string? Version, Password, UpdateStatus;
        public bool Control, Background, Managed;
        public DateTimeOffset LastConnected;
        public DeviceDetails? Details;
        public Peer? Agent;
        public Session? Session;
        public readonly List<Message> Reports = [];
    }

    sealed record Session(Peer Viewer, string RequestId, bool Control)
    {
        public bool Started;
    }

    readonly Dictionary<string, string> operators = [];
    readonly Dictionary<string, Device> devices = [];
    readonly Dictionary<string, string> logins = [];
    readonly Dictionary<string, List<DateTimeOffset>> failures = [];
    readonly Dictionary<string, string> links = [];
    readonly Dictionary<string, byte[]> downloads = [];
    readonly Dictionary<string, byte[]> tickets = [];
    readonly RSA signer = RSA.Create();
    string releaseVersion = DesktopRelease.Version;

    /// <summary>
    /// Takes ASP.NET Core's own arguments (--urls) and its own: --operator name:password (repeatable)
    /// and --signing-key path (default: the stand-in signer's key beside the program).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var relay = new RelayServer();
        var rest = new List<string>();
        var key = Path.Combine(AppContext.BaseDirectory, "release-signing.key.pem");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--operator" && i + 1 < args.Length && args[++i].Split(':', 2) is [var name, var password])
                relay.operators[name] = password;
            else if (args[i] == "--signing-key" && i + 1 < args.Length) key = args[++i];
            else rest.Add(args[i]);
        }
        relay.signer.ImportFromPem(File.ReadAllText(key));
        var app = WebApplication.CreateBuilder(rest.ToArray()).Build();
        app.UseWebSockets();
        app.Map("/relay", relay.Accept);
        app.MapPost("/auth/native", relay.SignIn);
        app.MapPost("/auth/native/logout", async (HttpRequest request) =>
        {
            var token = await request.ReadFromJsonAsync(MessageJsonContext.Default.LoginToken);
            lock (relay.logins) relay.logins.Remove(token?.Token ?? "");
            return Results.Ok();
        });
        app.MapGet("/api/desktop-release", () => Results.Json(new { version = relay.releaseVersion }));
        app.MapGet("/downloads/{file}", (string file) => relay.Download(relay.downloads, file));
        app.MapGet("/managed/{ticket}", (string ticket) => relay.Download(relay.tickets, ticket));
        app.MapPost("/managed/{ticket}", async (string ticket, HttpRequest request) =>
        {
            lock (relay.tickets) if (!relay.tickets.ContainsKey(ticket)) return Results.NotFound();
            await request.Body.CopyToAsync(Stream.Null);
            return Results.Ok();
        });
        app.MapGet("/my-device/link", (string code) =>
        {
            string? id;
            lock (relay.links) relay.links.Remove(code, out id);
            return id is null ? Results.NotFound() : Results.Json(relay.History().First(d => d.Id == id), MessageJsonContext.Default.DeviceInfo);
        });
        relay.MapAdmin(app);
        return app;
    }

    void MapAdmin(WebApplication app)
    {
        app.MapGet("/admin/devices", () =>
        {
            lock (devices) return Results.Json(devices.Values.Select(d => new { device = Info(d), code = d.Code, reports = d.Reports.ToArray() }).ToArray());
        });
        app.MapPost("/admin/devices/{id}/update", async (string id, string version) =>
        {
            var message = new Message("update", Hex(16), Text: version);
            return await SendToAgent(id, message) ? Results.Json(message) : Results.NotFound();
        });
        app.MapPost("/admin/devices/{id}/manage", async (string id, string action, long? size, string? file, string? product) =>
        {
            byte[]? package = null;
            if (action == "install") lock (downloads) if (!downloads.TryGetValue(file ?? "", out package)) return Results.NotFound();
            string? ticket = action is "speed" or "install" ? Hex(16) : null;
            var command = new ManagedCommand(Hex(16), action, DateTimeOffset.UtcNow.AddMinutes(10), product, ticket,
                package is null ? null : Convert.ToHexString(SHA256.HashData(package)), package?.Length ?? size ?? 0);
            if (ticket is not null) lock (tickets) tickets[ticket] = package ?? new byte[Math.Clamp(command.Size, 0, DeviceManagement.MaxPackage)];
            var message = new Message("manage", Command: command);
            return await SendToAgent(id, message) ? Results.Json(message) : Results.NotFound();
        });
        app.MapPost("/admin/releases/{version}", async (string version, string file, HttpRequest request) =>
        {
            var package = await Body(request);
            var manifest = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(
                new Dictionary<string, string> { [file] = Convert.ToHexString(SHA256.HashData(package)).ToLowerInvariant() });
            lock (downloads)
            {
                downloads[file] = package;
                downloads[$"release-{version}.json"] = manifest;
                downloads[$"release-{version}.sig"] = signer.SignData(manifest, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
            }
            return Results.Ok();
        });
        app.MapPut("/admin/downloads/{file}", async (string file, HttpRequest request) =>
        {
            var body = await Body(request);
            lock (downloads) downloads[file] = body;
            return Results.Ok();
        });
        app.MapPost("/admin/desktop-release", (string version) => { releaseVersion = version; return Results.Ok(); });
    }

    static async Task<byte[]> Body(HttpRequest request)
    {
        using var body = new MemoryStream();
        await request.Body.CopyToAsync(body);
        return body.ToArray();
    }

    IResult Download(Dictionary<string, byte[]> files, string name)
    {
        lock (files) return files.TryGetValue(name, out var bytes) ? Results.File(bytes, "application/octet-stream") : Results.NotFound();
    }

    async Task<IResult> SignIn(HttpRequest request)
    {
        var credentials = await request.ReadFromJsonAsync(MessageJsonContext.Default.LoginCredentials);
        if (credentials is null) return Results.BadRequest();
        lock (failures)
        {
            var recent = failures.TryGetValue(credentials.Username, out var list) ? list : failures[credentials.Username] = [];
            recent.RemoveAll(at => at < DateTimeOffset.UtcNow.AddMinutes(-1));
            if (recent.Count >= 5) return Results.StatusCode(StatusCodes.Status429TooManyRequests);
            if (!operators.TryGetValue(credentials.Username, out var password) || password != credentials.Password)
            {
                recent.Add(DateTimeOffset.UtcNow);
                return Results.Unauthorized();
            }
        }
        var token = Hex(32);
        lock (logins) logins[token] = credentials.Username;
        return Results.Json(new LoginToken(token), MessageJsonContext.Default.LoginToken);
    }

    async Task Accept(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest) { context.Response.StatusCode = StatusCodes.Status400BadRequest; return; }
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        using var peer = new Peer(socket);
        var ct = context.RequestAborted;
        try
        {
            var (first, _) = await Protocol.Receive(socket, ct);
            switch (first?.Kind)
            {
                case "register": await Host(peer, first, context.Connection.RemoteIpAddress?.ToString() ?? "", ct); break;
                case "join": await View(peer, first, ct); break;
                case "history":
                    bool known;
                    lock (logins) known = logins.ContainsKey(first.Token ?? "");
                    await peer.Send(known ? new Message("history", Devices: History()) : new Message("error", Text: "Sign in again to load devices."), ct);
                    await Protocol.Receive(socket, ct);
                    break;
            }
            if (socket.State is WebSocketState.Open or WebSocketState.CloseReceived)
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, ct);
        }
        catch (Exception x) when (x is WebSocketException or OperationCanceledException or InvalidDataException or System.Text.Json.JsonException) { }
    }

    async Task Host(Peer peer, Message register, string address, CancellationToken ct)
    {
        Device device;
        lock (devices)
        {
            device = devices.Values.FirstOrDefault(d => d.Token == register.Token)
                ?? devices.Values.FirstOrDefault(d => d.Token == register.PreviousToken)
                ?? new Device { Id = Random.Shared.Next(100_000_000, 1_000_000_000).ToString(), Token = Hex(32) };
            devices[device.Id] = device;
            device.Agent = peer;
            device.Session = null;
            device.Name = register.Name ?? "";
            device.Platform = register.Platform ?? "";
            device.Control = register.Control;
            device.Background = register.Action == "background";
            device.Managed = register.Managed;
            device.Version = register.Text;
            device.Details = (register.Details ?? new DeviceDetails("", "", "", "")) with { PublicAddress = address };
            device.Code = Hex(6);
            device.LastConnected = DateTimeOffset.UtcNow;
        }
        await peer.Send(new Message("registered", device.Id, device.Code, Token: device.Token, Details: device.Details,
            FixedPassword: device.Password is not null), ct);
        try
        {
            while (true)
            {
                var (message, frame) = await Protocol.Receive(peer.Socket, ct);
                var session = device.Session;
                if (frame is not null)
                {
                    if (session is { Started: true }) await Deliver(session.Viewer, frame);
                    continue;
                }
                if (message is null) break;
                switch (message.Kind)
                {
                    case "accept" or "reject" when session is { Started: false } && session.RequestId == message.Id:
                        if (message.Kind == "reject")
                        {
                            device.Session = null;
                            await Deliver(session.Viewer, new Message("error", Text: "The device refused the request."));
                            break;
                        }
                        session.Started = true;
                        await peer.Send(new Message("started", session.RequestId, Control: session.Control && device.Control), ct);
                        await Deliver(session.Viewer, new Message("started", device.Id, Control: session.Control && device.Control, Details: device.Details));
                        break;
                    case "end" when session is not null:
                        device.Session = null;
                        await Deliver(session.Viewer, new Message("ended", Text: "The device ended the session."));
                        break;
                    case var kind when kind.StartsWith("file-", StringComparison.Ordinal) && session is { Started: true }:
                        await Deliver(session.Viewer, message);
                        break;
                    case "password-set":
                        device.Password = message.Secret is { Length: > 0 } password ? password : null;
                        await peer.Send(new Message("password-saved", FixedPassword: device.Password is not null), ct);
                        break;
                    case "device-link":
                        var code = Hex(32);
                        lock (links) links[code] = device.Id;
                        await peer.Send(new Message("device-link", message.Id, Text: code), ct);
                        break;
                    case "update-status" or "manage-report":
                        lock (devices)
                        {
                            device.Reports.Add(message);
                            if (message.Kind == "update-status") device.UpdateStatus = message.Text;
                        }
                        break;
                }
            }
        }
        finally
        {
            Session? session = null;
            lock (devices)
                if (device.Agent == peer) { device.Agent = null; session = device.Session; device.Session = null; }
            if (session is not null) await Deliver(session.Viewer, new Message("ended", Text: "The device went offline."));
        }
    }

    async Task View(Peer peer, Message join, CancellationToken ct)
    {
        Device? device;
        Session? session = null;
        string? refusal;
        lock (devices)
        {
            bool signedIn;
            lock (logins) signedIn = logins.ContainsKey(join.Token ?? "");
            device = join.Id is null ? null : devices.GetValueOrDefault(join.Id);
            refusal = !signedIn ? "Sign in again to connect."
                : device?.Agent is null ? "The device is not online."
                : join.Secret is not { } secret || (secret != device.Code && secret != device.Password) ? "Wrong connection code or password."
                : device.Session is not null ? "The device is already in a session."
                : null;
            if (refusal is null) device!.Session = session = new Session(peer, Hex(16), join.Control);
        }
        if (refusal is not null || device is null || session is null) { await peer.Send(new Message("error", Text: refusal), ct); return; }
        await peer.Send(new Message("waiting", Text: "Waiting for the device to accept…"), ct);
        await Deliver(device.Agent, new Message("request", session.RequestId, Name: join.Name, Control: join.Control));
        try
        {
            while (true)
            {
                var (message, _) = await Protocol.Receive(peer.Socket, ct);
                if (message is null) break;
                if (device.Session == session && session.Started && (message.Kind == "input" || message.Kind.StartsWith("file-", StringComparison.Ordinal)))
                    await Deliver(device.Agent, message);
            }
        }
        finally
        {
            bool current;
            lock (devices) { current = device.Session == session; if (current) device.Session = null; }
            if (current) await Deliver(device.Agent, new Message("ended"));
        }
    }

    async Task<bool> SendToAgent(string id, Message message)
    {
        Peer? agent;
        lock (devices) agent = devices.GetValueOrDefault(id)?.Agent;
        if (agent is null) return false;
        await Deliver(agent, message);
        return true;
    }

    static Task Deliver(Peer? to, Message message) => Deliver(to, () => to!.Send(message, CancellationToken.None));
    static Task Deliver(Peer? to, byte[] frame) => Deliver(to, () => to!.Send(frame, WebSocketMessageType.Binary, CancellationToken.None));
    static async Task Deliver(Peer? to, Func<Task> send)
    {
        if (to is null) return;
        try { await send(); }
        catch (Exception x) when (x is WebSocketException or ObjectDisposedException or InvalidOperationException) { }
    }

    DeviceInfo Info(Device d) => new(d.Id, d.Name, d.Platform, d.LastConnected, d.Agent is not null, d.Details, d.Version,
        d.Background, d.UpdateStatus, d.Managed, releaseVersion);

    DeviceInfo[] History() { lock (devices) return devices.Values.Select(Info).ToArray(); }

    static string Hex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
}
