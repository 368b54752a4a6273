using System.Text.Json.Serialization;

namespace TalraTro.Core;

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(Message))]
[JsonSerializable(typeof(LoginCredentials))]
[JsonSerializable(typeof(LoginToken))]
[JsonSerializable(typeof(DeviceInfo[]))]
public partial class MessageJsonContext : JsonSerializerContext;

/// <summary>
/// Serialized through MessageJsonContext, so JSON keys are camel-case ("username", "password"); a
/// peer sending PascalCase keys must rely on case-insensitive reading being enabled elsewhere.
/// </summary>
public record LoginCredentials(string Username, string Password);
public record LoginToken(string Id, string Name);
/// <summary>
/// Only the first four values are required; omitted JSON fields fall back to these defaults, so a
/// missing "online" reads as offline.
/// </summary>
public record DeviceInfo(string Id, string Name, string Platform, DateTimeOffset LastConnected, bool Online = false, DeviceDetails? Details = null, string? Version = null, bool BackgroundService = false, string? UpdateStatus = null, bool Managed = false, string? LatestVersion = null);
