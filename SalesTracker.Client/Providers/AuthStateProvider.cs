/*
 * Derives the authentication state from a User stored in local storage; SignIn and SignOut change
 * that entry and then tell Blazor to read it again.
 */
using System.Security.Claims;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Authorization;
using SalesTracker.Shared.Entities;

namespace SalesTracker.Client.Providers
{
    /// <summary>
    /// Keeps the signed-in user in the browser's local storage; the user's name becomes the
    /// principal's Identity.Name.
    /// </summary>
    public class AuthStateProvider : AuthenticationStateProvider
    {
        private const string UserKey = "user";
        private readonly ILocalStorageService _localStorage;

        public AuthStateProvider(ILocalStorageService localStorage)
        {
            _localStorage = localStorage;
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            var user = await _localStorage.GetItemAsync<User>(UserKey);
            if (user == null)
            {
                // An identity with no authentication type reports IsAuthenticated as false, which
                // is how the signed-out state is expressed.
                return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
            }

            // Giving the identity an authentication type is what makes IsAuthenticated true for
            // the stored user.
            var identity = new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()),
                new Claim(ClaimTypes.Name, user.UserName),
            }, nameof(AuthStateProvider));
            return new AuthenticationState(new ClaimsPrincipal(identity));
        }

        public async Task SignIn(User user)
        {
            await _localStorage.SetItemAsync(UserKey, user);
            // The notification runs after the write, so the state read again already includes the
            // new user; SignOut follows the same order.
            NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
        }

        public async Task SignOut()
        {
            await _localStorage.RemoveItemAsync(UserKey);
            NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
        }
    }
}
