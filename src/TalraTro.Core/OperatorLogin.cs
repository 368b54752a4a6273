/*
 * Signs an operator in and out through HTTP endpoints derived from the relay address, and names
 * where a login is stored. The credentials or token are posted as JSON with a 15-second timeout.
 * Status codes 401 and 429 become readable messages.
 */
namespace TalraTro.Core;

using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;

public static class OperatorLogin
{
    /// <summary>
    /// The key is the SHA-256 hex of the relay's absolute URI, so each relay address gets its own
    /// stored login.
    /// </summary>
    public static string StorageKey(string server)
    {
        var relay = AgentClient.RelayUri(server).AbsoluteUri;
        return "talratro-login-v1-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(relay)));
    }

    public static async Task<string> SignIn(string server, string username, string password)
    {
        // Rejects a blank username, a username over 64 characters, or a password outside 1–128
        // characters before any request is sent.
        if (string.IsNullOrWhiteSpace(username) || username.Length > 64 || password.Length is < 1 or > 128)
            throw new ArgumentException("أدخل اسم المستخدم وكلمة المرور.");
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        using var response = await http.PostAsJsonAsync(
            Endpoint(server, "/auth/native"), new LoginCredentials(username, password), MessageJsonContext.Default.LoginCredentials);
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            throw new InvalidOperationException("اسم المستخدم أو كلمة المرور غير صحيح.");
        if (response.StatusCode == HttpStatusCode.TooManyRequests)
            throw new InvalidOperationException("محاولات كثيرة؛ انتظر دقيقة ثم أعد المحاولة.");
        response.EnsureSuccessStatusCode();
        string? token = (await response.Content.ReadFromJsonAsync(MessageJsonContext.Default.LoginToken))?.Token;
        // A success response with no token body still fails.
        return token ?? throw new InvalidDataException("لم يُصدر الخادم جلسة دخول.");
    }

    public static async Task SignOut(string server, string token)
    {
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        using var response = await http.PostAsJsonAsync(
            Endpoint(server, "/auth/native/logout"), new LoginToken(token), MessageJsonContext.Default.LoginToken);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// A wss relay maps to https, and any other scheme maps to http. Host and port are kept, and
    /// the path is replaced.
    /// </summary>
    private static Uri Endpoint(string server, string path)
    {
        var relay = AgentClient.RelayUri(server);
        var builder = new UriBuilder(relay)
        {
            Scheme = (relay.Scheme == "wss") ? "https" : "http",
            Path = path
        };
        return builder.Uri;
    }
}
