/*
 * Asks the update server for the newest desktop release for the running platform and says whether
 * it is newer than the given version or this assembly's version. One shared client with redirects
 * off serves every check, and the reply body is capped at 4096 bytes before it is parsed as JSON.
 */
using System.Net.Http.Json;

namespace TalraTro.Core;
public static class DesktopRelease {
 public const string InstallUrl = "https://remote.example/install";

 /// <summary>
 /// Redirects are not followed, so a 3xx answer fails at EnsureSuccessStatusCode instead of being
 /// chased.
 /// </summary>
 private static readonly HttpClient Http = new(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(15) };

 public static string Version => typeof(DesktopRelease).Assembly.GetName().Version!.ToString(3);

 public static async Task<string?> Check(string? current = null, string server = "https://remote.example", CancellationToken ct = default) {
  AgentClient.RelayUri(server);
  // The linked 15-second deadline also bounds the body reads below, which the client Timeout stops
  // covering once headers arrive under ResponseHeadersRead.
  using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
  deadline.CancelAfter(TimeSpan.FromSeconds(15));
  ct = deadline.Token;
  // Any platform other than Windows or Android is reported as macos.
  var platform = OperatingSystem.IsWindows() ? "windows" : OperatingSystem.IsAndroid() ? "android" : "macos";
  using var response = await Http.GetAsync(new Uri(new Uri(server), $"/api/desktop-release?platform={platform}"), HttpCompletionOption.ResponseHeadersRead, ct);
  response.EnsureSuccessStatusCode();
  const int maxResponse = 4096;
  if (response.Content.Headers.ContentLength > maxResponse) throw new InvalidDataException("استجابة التحديث كبيرة جدًا.");
  using var stream = await response.Content.ReadAsStreamAsync(ct);
  // The buffer has one byte past the cap, so a body with no Content-Length that runs over 4096
  // bytes fills 4097 and is rejected below.
  var payload = new byte[maxResponse + 1];
  var length = 0;
  while (length < payload.Length) {
   var read = await stream.ReadAsync(payload.AsMemory(length), ct);
   if (read == 0) break;
   length += read;
  }
  if (length > maxResponse) throw new InvalidDataException("استجابة التحديث كبيرة جدًا.");
  using var document = System.Text.Json.JsonDocument.Parse(payload.AsMemory(0, length));
  if (document.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object
   || !document.RootElement.TryGetProperty("version", out var versionValue)
   || !System.Version.TryParse(versionValue.ValueKind == System.Text.Json.JsonValueKind.String ? versionValue.GetString() : null, out var availableVersion))
   throw new InvalidDataException("بيانات إصدار التحديث غير صالحة.");
  // Returns the server version only when it is strictly newer: 1.4.0 against 1.3.2 gives "1.4.0",
  // an equal or older version gives null, and a current value that cannot be parsed throws.
  return availableVersion > System.Version.Parse(current ?? Version) ? availableVersion.ToString() : null;
 }
}
