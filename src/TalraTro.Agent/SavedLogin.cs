using System.Text.Json;
using System.Security.Cryptography;
using Microsoft.Win32;
using TalraTro.Core;

namespace TalraTro.Agent;

/// <summary>
/// Keeps the most recent operator secret encrypted for the current Windows
/// account, scoped to one host.
/// </summary>
internal static class SavedLogin
{
    private const string KeyPath = @"Software\TalraTro\SavedLogin";

    public static LoginCredentials? Read(string server)
    {
        using var key = Registry.CurrentUser.OpenSubKey(KeyPath);
        if (key?.GetValue(OperatorLogin.StorageKey(server)) is not byte[] protectedValue)
            return null;
        var json = ProtectedData.Unprotect(protectedValue, null, DataProtectionScope.CurrentUser);
        return JsonSerializer.Deserialize(json, MessageJsonContext.Default.LoginCredentials);
    }

    public static void Save(string server, LoginCredentials? credentials)
    {
        using var key = Registry.CurrentUser.CreateSubKey(KeyPath);
        var name = OperatorLogin.StorageKey(server);
        if (credentials == null) { key.DeleteValue(name, false); return; }
        var protectedValue = ProtectedData.Protect(
            JsonSerializer.SerializeToUtf8Bytes(credentials, MessageJsonContext.Default.LoginCredentials),
            null,
            DataProtectionScope.CurrentUser);
        key.SetValue(name, protectedValue, RegistryValueKind.Binary);
    }
}
