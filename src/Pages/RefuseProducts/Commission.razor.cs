/*
 * Renders a page, open at its route only to signed-in users in the System Admin role, showing
 * nothing but a MudBlazor breadcrumb trail from Home to Commission.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Collections.Generic;

namespace DorsaBex.UI.Pages.RefuseProducts
{
    [Authorize]
    [Authorize(Roles = "System Admin")]
    [Route("/refuseproducts/commission")]
    public class Commission : ComponentBase
    {
        private List<BreadcrumbItem> _breadcrumbs = new List<BreadcrumbItem>
        {
            new("Home", "/"),
            new("Commission", "", true),
        };

        /// <summary>
        /// The sequence numbers are fixed literals so Blazor's diff matches frames across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<MudBreadcrumbs>(1);
            builder.AddComponentParameter(2, "Items", _breadcrumbs);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
