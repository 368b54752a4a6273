/*
 * Checks an update package in two stages. PackageHash validates the version and file name, then
 * verifies an RSA-PSS SHA-256 signature over a JSON manifest using a public key embedded as an
 * assembly resource. It then returns that manifest's 64-character hex entry for the file.
 * VerifyPackage hashes the file at a path with SHA-256 and throws unless the result matches that
 * value.
 */
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;

namespace TalraTro.Core;

public static class ReleaseTrust {
  public static bool ValidVersion(string version) =>
    version.Length<=25&&version.All(c=>char.IsAsciiDigit(c)||c=='.')&&Version.TryParse(version,out var parsed)&&parsed.Build>=0&&parsed.Revision<0;

  public static string PackageHash(string version, string file, byte[] manifest, byte[] signature) {
    if(!ValidVersion(version)||file is null||file.Length>100||manifest.Length>65536||signature.Length>1024)
      throw new InvalidDataException("Invalid signed release.");
    if(file!=$"TalraTro-Setup-x64-{version}.exe"&&file!=$"TalraTro-Mac-arm64-{version}.pkg")
      throw new InvalidDataException("Unsupported update package.");
    using var rsa=RSA.Create();
    using(var pub=new StreamReader(typeof(ReleaseTrust).Assembly.GetManifestResourceStream("TalraTro.ReleaseSigning.pub.pem")!))
      rsa.ImportFromPem(pub.ReadToEnd());
    if(!rsa.VerifyData(manifest,signature,HashAlgorithmName.SHA256,RSASignaturePadding.Pss))
      throw new CryptographicException("Release signature is not from TalraTro.");
    using var json=JsonDocument.Parse(manifest);
    if(json.RootElement.ValueKind!=JsonValueKind.Object||!json.RootElement.TryGetProperty(file,out var value)||value.ValueKind!=JsonValueKind.String)
      throw new InvalidDataException("Signed release does not include this package.");
    var hash=value.GetString();
    // The entry must be exactly 64 hex characters, the length of a hex SHA-256 digest;
    // VerifyPackage compares it case-insensitively.
    if(hash is null||hash.Length!=64||!hash.All(Uri.IsHexDigit)) throw new InvalidDataException("Invalid package hash.");
    return hash;
  }

  public static async Task VerifyPackage(string path, string expected, CancellationToken ct) {
    using var stream=File.OpenRead(path);
    var actual=Convert.ToHexString(await SHA256.HashDataAsync(stream,ct));
    if(!string.Equals(actual,expected,StringComparison.OrdinalIgnoreCase))
      throw new CryptographicException("Update package has been modified.");
  }
}
