/*
 * Blazor component code-behind taking a single Name string parameter from its parent.
 */
using Microsoft.AspNetCore.Components;

namespace TalraTro.Shared
{
    public class DeskIcon : ComponentBase
    {
        [Parameter]
        public string Name { get; set; }
    }
}
