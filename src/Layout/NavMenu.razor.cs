/*
 * Renders the side navigation menu: a Home link shown to every user and sections that
 * AuthorizeView shows only to users in the listed roles. The component subscribes to
 * NavigationManager location changes in OnInitialized and unsubscribes in Dispose. On each change
 * it resets the ErrorBoundary handed down by MainLayout and re-renders. That re-render
 * re-evaluates whether the refuse product group is expanded for the new URI.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace DorsaBex.UI.Layout
{
    /// <summary>
    /// Marks the menu as requiring authorization; individual sections are further filtered by role
    /// below.
    /// </summary>
    [Authorize]
    public class NavMenu : ComponentBase, IDisposable
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Set by MainLayout from its captured reference; when null, navigation only re-renders the
        /// menu.
        /// </summary>
        [Parameter]
        public ErrorBoundary? ErrorBoundary { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // MudNavMenu sits inside a plain div; the closing calls at the end close the component
            // first and then this element, matching the open order.
            builder.OpenElement(0, "div");
            builder.OpenComponent<MudNavMenu>(2);
            builder.AddAttribute(3, "ChildContent", new RenderFragment(navMenu =>
            {
                navMenu.OpenComponent<MudNavLink>(4);
                navMenu.AddComponentParameter(5, "id", "lnkNavHome");
                navMenu.AddComponentParameter(6, "Href", "/");
                // All makes Home active only on the exact root path; with Prefix, the root would
                // match every page.
                navMenu.AddComponentParameter(7, "Match", NavLinkMatch.All);
                navMenu.AddAttribute(8, "ChildContent", new RenderFragment(homeLink =>
                {
                    homeLink.AddContent(9, "Home");
                }));
                navMenu.CloseComponent();

                navMenu.OpenComponent<AuthorizeView>(11);
                // Rendered only for users in the System Admin role.
                navMenu.AddComponentParameter(12, "Roles", "System Admin");
                navMenu.AddAttribute(13, "ChildContent", new RenderFragment<AuthenticationState>(context => refuseSection =>
                {
                    refuseSection.OpenComponent<MudNavGroup>(14);
                    refuseSection.AddComponentParameter(15, "id", "ddlRefuseManage");
                    refuseSection.AddComponentParameter(16, "Title", "Refuse product management");
                    // Computed at render time from the current URI, and re-rendered by
                    // OnLocationChanged, so the group opens when the user navigates into
                    // refuseproducts pages. For example, a URI ending in /refuseproducts/retailfee
                    // gives true.
                    refuseSection.AddComponentParameter(17, "Expanded", IsSelectedSection("refuseproducts"));
                    refuseSection.AddAttribute(18, "ChildContent", new RenderFragment(refuseGroup =>
                    {
                        refuseGroup.OpenComponent<MudNavLink>(19);
                        refuseGroup.AddComponentParameter(20, "id", "lnkNavSupplierPrices");
                        refuseGroup.AddComponentParameter(21, "Href", "/refuseproducts/supplierprices");
                        // Prefix keeps Supplier prices highlighted on subpaths under
                        // /refuseproducts/supplierprices, while the sibling links use All and
                        // match only their exact path.
                        refuseGroup.AddComponentParameter(22, "Match", NavLinkMatch.Prefix);
                        refuseGroup.AddAttribute(23, "ChildContent", new RenderFragment(link =>
                        {
                            link.AddContent(24, "Supplier prices");
                        }));
                        refuseGroup.CloseComponent();

                        refuseGroup.OpenComponent<MudNavLink>(26);
                        refuseGroup.AddComponentParameter(27, "id", "lnkNavRefuseTypes");
                        refuseGroup.AddComponentParameter(28, "Href", "/refuseproducts/refusetypes");
                        refuseGroup.AddComponentParameter(29, "Match", NavLinkMatch.All);
                        refuseGroup.AddAttribute(30, "ChildContent", new RenderFragment(link =>
                        {
                            link.AddContent(31, "Refuse types");
                        }));
                        refuseGroup.CloseComponent();

                        refuseGroup.OpenComponent<MudNavLink>(33);
                        refuseGroup.AddComponentParameter(34, "id", "lnkNavRetailFee");
                        refuseGroup.AddComponentParameter(35, "Href", "/refuseproducts/retailfee");
                        refuseGroup.AddComponentParameter(36, "Match", NavLinkMatch.All);
                        refuseGroup.AddAttribute(37, "ChildContent", new RenderFragment(link =>
                        {
                            link.AddContent(38, "Retail fee");
                        }));
                        refuseGroup.CloseComponent();

                        refuseGroup.OpenComponent<MudNavLink>(40);
                        refuseGroup.AddComponentParameter(41, "id", "lnkNavRefuseCommision");
                        refuseGroup.AddComponentParameter(42, "Href", "/refuseproducts/commission");
                        refuseGroup.AddComponentParameter(43, "Match", NavLinkMatch.All);
                        refuseGroup.AddAttribute(44, "ChildContent", new RenderFragment(link =>
                        {
                            link.AddContent(45, "Commission");
                        }));
                        refuseGroup.CloseComponent();
                    }));
                    refuseSection.CloseComponent();
                }));
                navMenu.CloseComponent();

                navMenu.OpenComponent<AuthorizeView>(47);
                navMenu.AddComponentParameter(48, "Roles", "System Admin");
                navMenu.AddAttribute(49, "ChildContent", new RenderFragment<AuthenticationState>(context => userSection =>
                {
                    userSection.OpenComponent<MudNavLink>(50);
                    userSection.AddComponentParameter(51, "id", "lnkUserManage");
                    userSection.AddComponentParameter(52, "Href", "/users/manageusers");
                    userSection.AddComponentParameter(53, "Match", NavLinkMatch.All);
                    userSection.AddAttribute(54, "ChildContent", new RenderFragment(link =>
                    {
                        link.AddContent(55, "User management");
                    }));
                    userSection.CloseComponent();
                }));
                navMenu.CloseComponent();

                navMenu.OpenComponent<AuthorizeView>(57);
                // AuthorizeView treats comma-separated Roles as alternatives, so users in either
                // role see brokerage management.
                navMenu.AddComponentParameter(58, "Roles", "System Admin,Broker Development Manager");
                navMenu.AddAttribute(59, "ChildContent", new RenderFragment<AuthenticationState>(context => brokerageSection =>
                {
                    brokerageSection.OpenComponent<MudNavLink>(60);
                    brokerageSection.AddComponentParameter(61, "id", "lnkBrokerageManage");
                    brokerageSection.AddComponentParameter(62, "Href", "/brokerages/manage");
                    brokerageSection.AddComponentParameter(63, "Match", NavLinkMatch.All);
                    brokerageSection.AddAttribute(64, "ChildContent", new RenderFragment(link =>
                    {
                        link.AddContent(65, "Brokerage management");
                    }));
                    brokerageSection.CloseComponent();
                }));
                navMenu.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        bool IsSelectedSection(string selectedSection)
        {
            return NavigationManager.Uri.Contains(selectedSection);
        }

        protected override void OnInitialized()
        {
            // This subscription must be matched by the removal in Dispose; NavigationManager
            // outlives the component, so a leftover handler would keep calling into a disposed
            // menu.
            NavigationManager.LocationChanged += OnLocationChanged;
        }

        private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            // Recover clears a caught error so the page navigated to is rendered instead of the
            // error content; this step is skipped when no boundary was passed.
            if (ErrorBoundary is not null)
            {
                ErrorBoundary.Recover();
            }

            // LocationChanged can be raised outside the renderer's synchronization context, so the
            // re-render is dispatched through InvokeAsync.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Called by the framework when the menu is removed, to unsubscribe from LocationChanged.
        /// </summary>
        public void Dispose()
        {
            NavigationManager.LocationChanged -= OnLocationChanged;
        }
    }
}
