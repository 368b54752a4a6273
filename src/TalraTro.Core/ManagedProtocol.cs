/*
 * Immutable value-equality records for managed commands and for program, metric, network and error
 * data.
 */
namespace TalraTro.Core;
/// <summary>
/// Only Id, Action and Expires are required, and the other fields default to null or zero.
/// </summary>
public sealed record ManagedCommand(string Id, string Action, DateTimeOffset Expires, string? Product = null, string? Ticket = null, string? Hash = null, long Size = 0);
public sealed record ManagedProgram(string Product, string Name, string Version, string Publisher);
public sealed record ManagedMetrics(double Cpu, long MemoryUsed, long MemoryTotal, long DiskFree, long DiskTotal, long UptimeSeconds);
public sealed record ManagedNetwork(double DownloadMbps, double UploadMbps, double LatencyMs);
public sealed record ManagedError(DateTimeOffset At, string Source, int EventId, string Message);
