/*
 * Renders an icon button inside a tooltip, followed by a temporary drawer anchored at the end edge
 * whose body is the caller's ChildContent. Clicking the button flips _drawerOpen, and the event
 * callback re-renders this component, which passes the new flag to the drawer's Open parameter.
 * When the drawer changes its own open state, OpenChanged writes the value back, so the flag and
 * the drawer stay in step. The drawer instance is captured during rendering and cascaded to the
 * child content.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorsaBex.UI.Components.Actions
{
    [Authorize]
    public class EditItemButton : ComponentBase
    {
        #region Parameters
        #region Public Parameters

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public string Tooltip { get; set; } = "Edit";

        [Parameter]
        public Dictionary<string, object> Attributes { get; set; }
        
        /// <summary>
        /// Not a parameter; it is filled by the reference capture in BuildRenderTree and cascaded
        /// to ChildContent as a MudDrawer.
        /// </summary>
        public MudDrawer _drawerRef { get; set; }

        #endregion Public Parameters

        #region Protected Parameters

        protected bool _drawerOpen = false;

        #endregion Protected Parameters 
        #endregion Parameters

        #region Constructor

        /// <summary>
        /// Parameters are assigned after construction, so Attributes is always null here and the id
        /// and aria-label defaults go into a new dictionary; a dictionary passed by the parent
        /// replaces this one.
        /// </summary>
        public EditItemButton()
        {
            if(Attributes == null)
            {
                Attributes = new Dictionary<string, object>();
            }
            Attributes.Add("id", "btnEditItem");
            Attributes.Add("aria-label", "edit-item");
        }

        #endregion Constructor 

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTooltip>(0);
            builder.AddComponentParameter(1, "Text", Tooltip);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(tooltipBuilder =>
            {
                tooltipBuilder.OpenComponent<MudIconButton>(3);
                // Creating the callback with this as receiver makes the component re-render after
                // ToggleDrawer, which pushes the new _drawerOpen into the drawer.
                tooltipBuilder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDrawer));
                tooltipBuilder.AddComponentParameter(5, "UserAttributes", Attributes);
                tooltipBuilder.AddComponentParameter(6, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                tooltipBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\r\n\r\n");
            builder.OpenComponent<MudDrawer>(8);
            builder.AddComponentParameter(9, "Elevation", 1);
            // The narrower value wins: on an 800px-wide viewport 50vw is 400px, so the drawer is
            // 400px wide.
            builder.AddComponentParameter(10, "Width", "min(500px, 50vw)");
            builder.AddComponentParameter(11, "Class", "pa-4");
            builder.AddComponentParameter(12, "Variant", DrawerVariant.Temporary);
            builder.AddComponentParameter(13, "Anchor", Anchor.End);
            builder.AddComponentParameter(14, "Open", _drawerOpen);
            builder.AddComponentParameter(15, "OpenChanged", EventCallback.Factory.Create<bool>(this, (bool value) =>
            {
                _drawerOpen = value;
            }));
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(drawerBuilder =>
            {
                drawerBuilder.OpenComponent<CascadingValue<MudDrawer>>(17);
                // On the first render the capture has not run yet, so the value cascaded here is
                // null until a later render.
                drawerBuilder.AddComponentParameter(18, "Value", _drawerRef);
                drawerBuilder.AddComponentParameter(19, "ChildContent", (RenderFragment)(cascadeBuilder =>
                {
                    cascadeBuilder.AddContent(20, ChildContent);
                }));
                drawerBuilder.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(21, value =>
            {
                _drawerRef = (MudDrawer)value;
            });
            builder.CloseComponent();
        }

        public async Task ToggleDrawer()
        {
            // Only the flag changes here; the drawer opens or closes on the re-render that the
            // event callback triggers.
            _drawerOpen = !_drawerOpen;
        }
    }
}
