using System.Net;
using System.Net.Http.Json;
using SalesTracker.Shared.Entities;

namespace SalesTracker.Tests
{
    [Collection(nameof(ServerCollection))]
    public class ExistingControllersTests
    {
        private readonly ServerFixture _server;
        private readonly HttpClient _client;

        public ExistingControllersTests(ServerFixture server)
        {
            _server = server;
            _client = server.CreateClient();
        }

        [Fact]
        public async Task Payment_term_is_created_listed_updated_and_hidden_by_delete()
        {
            var created = await _server.PostAsync("api/PaymentTerms/PostPaymentTerm", new PaymentTerm { Term = "Cash" });

            var listed = await _client.GetFromJsonAsync<List<PaymentTerm>>("api/PaymentTerms/GetPaymentTerms");
            Assert.Contains(listed, x => x.Id == created.Id && x.Term == "Cash" && x.isActive);

            created.Term = "Cheque";
            var put = await _client.PutAsJsonAsync($"api/PaymentTerms/PutPaymentTerm?id={created.Id}", created);
            Assert.Equal(HttpStatusCode.NoContent, put.StatusCode);
            Assert.Equal("Cheque", (await _client.GetFromJsonAsync<PaymentTerm>($"api/PaymentTerms/GetPaymentTerm?id={created.Id}")).Term);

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
        };

        [Theory]
        [MemberData(nameof(Controllers))]
        public async Task Unknown_id_gives_404_and_mismatched_id_gives_400(string controller, string list, string single, object body)
        {
            var unknown = Guid.NewGuid();
            var bodyWithId = System.Text.Json.JsonSerializer.SerializeToNode(body)!.AsObject();
            bodyWithId["Id"] = unknown;

            Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"api/{controller}/Get{single}?id={unknown}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await _client.DeleteAsync($"api/{controller}/Delete{single}?id={unknown}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await _client.PutAsJsonAsync($"api/{controller}/Put{single}?id={unknown}", bodyWithId)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await _client.PutAsJsonAsync($"api/{controller}/Put{single}?id={Guid.NewGuid()}", bodyWithId)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await _client.GetAsync($"api/{controller}/Get{list}")).StatusCode);
        }

        [Fact]
        public async Task Soft_delete_hides_a_row_from_its_list_but_keeps_it_by_id()
        {
            var data = TestData.Create(_server);
            var rows = new (string Controller, string List, string Single, Guid Id)[]
            {
                ("ShippingLocations", "ShippingLocations", "ShippingLocation", data.City.Id),
                ("ProductSubs", "ProductSubs", "ProductSub", data.ProductSub.Id),
                ("StocksStatus", "StocksStatus", "StockStatus", data.Stock.Id),
                ("ItineraryTrackers", "ItineraryTrackers", "ItineraryTracker", data.Tracker.Id),
            };

            foreach (var (controller, list, single, id) in rows)
            {
                Assert.Contains($"\"id\":\"{id}\"", await _client.GetStringAsync($"api/{controller}/Get{list}"));
                Assert.Equal(HttpStatusCode.NoContent, (await _client.DeleteAsync($"api/{controller}/Delete{single}?id={id}")).StatusCode);
                Assert.DoesNotContain($"\"id\":\"{id}\"", await _client.GetStringAsync($"api/{controller}/Get{list}"));
                Assert.Contains("\"isActive\":false", await _client.GetStringAsync($"api/{controller}/Get{single}?id={id}"));
            }
        }
    }
}
