/*
 * A remote platform that cannot host or control: preparing always fails, capture yields no frame,
 * and input and stopping do nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TalraTro.Core;

public sealed class ViewerOnlyPlatform:IRemotePlatform
{
    public bool CanHost=>false;
    public bool CanControl=>false;
    public string Description=>"يمكنك التحكم بجهاز بعيد. استضافة شاشة هذا الجهاز غير متاحة في هذه النسخة.";
    /// <summary>
    /// Throws NotSupportedException with Description as its message.
    /// </summary>
    public Task Prepare(bool control,CancellationToken ct)=>throw new NotSupportedException(Description);
    /// <summary>
    /// Returns a completed task holding null.
    /// </summary>
    public Task<byte[]?> Capture(CancellationToken ct)=>Task.FromResult<byte[]?>(null);
    public Task Input(Message message,CancellationToken ct)=>Task.CompletedTask;
    public Task Stop()=>Task.CompletedTask;
}
