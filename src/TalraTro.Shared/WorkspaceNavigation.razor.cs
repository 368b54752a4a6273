/*
 * Blazor component code-behind that receives a CurrentPath string and a CanManageBackups flag as
 * parameters from its parent.
 */
using Microsoft.AspNetCore.Components;

namespace TalraTro.Shared
{
    public class WorkspaceNavigation : ComponentBase
    {
        [Parameter]
        public string CurrentPath { get; set; }
        [Parameter]
        public bool CanManageBackups { get; set; }
    }
}
