using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using TalraTro.Core;
using TalraTro.Shared;
using System.Net.Http;

namespace TalraTro.Shared
{
    /// <summary>
    /// Gathers the namespace imports shared by the components here. Execute has an empty body, so
    /// calling it has no effect.
    /// </summary>
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
