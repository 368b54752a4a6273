/*
 * Blazor component code-behind that receives a DeviceDetails object and a Name string as
 * parameters set by its parent.
 */
using TalraTro.Core;
using Microsoft.AspNetCore.Components;

namespace TalraTro.Shared
{
    public class DeviceDetailsView : ComponentBase
    {
        [Parameter]
        public DeviceDetails Details { get; set; }
        [Parameter]
        public string Name { get; set; }
    }
}
