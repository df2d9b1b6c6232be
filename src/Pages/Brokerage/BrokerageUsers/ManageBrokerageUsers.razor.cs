/*
 * Renders an admin page, built by hand as a render tree, that lists the users of one brokerage in
 * a server-paged MudBlazor table. The page has a search box, a key-contacts switch, an add drawer,
 * and per-row edit, deactivate and reinstate actions. The table gets every page through
 * ServerReload, which posts the shared paging, sort and filter fields and also refetches the
 * brokerage, so the heading and the brokerage-active checks stay current. Search, the switch, the
 * drawers and the confirm dialog change those fields or server state, then call ReloadServerData
 * on the captured _table reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MudBlazor;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Calrobex.Data.Repositories.Models;
using Calrobex.UI.Components.Components.EFConfirmationDialog;
using DorsaBex.Contracts.Common;
using System.Net.Http.Json;
using DorsaBex.Contracts.Shared;
using DorsaBex.Contracts.Features.Brokers.GetAllBrokerageUsers.V1;
using DorsaBex.Contracts.Features.Brokerage.GetBrokerage.V1;
using DorsaBex.Contracts.Features.Brokers.SetIsActiveBrokerageUser.V1;
using DorsaBex.UI.Components.BrokerageUserManagement;
namespace DorsaBex.UI.Pages.Brokerage.BrokerageUsers
{
    /// <summary>
    /// Both attributes apply, so a visitor must be signed in and hold one of the two roles. The
    /// guid constraint means a route segment that is not a guid never reaches this page.
    /// </summary>
    [Authorize]
    [Authorize(Roles = "System Admin,Broker Development Manager")]
    [Route("/brokerage/manageBrokerageUsers/{DomainId:guid}")]
    public class ManageBrokerageUsers : ComponentBase
    {
        /// <summary>
        /// Same role list as the page attribute; the AuthorizeView wrappers in the toolbar and
        /// header use it, so a change to either list should be made in both places.
        /// </summary>
        private const string EditorRoles = "System Admin,Broker Development Manager";

        /// <summary>
        /// These constants hold inner SVG markup passed as the Icon, StartIcon and AdornmentIcon
        /// parameters of MudBlazor components, which render them inside an svg element.
        /// </summary>
        private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
        private const string AddBrokerIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm-9-2V7H4v3H1v2h3v3h2v-3h3v-2H6zm9 4c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";
        private const string DeactivateIcon = "<rect fill=\"none\" height=\"24\" width=\"24\"/><g><path d=\"M8.65,5.82C9.36,4.72,10.6,4,12,4c2.21,0,4,1.79,4,4c0,1.4-0.72,2.64-1.82,3.35L8.65,5.82z M20,17.17 c-0.02-1.1-0.63-2.11-1.61-2.62c-0.54-0.28-1.13-0.54-1.77-0.76L20,17.17z M21.19,21.19L2.81,2.81L1.39,4.22l8.89,8.89 c-1.81,0.23-3.39,0.79-4.67,1.45C4.61,15.07,4,16.1,4,17.22V20h13.17l2.61,2.61L21.19,21.19z\"/></g>";
        private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string ReinstateIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M13,8c0-2.21-1.79-4-4-4S5,5.79,5,8s1.79,4,4,4S13,10.21,13,8z M15,10v2h3v3h2v-3h3v-2h-3V7h-2v3H15z M1,18v2h16v-2 c0-2.66-5.33-4-8-4S1,15.34,1,18z\"/></g>";

        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private ISnackbar SnackbarService { get; set; }
        [Inject] private IHttpClientFactory HttpClientFactory { get; set; }
        /// <summary>
        /// Set by the reference capture at the end of BuildRenderTree and null before the first
        /// render; every handler that refreshes the list calls ReloadServerData on it.
        /// </summary>
        private MudTable<GetAllBrokerageUsersResponse> _table;
        /// <summary>
        /// Last applied name filter, sent as NameContains. OnSearch stores only trimmed terms
        /// longer than two characters, and empty means no filter.
        /// </summary>
        private string _searchString = string.Empty;
        /// <summary>
        /// Last page and match count returned to the table by ServerReload; both are reset to empty
        /// and zero when a load throws.
        /// </summary>
        private IEnumerable<GetAllBrokerageUsersResponse> _pagedData;
        private int _totalItems;
        /// <summary>
        /// The last crumb is disabled with an empty link because it stands for the current page.
        /// </summary>
        private List<BreadcrumbItem> _breadcrumbs = new List<BreadcrumbItem>
        {
            new BreadcrumbItem("Home", href: "/"),
            new BreadcrumbItem("Brokerage management", href: "/brokerages/manage"),
            new BreadcrumbItem("Manage broker users", disabled: true, href: ""),
        };

        /// <summary>
        /// Null until the first ServerReload fills it. A null or inactive brokerage hides the add
        /// drawer and the reactivate actions; _brokerageName is the heading text taken from it.
        /// </summary>
        private GetBrokerageResponse _brokerage;
        private string _brokerageName;

        /// <summary>
        /// Flipped by the toolbar switch and sent as KeyContactsOnly on every load.
        /// </summary>
        private bool _keyContactsOnly { get; set; }
        /// <summary>
        /// Sent as OrSearch; OnSearch sets it true while a term is applied and false when it clears
        /// the term.
        /// </summary>
        private bool _search = false;

        /// <summary>
        /// Bound from the route; ServerReload sends it as the brokerage filter and in the brokerage
        /// lookup URL, and it is passed to the add drawer.
        /// </summary>
        [Parameter]
        public Guid DomainId { get; set; }

        /// <summary>
        /// Builds the title, breadcrumbs, brokerage-name heading and the user table; toolbar,
        /// header and rows come from the helper methods below. Sequence numbers are constants fixed
        /// per call site so the renderer can match frames between renders; a new call needs its own
        /// number that is not used elsewhere in the same fragment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, "Brokerage User Management");
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudBreadcrumbs>(4);
            builder.AddComponentParameter(5, "Items", _breadcrumbs);
            builder.CloseComponent();

            builder.OpenComponent<MudText>(7);
            builder.AddComponentParameter(8, "id", "txtBrokerageName");
            builder.AddComponentParameter(9, "Typo", Typo.h1);
            builder.AddComponentParameter(10, "Align", Align.Start);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(nameBuilder =>
            {
                // Empty until the brokerage has loaded, or when its lookup returns no data.
                nameBuilder.AddContent(12, _brokerageName);
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTable<GetAllBrokerageUsersResponse>>(14);
            builder.AddComponentParameter(15, "id", "tblBrokerageUserManagement");
            // MudTable calls this on first render, on each page or sort change and on each
            // ReloadServerData, so every one of those triggers a fresh request to the server.
            builder.AddComponentParameter(16, "ServerData", new Func<TableState, CancellationToken, Task<TableData<GetAllBrokerageUsersResponse>>>((state, _) => ServerReload(state)));
            builder.AddComponentParameter(17, "Hover", true);
            builder.AddComponentParameter(18, "Dense", false);
            builder.AddComponentParameter(19, "Striped", true);
            builder.AddComponentParameter(20, "Bordered", false);
            // Greys out rows whose IsActive is explicitly false.
            builder.AddComponentParameter(21, "RowClassFunc", new Func<GetAllBrokerageUsersResponse, int, string>(GetRowClass));
            builder.AddComponentParameter(22, "ToolBarContent", (RenderFragment)BuildToolBar);
            builder.AddComponentParameter(64, "HeaderContent", (RenderFragment)BuildHeader);
            // The row template is called once for each item in the page that ServerReload
            // returned.
            builder.AddComponentParameter(97, "RowTemplate", (RenderFragment<GetAllBrokerageUsersResponse>)(brokerageUser => rowBuilder => BuildRow(rowBuilder, brokerageUser)));
            builder.AddComponentParameter(186, "NoRecordsContent", (RenderFragment)(noRecordsBuilder =>
            {
                noRecordsBuilder.OpenComponent<MudText>(187);
                noRecordsBuilder.AddAttribute(188, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(189, "No matching records found");
                }));
                noRecordsBuilder.CloseComponent();
            }));
            builder.AddComponentParameter(190, "LoadingContent", (RenderFragment)(loadingBuilder =>
            {
                loadingBuilder.OpenComponent<MudText>(191);
                loadingBuilder.AddAttribute(192, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(193, "Loading...");
                }));
                loadingBuilder.CloseComponent();
            }));
            builder.AddComponentParameter(194, "PagerContent", (RenderFragment)(pagerBuilder =>
            {
                pagerBuilder.OpenComponent<MudTablePager>(195);
                pagerBuilder.CloseComponent();
            }));
            // Captures the table instance after it renders; before then _table is null.
            builder.AddComponentReferenceCapture(196, table => _table = (MudTable<GetAllBrokerageUsersResponse>)table);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the search field, the key-contacts switch and either the add drawer or a disabled
        /// add button.
        /// </summary>
        private void BuildToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTextField<string>>(23);
            builder.AddComponentParameter(24, "id", "txtSearchBrokerageUserManagement");
            builder.AddComponentParameter(25, "Immediate", true);
            builder.AddComponentParameter(26, "Clearable", true);
            // Immediate is true, so this fires on each keystroke. The field gets no Value
            // parameter, so it keeps its own text, and OnSearch decides whether a change triggers
            // a reload.
            builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearch));
            builder.AddComponentParameter(28, "Adornment", Adornment.Start);
            builder.AddComponentParameter(29, "AdornmentIcon", SearchIcon);
            builder.AddComponentParameter(30, "AdornmentColor", Color.Dark);
            builder.AddComponentParameter(31, "IconSize", Size.Medium);
            builder.AddComponentParameter(32, "Class", "mt-0");
            builder.AddComponentParameter(33, "MaxLength", 120);
            builder.AddComponentParameter(34, "AutoGrow", true);
            builder.AddComponentParameter(35, "MaxLines", 2);
            builder.AddComponentParameter(36, "Placeholder", "Search");
            builder.CloseComponent();

            builder.OpenComponent<MudSwitch<bool>>(38);
            builder.AddComponentParameter(39, "id", "btnKeyContactsFilter");
            // Binding Value to the field lets the switch show the flipped state after the
            // re-render that follows ToggleKeyContactsOnly.
            builder.AddComponentParameter(40, "Value", _keyContactsOnly);
            builder.AddComponentParameter(41, "Label", "Show Key Contacts Only");
            builder.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<bool>(this, ToggleKeyContactsOnly));
            builder.AddComponentParameter(43, "Color", Color.Primary);
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(45);
            builder.CloseComponent();

            // The add drawer is built only once the brokerage has loaded and is active. Until the
            // first load finishes, _brokerage is null and the disabled button shows. A null active
            // flag counts as active, as on the brokerages page.
            if (_brokerage != null && _brokerage.IsActive != false)
            {
                // Users outside EditorRoles get nothing in this branch, because AuthorizeView is
                // given only ChildContent.
                builder.OpenComponent<AuthorizeView>(46);
                builder.AddComponentParameter(47, "Roles", EditorRoles);
                builder.AddAttribute(48, "ChildContent", (RenderFragment<AuthenticationState>)(authenticationState => drawerBuilder =>
                {
                    drawerBuilder.OpenComponent<DrawerAddBrokerageUser>(49);
                    drawerBuilder.AddComponentParameter(50, "AnchorDrawer", Anchor.Right);
                    // When the drawer reports a change, the table reloads so the new user appears.
                    drawerBuilder.AddComponentParameter(51, "OnStateChange", EventCallback.Factory.Create(this, HandleBrokerageUserAddOrEdit));
                    drawerBuilder.AddComponentParameter(52, "DomainId", DomainId);
                    drawerBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudTooltip>(53);
                builder.AddComponentParameter(54, "Text", "Unable to add a Broker to a deactivated Brokerage");
                builder.AddAttribute(55, "ChildContent", (RenderFragment)(tooltipBuilder =>
                {
                    tooltipBuilder.OpenComponent<MudButton>(56);
                    tooltipBuilder.AddComponentParameter(57, "id", "btnAddBroker");
                    tooltipBuilder.AddComponentParameter(58, "Variant", Variant.Filled);
                    tooltipBuilder.AddComponentParameter(59, "Disabled", true);
                    tooltipBuilder.AddComponentParameter(60, "StartIcon", AddBrokerIcon);
                    tooltipBuilder.AddComponentParameter(61, "Color", Color.Primary);
                    tooltipBuilder.AddAttribute(62, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.AddContent(63, "Add Broker");
                    }));
                    tooltipBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Only the Name column is sortable. Its SortLabel "Name" reaches ServerReload as
        /// state.SortLabel, and InitialDirection makes the first load sort ascending.
        /// </summary>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTh>(65);
            builder.AddComponentParameter(66, "id", "tblHeaderName");
            builder.AddComponentParameter(67, "Class", "efth");
            builder.AddAttribute(68, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenComponent<MudTableSortLabel<GetAllBrokerageUsersResponse>>(69);
                headerBuilder.AddComponentParameter(70, "id", "tblHeaderNameSort");
                headerBuilder.AddComponentParameter(71, "InitialDirection", SortDirection.Ascending);
                headerBuilder.AddComponentParameter(72, "SortLabel", "Name");
                headerBuilder.AddComponentParameter(73, "Class", "efsortlabel");
                headerBuilder.AddAttribute(74, "ChildContent", (RenderFragment)(labelBuilder =>
                {
                    labelBuilder.AddContent(75, "Name");
                }));
                headerBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(77);
            builder.AddComponentParameter(78, "id", "tblHeaderEmail");
            builder.AddComponentParameter(79, "Class", "efth");
            builder.AddAttribute(80, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.AddContent(81, "Email");
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(83);
            builder.AddComponentParameter(84, "id", "tblHeaderTelephone");
            builder.AddComponentParameter(85, "Class", "efth");
            builder.AddAttribute(86, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.AddContent(87, "Telephone");
            }));
            builder.CloseComponent();

            // The Actions header is shown only to users in EditorRoles.
            builder.OpenComponent<AuthorizeView>(89);
            builder.AddComponentParameter(90, "Roles", EditorRoles);
            builder.AddAttribute(91, "ChildContent", (RenderFragment<AuthenticationState>)(authenticationState => actionsBuilder =>
            {
                actionsBuilder.OpenComponent<MudTh>(92);
                actionsBuilder.AddComponentParameter(93, "id", "tblHeaderActions");
                actionsBuilder.AddComponentParameter(94, "Class", "efth action-buttons");
                actionsBuilder.AddAttribute(95, "ChildContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.AddContent(96, "Actions");
                }));
                actionsBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the name, email, telephone and actions cells. Each id ends with the user's
        /// DomainId, so element ids are unique across rows.
        /// </summary>
        private void BuildRow(RenderTreeBuilder builder, GetAllBrokerageUsersResponse brokerageUser)
        {
            builder.OpenComponent<MudTd>(98);
            builder.AddComponentParameter(99, "id", $"tblRowName-{brokerageUser.DomainId}");
            builder.AddComponentParameter(100, "DataLabel", "Name");
            builder.AddAttribute(101, "ChildContent", (RenderFragment)(cellBuilder =>
            {
                cellBuilder.AddContent(102, brokerageUser.Name);
                // IsActive is compared with false, so only an explicit false adds the suffix; a
                // null flag shows as active, the same rule used by GetRowClass and
                // BuildRowActions.
                cellBuilder.AddContent(103, brokerageUser.IsActive == false ? " (Deactivated)" : "");
                // The span is emitted for every row, while the chip inside it appears only for key
                // contacts.
                cellBuilder.OpenElement(105, "span");
                if (brokerageUser.IsKeyContact)
                {
                    cellBuilder.OpenComponent<MudChip<string>>(106);
                    cellBuilder.AddComponentParameter(107, "T", "string");
                    cellBuilder.AddComponentParameter(108, "id", "lblKeyContact");
                    cellBuilder.AddComponentParameter(109, "Class", "mb-2");
                    cellBuilder.AddComponentParameter(110, "Style", "font-size:smaller");
                    cellBuilder.AddComponentParameter(111, "Size", Size.Small);
                    cellBuilder.AddComponentParameter(112, "Variant", Variant.Outlined);
                    cellBuilder.AddComponentParameter(113, "Color", Color.Primary);
                    cellBuilder.AddAttribute(114, "ChildContent", (RenderFragment)(chipBuilder =>
                    {
                        chipBuilder.AddContent(115, "Key Contact");
                    }));
                    cellBuilder.CloseComponent();
                }
                cellBuilder.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(117);
            builder.AddComponentParameter(118, "id", $"tblRowEmail-{brokerageUser.DomainId}");
            builder.AddComponentParameter(119, "DataLabel", "Email");
            builder.AddAttribute(120, "ChildContent", (RenderFragment)(cellBuilder =>
            {
                cellBuilder.AddContent(121, brokerageUser.EmailAddress);
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(123);
            builder.AddComponentParameter(124, "id", $"tblRowTelephone-{brokerageUser.DomainId}");
            builder.AddComponentParameter(125, "DataLabel", "Telephone");
            builder.AddAttribute(126, "ChildContent", (RenderFragment)(cellBuilder =>
            {
                cellBuilder.AddContent(127, brokerageUser.TelephoneNumber);
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(129);
            builder.AddComponentParameter(130, "id", $"tblRowActions-{brokerageUser.DomainId}");
            builder.AddAttribute(131, "ChildContent", (RenderFragment)(cellBuilder => BuildRowActions(cellBuilder, brokerageUser)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Picks one of three action sets. An active user, where null counts as active, gets the
        /// edit drawer and deactivate button. An inactive user in an active brokerage gets a
        /// disabled edit button and a reactivate button, which works only when HasSystemUserKey is
        /// true. Any other inactive user, including those shown while _brokerage is still null,
        /// gets both buttons disabled.
        /// </summary>
        private void BuildRowActions(RenderTreeBuilder builder, GetAllBrokerageUsersResponse brokerageUser)
        {
            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "action-buttons");

            // Tested before the brokerage state, so active users keep working actions even when
            // the brokerage is inactive.
            if (brokerageUser.IsActive != false)
            {
                builder.OpenComponent<DrawerEditBrokerageUser>(134);
                builder.AddComponentParameter(135, "AnchorDrawer", Anchor.Right);
                builder.AddComponentParameter(136, "DomainId", brokerageUser.DomainId);
                // After a save in the edit drawer the table reloads, so the row shows the new
                // values.
                builder.AddComponentParameter(137, "OnStateChange", EventCallback.Factory.Create(this, HandleBrokerageUserAddOrEdit));
                builder.CloseComponent();

                builder.OpenComponent<MudTooltip>(138);
                builder.AddComponentParameter(139, "Text", "Deactivate user");
                builder.AddAttribute(140, "ChildContent", (RenderFragment)(tooltipBuilder =>
                {
                    tooltipBuilder.OpenComponent<MudIconButton>(141);
                    tooltipBuilder.AddComponentParameter(142, "id", $"btnDeactivateBrokerageUser-{brokerageUser.DomainId}");
                    // The lambda captures this row's user, so the dialog and the later toggle act
                    // on the row that was clicked.
                    tooltipBuilder.AddComponentParameter(143, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenToggleBrokerageUserStatusDialog(brokerageUser)));
                    tooltipBuilder.AddComponentParameter(144, "Icon", DeactivateIcon);
                    tooltipBuilder.AddComponentParameter(145, "aria-label", "deactivate-broker-user");
                    tooltipBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else if (_brokerage != null && _brokerage.IsActive != false)
            {
                // Reached only for a user whose IsActive is false while the loaded brokerage is
                // not inactive.
                builder.OpenComponent<MudTooltip>(162);
                builder.AddComponentParameter(163, "Text", "Editing a user is not possible for deactivated Brokers");
                builder.AddAttribute(164, "ChildContent", (RenderFragment)(tooltipBuilder =>
                {
                    tooltipBuilder.OpenComponent<MudIconButton>(165);
                    tooltipBuilder.AddComponentParameter(166, "id", $"btnEditBrokerDisabled-{brokerageUser.DomainId}");
                    tooltipBuilder.AddComponentParameter(167, "Icon", EditIcon);
                    tooltipBuilder.AddComponentParameter(168, "Disabled", true);
                    tooltipBuilder.AddComponentParameter(169, "aria-label", "edit-brokerage-user-disabled");
                    tooltipBuilder.CloseComponent();
                }));
                builder.CloseComponent();

                // Without a system user key, reactivation is offered only as a disabled button,
                // with a tooltip pointing to the other user who has the same email.
                if (!brokerageUser.HasSystemUserKey)
                {
                    builder.OpenComponent<MudTooltip>(170);
                    builder.AddComponentParameter(171, "Text", "User cannot be reactivated as another user has the same email. Please try reactivating that user instead.");
                    builder.AddAttribute(172, "ChildContent", (RenderFragment)(tooltipBuilder =>
                    {
                        tooltipBuilder.OpenComponent<MudIconButton>(173);
                        tooltipBuilder.AddComponentParameter(174, "id", $"btnReinstateBrokerageUserDisabled-{brokerageUser.DomainId}");
                        tooltipBuilder.AddComponentParameter(175, "Icon", ReinstateIcon);
                        tooltipBuilder.AddComponentParameter(176, "Disabled", true);
                        tooltipBuilder.AddComponentParameter(177, "aria-label", "reinstate-broker-user-disabled");
                        tooltipBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<MudTooltip>(178);
                    builder.AddComponentParameter(179, "Text", "Reactivate broker user");
                    builder.AddAttribute(180, "ChildContent", (RenderFragment)(tooltipBuilder =>
                    {
                        tooltipBuilder.OpenComponent<MudIconButton>(181);
                        tooltipBuilder.AddComponentParameter(182, "id", $"btnReinstateBrokerageUser-{brokerageUser.DomainId}");
                        tooltipBuilder.AddComponentParameter(183, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenToggleBrokerageUserStatusDialog(brokerageUser)));
                        tooltipBuilder.AddComponentParameter(184, "Icon", ReinstateIcon);
                        tooltipBuilder.AddComponentParameter(185, "aria-label", "reinstate-broker-user");
                        tooltipBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
            }
            else
            {
                // Also reached while _brokerage is null, so before the first load inactive users
                // show both actions disabled.
                builder.OpenComponent<MudTooltip>(146);
                builder.AddComponentParameter(147, "Text", "Editing a user is not possible for deactivated Brokerages");
                builder.AddAttribute(148, "ChildContent", (RenderFragment)(tooltipBuilder =>
                {
                    tooltipBuilder.OpenComponent<MudIconButton>(149);
                    tooltipBuilder.AddComponentParameter(150, "id", $"btnEditBrokerDisabled-{brokerageUser.DomainId}");
                    tooltipBuilder.AddComponentParameter(151, "Icon", EditIcon);
                    tooltipBuilder.AddComponentParameter(152, "Disabled", true);
                    tooltipBuilder.AddComponentParameter(153, "aria-label", "edit-brokerage-user-disabled");
                    tooltipBuilder.CloseComponent();
                }));
                builder.CloseComponent();

                builder.OpenComponent<MudTooltip>(154);
                builder.AddComponentParameter(155, "Text", "Enabling a user is not possible for deactivated Brokerages");
                builder.AddAttribute(156, "ChildContent", (RenderFragment)(tooltipBuilder =>
                {
                    tooltipBuilder.OpenComponent<MudIconButton>(157);
                    tooltipBuilder.AddComponentParameter(158, "id", $"btnReinstateBrokerageUserDisabled-{brokerageUser.DomainId}");
                    tooltipBuilder.AddComponentParameter(159, "Icon", ReinstateIcon);
                    tooltipBuilder.AddComponentParameter(160, "Disabled", true);
                    tooltipBuilder.AddComponentParameter(161, "aria-label", "edit-brokerage-disabled");
                    tooltipBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }


        /// <summary>
        /// Builds the request from the table state and the shared filter fields, posts it, then
        /// fetches the brokerage. Both results are stored in fields that the toolbar and row
        /// actions read. Any exception leaves an empty page and shows a snackbar.
        /// </summary>
        private async Task<TableData<GetAllBrokerageUsersResponse>> ServerReload(TableState state)
        {
            try
            {
                using (var client = HttpClientFactory.CreateClient("AdminPortalBFF"))
                {
                    // MudTable pages count from zero and the request counts from one: state.Page 0
                    // sends 1 and state.Page 2 sends 3. A page size of zero or less falls back to
                    // 10.
                    int page = state.Page > 0 ? 1 + state.Page : 1;
                    int pageSize = state.PageSize > 0 ? state.PageSize : 10;

                    var searchModel = new GetAllBrokerageUsersRequest()
                    {
                        Pagination = new PaginationModel(page, pageSize),
                        OrderBy = new OrderByModel(state.SortLabel ?? "", (Calrobex.Data.Repositories.Models.Direction)state.SortDirection, "Id"),
                        BrokerageDomainIdMatches = DomainId,
                        OrSearch = _search,
                        NameContains = _searchString,
                        KeyContactsOnly = _keyContactsOnly
                    };
                    var response = await client.PostAsJsonAsync("api/v1/BrokerageUserManagement/GetAllBrokerageUsers", searchModel);
                    var content = await response.Content.ReadFromJsonAsync<ResultModel<IndexReturnModel<GetAllBrokerageUsersResponse>>>();


                    // TotalMatches feeds the pager's page count, and a null ReturnedItems falls
                    // back to an empty page.
                    _totalItems = content.Data.TotalMatches;
                    _pagedData = content?.Data.ReturnedItems ?? new List<GetAllBrokerageUsersResponse>();

                    //Get brokerage details
                    var requestBrokerage = new GetBrokerageRequest() { DomainId = DomainId };
                    // The brokerage is fetched again on every table load, so a change to its
                    // active flag shows up on the next page, sort or reload.
                    var responseBrokerage = await client.GetAsync($"api/v1/BrokerageManagement/GetBrokerage/{DomainId}");
                    var contentBrokerage = await responseBrokerage.Content.ReadFromJsonAsync<ResultModel<GetBrokerageResponse>>();
                    _brokerage = contentBrokerage.Data;

                    // A lookup with no data leaves both _brokerage and the heading null, which
                    // disables the add button and the reactivate actions.
                    _brokerageName = _brokerage?.Name;

                    // The table re-renders itself, but the heading and toolbar belong to this
                    // component; this call makes them pick up the new _brokerage.
                    StateHasChanged();
                }
            }
            catch (Exception ex )
            {
                // Covers network, HTTP and deserialization failures alike. _brokerage and
                // _brokerageName keep whatever the last successful load set.
                _totalItems = 0;
                _pagedData = new List<GetAllBrokerageUsersResponse>();
                SnackbarService.Add("Oops, something went wrong", Severity.Error);
            }

            return new TableData<GetAllBrokerageUsersResponse>() { TotalItems = _totalItems, Items = _pagedData };
        }

        /// <summary>
        /// Builds the confirmation text and button ids from the user's current state and opens the
        /// dialog. The dialog's OnConfirm runs ProcessToggleUserActiveStatus. For a user whose
        /// IsActive is false, the action word is Enable, the confirm button id is
        /// btnConfirmEnable-{DomainId} and the colour is Success. Any other user gets Deactivate,
        /// an extra warning line and Error.
        /// </summary>
        private async Task OpenToggleBrokerageUserStatusDialog(GetAllBrokerageUsersResponse brokerageUser)
        {
            var action = brokerageUser.IsActive == false ? "Enable" : "Deactivate";
            var details = brokerageUser.IsActive == false ? "" : "They will no longer be able to access their account.";
            var parameters = new DialogParameters
            {
                { nameof(EFConfirmationDialog.OnConfirm), async () => await ProcessToggleUserActiveStatus(brokerageUser) },
                { nameof(EFConfirmationDialog.ContentText), $"Are you sure you want to {action} {brokerageUser.Name}?" },
                { nameof(EFConfirmationDialog.DetailsText), details},
                { nameof(EFConfirmationDialog.ConfirmText), char.ToUpper(action[0]) + action.Substring(1)},
                { nameof(EFConfirmationDialog.CancelText), "Cancel"},
                { nameof(EFConfirmationDialog.CancelButtonId), $"btnCancel{action}-{brokerageUser.DomainId}"},
                { nameof(EFConfirmationDialog.ConfirmButtonId), $"btnConfirm{action}-{brokerageUser.DomainId}"},
                { nameof(EFConfirmationDialog.Color), (brokerageUser.IsActive == false ? Color.Success : Color.Error) }
            };
            // The title reads, for example, "Deactivate brokerage user". The call is not waited on
            // for a result; the work happens in the OnConfirm callback.
            await DialogService.ShowAsync<EFConfirmationDialog>($"{char.ToUpper(action[0]) + action.Substring(1)} brokerage user", parameters);
        }


        /// <summary>
        /// Search runs only for terms longer than two characters after trimming.
        /// For example, "ab" does not search, but "abc" does. Shorter terms avoid a reload on every
        /// keystroke.
        /// </summary>
        private void OnSearch(string searchString)
        {
            // Threshold length: a term must exceed it, so three or more characters are needed to
            // apply a search.
            int searchLength = 2;

            // Trimming first means "  ab  " counts as two characters and does not search.
            searchString = searchString.Trim();

            // Every qualifying keystroke reloads: typing "abcd" reloads once at "abc" and again at
            // "abcd".
            if (searchString.Length > searchLength && !string.IsNullOrWhiteSpace(searchString))
            {
                _search = true;
                _searchString = searchString;
                _table.ReloadServerData();
            }

            // The filter is cleared only when a search is active and the box is either emptied or
            // cut back to two characters or fewer.
            if (_searchString.Length > searchLength)
            {
                // For example, with "abc" applied, deleting back to "ab" clears the filter and
                // reloads once. If no term was ever applied, typing "ab" changes nothing.
                if (searchString.Length <= searchLength)
                {
                    _search = false;
                    _searchString = string.Empty;
                    _table.ReloadServerData();
                }
            }
        }

        /// <summary>
        /// Patches the user's active flag, then reports the result. A non-success HTTP status shows
        /// a generic error and does not reload. A success status shows the first returned error if
        /// there is one, otherwise a success message; if IsSuccess is false it shows a generic
        /// error, and the table reloads in all of these cases. An exception shows a generic error
        /// without a reload.
        /// </summary>
        private async Task ProcessToggleUserActiveStatus(GetAllBrokerageUsersResponse brokerageUser)
        {
            try
            {
                using (var client = HttpClientFactory.CreateClient("AdminPortalBFF"))
                {
                    // A null flag counts as active, as in the row actions, so it is deactivated.
                    var request = new SetIsActiveBrokerageUserRequest() { DomainId = brokerageUser.DomainId, IsActive = brokerageUser.IsActive == false };
                    // The confirm dialog is the only caller, through its OnConfirm parameter.
                    var response = await client.PatchAsJsonAsync("api/v1/BrokerageUserManagement/SetIsActiveBrokerageUser", request);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadFromJsonAsync<ResultModel<string>>();
                        string msg;

                        if (content.IsSuccess)
                        {
                            if (content?.Errors?.Any() == true)
                            {
                                SnackbarService.Add(content.Errors[0], Severity.Error);
                            }
                            else
                            {
                                // brokerageUser is the row as it was before the call, so an
                                // IsActive of false here means the user has just been enabled.
                                msg = brokerageUser.IsActive == false ? $"{brokerageUser.Name} has been enabled" : $"{brokerageUser.Name} has been deactivated.";
                                SnackbarService.Add(msg, Severity.Success);
                            }
                        }
                        else
                        {
                            SnackbarService.Add("Oops, something went wrong", Severity.Error);
                        }

                        // Awaiting the reload refreshes the row's status and actions, and the
                        // brokerage, before the method returns.
                        await _table.ReloadServerData();
                    }
                    else
                    {
                        SnackbarService.Add("Oops, something went wrong", Severity.Error);
                    }
                }
            }
            catch (Exception ex) 
            {
                SnackbarService.Add("Oops, something went wrong", Severity.Error);
            }
        }

        /// <summary>
        /// The index is not used; only an explicit false IsActive greys the row out.
        /// </summary>
        private string GetRowClass(GetAllBrokerageUsersResponse user, int index)
        {
            return user.IsActive == false ? "grey-out" : "";
        }

        /// <summary>
        /// Called by the add and edit drawers through OnStateChange; the reload is started but not
        /// awaited.
        /// </summary>
        private void HandleBrokerageUserAddOrEdit()
        {
            _table.ReloadServerData();
        }

        private void ToggleKeyContactsOnly()
        {
            // The flag must flip before the reload, because ServerReload reads it when it builds
            // the request.
            _keyContactsOnly = !_keyContactsOnly;
            _table.ReloadServerData();
        }
    }
}
