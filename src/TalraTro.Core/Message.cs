namespace TalraTro.Core;

/// <summary>
/// Represents a message exchanged between TalraTro clients and the relay server
/// </summary>
public sealed record Message(
    string Kind, // Message type/event
    string? Id = null, // Sender's device ID
    string? Secret = null, // Authentication secret/password
    string? Name = null, // Device name
    string? Platform = null, // OS platform (windows, linux, macos, android, ios, web)
    bool Control = false, // Indicates control request (for Agent)
    string? Action = null, // Action type: move, mouse_down, mouse_up, click, drag, scroll, key, text
    double X = 0, // Mouse X coordinate
    double Y = 0, // Mouse Y coordinate
    string? Text = null, // Text input or clipboard data
    string? Key = null, // Key code for special keys
    double EndX = 0, // End X coordinate for drag operations
    double EndY = 0, // End Y coordinate for drag operations
    int Delta = 0, // Scroll delta
    string? Token = null, // Session token
    long Size = 0, // File size for file transfer
    int Sequence = 0, // Sequence number for ordered messages
    string? Hash = null, // File hash for verification
    string? Data = null, // Additional data (base64 encoded) for updates, clipboard, and file transfers
    DeviceInfo[]? Devices = null, // List of connected devices
    bool FixedPassword = false, // Indicates device uses persistent password
    bool Online = false, // Indicates device online status
    DeviceDetails? Details = null, // Detailed device information
    string? PreviousToken = null, // Previous token for refresh operations
    bool Managed = false, // Indicates if device has been claimed by tenant/technician
    ManagedCommand? Command = null, // Managed action command (restart/update/etc)
    ManagedReport? Report = null // Managed command result/audit report
);
