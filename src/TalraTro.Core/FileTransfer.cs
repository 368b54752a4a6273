/*
 * Moves one file at a time between two peers as a stop-and-wait exchange over a message callback.
 * The sender copies the input into a private temporary file and hashes it with SHA-256, then sends
 * a file-offer. The receiver holds the offer until Accept opens a partial file beside the target.
 * Each file-chunk must be acknowledged before the next is sent, and the receiver checks the hash
 * before renaming the partial file. Every public entry point takes the same one-slot semaphore, so
 * all shared fields change under one lock; any message that arrives out of order cancels the
 * transfer on both sides.
 */
namespace TalraTro.Core;

using System.Security.Cryptography;
using System.Globalization;

public sealed class FileTransfer
{
    public const long MaxSize = 100L * 1024 * 1024;
    public const int ChunkSize = 4096;
    private readonly Func<Message, Task> sendMessage;
    private readonly SemaphoreSlim gate = new(1);
    private Message? offer;
    private FileStream? stream;
    private string? temporary;
    private string? destination;
    private bool outgoing;
    private bool accepted;
    private int sequence;
    public FileTransfer(Func<Message, Task> send) { sendMessage = send; Status = "جاهز لنقل الملفات"; }
    public event Action? Changed;
    /// <summary>
    /// An offer is pending only when it came from the peer and has not yet been accepted.
    /// </summary>
    public Message? Pending => outgoing || accepted ? null : offer;
    public bool Busy => offer != null;
    public string Status { get; private set; }
    public long Transferred { get; private set; }
    /// <summary>
    /// Falls back to Transferred once Cleanup clears the offer, so a finished or cancelled transfer
    /// still reports a full or partial total.
    /// </summary>
    public long Total => offer?.Size ?? Transferred;
    public string? CompletedPath { get; private set; }

    public static bool ValidOffer(Message m)
    {
        string n = m.Name ?? "";
        // A 32-hex Id matches Guid format "N" and a 64-hex Hash matches a SHA-256 digest. The name
        // must be non-blank, at most 180 characters, and free of path separators, wildcards,
        // control and format characters, and trailing dots or spaces.
        if (m.Id?.Length != 32 || !m.Id.All(Uri.IsHexDigit) || m.Hash?.Length != 64 || !m.Hash.All(Uri.IsHexDigit) || m.Size is < 0 or > MaxSize
            || string.IsNullOrWhiteSpace(n) || n.Length > 180 || n.EndsWith('.') || n.EndsWith(' ') || n.Any(c => char.IsControl(c) || char.GetUnicodeCategory(c) == UnicodeCategory.Format || "\\/:<>|*?".Contains(c))
            || n is "." or "..") return false;
        string name = n.Split('.')[0].ToUpperInvariant();
        // Only the part before the first dot is checked, so "nul.txt" and "COM1.log" are rejected,
        // while "COM10" passes because its stem has five characters.
        return name is not ("CON" or "PRN" or "AUX" or "NUL") && !(name.Length == 4 && (name.StartsWith("COM") || name.StartsWith("LPT")) && name[3] is >= '0' and <= '9');
    }

    public async Task Offer(Stream input, string name, long size)
    {
        await gate.WaitAsync();
        // Stays false when Busy throws, so the catch does not run Cleanup and wipe the transfer
        // already in progress.
        bool preparing = false;
        try
        {
            if (Busy) throw new InvalidOperationException("انتظر انتهاء نقل الملف الحالي.");
            preparing = true;
            var candidate = new Message("file-offer", Guid.NewGuid().ToString("N"), null, name, null, false, null, 0, 0, null, null, 0, 0, 0, null, size, 0, new string('0', 64), null);
            if (!ValidOffer(candidate)) throw new InvalidDataException("اسم الملف غير صالح أو حجمه يتجاوز 100 MB.");
            string partial = Path.Combine(Path.GetTempPath(), "TalraTro-" + candidate.Id + ".part");
            stream = CreatePrivate(partial);
            temporary = partial;
            var buffer = new byte[65536];
            int count;
            while ((count = await input.ReadAsync(buffer)) > 0)
            {
                // Stops as soon as the input yields more bytes than declared, before writing past
                // the declared size.
                if (stream.Length + count > size) throw new InvalidDataException("تغير حجم الملف أثناء القراءة.");
                await stream.WriteAsync(buffer.AsMemory(0, count));
            }
            if (stream.Length != size) throw new InvalidDataException("حجم الملف لا يطابق البيانات.");
            // Rewinds once so the hash covers the whole copy, then again so SendChunk reads from
            // the first byte.
            stream.Position = 0;
            string hash = Convert.ToHexString(await SHA256.HashDataAsync(stream));
            stream.Position = 0;
            offer = candidate with { Hash = hash };
            // State is set before the offer is sent, so a quick file-accept from the peer finds
            // outgoing already true.
            outgoing = true; accepted = false; sequence = 0; Transferred = 0; CompletedPath = null;
            Status = "بانتظار موافقة الطرف الآخر: " + name;
            await sendMessage(offer); Changed?.Invoke();
        }
        catch
        {
            if (preparing) Cleanup();
            throw;
        }
        finally { input.Dispose(); gate.Release(); }
    }

    public async Task Accept(string path)
    {
        await gate.WaitAsync();
        try
        {
            if (Pending == null) throw new InvalidOperationException("طلب الملف لم يعد متاحًا.");
            string target = Path.GetFullPath(path);
            if (File.Exists(target)) throw new IOException("اختر اسمًا جديدًا؛ الملف الموجود لن يُستبدل.");
            // The partial file sits beside the target and carries the offer Id, so File.Move in
            // Complete renames within one directory.
            string partial = target + "." + offer!.Id + ".part";
            try
            {
                stream = CreatePrivate(partial);
                temporary = partial;
                destination = target;
                accepted = true;
                Status = "جارٍ استقبال " + offer.Name;
                await sendMessage(new Message("file-accept", offer.Id));
                Changed?.Invoke();
            }
            catch { string? id = offer?.Id; Cleanup(); await sendMessage(new Message("file-cancel", id)); throw; }
        }
        finally { gate.Release(); }
    }

    public async Task Handle(Message m)
    {
        await gate.WaitAsync();
        try
        {
            if (m.Kind == "file-offer")
            {
                // Refuses without touching the current state, so a second offer cannot replace a
                // running transfer.
                if (Busy || !ValidOffer(m)) { await sendMessage(new Message("file-cancel", m.Id)); return; }
                offer = m; outgoing = accepted = false; sequence = 0; Transferred = 0; CompletedPath = null;
                Status = "ملف وارد: " + m.Name;
            }
            else if (offer?.Id == m.Id) switch (m.Kind)
            {
                case "file-accept" when outgoing && !accepted: accepted = true; await SendChunk(); break;
                // The ack must echo the sequence of the last chunk sent, so a duplicate or stale
                // ack aborts the transfer.
                case "file-ack" when outgoing && accepted && m.Sequence == sequence: await SendChunk(); break;
                case "file-chunk" when !outgoing && accepted: await ReceiveChunk(m); break;
                case "file-complete" when !outgoing && accepted: await Complete(); break;
                case "file-done" when outgoing && accepted: Cleanup(); Status = "تم إرسال الملف والتحقق منه"; break;
                case "file-cancel": Cleanup(); Status = m.Text ?? "تم إلغاء نقل الملف"; break;
                default: throw new InvalidDataException("تسلسل نقل الملف غير صالح.");
            }
            Changed?.Invoke();
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException or FormatException or CryptographicException)
        {
            string? id = offer?.Id;
            Cleanup(); Status = "تعذر نقل الملف: " + ex.Message;
            if (id != null) await sendMessage(new Message("file-cancel", id));
            Changed?.Invoke();
        }
        finally { gate.Release(); }
    }

    private async Task SendChunk()
    {
        // Runs on the ack after the last chunk, or straight after accept for a zero-byte file.
        if (Transferred == offer!.Size)
        {
            await sendMessage(new Message("file-complete", offer.Id));
            return;
        }
        // A 10000-byte file goes out as 4096, 4096 and 1808 bytes.
        var bytes = new byte[(int)Math.Min(ChunkSize, offer.Size - Transferred)];
        await stream!.ReadExactlyAsync(bytes);
        Transferred += bytes.Length;
        // Pre-increment makes the first chunk sequence 1, which matches ReceiveChunk's sequence +
        // 1 check.
        await sendMessage(new Message("file-chunk", offer.Id, null, null, null, false, null, 0, 0, null, null, 0, 0, 0, null, 0, ++sequence, null, Convert.ToBase64String(bytes)));
        Status = "جارٍ إرسال " + offer!.Name;
    }

    private async Task ReceiveChunk(Message m)
    {
        // 5464 is the Base64 length of 4096 bytes: ceil(4096 / 3) * 4 = 1366 * 4.
        if (m.Sequence != sequence + 1 || m.Data == null || m.Data.Length > 5464)
            throw new InvalidDataException("جزء الملف غير صالح.");
        var bytes = Convert.FromBase64String(m.Data);
        if (bytes.Length is < 1 or > ChunkSize || Transferred + bytes.Length > offer!.Size)
            throw new InvalidDataException("حجم جزء الملف غير صالح.");
        await stream!.WriteAsync(bytes);
        Transferred += bytes.Length;
        sequence++;
        // Echoes the new sequence, which the sender compares with its own before sending more.
        await sendMessage(new Message("file-ack", offer.Id, null, null, null, false, null, 0, 0, null, null, 0, 0, 0, null, 0, sequence));
    }

    private async Task Complete()
    {
        if (Transferred != offer!.Size) throw new InvalidDataException("الملف غير مكتمل.");
        // Flushes and rewinds so the hash reads every byte written.
        await stream!.FlushAsync();
        stream.Position = 0;
        string actual = Convert.ToHexString(await SHA256.HashDataAsync(stream));
        if (!string.Equals(actual, offer.Hash, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("فشل التحقق من سلامة الملف.");
        stream.Dispose(); stream = null;
        // Temporary is cleared only after a successful move, so Cleanup does not delete the saved
        // file. If the move fails, the catch in Handle removes the partial file.
        File.Move(temporary!, destination!);
        temporary = null;
        CompletedPath = destination;
        var id = offer.Id;
        Cleanup(); Status = "تم حفظ الملف والتحقق منه";
        await sendMessage(new Message("file-done", id));
    }

    public async Task Cancel()
    {
        await gate.WaitAsync();
        // The peer is told only if a transfer existed.
        try { var id = offer?.Id; Cleanup(); Status = "تم إلغاء نقل الملف"; if (id != null) await sendMessage(new Message("file-cancel", id)); Changed?.Invoke(); }
        finally { gate.Release(); }
    }

    public async Task Reset()
    {
        await gate.WaitAsync();
        // Unlike Cancel, this sends nothing to the peer.
        try { Cleanup(); Status = "جاهز لنقل الملفات"; Changed?.Invoke(); }
        finally { gate.Release(); }
    }

    /// <summary>
    /// Transferred and sequence are left as they were. Total and the progress display keep showing
    /// the last values until the next offer resets them.
    /// </summary>
    private void Cleanup()
    {
        stream?.Dispose(); stream = null;
        if (temporary != null) File.Delete(temporary);
        temporary = destination = null;
        offer = null; accepted = false;
    }

    /// <summary>
    /// CreateNew fails if the file already exists. On non-Windows systems the file is created
    /// readable and writable by its owner only, and no other handle may share it.
    /// </summary>
    private static FileStream CreatePrivate(string path) => File.Open(path, new FileStreamOptions
    {
        Mode = FileMode.CreateNew,
        Access = FileAccess.ReadWrite,
        Share = FileShare.None,
        UnixCreateMode = OperatingSystem.IsWindows() ? null : UnixFileMode.UserRead | UnixFileMode.UserWrite
    });
}
