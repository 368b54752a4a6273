/*
 * Declares a source-generated System.Text.Json context with camelCase property names, plus the two
 * records for login credentials and tokens.
 */
using System.Text.Json.Serialization;

namespace TalraTro.Core;

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(Message))]
[JsonSerializable(typeof(LoginCredentials))]
[JsonSerializable(typeof(LoginToken))]
[JsonSerializable(typeof(DeviceInfo[]))]
public partial class MessageJsonContext : JsonSerializerContext;

/// <summary>
/// With the camelCase policy, these serialize as "username" and "password".
/// </summary>
public record LoginCredentials(string Username, string Password);
public record LoginToken(string Token);
