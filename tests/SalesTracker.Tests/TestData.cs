/*
 * Builds one itinerary visit together with the branch, customer, order, order item, stock entry
 * and lookup rows it points to, and saves the whole graph to the database in one step.
 */
using DataAccessLayer;
using SalesTracker.Shared.Entities;

namespace SalesTracker.Tests
{
    /// <summary>
    /// One visit with everything it hangs from and holds, written straight to the database.
    /// </summary>
    public class TestData
    {
        public ShippingLocation City { get; } = new() { City = "Test City", DistrictId = new Guid("00000000-0000-0000-0000-000000000003") };
        public Branch Branch { get; private set; }
        public ProductSub ProductSub { get; } = new() { Label = "1L", Product = new Product { Name = "Milk", ProductCategory = new ProductCategory { Category = "Dairy" } } };
        public ProductBrand Brand { get; } = new() { Brand = "Fresh" };
        public PaymentTerm PaymentTerm { get; } = new() { Term = "30 days" };
        /// <summary>
        /// The first eight hex characters of a new GUID make the plan name differ between runs that
        /// share one database.
        /// </summary>
        public ItineraryPlan Plan { get; } = new() { ItineraryName = "Plan " + Guid.NewGuid().ToString("N")[..8], PlanDate = DateTime.Today };
        public ItineraryTracker Tracker { get; private set; }
        public SalesOrder Order { get; private set; }
        public SalesOrderItem Item { get; private set; }
        public StockStatus Stock { get; private set; }

        /// <summary>
        /// Only the tracker is added; EF Core follows its navigation properties and inserts every
        /// new entity it can reach, so all the other objects are saved with it.
        /// </summary>
        public static TestData Create(ServerFixture server)
        {
            var data = new TestData();
            data.Branch = new Branch
            {
                BranchName = "Main street",
                ShippingLocation = data.City,
                Customer = new Customer { Name = "Corner Shop", CustomerType = new CustomerType { Type = "Retail" } },
            };
            data.Tracker = new ItineraryTracker { ItineraryPlan = data.Plan, Branch = data.Branch };
            data.Item = new SalesOrderItem { ProductSub = data.ProductSub, OrderQuantity = 12 };
            data.Order = new SalesOrder { PaymentTerms = data.PaymentTerm, SalesOrderItems = new List<SalesOrderItem> { data.Item } };
            // The stock entry reuses the same ProductSub instance as the order item, so only one
            // product row is inserted and both refer to it.
            data.Stock = new StockStatus { ProductSub = data.ProductSub, ProductBrand = data.Brand, ShelfQty = 4, MiniStoreQty = 2 };
            data.Tracker.SalesOrders = new List<SalesOrder> { data.Order };
            data.Tracker.StocksStatus = new List<StockStatus> { data.Stock };

            // The DbContext comes from a scope of its own so it is disposed once SaveChanges
            // returns.
            using var scope = server.Services.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.ItineraryTrackers.Add(data.Tracker);
            db.SaveChanges();
            return data;
        }
    }
}
