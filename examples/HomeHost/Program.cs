// The smallest host for the Home page, doing the native app's part: it renders Home with NativeApp,
// the relay (--server) and the operator login (--username, --password) from its command line, and
// registers the AgentClient that Home injects, over the drawn stand-in screen in stubs/Screen.
using TalraTro.Core;
using TalraTro.HomeHost;

var builder = WebApplication.CreateBuilder(args);
// The library's script is served from its static web assets in every environment.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddSingleton(new AgentClient(new DrawnScreen(), builder.Configuration["state-directory"]));
var app = builder.Build();
app.UseStaticFiles();
app.UseAntiforgery();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
