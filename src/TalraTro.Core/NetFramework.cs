#if NETFRAMEWORK
// The .NET members Core calls that .NET Framework 4.8 lacks and no package supplies, for the net48
// build that runs under Mono. Only what the code calls is here.
using System.Diagnostics;
using System.Formats.Asn1;
using System.Net;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace TalraTro.Core
{
    static class NetFramework
    {
        extension(double)
        {
            public static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);
        }

        extension(HttpStatusCode)
        {
            public static HttpStatusCode TooManyRequests => (HttpStatusCode)429;
        }

        extension(ClientWebSocketOptions options)
        {
            /// <summary>.NET Framework's socket has no pong deadline; KeepAliveInterval still sends its pings.</summary>
            public TimeSpan KeepAliveTimeout { set { } }
        }

        extension(WebSocket socket)
        {
            public Task SendAsync(ReadOnlyMemory<byte> buffer, WebSocketMessageType type, bool endOfMessage, CancellationToken ct) =>
                socket.SendAsync(Segment(buffer), type, endOfMessage, ct);

            public async ValueTask<ValueWebSocketReceiveResult> ReceiveAsync(Memory<byte> buffer, CancellationToken ct)
            {
                var result = await socket.ReceiveAsync(Segment(buffer), ct);
                return new(result.Count, result.MessageType, result.EndOfMessage);
            }
        }

        static ArraySegment<byte> Segment(ReadOnlyMemory<byte> buffer) =>
            MemoryMarshal.TryGetArray(buffer, out var segment) ? segment : new(buffer.ToArray());

        extension(File)
        {
            /// <summary>A file this call creates gets UnixCreateMode before anything is written to it.</summary>
            public static FileStream Open(string path, FileStreamOptions options)
            {
                var created = options.UnixCreateMode is not null && !File.Exists(path);
                var stream = new FileStream(path, options.Mode, options.Access, options.Share);
                try { if (created) File.SetUnixFileMode(path, options.UnixCreateMode!.Value); }
                catch { stream.Dispose(); throw; }
                return stream;
            }
        }

        extension(RSA rsa)
        {
            /// <summary>Imports the PEM's PUBLIC KEY (SubjectPublicKeyInfo) block; text around it is ignored.</summary>
            public void ImportFromPem(string pem)
            {
                const string begin = "-----BEGIN PUBLIC KEY-----", end = "-----END PUBLIC KEY-----";
                var start = pem.IndexOf(begin, StringComparison.Ordinal);
                var stop = start < 0 ? -1 : pem.IndexOf(end, start, StringComparison.Ordinal);
                if (stop < 0) throw new ArgumentException("No PUBLIC KEY block in the PEM text.");
                start += begin.Length;
                var info = new AsnReader(Convert.FromBase64String(pem.Substring(start, stop - start)), AsnEncodingRules.DER).ReadSequence();
                info.ReadSequence();
                var key = new AsnReader(info.ReadBitString(out _), AsnEncodingRules.DER).ReadSequence();
                rsa.ImportParameters(new RSAParameters { Modulus = Unsigned(key.ReadIntegerBytes()), Exponent = Unsigned(key.ReadIntegerBytes()) });
            }
        }

        /// <summary>DER integers carry a leading zero byte when the top bit is set; RSAParameters take none.</summary>
        static byte[] Unsigned(ReadOnlyMemory<byte> value) => (value.Span[0] == 0 ? value.Slice(1) : value).ToArray();
    }
}

namespace System.IO
{
    sealed class FileStreamOptions
    {
        public FileMode Mode { get; set; } = FileMode.Open;
        public FileAccess Access { get; set; } = FileAccess.Read;
        public FileShare Share { get; set; } = FileShare.Read;
        public UnixFileMode? UnixCreateMode { get; set; }
    }
}

namespace System.Net.WebSockets
{
    readonly record struct ValueWebSocketReceiveResult(int Count, WebSocketMessageType MessageType, bool EndOfMessage);
}

namespace System.Threading
{
    /// <summary>Ticks every period from its start; ticks missed while nobody waits count once.</summary>
    sealed class PeriodicTimer : IDisposable
    {
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly CancellationTokenSource stopped = new();
        readonly TimeSpan period;
        TimeSpan next;

        public PeriodicTimer(TimeSpan period) => next = this.period = period;

        /// <summary>False once the timer is disposed; the caller's token cancels the wait.</summary>
        public async ValueTask<bool> WaitForNextTickAsync(CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            using var wait = CancellationTokenSource.CreateLinkedTokenSource(ct, stopped.Token);
            var delay = next - clock.Elapsed;
            try { if (delay > TimeSpan.Zero) await Task.Delay(delay, wait.Token); }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested) { }
            if (stopped.IsCancellationRequested) return false;
            while (next <= clock.Elapsed) next += period;
            return true;
        }

        public void Dispose() => stopped.Cancel();
    }
}
#endif
