/*
 * Exercises the API controllers over HTTP against a shared test server. The tests check create,
 * list, update and soft delete, the status codes for unknown ids, mismatched ids and invalid
 * bodies, and the filters and navigations that list reads attach. They also check how deleted rows
 * drop out of nested trees and the report. Every controller follows the route pattern
 * api/{controller}/{action}, so one theory covers fourteen controllers by building action names
 * from their list and single names. Tests add their own rows and mostly find them again by id
 * rather than by count.
 */
using System.Net;
using System.Net.Http.Json;
using SalesTracker.Shared.Entities;

namespace SalesTracker.Tests
{
    /// <summary>
    /// xUnit gives every class in this collection the same ServerFixture instance and runs them one
    /// after another, so rows left by one test are still there for the next.
    /// </summary>
    [Collection(nameof(ServerCollection))]
    public class ControllerTests
    {
        private readonly ServerFixture _server;
        private readonly HttpClient _client;

        public ControllerTests(ServerFixture server)
        {
            _server = server;
            // xUnit builds a new class instance for each test, so each test gets its own client on
            // the shared server.
            _client = server.CreateClient();
        }

        [Fact]
        public async Task Payment_term_is_created_listed_updated_and_hidden_by_delete()
        {
            // The returned term carries the Id the server assigned, and every later call in this
            // test uses that Id.
            var created = await _server.PostAsync("api/PaymentTerms/PostPaymentTerm", new PaymentTerm { Term = "Cash" });

            var listed = await _client.GetFromJsonAsync<List<PaymentTerm>>("api/PaymentTerms/GetPaymentTerms");
            // A new row starts active, so it must be listed with its flag true.
            Assert.Contains(listed, x => x.Id == created.Id && x.Term == "Cash" && x.isActive);

            created.Term = "Cheque";
            // The query id and the body's Id agree, so the update passes the id check and answers
            // 204.
            var put = await _client.PutAsJsonAsync($"api/PaymentTerms/PutPaymentTerm?id={created.Id}", created);
            Assert.Equal(HttpStatusCode.NoContent, put.StatusCode);
            Assert.Equal("Cheque", (await _client.GetFromJsonAsync<PaymentTerm>($"api/PaymentTerms/GetPaymentTerm?id={created.Id}")).Term);

            // Delete only clears the active flag, and the list read afterwards must no longer hold
            // the row.
            var delete = await _client.DeleteAsync($"api/PaymentTerms/DeletePaymentTerm?id={created.Id}");
            Assert.Equal(HttpStatusCode.NoContent, delete.StatusCode);
            listed = await _client.GetFromJsonAsync<List<PaymentTerm>>("api/PaymentTerms/GetPaymentTerms");
            Assert.DoesNotContain(listed, x => x.Id == created.Id);
        }

        /// <summary>
        /// Each row: the controller, its list and single names, and a body that passes validation.
        /// </summary>
        public static TheoryData<string, string, string, object> Controllers => new()
        {
            { "PaymentTerms", "PaymentTerms", "PaymentTerm", new PaymentTerm { Term = "x" } },
            { "ShippingLocations", "ShippingLocations", "ShippingLocation", new ShippingLocation { City = "x", DistrictId = Guid.NewGuid() } },
            { "ProductSubs", "ProductSubs", "ProductSub", new ProductSub { Label = "x", ProductId = Guid.NewGuid() } },
            { "StocksStatus", "StocksStatus", "StockStatus", new StockStatus { ProductSubId = Guid.NewGuid(), ProductBrandId = Guid.NewGuid() } },
            { "ItineraryTrackers", "ItineraryTrackers", "ItineraryTracker", new ItineraryTracker { BranchId = Guid.NewGuid() } },
            { "CustomerTypes", "CustomerTypes", "CustomerType", new CustomerType { Type = "x" } },
            { "Customers", "Customers", "Customer", new Customer { Name = "x", CustomerTypeId = Guid.NewGuid() } },
            { "Branches", "Branches", "Branch", new Branch { BranchName = "x", CustomerId = Guid.NewGuid(), ShippingLocationId = Guid.NewGuid() } },
            { "ProductCategories", "ProductCategories", "ProductCategory", new ProductCategory { Category = "x" } },
            { "Products", "Products", "Product", new Product { Name = "x", ProductCategoryId = Guid.NewGuid() } },
            { "ProductBrands", "ProductBrands", "ProductBrand", new ProductBrand { Brand = "x" } },
            { "ItineraryPlans", "ItineraryPlans", "ItineraryPlan", new ItineraryPlan { ItineraryName = "x" } },
            { "SalesOrders", "SalesOrders", "SalesOrder", new SalesOrder { PaymentTermId = Guid.NewGuid() } },
            { "SalesOrderItems", "SalesOrderItems", "SalesOrderItem", new SalesOrderItem { ProductSubId = Guid.NewGuid() } },
        };

        [Theory]
        [MemberData(nameof(Controllers))]
        public async Task Unknown_id_gives_404_and_mismatched_id_or_missing_required_field_gives_400(string controller, string list, string single, object body)
        {
            // Each row's entity has at least one required field, so an empty JSON object is
            // expected to fail validation with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await _client.PostAsJsonAsync($"api/{controller}/Post{single}", new { })).StatusCode);
            var unknown = Guid.NewGuid();
            // The valid body with an unknown Id passes validation, so the 404 and 400 below come
            // from the action itself rather than from model binding.
            var bodyWithId = System.Text.Json.JsonSerializer.SerializeToNode(body)!.AsObject();
            bodyWithId["Id"] = unknown;

            Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"api/{controller}/Get{single}?id={unknown}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await _client.DeleteAsync($"api/{controller}/Delete{single}?id={unknown}")).StatusCode);
            // The route id and the body's Id agree, so the save touches no row and throws a
            // concurrency exception, which the existence check turns into 404.
            Assert.Equal(HttpStatusCode.NotFound, (await _client.PutAsJsonAsync($"api/{controller}/Put{single}?id={unknown}", bodyWithId)).StatusCode);
            // A fresh query id differs from the body's Id, so the id comparison answers 400 before
            // any save.
            Assert.Equal(HttpStatusCode.BadRequest, (await _client.PutAsJsonAsync($"api/{controller}/Put{single}?id={Guid.NewGuid()}", bodyWithId)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await _client.GetAsync($"api/{controller}/Get{list}")).StatusCode);
        }

        [Fact]
        public async Task Soft_delete_hides_a_row_from_its_list_but_keeps_it_by_id()
        {
            // Builds one linked set of rows; the table reaches each entity through that set's
            // navigation links.
            var data = TestData.Create(_server);
            var rows = new (string Controller, string List, string Single, Guid Id)[]
            {
                ("ShippingLocations", "ShippingLocations", "ShippingLocation", data.City.Id),
                ("ProductSubs", "ProductSubs", "ProductSub", data.ProductSub.Id),
                ("StocksStatus", "StocksStatus", "StockStatus", data.Stock.Id),
                ("SalesOrderItems", "SalesOrderItems", "SalesOrderItem", data.Item.Id),
                ("SalesOrders", "SalesOrders", "SalesOrder", data.Order.Id),
                ("ItineraryTrackers", "ItineraryTrackers", "ItineraryTracker", data.Tracker.Id),
                ("ItineraryPlans", "ItineraryPlans", "ItineraryPlan", data.Plan.Id),
                ("Branches", "Branches", "Branch", data.Branch.Id),
                ("Customers", "Customers", "Customer", data.Branch.Customer.Id),
                ("CustomerTypes", "CustomerTypes", "CustomerType", data.Branch.Customer.CustomerType.Id),
                ("ProductBrands", "ProductBrands", "ProductBrand", data.Brand.Id),
                ("Products", "Products", "Product", data.ProductSub.Product.Id),
                ("ProductCategories", "ProductCategories", "ProductCategory", data.ProductSub.Product.ProductCategory.Id),
                ("PaymentTerms", "PaymentTerms", "PaymentTerm", data.PaymentTerm.Id),
            };

            // Each row goes through the same four checks: it is listed, delete answers 204, it is
            // gone from the list, and it is still readable by id.
            foreach (var (controller, list, single, id) in rows)
            {
                // The server writes camelCase property names, so a listed row shows up as an "id"
                // property holding its Guid text.
                Assert.Contains($"\"id\":\"{id}\"", await _client.GetStringAsync($"api/{controller}/Get{list}"));
                Assert.Equal(HttpStatusCode.NoContent, (await _client.DeleteAsync($"api/{controller}/Delete{single}?id={id}")).StatusCode);
                Assert.DoesNotContain($"\"id\":\"{id}\"", await _client.GetStringAsync($"api/{controller}/Get{list}"));
                // The read by id still returns the row, now with its flag false.
                Assert.Contains("\"isActive\":false", await _client.GetStringAsync($"api/{controller}/Get{single}?id={id}"));
            }
        }

        [Fact]
        public async Task Lists_carry_what_their_pages_read_and_only_their_own_visit_or_order()
        {
            // Two separate data sets let each filter prove that it leaves out the other set's
            // rows.
            var mine = TestData.Create(_server);
            var other = TestData.Create(_server);

            // Filtering by this set's visit must return its order with the payment term attached,
            // and the term is expected to read "30 days".
            var orders = await _client.GetFromJsonAsync<List<SalesOrder>>($"api/SalesOrders/GetSalesOrders?ItineraryTrackerId={mine.Tracker.Id}");
            Assert.Equal("30 days", Assert.Single(orders, x => x.Id == mine.Order.Id).PaymentTerms.Term);
            Assert.DoesNotContain(orders, x => x.Id == other.Order.Id);

            // Only this set's order is asked for, so exactly one item comes back with its variant
            // and product attached.
            var items = await _client.GetFromJsonAsync<List<SalesOrderItem>>($"api/SalesOrderItems/GetSalesOrderItems?SalesOrderId={mine.Order.Id}");
            Assert.Equal("Milk", Assert.Single(items).ProductSub.Product.Name);

            // The branch list attaches two levels deep: the branch's customer with that customer's
            // type, and the branch's city.
            var branch = (await _client.GetFromJsonAsync<List<Branch>>("api/Branches/GetBranches")).Single(x => x.Id == mine.Branch.Id);
            Assert.Equal(("Retail", "Test City"), (branch.Customer.CustomerType.Type, branch.ShippingLocation.City));

            var products = await _client.GetFromJsonAsync<List<Product>>("api/Products/GetProducts");
            Assert.Equal("Dairy", products.Single(x => x.Id == mine.ProductSub.Product.Id).ProductCategory.Category);
            var customers = await _client.GetFromJsonAsync<List<Customer>>("api/Customers/GetCustomers");
            Assert.Equal("Retail", customers.Single(x => x.Id == mine.Branch.CustomerId).CustomerType.Type);
        }

        [Fact]
        public async Task Deleted_cities_leave_the_tree_and_deleted_visits_orders_items_and_stock_leave_plans_and_report()
        {
            // Three data sets are used: one loses its city and its visit, one stays whole, and one
            // keeps its visit but loses a second order, its own item and its stock count.
            var deleted = TestData.Create(_server);
            var kept = TestData.Create(_server);
            var pruned = TestData.Create(_server);
            // This second order on the pruned visit is deleted below, so that visit should end
            // with exactly one order.
            var order = await _server.PostAsync("api/SalesOrders/PostSalesOrder", new SalesOrder { ItineraryTrackerId = pruned.Tracker.Id, PaymentTermId = pruned.PaymentTerm.Id });
            await _client.DeleteAsync($"api/ShippingLocations/DeleteShippingLocation?id={deleted.City.Id}");
            await _client.DeleteAsync($"api/ItineraryTrackers/DeleteItineraryTracker?id={deleted.Tracker.Id}");
            await _client.DeleteAsync($"api/SalesOrders/DeleteSalesOrder?id={order.Id}");
            await _client.DeleteAsync($"api/SalesOrderItems/DeleteSalesOrderItem?id={pruned.Item.Id}");
            await _client.DeleteAsync($"api/StocksStatus/DeleteStockStatus?id={pruned.Stock.Id}");

            // The tree is expected to hold one country, and the district count is the same through
            // the tree and the flat list, so deleting a city removes no district.
            var countries = await _client.GetFromJsonAsync<List<Country>>("api/Countries/GetCountries");
            var districts = Assert.Single(countries).Provinces.SelectMany(p => p.Districts).ToList();
            Assert.Equal(25, districts.Count);
            var cities = districts.SelectMany(d => d.ShippingLocations).Select(c => c.Id).ToList();
            Assert.Contains(kept.City.Id, cities);
            Assert.DoesNotContain(deleted.City.Id, cities);
            Assert.Equal(25, (await _client.GetFromJsonAsync<List<District>>("api/Districts/GetDistricts")).Count);

            var plans = await _client.GetFromJsonAsync<List<ItineraryPlan>>("api/ItineraryPlans/GetItineraryPlans");
            // The deleted visit leaves its plan with no visits, while the kept plan still shows
            // its one visit.
            Assert.Empty(plans.Single(x => x.Id == deleted.Plan.Id).ItineraryTrackers);
            Assert.Single(plans.Single(x => x.Id == kept.Plan.Id).ItineraryTrackers);

            var report = await _client.GetFromJsonAsync<List<ItineraryPlan>>("api/Reports/GetItineraryPlans");
            Assert.Empty(report.Single(x => x.Id == deleted.Plan.Id).ItineraryTrackers);
            // For the pruned plan, the report keeps the visit and drops its deleted stock count
            // and its deleted second order. It also keeps the first order with its deleted item
            // removed, which leaves an empty item list.
            var visit = Assert.Single(report.Single(x => x.Id == pruned.Plan.Id).ItineraryTrackers);
            Assert.Empty(visit.StocksStatus);
            Assert.Empty(Assert.Single(visit.SalesOrders).SalesOrderItems);
        }
    }
}
