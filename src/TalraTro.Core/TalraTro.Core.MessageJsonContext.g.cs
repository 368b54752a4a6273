using System.Text.Json.Serialization;

namespace TalraTro.Core
{
    [JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
    [JsonSerializable(typeof(Message))]
    [JsonSerializable(typeof(LoginCredentials))]
    [JsonSerializable(typeof(LoginToken))]
    [JsonSerializable(typeof(DeviceInfo[]))]
    public partial class MessageJsonContext : JsonSerializerContext
    {
    }
}
