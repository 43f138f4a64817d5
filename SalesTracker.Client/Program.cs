/*
 * Starts the WebAssembly client: mounts the root components, then registers the services the pages
 * inject, with every HttpClient call routed through the shared LoaderService handler.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MudBlazor.Services;
using SalesTracker.Client.Providers;
using SalesTracker.Client.Services;

namespace SalesTracker.Client
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var builder = WebAssemblyHostBuilder.CreateDefault(args);
            builder.RootComponents.Add<Routes>("#app");
            builder.RootComponents.Add<HeadOutlet>("head::after");

            // Every request of the pages goes through LoaderService, so the loader bar sees it.
            builder.Services.AddSingleton<LoaderService>();
            // Passing false keeps a disposed scoped HttpClient from disposing the singleton
            // handler that later clients still use; the base address makes relative API paths
            // resolve against the app's own origin.
            builder.Services.AddScoped(sp => new HttpClient(sp.GetRequiredService<LoaderService>(), false)
            {
                BaseAddress = new Uri(builder.HostEnvironment.BaseAddress)
            });
            builder.Services.AddMudServices();
            builder.Services.AddBlazoredLocalStorage();
            builder.Services.AddAuthorizationCore();
            builder.Services.AddScoped<AuthenticationStateProvider, AuthStateProvider>();

            await builder.Build().RunAsync();
        }
    }
}
