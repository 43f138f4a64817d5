/*
 * Builds the client's root render tree by hand. A Router is wrapped in
 * CascadingAuthenticationState so that the authentication state reaches every routed page. When a
 * route matches, AuthorizeRouteView renders the page inside MainLayout, and FocusOnNavigate then
 * moves focus. Users who are not authorized for a route see a short message and are sent to
 * /login.
 */
using Microsoft.AspNetCore.Authorization;
using SalesTracker.Client.Services;
using MudBlazor;
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Authorization;

namespace SalesTracker.Client
{
    [Authorize]
    public class Routes : ComponentBase
    {
        [Inject] private LoaderService LoaderService { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private HttpClient http { get; set; }
        [Inject] private ISnackbar SnackBar { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Cascading the authentication state at the root lets AuthorizeRouteView and pages
            // read the current user without each one asking for it.
            builder.OpenComponent<CascadingAuthenticationState>(0);
            builder.AddAttribute(1, nameof(CascadingAuthenticationState.ChildContent), (RenderFragment)RenderRouter);
            builder.CloseComponent();
        }

        private void RenderRouter(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Router>(2);
            // Routable pages are found only in the assembly that contains Program.
            builder.AddComponentParameter(3, nameof(Router.AppAssembly), typeof(Program).Assembly);
            // Found gets the matched RouteData and passes it to RenderFound.
            builder.AddAttribute(4, nameof(Router.Found),
                (RenderFragment<RouteData>)(routeData => routeBuilder => RenderFound(routeBuilder, routeData)));
            builder.CloseComponent();
        }

        private void RenderFound(RenderTreeBuilder builder, RouteData routeData)
        {
            builder.OpenComponent<AuthorizeRouteView>(5);
            builder.AddComponentParameter(6, nameof(AuthorizeRouteView.RouteData), routeData);
            builder.AddComponentParameter(7, nameof(AuthorizeRouteView.DefaultLayout), typeof(SalesTracker.Client.Layout.MainLayout));
            // The AuthenticationState argument is ignored, so every refused route renders the same
            // fragment.
            builder.AddAttribute(8, nameof(AuthorizeRouteView.NotAuthorized),
                (RenderFragment<AuthenticationState>)(state => RenderNotAuthorized));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\r\n        ");
            builder.OpenComponent<FocusOnNavigate>(11);
            builder.AddComponentParameter(12, nameof(FocusOnNavigate.RouteData), routeData);
            // After each navigation, focus moves to the first element matching "h1", if one
            // exists.
            builder.AddComponentParameter(13, nameof(FocusOnNavigate.Selector), "h1");
            builder.CloseComponent();
        }

        private void RenderNotAuthorized(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(9, "<p>Un authorized</p>");
            // Navigation starts while the fragment renders, so it runs on each render of the
            // refusal; false, false means no full page reload and a new history entry.
            NavigationManager.NavigateTo("/login", false, false);
        }
    }
}
