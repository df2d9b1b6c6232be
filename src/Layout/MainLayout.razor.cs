/*
 * Builds the main page shell by hand with a RenderTreeBuilder: a MudBlazor app bar, a navigation
 * drawer and a main content area whose routed page Body is wrapped in an ErrorBoundary. The
 * component keeps two pieces of state. The first is the drawer's open flag, which both the app bar
 * button and the drawer itself update. The second is a reference to the ErrorBoundary, captured
 * when the content renders and handed to NavMenu so the menu can reset it. The app bar shows a
 * profile menu with a logout action for authorized users and a login button otherwise, chosen by
 * AuthorizeView from the current authentication state.
 */
using DorsaBex.UI.Components;
using DorsaBex.UI.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using MudBlazor;


namespace DorsaBex.UI.Layout
{
    /// <summary>
    /// Marks the layout as requiring authorization; the AuthorizeView in the app bar separately
    /// decides what to show from the authentication state.
    /// </summary>
    [Authorize]
    public class MainLayout : LayoutComponentBase
    {
        [Inject]
        private NavigationManager NavManager { get; set; }

        /// <summary>
        /// NavMenu receives whatever this holds when the drawer content renders, so it can be null
        /// before the boundary has been created and captured.
        /// </summary>
        ErrorBoundary? _errorBoundary;
        /// <summary>
        /// The drawer starts open; this field is the only source of the drawer's Open parameter.
        /// </summary>
        private bool _drawerOpen = true;

        /// <summary>
        /// Sequence numbers are fixed constants per call site so Blazor's diffing can match frames
        /// between renders; they must not be computed or reordered at runtime.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Rendered with no parameters or content, as a sibling placed before MudLayout rather
            // than inside it.
            builder.OpenComponent<Providers>(0);
            builder.CloseComponent();

            builder.OpenComponent<MudLayout>(2);
            builder.AddAttribute(3, "ChildContent", new RenderFragment(layout =>
            {
                layout.OpenComponent<MudAppBar>(4);
                layout.AddComponentParameter(5, "Elevation", 1);
                layout.AddAttribute(6, "ChildContent", new RenderFragment(appBar =>
                {
                    appBar.OpenComponent<MudIconButton>(7);
                    appBar.AddComponentParameter(8, "id", "btnShowHideSidePanel");
                    appBar.AddComponentParameter(9, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 18h18v-2H3v2zm0-5h18v-2H3v2zm0-7v2h18V6H3z\"/>");
                    appBar.AddComponentParameter(10, "Color", Color.Inherit);
                    appBar.AddComponentParameter(11, "aria-label", "Home");
                    appBar.AddComponentParameter(12, "Edge", Edge.Start);
                    // Creating the callback with this as receiver makes the layout re-render after
                    // DrawerToggle, so the drawer receives the new Open value.
                    appBar.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DrawerToggle));
                    appBar.CloseComponent();

                    appBar.OpenComponent<MudLink>(15);
                    appBar.AddComponentParameter(16, "Href", "/");
                    appBar.AddComponentParameter(17, "Underline", Underline.None);
                    appBar.AddAttribute(18, "ChildContent", new RenderFragment(link =>
                    {
                        link.OpenComponent<MudImage>(19);
                        link.AddComponentParameter(20, "Width", 200);
                        link.AddComponentParameter(21, "Class", "ml-4 mr-4");
                        link.AddComponentParameter(22, "Src", "images/CalrobexLogoWithIcons.svg");
                        link.CloseComponent();
                    }));
                    appBar.CloseComponent();

                    appBar.OpenComponent<MudText>(24);
                    appBar.AddComponentParameter(25, "Typo", Typo.h5);
                    appBar.AddComponentParameter(26, "Class", "ml-3");
                    appBar.AddAttribute(27, "ChildContent", new RenderFragment(title =>
                    {
                        title.AddContent(28, "DorsaBex");
                    }));
                    appBar.CloseComponent();

                    appBar.OpenComponent<MudSpacer>(30);
                    appBar.CloseComponent();

                    appBar.OpenComponent<AuthorizeView>(32);
                    // AuthorizeView calls this fragment with the current authentication state; the
                    // menu label is the identity name, which is null when there is no identity.
                    appBar.AddAttribute(33, "Authorized", new RenderFragment<AuthenticationState>(context => authorized =>
                    {
                        authorized.OpenComponent<MudMenu>(34);
                        authorized.AddComponentParameter(35, "id", "ddlNavbarProfileMenu");
                        authorized.AddComponentParameter(36, "Color", Color.Inherit);
                        authorized.AddComponentParameter(37, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 5.9c1.16 0 2.1.94 2.1 2.1s-.94 2.1-2.1 2.1S9.9 9.16 9.9 8s.94-2.1 2.1-2.1m0 9c2.97 0 6.1 1.46 6.1 2.1v1.1H5.9V17c0-.64 3.13-2.1 6.1-2.1M12 4C9.79 4 8 5.79 8 8s1.79 4 4 4 4-1.79 4-4-1.79-4-4-4zm0 9c-2.67 0-8 1.34-8 4v3h16v-3c0-2.66-5.33-4-8-4z\"/>");
                        authorized.AddComponentParameter(38, "EndIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7 10l5 5 5-5z\"/>");
                        authorized.AddComponentParameter(39, "Label", context.User.Identity?.Name);
                        authorized.AddAttribute(40, "ChildContent", new RenderFragment(menu =>
                        {
                            menu.OpenComponent<MudMenuItem>(41);
                            menu.AddAttribute(42, "ChildContent", new RenderFragment(profileItem =>
                            {
                                profileItem.OpenComponent<MudLink>(43);
                                profileItem.AddComponentParameter(44, "id", "lnkProfileMyProfile");
                                profileItem.AddComponentParameter(45, "Href", "/users/my-profile");
                                profileItem.AddAttribute(46, "ChildContent", new RenderFragment(profileLink =>
                                {
                                    profileLink.AddContent(47, "My profile");
                                }));
                                profileItem.CloseComponent();
                            }));
                            menu.CloseComponent();

                            menu.OpenComponent<MudMenuItem>(49);
                            menu.AddComponentParameter(50, "id", "lnkProfileLogout");
                            // Logout runs through BeginSignOut rather than an Href, so it goes
                            // through the authentication logout navigation instead of a plain
                            // link.
                            menu.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, BeginSignOut));
                            menu.AddAttribute(52, "ChildContent", new RenderFragment(logoutItem =>
                            {
                                logoutItem.OpenComponent<MudLink>(53);
                                logoutItem.AddAttribute(54, "ChildContent", new RenderFragment(logoutLink =>
                                {
                                    logoutLink.AddContent(55, "Logout");
                                }));
                                logoutItem.CloseComponent();
                            }));
                            menu.CloseComponent();
                        }));
                        authorized.CloseComponent();
                    }));
                    // Rendered in place of the profile menu when the user is not authorized.
                    appBar.AddAttribute(56, "NotAuthorized", new RenderFragment<AuthenticationState>(context => notAuthorized =>
                    {
                        notAuthorized.OpenComponent<MudButton>(57);
                        notAuthorized.AddComponentParameter(58, "id", "btnLogin");
                        notAuthorized.AddComponentParameter(59, "Variant", Variant.Text);
                        notAuthorized.AddComponentParameter(60, "StartIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,7L9.6,8.4l2.6,2.6H2v2h10.2l-2.6,2.6L11,17l5-5L11,7z M20,19h-8v2h8c1.1,0,2-0.9,2-2V5c0-1.1-0.9-2-2-2h-8v2h8V19z\"/></g>");
                        notAuthorized.AddComponentParameter(61, "Color", Color.Inherit);
                        notAuthorized.AddComponentParameter(62, "aria-label", "Login");
                        notAuthorized.AddComponentParameter(63, "Edge", "Edge.End");
                        notAuthorized.AddComponentParameter(64, "Href", "/");
                        notAuthorized.AddAttribute(65, "ChildContent", new RenderFragment(loginButton =>
                        {
                            loginButton.AddContent(66, "LOGIN");
                        }));
                        notAuthorized.CloseComponent();
                    }));
                    appBar.CloseComponent();
                }));
                layout.CloseComponent();

                layout.OpenComponent<MudDrawer>(68);
                layout.AddComponentParameter(69, "ClipMode", DrawerClipMode.Always);
                layout.AddComponentParameter(70, "Elevation", 2);
                // Open flows into the drawer, and OpenChanged writes the drawer's own changes back
                // into _drawerOpen; without that, the next render would push the stale value back
                // onto the drawer.
                layout.AddComponentParameter(71, "Open", _drawerOpen);
                layout.AddComponentParameter(72, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => { _drawerOpen = value; }));
                layout.AddAttribute(73, "ChildContent", new RenderFragment(drawer =>
                {
                    drawer.OpenComponent<NavMenu>(74);
                    drawer.AddComponentParameter(75, "ErrorBoundary", _errorBoundary);
                    drawer.CloseComponent();
                }));
                layout.CloseComponent();

                layout.OpenComponent<MudMainContent>(77);
                layout.AddComponentParameter(78, "Class", "mt-16 pa-4");
                layout.AddAttribute(79, "ChildContent", new RenderFragment(mainContent =>
                {
                    // Catches unhandled exceptions from the routed page Body and shows
                    // ErrorContent instead until Recover is called, which NavMenu does on each
                    // navigation.
                    mainContent.OpenComponent<ErrorBoundary>(80);
                    mainContent.AddAttribute(81, "ChildContent", new RenderFragment(body =>
                    {
                        body.AddContent(82, Body);
                    }));
                    // The exception argument is not used; every error shows the same GenericError
                    // component.
                    mainContent.AddAttribute(83, "ErrorContent", new RenderFragment<Exception>(exception => errorContent =>
                    {
                        errorContent.OpenComponent<GenericError>(84);
                        errorContent.CloseComponent();
                    }));
                    // Stores the rendered ErrorBoundary instance in _errorBoundary so later
                    // renders can pass it to NavMenu.
                    mainContent.AddComponentReferenceCapture(85, value => _errorBoundary = (ErrorBoundary)value);
                    mainContent.CloseComponent();
                }));
                layout.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Called from the app bar button, after which the EventCallback re-render passes the
        /// flipped value to the drawer. For example, an open value of true becomes false and the
        /// drawer closes.
        /// </summary>
        void DrawerToggle()
        {
            _drawerOpen = !_drawerOpen;
        }

        /// <summary>
        /// Starts sign-out by navigating to the authentication/logout route through the WebAssembly
        /// authentication NavigateToLogout extension; does nothing when NavManager is null.
        /// </summary>
        private void BeginSignOut()
        {
            if (NavManager is not null)
            {
                NavManager.NavigateToLogout("authentication/logout");
            }
        }
    }
}
