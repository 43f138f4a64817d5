using System.Text.Json.Serialization;
using DataAccessLayer;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Entities;

var builder = WebApplication.CreateBuilder(args);

// The API returns EF graphs whose navigations point back at their parents.
builder.Services.AddControllers()
    .AddJsonOptions(o => o.JsonSerializerOptions.ReferenceHandler = ReferenceHandler.IgnoreCycles);
builder.Services.AddDbContext<AppDbContext>(o => o.UseSqlite(builder.Configuration.GetConnectionString("SalesTracker")));

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
    db.Database.EnsureCreated();
    // The first start adds the user that appsettings.json names, so someone can sign in.
    if (!db.Users.Any())
    {
        var firstUser = app.Configuration.GetSection("FirstUser");
        var user = new User { UserName = firstUser["UserName"], FirstName = firstUser["FirstName"] };
        user.PasswordHash = new PasswordHasher<User>().HashPassword(user, firstUser["Password"]);
        db.Users.Add(user);
        db.SaveChanges();
    }
}

app.MapStaticAssets();
app.MapControllers();
app.MapFallbackToFile("index.html");

app.Run();

public partial class Program { }
