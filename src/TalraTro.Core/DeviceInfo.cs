using System;

namespace TalraTro.Core;

/// <summary>
/// Represents information about a connected device
/// </summary>
public sealed record DeviceInfo(
    string Id, // Device's unique ID
    string Name, // Device name
    string Platform, // OS platform (windows, linux, macos, android, ios, web)
    DateTimeOffset LastConnected, // Timestamp of last connection
    bool Online = false, // Indicates if device is currently online
    DeviceDetails? Details = null, // Detailed device information
    string? Version = null, // Current app version on the device
    bool BackgroundService = false, // True if the TalraTro Windows background/system-tray service is running
    string? UpdateStatus = null, // Last update status reported by the device
    bool Managed = false, // Indicates if this device has been claimed by a tenant/technician
    string? LatestVersion = null // Latest TalraTro release reported by the relay; null when unknown
);
