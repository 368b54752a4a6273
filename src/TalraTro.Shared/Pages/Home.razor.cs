/*
 * Code-behind for a Blazor page that, in the native app, signs an operator in to a relay, connects
 * the shared host agent, lists the relay's devices and opens a viewer session to a chosen device.
 * Setup runs in OnInitializedAsync only when NativeApp is set: it signs in with any saved login,
 * connects the agent and calls LoadAsync, which starts the 30-second PollHistory loop. Connect
 * picks a device, and StartViewer replaces any viewer with a new ViewerClient whose Changed events
 * ViewerChanged copies into page fields. SignOut clears the token, which stops polling.
 * DisposeAsync cancels history work, closes the viewer and unhooks the agent event.
 */
using System.Security.Cryptography;
using TalraTro.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace TalraTro.Shared.Pages;

public partial class Home : IAsyncDisposable
{
    /// <summary>
    /// When false, OnInitializedAsync returns at once, so no sign-in, agent connection or device
    /// load happens.
    /// </summary>
    [Parameter]
    public bool NativeApp { get; set; }

    [Parameter]
    public bool CanManageBackups { get; set; }

    [Parameter]
    public EventCallback SendHostFile { get; set; }

    [Parameter]
    public EventCallback<Message> ReceiveHostFile { get; set; }

    [Parameter]
    public EventCallback<string> OpenReceivedFile { get; set; }

    [Parameter]
    public EventCallback<string> OpenDevicePanel { get; set; }

    [Parameter]
    public string? InitialServer { get; set; }

    /// <summary>
    /// Looked up by server address; a null result skips the automatic sign-in.
    /// </summary>
    [Parameter]
    public Func<string, Task<LoginCredentials?>>? LoadSavedLogin { get; set; }

    [Parameter]
    public Func<string, LoginCredentials, Task>? SaveLogin { get; set; }

    [SupplyParameterFromQuery(Name = "id")]
    public string? SelectedId { get; set; }

    [SupplyParameterFromQuery(Name = "passwordResult")]
    public string? PasswordResult { get; set; }

    [SupplyParameterFromQuery(Name = "updateResult")]
    public string? UpdateResult { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;
    [Inject]
    private IJSRuntime JS { get; set; } = default!;
    [Inject]
    private AgentClient Agent { get; set; } = default!;

    // ---- Host dashboard state ----
    private bool ready;
    /// <summary>
    /// True only while OnInitializedAsync signs in, connects the agent and loads devices.
    /// </summary>
    private bool hostBusy;
    private string? hostName;
    private string? operatorName;
    private string? deviceId;
    private string? secret;
    /// <summary>
    /// Relay address used by every sign-in, history and viewer call; filled from InitialServer, or
    /// AgentClient.DefaultServer when that is empty.
    /// </summary>
    private string server = "";

    [Parameter]
    public RenderFragment? AccountContent { get; set; }
    private bool sidebarOpen;
    /// <summary>
    /// Set when the list opens and consumed by the next OnAfterRenderAsync, which moves focus into
    /// it once.
    /// </summary>
    private bool sidebarFocusPending;
    private string deviceSearch = "";
    /// <summary>
    /// "online" and "offline" narrow VisibleDevices; any other value keeps every device.
    /// </summary>
    private string deviceFilter = "all";
    /// <summary>
    /// Used twice: StartViewer sends it as the join secret, and SetFixedPassword gives it to the
    /// local agent.
    /// </summary>
    private string? fixedPassword;
    private string? remoteText;
    private DeviceInfo[]? recent;
    private Message? webDevice;
    private bool historyBusy;
    private bool historyAvailable;
    private string? historyError;
    private string? loginUsername, loginPassword, loginServer, loginToken;
    private bool loginBusy, rememberLogin;
    private string? fileStatus, pendingFile;
    private string? launchStatus, speedStatus;
    private bool speedBusy;
    /// <summary>
    /// Cancelled only in DisposeAsync. Cancelling it ends pending loads and the polling loop, and
    /// its cancelled state keeps LoadAsync from catching the resulting exception.
    /// </summary>
    private readonly CancellationTokenSource historyLifetime = new();
    /// <summary>
    /// LoadAsync starts a new loop only when this is null or completed, so repeated loads do not
    /// stack loops.
    /// </summary>
    private Task? historyPolling;
    private string viewerStatus = "";
    private string? remoteName;
    private string? hostError;
    private bool viewerBusy;
    private DeviceInfo? remoteDetails;
    private bool viewerActive;
    private ViewerClient? viewer;
    private bool viewerControl, requestControl = true;
    private long pendingSize, fileTransferred, fileTotal;
    private bool fileBusy, fileDownload;

    /// <summary>
    /// The search is trimmed and matched case-insensitively against Id or Name, and a blank search
    /// keeps all devices. For example, search " ab " with filter "online" keeps online devices
    /// whose Id or Name contains "ab" in any case.
    /// </summary>
    private IEnumerable<DeviceInfo> VisibleDevices => (recent ?? [])
        .Where(device =>
            (deviceSearch.Trim().Length == 0
                || device.Id.Contains(deviceSearch.Trim(), StringComparison.OrdinalIgnoreCase)
                || device.Name.Contains(deviceSearch.Trim(), StringComparison.OrdinalIgnoreCase))
            && (deviceFilter == "online"
                ? device.Online
                : deviceFilter == "offline"
                    ? !device.Online
                    : true));

    private void ChangeSidebar(bool open)
    {
        // Repeating the current state does nothing, so opening an open list does not trigger
        // another load.
        if (open == sidebarOpen)
        {
            return;
        }

        sidebarOpen = open;
        sidebarFocusPending = open;
        if (open)
        {
            // Not awaited; LoadAsync re-renders with its own result in its finally block.
            _ = LoadAsync();
        }
    }

    private void CloseSidebarOnEscape(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            ChangeSidebar(false);
            // Closes the list on the script side as well as in page state.
            _ = JS.InvokeVoidAsync("talraTroMenu.closeSidebar");
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (sidebarFocusPending)
        {
            sidebarFocusPending = false;
            // Escape closes the list only while focus is inside it.
            await JS.InvokeVoidAsync("talraTroMenu.focusSidebar");
        }
    }

    private IJSObjectReference? module;
    private DotNetObjectReference<Home>? reference;

    protected override void OnInitialized()
    {
        // The agent is shared with other pages, so this handler must be removed in DisposeAsync.
        Agent.Changed += AgentChanged;
    }

    private void AgentChanged()
    {
        // Agent events can arrive outside the renderer's context, so the re-render is marshalled
        // through InvokeAsync.
        _ = InvokeAsync(StateHasChanged);
    }

    protected override async Task OnInitializedAsync()
    {
        if (!NativeApp)
        {
            return;
        }

        server = string.IsNullOrEmpty(InitialServer) ? AgentClient.DefaultServer : InitialServer;
        hostBusy = true;
        try
        {
            if (LoadSavedLogin is not null && await LoadSavedLogin(server) is { } login)
            {
                // A failed sign-in throws into the catch below, leaving ready false and the
                // message in hostError.
                loginToken = await OperatorLogin.SignIn(server, login.Username, login.Password);
                operatorName = hostName = login.Username;
            }

            // The injected agent is shared by every page; only the first one connects it.
            if (Agent.CanHost && !Agent.ConnectionEnabled)
            {
                await Agent.Connect(server, Environment.MachineName);
            }

            ready = true;
            await LoadAsync();
        }
        catch (Exception exception)
        {
            hostError = exception.Message;
        }
        finally
        {
            hostBusy = false;
        }
    }

    /// <summary>
    /// Loads the relay's devices and keeps them fresh every 30 seconds; the refresh stops at its
    /// first failure, which the markup reports until Refresh is used again.
    /// </summary>
    private async Task LoadAsync()
    {
        // A load already in progress wins, and this call returns without waiting for it.
        if (historyBusy)
        {
            return;
        }

        if (loginToken is null)
        {
            historyError = "Sign in to load devices.";
            return;
        }

        historyBusy = true;
        historyError = null;
        try
        {
            recent = await DeviceHistory.Get(server, loginToken, historyLifetime.Token);
            // Refreshes the selected device's details from the new list; if it is no longer
            // listed, the previous details stay.
            remoteDetails = recent.FirstOrDefault(device => device.Id == remoteDetails?.Id) ?? remoteDetails;
            historyAvailable = true;
            if (historyPolling is null || historyPolling.IsCompleted)
            {
                historyPolling = PollHistory(historyLifetime.Token);
            }
        }
        catch (Exception exception) when (!historyLifetime.IsCancellationRequested)
        {
            // Only reached while the page is live; after disposal the exception is not caught here
            // and goes to the caller.
            historyError = exception.Message;
        }
        finally
        {
            historyBusy = false;
            // A load that nothing awaits (opening the list) still shows what it brought.
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task PollHistory(CancellationToken ct)
    {
        // The first refresh comes 30 seconds after the load that started the loop, not
        // immediately.
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(30));
        try
        {
            // Signing out clears the token, which ends the refresh at its next tick.
            while (await timer.WaitForNextTickAsync(ct) && loginToken is { } token)
            {
                // Uses the token captured at this tick, so a sign-out during the request still
                // lets this fetch finish.
                recent = await DeviceHistory.Get(server, token, ct);
                remoteDetails = recent.FirstOrDefault(device => device.Id == remoteDetails?.Id) ?? remoteDetails;
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
        }
        catch (Exception exception)
        {
            // Any other failure ends the loop. The next LoadAsync sees it completed and starts a
            // fresh one.
            historyError = exception.Message;
            await InvokeAsync(StateHasChanged);
        }
    }

    private Task Refresh() => LoadAsync();

    private static string Status(bool online) => online ? "Online" : "Offline";

    private async Task Connect(DeviceInfo device)
    {
        // Choosing a different device closes the current viewer; choosing the same one keeps it
        // open.
        if (viewer is not null && remoteDetails?.Id != device.Id)
        {
            await CloseViewerAsync();
        }

        remoteDetails = device;
        remoteName = device.Name;
        ChangeSidebar(false);
    }

    private async Task StartViewer()
    {
        if (remoteDetails is null || viewerBusy)
        {
            return;
        }

        hostError = null;
        // Runs even for the same device, so no more than one ViewerClient exists at a time.
        await CloseViewerAsync();
        viewerBusy = true;
        viewer = new ViewerClient();
        // Subscribed before Connect so status changes during the connection attempt reach the
        // page.
        viewer.Changed += ViewerChanged;
        try
        {
            // The fixed password is the secret: without it the relay refuses the join.
            await viewer.Connect(server, new Message("join", remoteDetails.Id, fixedPassword, operatorName, Control: requestControl, Token: loginToken));
        }
        catch (Exception exception)
        {
            hostError = exception.Message;
            // Closing also unhooks ViewerChanged and disposes the failed client.
            await CloseViewerAsync();
        }
    }

    private void ViewerChanged()
    {
        if (viewer is { } current)
        {
            viewerActive = current.Active;
            viewerControl = current.Control;
            viewerStatus = current.Status;
            // A refused or ended connection leaves its reason on the page's message line.
            if (!current.Connected)
            {
                hostError = current.Status;
            }

            // Busy while the request waits for the device's consent.
            viewerBusy = current.Connected && !current.Active;
        }

        _ = InvokeAsync(StateHasChanged);
    }

    private async Task CloseViewerAsync()
    {
        var old = viewer;
        // The field is cleared before disposal is awaited, so the page stops referring to the old
        // client at once.
        viewer = null;
        viewerActive = viewerControl = viewerBusy = false;
        viewerStatus = "";
        if (old is not null)
        {
            old.Changed -= ViewerChanged;
            await old.DisposeAsync();
        }
    }

    private async Task QueueRemoteText()
    {
        if (string.IsNullOrEmpty(remoteText))
        {
            return;
        }

        // Text is sent only after the session is active, has control and has shown at least one
        // frame.
        if (viewer is not { Active: true, Control: true, ReceivedFrame: true })
        {
            hostError = "Text needs an open viewer with control of the remote device.";
            return;
        }

        try
        {
            await viewer.Input(new Message("input", Action: "text", Text: remoteText));
            // Cleared only on success, so a failed send leaves the text for another try.
            remoteText = null;
        }
        catch (Exception exception)
        {
            hostError = exception.Message;
        }
    }

    private async Task SetFixedPassword()
    {
        hostError = null;
        try
        {
            // An unset field is sent as an empty string.
            await Agent.SetPassword(fixedPassword ?? "");
        }
        catch (Exception exception)
        {
            hostError = exception.Message;
        }
    }

    private void OpenPasswordReset()
    {
        // Makes a 20-character value from a set that leaves out the look-alike characters I, O, l,
        // 0 and 1. It only fills the field; SetFixedPassword applies it.
        fixedPassword = RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789", 20);
    }

    private async Task DiagnoseServerPasswordAsync()
    {
        // A fresh load runs first so historyError reflects the relay's current answer; if a load
        // is already running, the earlier state is reported.
        await LoadAsync();
        var picked = recent?.FirstOrDefault(device => device.Id == remoteDetails?.Id);
        // Joins four parts with " · ", for example "Relay answered · device 42 is Online · this
        // agent: <agent status> · fixed password set".
        hostError = string.Join(" · ",
            historyError is null ? "Relay answered" : "Relay did not answer: " + historyError,
            picked is null ? "the device is not in the relay's list" : "device " + picked.Id + " is " + Status(picked.Online),
            "this agent: " + Agent.Status,
            Agent.FixedPassword ? "fixed password set" : "no fixed password");
    }

    private void OpenSidebarFromButton(KeyboardEventArgs e)
    {
        if (e.Key == "ArrowDown")
        {
            ChangeSidebar(true);
        }
    }

    private async Task SignOut()
    {
        var token = loginToken;
        // Clearing the token also ends PollHistory at its next tick.
        loginToken = hostName = operatorName = remoteName = null;
        recent = null;
        remoteDetails = null;
        historyAvailable = false;
        await CloseViewerAsync();
        if (token is not null)
        {
            try
            {
                // Uses the captured token, because the field was cleared above.
                await OperatorLogin.SignOut(server, token);
            }
            catch (Exception exception)
            {
                hostError = exception.Message;
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        Agent.Changed -= AgentChanged;
        // Ends pending loads and the polling loop before the viewer is closed.
        historyLifetime.Cancel();
        await CloseViewerAsync();
        reference?.Dispose();
        if (module is not null)
        {
            try
            {
                // The script side may already be gone when the circuit closes, and that exception
                // is ignored.
                await module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }
    }
}
