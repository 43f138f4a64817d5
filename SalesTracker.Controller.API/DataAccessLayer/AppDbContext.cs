/*
 * Defines the EF Core context the API controllers query, one DbSet per entity, and seeds the fixed
 * location tree. OnModelCreating walks the SriLanka table and emits the country, each province and
 * each province's districts as seed data, with keys handed out by a running counter.
 */
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Entities;

namespace DataAccessLayer
{
    public class AppDbContext : DbContext
    {
        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
        {
        }

        public DbSet<Branch> Branches { get; set; }
        public DbSet<Customer> Customers { get; set; }
        public DbSet<CustomerType> CustomerTypes { get; set; }
        public DbSet<Country> Countries { get; set; }
        public DbSet<Province> Provinces { get; set; }
        public DbSet<District> Districts { get; set; }
        public DbSet<ShippingLocation> ShippingLocations { get; set; }
        public DbSet<ItineraryPlan> ItineraryPlans { get; set; }
        public DbSet<ItineraryTracker> ItineraryTrackers { get; set; }
        public DbSet<StockStatus> StocksStatus { get; set; }
        public DbSet<SalesOrder> SalesOrders { get; set; }
        public DbSet<SalesOrderItem> SalesOrderItems { get; set; }
        public DbSet<PaymentTerm> PaymentTerms { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<ProductCategory> ProductCategories { get; set; }
        public DbSet<ProductSub> ProductSubs { get; set; }
        public DbSet<ProductBrand> ProductBrands { get; set; }
        public DbSet<User> Users { get; set; }

        /// <summary>
        /// No page or endpoint creates countries, provinces or districts, so the location tree
        /// that cities hang from ships with the schema: Sri Lanka, its provinces and districts.
        /// </summary>
        private static readonly Dictionary<string, string[]> SriLanka = new()
        {
            ["Western"] = new[] { "Colombo", "Gampaha", "Kalutara" },
            ["Central"] = new[] { "Kandy", "Matale", "Nuwara Eliya" },
            ["Southern"] = new[] { "Galle", "Matara", "Hambantota" },
            ["Northern"] = new[] { "Jaffna", "Kilinochchi", "Mannar", "Vavuniya", "Mullaitivu" },
            ["Eastern"] = new[] { "Batticaloa", "Ampara", "Trincomalee" },
            ["North Western"] = new[] { "Kurunegala", "Puttalam" },
            ["North Central"] = new[] { "Anuradhapura", "Polonnaruwa" },
            ["Uva"] = new[] { "Badulla", "Monaragala" },
            ["Sabaragamuwa"] = new[] { "Ratnapura", "Kegalle" },
        };

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Seed rows need fixed keys; they are numbered in the order they are listed.
            var next = 0;
            // Each call bumps the counter and pads it to twelve digits: the country gets key 1,
            // Western 2, its districts Colombo to Kalutara 3 to 5, then Central 6.
            Guid NextId() => new Guid($"00000000-0000-0000-0000-{++next:D12}");

            var country = new Country { Id = NextId(), CountryName = "Sri Lanka" };
            modelBuilder.Entity<Country>().HasData(country);
            // Ids follow the dictionary's enumeration order, so inserting or reordering an entry
            // shifts every later key, and the next migration would treat those seed rows as
            // changed.
            foreach (var (provinceName, districtNames) in SriLanka)
            {
                // The province's key is set before its districts are numbered, so each district
                // row links to it through ProvinceId.
                var province = new Province { Id = NextId(), CountryId = country.Id, ProvinceName = provinceName };
                modelBuilder.Entity<Province>().HasData(province);
                // ToArray runs the Select now, while the counter is at this province; 9 provinces
                // with 25 districts plus the country use keys 1 to 35.
                modelBuilder.Entity<District>().HasData(districtNames
                    .Select(name => new District { Id = NextId(), ProvinceId = province.Id, DistrictName = name }).ToArray());
            }
        }
    }
}
