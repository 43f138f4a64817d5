using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using MudBlazor.Services;
using SalesTracker.Client.Providers;
using SalesTracker.Client.Services;

namespace SalesTracker.Tests
{
    /// <summary>
    /// The real server in process, on a database file of its own.
    /// </summary>
    public class ServerFixture : WebApplicationFactory<Program>
    {
        private readonly string _databasePath = Path.Combine(Path.GetTempPath(), $"salestracker-{Guid.NewGuid()}.db");

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("ConnectionStrings:SalesTracker", $"Data Source={_databasePath}");
        }

        /// <summary>
        /// A bUnit context wired as the client's Program wires it, its HttpClient reaching this
        /// server through LoaderService.
        /// </summary>
        public BunitContext CreatePageContext()
        {
            // Pages wait on the server, which on a loaded two-core machine can take over bUnit's one second.
            BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
            var context = new BunitContext();
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            var loader = new LoaderService();
            context.Services.AddSingleton(loader);
            context.Services.AddSingleton(CreateDefaultClient(loader));
            context.Services.AddMudServices();
            context.Services.AddBlazoredLocalStorage();
            context.Services.AddAuthorizationCore();
            // bUnit stands a placeholder in for the authorization service; the client's real one takes its place.
            context.Services.AddSingleton<IAuthorizationService, DefaultAuthorizationService>();
            context.Services.AddScoped<AuthenticationStateProvider, AuthStateProvider>();
            context.Render<MudPopoverProvider>();
            return context;
        }

        public async Task<T> PostAsync<T>(string url, T item)
        {
            var response = await CreateClient().PostAsJsonAsync(url, item);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<T>();
        }

        /// <summary>
        /// Takes a row out of the database, as if another user had, so the server answers Not Found for it.
        /// </summary>
        public void Remove<T>(Guid id) where T : class
        {
            using var scope = Services.CreateScope();
            scope.ServiceProvider.GetRequiredService<DataAccessLayer.AppDbContext>().Set<T>().Where(x => EF.Property<Guid>(x, "Id") == id).ExecuteDelete();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            File.Delete(_databasePath);
        }
    }

    [CollectionDefinition(nameof(ServerCollection))]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
