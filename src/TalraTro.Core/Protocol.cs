using System.Net.WebSockets;

namespace TalraTro.Core;

public static class Protocol
{
    /// <summary>AgentClient's frame cap; no message of the protocol is larger.</summary>
    public const int MaxMessage = 8_388_608;
    static readonly string[] Keys = ["Enter", "Tab", "Escape", "Backspace", "Delete", "Home", "End", "ArrowLeft", "ArrowRight", "ArrowUp", "ArrowDown"];

    /// <summary>
    /// Reads one whole WebSocket message: text is a Message, binary a screen frame, and a close
    /// gives neither.
    /// </summary>
    public static async Task<(Message? Message, byte[]? Frame)> Receive(WebSocket socket, CancellationToken ct)
    {
        using var buffer = new MemoryStream();
        var chunk = new byte[65536];
        ValueWebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(chunk.AsMemory(), ct);
            if (result.MessageType == WebSocketMessageType.Close) return (null, null);
            if (buffer.Length + result.Count > MaxMessage) throw new InvalidDataException("Relay message exceeds 8 MiB.");
            buffer.Write(chunk, 0, result.Count);
        }
        while (!result.EndOfMessage);
        if (result.MessageType == WebSocketMessageType.Binary) return (null, buffer.ToArray());
        buffer.Position = 0;
        var message = JsonSerializer.Deserialize(buffer, MessageJsonContext.Default.Message)
            ?? throw new InvalidDataException("Empty relay message.");
        return (message, null);
    }

    /// <summary>
    /// The input a viewer may send: positions are fractions of the remote screen, scrolls move one
    /// to five notches, keys are the named keys the remote window sends, text is 1 to 500 characters.
    /// </summary>
    public static bool ValidInput(Message m) =>
        m.Kind == "input" && m.X is >= 0 and <= 1 && m.Y is >= 0 and <= 1 && m.Action switch
        {
            "move" or "click" or "rightClick" => true,
            "drag" => m.EndX is >= 0 and <= 1 && m.EndY is >= 0 and <= 1,
            "scroll" => m.Delta is >= -5 and <= 5 and not 0,
            "key" => Keys.Contains(m.Key),
            "text" => m.Text is { Length: >= 1 and <= 500 },
            _ => false
        };
}
