/*
 * Static checks decide whether a managed command or a device report stays within fixed formats,
 * sizes and ranges, and the records at the end carry reports and jobs. ValidCommand and
 * ValidReport reuse the identifier and product checks.
 */
using System;
using System.Linq;

namespace TalraTro.Core;

public static class DeviceManagement
{
    /// <summary>
    /// Equals 100 × 1024 × 1024 bytes and caps the Size of an install command.
    /// </summary>
    public const long MaxPackage = 104857600;
    public const int NetworkBytes = 1048576;

    /// <summary>
    /// Needs exactly 32 hex digits in either case, so a null id, a 31-character id or one
    /// containing 'g' gives false.
    /// </summary>
    public static bool ValidId(string id) => id != null && id.Length == 32 && id.All(Uri.IsHexDigit);
    /// <summary>
    /// Only the braced GUID form parses, so an unbraced GUID gives false.
    /// </summary>
    public static bool ValidProduct(string product) => Guid.TryParseExact(product, "B", out _);

    /// <summary>
    /// Expires must be in the future and at most 16 minutes ahead. Each action fixes which of
    /// Product and Ticket are set, and any other action gives false. A speed Size runs from 4 KiB
    /// to 4 MiB.
    /// </summary>
    public static bool ValidCommand(ManagedCommand c) => ValidId(c.Id) && c.Expires > DateTimeOffset.UtcNow && c.Expires <= DateTimeOffset.UtcNow.AddMinutes(16) && c.Action switch
    {
        "inspect" => c.Product == null && c.Ticket == null,
        "speed" => c.Product == null && ValidId(c.Ticket) && c.Size is >= 4096 and <= 4194304,
        "uninstall" => ValidProduct(c.Product) && c.Ticket == null,
        "install" => c.Product == null && ValidId(c.Ticket) && c.Size is > 0 and <= MaxPackage && c.Hash is { Length: 64 } && c.Hash.All(Uri.IsHexDigit),
        _ => false
    };

    /// <summary>
    /// Message must be non-null. Null optional sections are skipped, but a present array must not
    /// hold null entries.
    /// </summary>
    public static bool ValidReport(ManagedReport r) => r.Status is "completed" or "failed" && r.Message is { Length: <= 600 } && (r.Programs == null || (r.Programs.Length <= 200 && r.Programs.All(p => p is { } && ValidProduct(p.Product) && p.Name is { Length: <= 180 } && p.Version is { Length: <= 80 } && p.Publisher is { Length: <= 180 })))
        && (r.Errors == null || (r.Errors.Length <= 30 && r.Errors.All(e => e is { } && e.Source is { Length: <= 160 } && e.Message is { Length: <= 600 })))
        && (r.Metrics == null || (double.IsFinite(r.Metrics.Cpu) && r.Metrics.Cpu is >= 0 and <= 100 && r.Metrics.MemoryTotal > 0 && r.Metrics.MemoryUsed >= 0 && r.Metrics.MemoryUsed <= r.Metrics.MemoryTotal && r.Metrics.DiskFree >= 0 && r.Metrics.DiskTotal >= r.Metrics.DiskFree && r.Metrics.UptimeSeconds >= 0))
        && (r.Network == null || new[] { r.Network.DownloadMbps, r.Network.UploadMbps, r.Network.LatencyMs }.All(n => double.IsFinite(n) && n >= 0));
}

public sealed record ManagedReport(string Status, string Message, ManagedMetrics? Metrics = null, ManagedProgram[]? Programs = null, ManagedError[]? Errors = null, ManagedNetwork? Network = null);
public sealed record ManagedJob(string Id, string DeviceId, string Action, string Actor, DateTimeOffset Created, DateTimeOffset Expires, string Description, ManagedReport? Report);
