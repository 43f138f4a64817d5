/*
 * Integration tests that run against one shared running server and check four things: the server
 * hands back the client app shell, the login endpoint accepts or refuses credentials, the Blazor
 * login, layout and logout components behave through a page context, and the loader bar reacts to
 * HTTP requests. Browser storage is faked through bUnit's JS interop setups, so each test can
 * count how often storage is written or cleared.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using SalesTracker.Client.Pages.Component;
using Microsoft.AspNetCore.Components.Authorization;
using SalesTracker.Client.Layout;
using SalesTracker.Client.Pages.Login;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Auth;
using SalesTracker.Shared.Entities;

namespace SalesTracker.Tests
{
    /// <summary>
    /// xUnit gives every class in this collection the same ServerFixture instance and runs them one
    /// after another, so they share one server and its database.
    /// </summary>
    [Collection(nameof(ServerCollection))]
    public class StartAndSignInTests
    {
        private readonly ServerFixture _server;

        public StartAndSignInTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task Server_serves_the_client_at_every_page_route()
        {
            var client = _server.CreateClient();

            // A page route rather than a file path is requested, so the server has to fall back to
            // the client's host page for the shell markup to come back.
            var page = await client.GetStringAsync("/itinerayplan");

            Assert.Contains("<div id=\"app\">", page);
            Assert.Contains("window.getGeoLocation", page);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/_framework/blazor.webassembly.js")).StatusCode);
        }

        [Fact]
        public async Task Login_answers_the_first_user_without_its_hash_and_refuses_a_wrong_password()
        {
            var client = _server.CreateClient();

            // Three logins: the seeded admin with the right password, then with a wrong one, then
            // an unknown name; both failures must give the same 401.
            var right = await client.PostAsJsonAsync("api/Users/Login", new LoginRequest { UserName = "admin", Password = "SalesTracker1!" });
            var wrong = await client.PostAsJsonAsync("api/Users/Login", new LoginRequest { UserName = "admin", Password = "wrong" });
            var unknown = await client.PostAsJsonAsync("api/Users/Login", new LoginRequest { UserName = "nobody", Password = "SalesTracker1!" });

            Assert.Equal(HttpStatusCode.OK, right.StatusCode);
            var body = await right.Content.ReadAsStringAsync();
            Assert.Contains("\"firstName\":\"Admin\"", body);
            // The success body must not contain this fixed text.
            Assert.DoesNotContain("AQAAAA", body);
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, unknown.StatusCode);
            var users = await client.GetFromJsonAsync<List<User>>("api/Users/GetUsers");
            Assert.Contains(users, u => u.UserName == "admin");
        }

        [Fact]
        public async Task Login_page_shows_a_message_for_a_wrong_password_then_signs_in()
        {
            await using var context = _server.CreatePageContext();
            // The predicate matches any arguments, and SetVoidResult completes each call so the
            // component's await never hangs.
            var setItem = context.JSInterop.SetupVoid("localStorage.setItem", _ => true);
            setItem.SetVoidResult();
            var navigation = context.Services.GetRequiredService<NavigationManager>();
            navigation.NavigateTo("/login");
            var page = context.Render<LoginComponent>();

            page.FindAll("input")[0].Change("admin");
            page.FindAll("input")[1].Change("wrong");
            page.Find("form").Submit();
            page.WaitForAssertion(() => Assert.Contains("Wrong user name or password.", page.Markup));
            // A failed login must not write anything to storage.
            Assert.Empty(setItem.Invocations);

            page.FindAll("input")[1].Change("SalesTracker1!");
            page.Find("form").Submit();
            // After a successful login the component navigates to the root and stores the user
            // exactly once under the "user" key as JSON.
            page.WaitForAssertion(() => Assert.Equal("http://localhost/", navigation.Uri));
            var stored = Assert.Single(setItem.Invocations);
            Assert.Equal("user", stored.Arguments[0]);
            Assert.Contains("\"UserName\":\"admin\"", (string)stored.Arguments[1]);
        }

        [Fact]
        public async Task Signed_in_user_sees_their_name_logout_and_the_menu_until_logout()
        {
            await using var context = _server.CreatePageContext();
            // Storage hands back a stored admin user, so the authentication state wrapped around
            // the layout starts signed in.
            context.JSInterop.Setup<string>("localStorage.getItem", "user").SetResult("{\"UserName\":\"admin\"}");
            var removeItem = context.JSInterop.SetupVoid("localStorage.removeItem", "user");
            removeItem.SetVoidResult();

            var layout = context.Render<CascadingAuthenticationState>(p => p.AddChildContent<MainLayout>());

            layout.WaitForAssertion(() => Assert.Contains("admin", layout.Find(".mud-appbar").TextContent));
            Assert.Contains("Logout", layout.Find(".mud-appbar").TextContent);
            // A signed-in user gets the full menu of ten navigation links.
            Assert.Equal(10, layout.FindAll(".mud-nav-link").Count);

            // Rendering the logout component alone is enough: it clears the stored user once and
            // sends the browser to the login page.
            context.Render<LogoutComponent>();
            var navigation = context.Services.GetRequiredService<NavigationManager>();
            layout.WaitForAssertion(() => Assert.Equal("http://localhost/login", navigation.Uri));
            Assert.Single(removeItem.Invocations);
        }

        [Fact]
        public async Task Loader_bar_shows_while_a_request_runs()
        {
            await using var context = _server.CreatePageContext();
            var bar = context.Render<MudLoaderBarComponent>();
            var http = context.Services.GetRequiredService<HttpClient>();
            var loader = context.Services.GetRequiredService<LoaderService>();
            var states = new List<bool>();
            loader.OnLoadingStateChanged += states.Add;
            var rendersBefore = bar.RenderCount;

            // Two requests run at once, yet the recorded states below show the loader goes on once
            // and off once, not per request.
            await bar.InvokeAsync(() => Task.WhenAll(http.GetAsync("api/PaymentTerms/GetPaymentTerms"), http.GetAsync("api/Users/GetUsers")));

            Assert.Equal(new[] { true, false }, states);
            // One extra render for each state change, and afterwards no progress bar remains.
            Assert.Equal(rendersBefore + 2, bar.RenderCount);
            Assert.Empty(bar.FindComponents<MudProgressLinear>());
        }
    }
}
