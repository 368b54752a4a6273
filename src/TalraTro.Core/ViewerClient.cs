/*
 * Runs the viewer side of a relayed remote session over a WebSocket. Connect validates and sends a
 * join request, then a background receive loop applies status messages. That loop passes screen
 * frames and file messages on only after a "started" message makes the session active. When the
 * loop ends, the flags are cleared, the peer is disposed and transfers are reset; DisposeAsync
 * cancels the shared lifetime token and awaits that cleanup.
 */
using System.Net.WebSockets;
using System.Text.Json;

namespace TalraTro.Core;

public sealed class ViewerClient : IAsyncDisposable {
  public string Status { get; private set; } = "جاهز للاتصال";
  public bool Active { get; private set; }
  public bool Control { get; private set; }
  public bool ReceivedFrame { get; private set; }
  public bool Connected => peer?.Socket.State==WebSocketState.Open;
  public DeviceDetails? Details { get; private set; }
  public event Action? Changed;
  public event Action<ViewerClient, byte[]>? Frame;
  public FileTransfer Files { get; }
  private Peer? peer;
  private Task? receiving;
  private readonly CancellationTokenSource lifetime=new();
  private bool requestedControl;
  public ViewerClient() {
    // File transfers send through the peer only while the session is approved; otherwise the send
    // delegate throws.
    Files=new FileTransfer(message =>
      Active&&peer is not null ? peer.Send(message,lifetime.Token) :
      throw new InvalidOperationException("موافقة العميل مطلوبة قبل نقل الملفات."));
    Files.Changed+=()=>Changed?.Invoke();
  }

  public async Task Connect(string server, Message request) {
    var uri=AgentClient.RelayUri(server);
    // Each instance connects once: a second Connect, or a Connect after disposal, throws, so
    // reconnecting needs a new ViewerClient.
    if(peer!=null||lifetime.IsCancellationRequested)
      throw new InvalidOperationException("أنشئ جلسة جديدة لإعادة الاتصال.");
    // Requires a join message with a 9-digit id, a secret of 12 to 128 characters, a non-blank
    // name of at most 80 characters and a non-empty token.
    if(request.Kind!="join"||request.Id is not {Length:9} id||!id.All(char.IsAsciiDigit)||
       request.Secret is not {Length:>=12 and <=128}||string.IsNullOrWhiteSpace(request.Name)||request.Name.Length>80||
       string.IsNullOrEmpty(request.Token))
      throw new ArgumentException("أدخل معرّف الجهاز ورمز الاتصال وسجّل الدخول أولًا.");
    requestedControl=request.Control;
    var socket=new ClientWebSocket();
    peer=new Peer(socket);
    socket.Options.KeepAliveInterval=TimeSpan.FromSeconds(20);
    socket.Options.KeepAliveTimeout=TimeSpan.FromSeconds(20);
    using var deadline=CancellationTokenSource.CreateLinkedTokenSource(lifetime.Token);
    deadline.CancelAfter(TimeSpan.FromSeconds(15));
    await socket.ConnectAsync(uri,deadline.Token);
    await peer.Send(request,deadline.Token);
    Status="بانتظار موافقة العميل…";
    receiving=Task.Run(Receive);
    Changed?.Invoke();
  }
  public Task Input(Message message) {
    if(!Active||!Control||!ReceivedFrame||peer is null||!Protocol.ValidInput(message))
      throw new InvalidOperationException("التحكم يحتاج جلسة موافقًا عليها وصورة مستلمة وأمرًا صالحًا.");
    return peer.Send(message,lifetime.Token);
  }

  private async Task Receive() {
    try {
      while(!lifetime.IsCancellationRequested) {
        var (message,frame)=await Protocol.Receive(peer!.Socket,lifetime.Token);
        if(frame is not null) { if(Active) { ReceivedFrame=true; Frame?.Invoke(this,frame); } continue; }
        if(message is null) break;
        // Frames can arrive before the approval response. Do not show
        // a remote screen that has not been approved, including a file-upload race.
        if(message.Kind.StartsWith("file-",StringComparison.Ordinal)&&Active) await Files.Handle(message);
        else if(!ApplyMessage(message)) return;
        else Changed?.Invoke();
      }
      Status="انقطع اتصال العميل";
    } catch(OperationCanceledException) when(lifetime.IsCancellationRequested) {}
    catch(Exception ex) when(ex is WebSocketException or IOException or JsonException or ObjectDisposedException) { Status="تعذر الاتصال: "+ex.Message; }
    finally {
      Active=Control=ReceivedFrame=false;
      peer?.Dispose();
      await Files.Reset();
      Changed?.Invoke();
    }
  }
  private bool ApplyMessage(Message message) {
    switch(message.Kind) {
      case "started":
        Active=true;
        // Control needs both the viewer's request and the host's grant, so a view-only request
        // keeps Control false even if the host grants it.
        Control=requestedControl&&message.Control;
        Details=message.Details;
        Status=Control?"متصل — التحكم داخل TalraTro":"متصل — عرض الشاشة فقط";
        break;
      case "waiting": Status=message.Text??"بانتظار الموافقة"; break;
      case "error" or "ended":
        Status=message.Text??"انتهت الجلسة";
        // Returning false makes Receive exit without overwriting this status with the disconnect
        // text, while its finally block still tears the session down.
        return false;
    }
    return true;
  }
  public async ValueTask DisposeAsync() {
    lifetime.Cancel();
    peer?.Dispose();
    // If Receive was started, awaiting it runs its finally cleanup, which includes Files.Reset;
    // otherwise transfers are reset here directly.
    if(receiving is not null) await receiving; else await Files.Reset();
  }
}
