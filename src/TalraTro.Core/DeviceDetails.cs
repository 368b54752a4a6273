namespace TalraTro.Core;

/// <summary>
/// What a host reports about itself at registration; the relay fills PublicAddress from the connection.
/// </summary>
public sealed record DeviceDetails(string LocalAddresses, string MacAddresses, string User, string PublicAddress);
