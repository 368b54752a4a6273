/*
 * Fetches previously seen devices over a one-shot relay socket by sending a history request with
 * the token, reading a single reply and closing the sending side.
 */
using System.Net.WebSockets;
namespace TalraTro.Core;
public static class DeviceHistory {
 public static async Task<DeviceInfo[]> Get(string server, string token, CancellationToken ct = default) {
  // One 15-second deadline covers connecting, sending, receiving and closing together.
  using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
  deadline.CancelAfter(TimeSpan.FromSeconds(15));
  using var socket = new ClientWebSocket();
  await socket.ConnectAsync(AgentClient.RelayUri(server), deadline.Token);
  using var peer = new Peer(socket);
  await peer.Send(new Message("history", null, null, null, null, false, null, 0, 0, null, null, 0, 0, 0, token), deadline.Token);
  // Any reply kind other than history becomes an error carrying the reply's text, when it has one.
  var response = await Protocol.Receive(socket, deadline.Token); if (response.Message?.Kind != "history") throw new InvalidOperationException(response.Message?.Text ?? "تعذر تحميل الأجهزة السابقة.");
  await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "History received", deadline.Token);
  // A history reply without devices yields an empty array rather than null.
  return response.Message.Devices ?? [];
 }
}
