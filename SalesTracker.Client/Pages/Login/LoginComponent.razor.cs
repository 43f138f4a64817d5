/*
 * Posts the login form to the API and, on success, stores the returned user through
 * AuthStateProvider and goes to the home page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;
using SalesTracker.Client.Providers;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Auth;
using SalesTracker.Shared.Entities;
using System.Net.Http.Json;

namespace SalesTracker.Client.Pages.Login
{
    public partial class LoginComponent
    {
        [Inject] private LoaderService LoaderService { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private HttpClient http { get; set; } = null!;
        [Inject] private ISnackbar SnackBar { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;

        public LoginRequest LoginRequest { get; set; } = new LoginRequest();
        /// <summary>
        /// Set only when the server rejects the login; a successful login navigates away instead of
        /// clearing it.
        /// </summary>
        private string _errorMessage;

        private async Task HandleValidSubmit()
        {
            var response = await http.PostAsJsonAsync("api/Users/Login", LoginRequest);
            if (!response.IsSuccessStatusCode)
            {
                // Any non-success status, not only a rejected password, sets this one message.
                _errorMessage = "Wrong user name or password.";
                return;
            }

            var user = await response.Content.ReadFromJsonAsync<User>();
            // The cast holds because Program registers AuthStateProvider as the
            // AuthenticationStateProvider; navigation waits until the user is stored.
            await ((AuthStateProvider)AuthenticationStateProvider).SignIn(user);
            NavigationManager.NavigateTo("/");
        }
    }
}
