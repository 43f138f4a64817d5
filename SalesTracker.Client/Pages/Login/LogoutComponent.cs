using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using SalesTracker.Client.Providers;

namespace SalesTracker.Client.Pages.Login
{
    /// <summary>
    /// Signs the user out and returns to the login page; it renders nothing of its own.
    /// </summary>
    [Route("/Logout")]
    public class LogoutComponent : ComponentBase
    {
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;

        protected override async Task OnInitializedAsync()
        {
            await ((AuthStateProvider)AuthenticationStateProvider).SignOut();
            NavigationManager.NavigateTo("/login");
        }
    }
}
