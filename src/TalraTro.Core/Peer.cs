using System.Net.WebSockets;

namespace TalraTro.Core;

/// <summary>
/// One side of a relay connection. A WebSocket takes one send at a time, and frames and messages go
/// out from different tasks, so every send waits its turn.
/// </summary>
public sealed class Peer(WebSocket socket) : IDisposable
{
    readonly SemaphoreSlim sending = new(1);
    public WebSocket Socket => socket;

    public Task Send(Message message, CancellationToken ct) =>
        Send(JsonSerializer.SerializeToUtf8Bytes(message, MessageJsonContext.Default.Message), WebSocketMessageType.Text, ct);

    public async Task Send(byte[] data, WebSocketMessageType type, CancellationToken ct)
    {
        await sending.WaitAsync(ct);
        try { await socket.SendAsync(data, type, true, ct); }
        finally { sending.Release(); }
    }

    public void Dispose() => socket.Dispose();
}
