using TalraTro.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace TalraTro.Shared.Pages;

public partial class Home : IAsyncDisposable
{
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
    private bool hostBusy;
    private string? hostName;
    private string? operatorName;
    private string? deviceId;
    private string? secret;
    private string server = "";

    [Parameter]
    public RenderFragment? AccountContent { get; set; }
    private bool sidebarOpen;
    private bool sidebarFocusPending;
    private string deviceSearch = "";
    private string deviceFilter = "all";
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
    /// Owned by this component.
    /// </summary>
    private readonly CancellationTokenSource historyLifetime = new();
    private Task? historyPolling;
    private string viewerStatus = "";
    private string? remoteName;
    private string? hostError;
    private bool viewerBusy;
    private DeviceDetails? remoteDetails;
    private bool viewerActive;
    private bool viewerControl, requestControl;
    private long pendingSize, fileTransferred, fileTotal;
    private bool fileBusy, fileDownload;

    /// <summary>
    /// Device filter shown in the sidebar. A null list gives no rows; a blank or whitespace-only
    /// search matches every device. The filter value "all", or any value other than "online" or
    /// "offline", keeps both states. Example: search " pc " is trimmed to "pc" and matches IDs or
    /// names containing "PC" in any case.
    /// </summary>
    private IEnumerable<DeviceInfo> VisibleDevices => (recent ?? [])
        .Where(device =>
            (deviceSearch.Trim().Length == 0
                || device.DeviceId.Contains(deviceSearch.Trim(), StringComparison.OrdinalIgnoreCase)
                || device.Name.Contains(deviceSearch.Trim(), StringComparison.OrdinalIgnoreCase))
            && (deviceFilter == "online"
                ? device.Available
                : deviceFilter == "offline"
                    ? !device.Available
                    : true));

    private void ChangeSidebar(bool open)
    {
        // Repeating the current state is a no-op, so an already open sidebar does not reload
        // history or re-request focus.
        if (open == sidebarOpen)
        {
            return;
        }

        sidebarOpen = open;
        // Focus is only requested when opening; closing clears any request still pending.
        sidebarFocusPending = open;
        if (open)
        {
            // History reloads on every open without being awaited, so the click handler returns at
            // once.
            _ = LoadAsync();
        }
    }

    private void CloseSidebarOnEscape(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            ChangeSidebar(false);
            // Closes the sidebar on the script side as well as in component state.
            _ = JS.InvokeVoidAsync("talraTroMenu.closeSidebar");
        }
    }

    private IJSObjectReference? module;
    private DotNetObjectReference<Home>? reference;

    protected override void OnInitialized()
    {
        // Re-render whenever the agent reports a change.
        Agent.Changed += AgentChanged;
    }

    private void AgentChanged()
    {
        // Changed may fire off the renderer's context, so StateHasChanged is marshalled through
        // InvokeAsync.
        _ = InvokeAsync(StateHasChanged);
    }
}
