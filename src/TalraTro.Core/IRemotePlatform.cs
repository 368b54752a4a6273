/*
 * Contract for a platform backend: capability flags, preparation, screen capture as bytes, input
 * delivery and stopping.
 */
namespace TalraTro.Core;

public interface IRemotePlatform {
  bool CanHost { get; }
  bool CanControl { get; }
  string Description { get; }
  Task Prepare(bool control, CancellationToken ct);
  Task<byte[]> Capture(CancellationToken ct);
  Task Input(Message message, CancellationToken ct);
  Task Stop();
}
