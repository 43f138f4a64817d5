/*
 * Builds the application's main page layout in code with MudBlazor components: the theme, dialog,
 * snackbar and popover providers, an app bar, a side drawer and the main content area that hosts
 * each routed page. Two private flags, dark mode and drawer open, feed parameters on every render.
 * Callbacks from the theme provider, the drawer and the menu button write those flags back. Login
 * state picks which app bar links and drawer items appear.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using SalesTracker.Client.Pages.Component;
using SalesTracker.Client.Services;

namespace SalesTracker.Client.Layout
{
    /// <summary>
    /// Layout built directly as a render tree rather than from markup. Its only changing state is
    /// the two bool fields below, and each re-render reads them afresh.
    /// </summary>
    [Authorize]
    public class MainLayout : LayoutComponentBase
    {
        [Inject] private LoaderService LoaderService { get; set; }
        [Inject] IDialogService DialogService { get; set; }
        [Inject] HttpClient http { get; set; }
        [Inject] ISnackbar SnackBar { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Starts false, so the first render uses light mode. Only the theme provider's
        /// IsDarkModeChanged callback sets it.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Starts true, so the drawer is visible on first load. Both DrawerToggle and the drawer's
        /// own OpenChanged callback change it.
        /// </summary>
        private bool _drawerOpen = true;
        /// <summary>
        /// A single default theme instance, created once and passed to the theme provider on every
        /// render.
        /// </summary>
        private MudTheme _theme = new MudTheme();

        /// <summary>
        /// Rebuilds the whole tree on each render. The integer passed with each call is a sequence
        /// number that Blazor uses to match frames between renders, so a given call site must keep
        /// the same number. Each nested RenderFragment lambda runs later with its own builder, when
        /// its parent component renders that content.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The theme, dialog, snackbar and popover providers are rendered once here, beside the layout.
            // Every page that uses this layout can then open dialogs and snackbars through the
            // injected services.
            builder.OpenComponent<MudThemeProvider>(0);
            builder.AddComponentParameter(1, "Theme", _theme);
            builder.AddComponentParameter(2, "IsDarkMode", _isDarkMode);
            // The callback writes the theme provider's dark-mode change back into _isDarkMode.
            // Because the receiver is this component, the change also triggers a re-render, so the
            // IsDarkMode parameter above stays in step with the provider.
            builder.AddComponentParameter(3, "IsDarkModeChanged", EventCallback.Factory.Create<bool>(this, value => _isDarkMode = value));
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\r\n");
            builder.OpenComponent<MudDialogProvider>(5);
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n");
            builder.OpenComponent<MudSnackbarProvider>(7);
            builder.CloseComponent();
            // MudBlazor components that use popovers, such as menus and selects, need this
            // provider in the tree to display.
            builder.OpenComponent<MudPopoverProvider>(73);
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\r\n\r\n");

            // The lambda reads _drawerOpen and Body when MudLayout renders its child content, not
            // when this method runs.
            builder.OpenComponent<MudLayout>(9);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(layout =>
            {
                layout.OpenComponent<MudAppBar>(11);
                layout.AddComponentParameter(12, "Elevation", 1);
                layout.AddAttribute(13, "ChildContent", (RenderFragment)(appBar =>
                {
                    appBar.OpenComponent<MudIconButton>(14);
                    appBar.AddComponentParameter(15, "Icon", Icons.Material.Filled.Menu);
                    appBar.AddComponentParameter(16, "Color", Color.Inherit);
                    appBar.AddComponentParameter(17, "Edge", Edge.Start);
                    // The callback's receiver is this layout, so after DrawerToggle flips the
                    // field the layout re-renders. The new value then reaches the drawer's Open
                    // parameter.
                    appBar.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => DrawerToggle()));
                    appBar.CloseComponent();
                    appBar.AddMarkupContent(19, "\r\n        ");
                    appBar.OpenComponent<MudSpacer>(20);
                    appBar.CloseComponent();
                    appBar.AddMarkupContent(21, "\r\n        ");

                    // AuthorizeView chooses the Authorized or NotAuthorized fragment from the
                    // cascading authentication state. Each fragment gets that state as its
                    // context.
                    appBar.OpenComponent<AuthorizeView>(22);
                    appBar.AddAttribute(23, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
                    {
                        authorized.OpenComponent<MudLink>(24);
                        authorized.AddComponentParameter(25, "Href", "#");
                        authorized.AddComponentParameter(26, "Color", Color.Inherit);
                        authorized.AddAttribute(27, "ChildContent", (RenderFragment)(link =>
                        {
                            // The text is the signed-in user's name, read from the AuthorizeView
                            // context, and is rebuilt each time that fragment renders.
                            link.AddContent(28, context.User.Identity.Name);
                        }));
                        authorized.CloseComponent();
                        authorized.AddMarkupContent(29, "\r\n                    ");
                        authorized.OpenComponent<MudSpacer>(30);
                        authorized.CloseComponent();
                        authorized.AddMarkupContent(31, "\r\n                    ");
                        authorized.OpenComponent<MudLink>(32);
                        // A plain navigation link; nothing in this class handles logout itself.
                        authorized.AddComponentParameter(33, "Href", "/Logout");
                        authorized.AddComponentParameter(34, "Color", Color.Inherit);
                        authorized.AddAttribute(35, "ChildContent", (RenderFragment)(link =>
                        {
                            link.AddContent(36, "Logout");
                        }));
                        authorized.CloseComponent();
                    }));
                    appBar.AddAttribute(37, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
                    {
                        notAuthorized.OpenComponent<MudLink>(38);
                        // Signed-out users see only this link in place of the name and Logout
                        // pair.
                        notAuthorized.AddComponentParameter(39, "Href", "/Login");
                        notAuthorized.AddComponentParameter(40, "Color", Color.Inherit);
                        notAuthorized.AddAttribute(41, "ChildContent", (RenderFragment)(link =>
                        {
                            link.AddContent(42, "Login");
                        }));
                        notAuthorized.CloseComponent();
                    }));
                    appBar.CloseComponent();
                    appBar.AddMarkupContent(43, "\r\n            ");

                    appBar.OpenComponent<MudIconButton>(44);
                    appBar.AddComponentParameter(45, "Icon", Icons.Material.Filled.MoreVert);
                    appBar.AddComponentParameter(46, "Color", Color.Inherit);
                    appBar.AddComponentParameter(47, "Edge", Edge.End);
                    appBar.CloseComponent();
                }));
                layout.CloseComponent();
                layout.AddMarkupContent(48, "\r\n        ");

                layout.OpenComponent<MudDrawer>(49);
                layout.AddComponentParameter(50, "Elevation", 2);
                // Open and OpenChanged form a two-way binding. If the drawer closes itself, the
                // callback stores false so the next render does not reopen it.
                layout.AddComponentParameter(51, "Open", _drawerOpen);
                layout.AddComponentParameter(52, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => _drawerOpen = value));
                layout.AddAttribute(53, "ChildContent", (RenderFragment)(drawer =>
                {
                    drawer.OpenComponent<MudDrawerHeader>(54);
                    drawer.AddAttribute(55, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<MudText>(56);
                        header.AddComponentParameter(57, "Typo", Typo.h5);
                        header.AddComponentParameter(58, "Class", "mt-1");
                        header.AddAttribute(59, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(60, "VELTALOR");
                        }));
                        header.CloseComponent();
                    }));
                    drawer.CloseComponent();
                    drawer.AddMarkupContent(61, "\r\n            ");
                    // Navigation items appear only for authorized users; otherwise the drawer
                    // holds just the header.
                    drawer.OpenComponent<AuthorizeView>(62);
                    drawer.AddAttribute(63, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
                    {
                        authorized.OpenComponent<NavMenu>(64);
                        authorized.CloseComponent();
                    }));
                    drawer.CloseComponent();
                }));
                layout.CloseComponent();
                layout.AddMarkupContent(65, "\r\n        ");

                layout.OpenComponent<MudMainContent>(66);
                layout.AddAttribute(67, "ChildContent", (RenderFragment)(content =>
                {
                    // The loader bar is rendered above every page's content, inside the main area.
                    content.OpenComponent<MudLoaderBarComponent>(68);
                    content.CloseComponent();
                    content.AddMarkupContent(69, "\r\n            ");
                    // Body is the content of the page currently routed to this layout. It changes
                    // on navigation while the surrounding layout and its fields persist.
                    content.AddContent(70, Body);
                }));
                layout.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(71, "\r\n\r\n");
            // Static markup for Blazor's standard error banner. The framework's script shows the
            // element with id blazor-error-ui when an unhandled error occurs, and the reload and
            // dismiss links act on that banner.
            builder.AddMarkupContent(72, "<div id=\"blazor-error-ui\" b-tp452wcmx5>\r\n    An unhandled error has occurred.\r\n    <a href class=\"reload\" b-tp452wcmx5>Reload</a>\r\n    <a class=\"dismiss\" b-tp452wcmx5>🗙</a></div>");
        }

        /// <summary>
        /// Called only from the app bar menu button. A closed drawer opens and an open one closes;
        /// the re-render that shows the change comes from the EventCallback that invoked it.
        /// </summary>
        private void DrawerToggle()
        {
            _drawerOpen = !_drawerOpen;
        }
    }
}
