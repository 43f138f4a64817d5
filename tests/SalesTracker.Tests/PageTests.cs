/*
 * Runs each client page in bUnit against the one in-process server that ServerCollection shares,
 * so rows from earlier tests stay in the database and each test labels its own rows with _name.
 * Setup records go straight to the API through PostAsync, and the page is then filled in with the
 * PageInput helpers. The refusal tests render a page, wait for a row to show, delete that row in
 * the database behind the page, and then act on it. RefusesDelete and RefusesSave hold that order
 * of steps, and the server's refusal must then show as a snackbar message.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using SalesTracker.Client.Pages.Branches;
using SalesTracker.Client.Pages.Cities;
using SalesTracker.Client.Pages.CustomerTypes;
using SalesTracker.Client.Pages.Customers;
using SalesTracker.Client.Pages.ItineraryPlans;
using SalesTracker.Client.Pages.ItineraryTrackers;
using SalesTracker.Client.Pages.ProductBrands;
using SalesTracker.Client.Pages.ProductCategories;
using SalesTracker.Client.Pages.ProductSubs;
using SalesTracker.Client.Pages.Products;
using SalesTracker.Client.Pages.Reports;
using SalesTracker.Client.Pages.SaleOrderItems;
using SalesTracker.Client.Pages.SaleOrders;
using SalesTracker.Client.Pages.StocksStatus;
using SalesTracker.Shared.Dto;
using SalesTracker.Shared.Entities;

namespace SalesTracker.Tests
{
    /// <summary>
    /// Each page against the in-process server: a record made through its form or dialog shows up
    /// in its list.
    /// </summary>
    [Collection(nameof(ServerCollection))]
    public class PageTests
    {
        /// <summary>
        /// One fixture instance serves every test in the collection, so the database keeps all rows
        /// written by earlier tests.
        /// </summary>
        private readonly ServerFixture _server;
        /// <summary>
        /// The first eight hex digits of a new Guid. xUnit builds a new class instance for each
        /// test, so each test gets its own value. The "N" format has no dashes or spaces, so
        /// TableText's white-space stripping leaves it unchanged. That lets expectations such as
        /// $"{_name}Type{_name}" be written directly.
        /// </summary>
        private readonly string _name = Guid.NewGuid().ToString("N")[..8];

        public PageTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Takes the row that shows the text out of the database, then deletes it on the page: the
        /// page must tell that the server refused.
        /// </summary>
        private static void RefusesDelete(BunitContext context, IRenderedComponent<IComponent> page, IRenderedComponent<IComponent> dialogs, string text, Action remove)
        {
            // Clearing first keeps a message from an earlier step on the same context from passing
            // the Contains check, or failing the DoesNotContain check below.
            context.Services.GetRequiredService<ISnackbar>().Clear();
            // The row must be on screen before it is removed. Otherwise the page's first load
            // would never list it, and PressInRow's Single would throw.
            page.WaitForState(() => page.Markup.Contains(text));
            // From here on the page still shows the row, but the server no longer holds it.
            remove();
            // Index 1 is the row's second button, which this helper treats as delete. RefusesSave
            // uses index 0 for edit.
            page.PressInRow(text, 1);
            // The confirmation renders in the dialog provider, not the page, and appears
            // asynchronously. Until it does, First throws, and WaitForAssertion retries the press.
            dialogs.WaitForAssertion(() => dialogs.Press("Delete"));
            // The delete request runs asynchronously, so the check retries until the failure
            // message arrives.
            page.WaitForAssertion(() => Assert.Contains("Delete failed!", context.Snackbars()));
            // This runs after the failure message is in, so a page that showed both messages would
            // fail here.
            Assert.DoesNotContain("Successfully Deleted!", context.Snackbars());
        }

        /// <summary>
        /// Takes the row that shows the text out of the database, then saves it through its edit
        /// form: the form must stay open and tell that the server refused.
        /// </summary>
        private static void RefusesSave(BunitContext context, IRenderedComponent<IComponent> page, IRenderedComponent<IComponent> form, string text, Action remove)
        {
            // Same reason as in RefusesDelete: no leftover message may satisfy the checks below.
            context.Services.GetRequiredService<ISnackbar>().Clear();
            page.WaitForState(() => page.Markup.Contains(text));
            remove();
            // Index 0 opens the row's edit form. This happens after the removal, so the form holds
            // values for a row the server no longer has.
            page.PressInRow(text, 0);
            // The form parameter is the page when the edit form is inline, or the dialog provider
            // when it opens as a dialog. Each caller picks the one that matches its page.
            form.WaitForElement("form");
            // The form is submitted with its loaded values unchanged, so the save fails only
            // because the row is gone.
            form.Find("form").Submit();
            form.WaitForAssertion(() => Assert.Contains("Save failed!", context.Snackbars()));
            // A form still rendered after the failure shows it stayed open instead of closing as
            // after a success.
            Assert.NotEmpty(form.FindAll("form"));
        }

        [Fact]
        public async Task Customer_type_form_refuses_an_empty_type_then_adds_one()
        {
            // await using disposes the bUnit context and its rendered components when the test
            // ends.
            await using var context = _server.CreatePageContext();
            var page = context.Render<CustomerTypeComponent>();
            page.Press("New");
            page.WaitForElement("form");

            // Submitting the empty form must stop at client-side validation, with the
            // required-field message below.
            page.Find("form").Submit();
            page.WaitForAssertion(() => Assert.Contains("The Type field is required.", page.Markup));

            page.Type("Type", _name);
            page.Find("form").Submit();
            // The check retries until the page has posted the record and reloaded its table.
            page.WaitForAssertion(() => Assert.Contains(_name, page.TableText()));
        }

        [Fact]
        public async Task Customer_type_page_says_so_when_the_server_refuses_a_delete_or_a_save()
        {
            // Two rows are made because each refusal needs its own row still visible. The "Gone"
            // row is for the delete and the "Kept" row is for the save.
            var gone = await _server.PostAsync("api/CustomerTypes/PostCustomerType", new CustomerType { Type = "Gone " + _name });
            var kept = await _server.PostAsync("api/CustomerTypes/PostCustomerType", new CustomerType { Type = "Kept " + _name });
            await using var context = _server.CreatePageContext();
            var dialogs = context.Render<MudDialogProvider>();
            var page = context.Render<CustomerTypeComponent>();

            RefusesDelete(context, page, dialogs, gone.Type, () => _server.Remove<CustomerType>(gone.Id));
            // The page itself is passed as the form, since the customer type form is found on the
            // page, as in the first test.
            RefusesSave(context, page, page, kept.Type, () => _server.Remove<CustomerType>(kept.Id));
        }

        [Fact]
        public async Task Customer_form_adds_a_customer_of_a_type()
        {
            var type = await _server.PostAsync("api/CustomerTypes/PostCustomerType", new CustomerType { Type = "Type " + _name });
            await using var context = _server.CreatePageContext();
            var page = context.Render<CustomerComponent>();
            page.Press("New Customer");
            page.WaitForElement("form");

            page.Type("Name", _name);
            // The Customer Type options come from the server after the form opens. The test waits
            // until they have rendered before setting a value.
            page.WaitForState(() => page.FindComponents<MudSelectItem<Guid?>>().Count > 0);
            // The cast matters. Pick infers TValue from its argument and searches for
            // MudSelect<TValue>, so a plain Guid would look for MudSelect<Guid>, and Single would
            // throw.
            await page.Pick("Customer Type", (Guid?)type.Id);
            page.Find("form").Submit();

            // The row shows the name and then the type "Type " + _name with its space stripped.
            // For example, _name "ab12cd34" gives "ab12cd34Typeab12cd34".
            page.WaitForAssertion(() => Assert.Contains($"{_name}Type{_name}", page.TableText()));
        }

        [Fact]
        public async Task Customer_page_says_so_when_the_server_refuses_a_delete_or_a_save()
        {
            var type = await _server.PostAsync("api/CustomerTypes/PostCustomerType", new CustomerType { Type = "Type " + _name });
            var gone = await _server.PostAsync("api/Customers/PostCustomer", new Customer { Name = "Gone " + _name, CustomerTypeId = type.Id });
            var kept = await _server.PostAsync("api/Customers/PostCustomer", new Customer { Name = "Kept " + _name, CustomerTypeId = type.Id });
            await using var context = _server.CreatePageContext();
            var dialogs = context.Render<MudDialogProvider>();
            var page = context.Render<CustomerComponent>();

            RefusesDelete(context, page, dialogs, gone.Name, () => _server.Remove<Customer>(gone.Id));
            RefusesSave(context, page, page, kept.Name, () => _server.Remove<Customer>(kept.Id));
        }

        [Fact]
        public async Task Branch_form_adds_a_branch_of_a_customer_in_a_city()
        {
            // data supplies the customer and city that the new branch points to.
            var data = TestData.Create(_server);
            await using var context = _server.CreatePageContext();
            var page = context.Render<BranchComponent>();
            page.Press("New Branch");
            page.WaitForElement("form");

            page.WaitForState(() => page.FindComponents<MudSelectItem<Guid?>>().Count > 0);
            // The id is passed as data holds it. Its type decides which MudSelect<T> Pick
            // searches.
            await page.Pick("Customer", data.Branch.CustomerId);
            await page.Pick("City", data.Branch.ShippingLocationId);
            page.Type("Branch Name", _name);
            page.Find("form").Submit();

            // The expected text puts the new branch name among the text shown for data's customer
            // and city, with white space stripped as TableText does.
            page.WaitForAssertion(() => Assert.Contains($"CornerShopRetail{_name}TestCity", page.TableText()));
        }

        [Fact]
        public async Task Branch_form_stays_open_and_says_so_when_the_server_refuses_the_save()
        {
            var data = TestData.Create(_server);
            // The branch's name is _name, so RefusesSave below finds its row by that text.
            var branch = await _server.PostAsync("api/Branches/PostBranch", new Branch { BranchName = _name, CustomerId = data.Branch.CustomerId, ShippingLocationId = data.City.Id });
            await using var context = _server.CreatePageContext();
            var page = context.Render<BranchComponent>();

            RefusesSave(context, page, page, _name, () => _server.Remove<Branch>(branch.Id));
        }

        [Fact]
        public async Task City_dialog_adds_a_city_under_its_district()
        {
            // The test expects the server to already hold a district with this id; it creates none
            // itself.
            var colombo = new Guid("00000000-0000-0000-0000-000000000003");
            await using var context = _server.CreatePageContext();
            var dialogs = context.Render<MudDialogProvider>();
            var page = context.Render<LocationComponent>();
            page.Press("New City");
            // The city form opens as a dialog, so waits and input go through the dialog provider.
            dialogs.WaitForElement("form");

            dialogs.WaitForState(() => dialogs.FindComponents<MudSelectItem<Guid?>>().Count > 0);
            // The cast makes Pick search MudSelect<Guid?>, the type the test expects the District
            // select to use.
            await dialogs.Pick("District", (Guid?)colombo);
            dialogs.Type("City", _name);
            dialogs.Find("form").Submit();

            // This reads the page's loaded Countries tree instead of its table. Single requires
            // exactly one country. The assertion passes once the chosen district lists a city
            // named _name.
            page.WaitForAssertion(() => Assert.Contains(page.Instance.Countries.Single().Provinces.SelectMany(p => p.Districts),
                d => d.Id == colombo && d.ShippingLocations.Any(c => c.City == _name)));
        }

        [Fact]
        public async Task City_page_says_so_when_the_server_refuses_a_delete_or_a_save()
        {
            var colombo = new Guid("00000000-0000-0000-0000-000000000003");
            var gone = await _server.PostAsync("api/ShippingLocations/PostShippingLocation", new ShippingLocation { City = "Gone " + _name, DistrictId = colombo });
            var kept = await _server.PostAsync("api/ShippingLocations/PostShippingLocation", new ShippingLocation { City = "Kept " + _name, DistrictId = colombo });
            await using var context = _server.CreatePageContext();
            var dialogs = context.Render<MudDialogProvider>();
            var page = context.Render<LocationComponent>();

            RefusesDelete(context, page, dialogs, gone.City, () => _server.Remove<ShippingLocation>(gone.Id));
            // Both the delete confirmation and the city edit form open in the dialog provider, so
            // it is passed to both helpers.
            RefusesSave(context, page, dialogs, kept.City, () => _server.Remove<ShippingLocation>(kept.Id));
        }

        [Fact]
        public async Task Category_product_sub_product_and_brand_dialogs_add_their_records()
        {
            // One context renders all four pages in turn, and they share one dialog provider.
            await using var context = _server.CreatePageContext();
            var dialogs = context.Render<MudDialogProvider>();

            var categories = context.Render<ProductCategoryComponent>();
            categories.Press("New");
            dialogs.WaitForElement("form");
            dialogs.Type("Product Category", "Category " + _name);
            dialogs.Find("form").Submit();
            // TableText strips the space that the record's name has, so the expected text joins
            // "Category" and _name directly.
            categories.WaitForAssertion(() => Assert.Contains("Category" + _name, categories.TableText()));
            // The new category's id is read back from the API, matching the name with its space,
            // because the product dialog picks by id.
            var category = (await _server.CreateClient().GetFromJsonAsync<List<ProductCategory>>("api/ProductCategories/GetProductCategories")).Single(x => x.Category == "Category " + _name);

            var products = context.Render<ProductComponent>();
            products.Press("New");
            dialogs.WaitForElement("form");
            dialogs.WaitForState(() => dialogs.FindComponents<MudSelectItem<Guid?>>().Count > 0);
            await dialogs.Pick("Product Category", (Guid?)category.Id);
            dialogs.Type("Product Name", "Product " + _name);
            dialogs.Find("form").Submit();
            // A product row shows the product's name and then its category's name.
            products.WaitForAssertion(() => Assert.Contains($"Product{_name}Category{_name}", products.TableText()));
            var product = (await _server.CreateClient().GetFromJsonAsync<List<Product>>("api/Products/GetProducts")).Single(x => x.Name == "Product " + _name);

            var subs = context.Render<ProductSubComponent>();
            subs.Press("New");
            dialogs.WaitForElement("form");
            dialogs.WaitForState(() => dialogs.FindComponents<MudSelectItem<Guid?>>().Count > 0);
            await dialogs.Pick("Product", (Guid?)product.Id);
            dialogs.Type("Product Label", "Label " + _name);
            dialogs.Find("form").Submit();
            // A sub row shows its label, then its product, then that product's category.
            subs.WaitForAssertion(() => Assert.Contains($"Label{_name}Product{_name}Category{_name}", subs.TableText()));

            var brands = context.Render<ProductBrandComponent>();
            brands.Press("New");
            dialogs.WaitForElement("form");
            dialogs.Type("Product Brand", "Brand " + _name);
            dialogs.Find("form").Submit();
            brands.WaitForAssertion(() => Assert.Contains("Brand" + _name, brands.TableText()));
        }

        [Fact]
        public async Task Category_product_sub_product_and_brand_pages_say_so_when_the_server_refuses_a_delete_or_a_save()
        {
            var data = TestData.Create(_server);
            var category = await _server.PostAsync("api/ProductCategories/PostProductCategory", new ProductCategory { Category = "Category " + _name });
            var product = await _server.PostAsync("api/Products/PostProduct", new Product { Name = "Product " + _name, ProductCategoryId = category.Id });
            // The subs and their delete and save checks hang off data's product. They do not
            // depend on the product that the first RefusesSave removes.
            var goneSub = await _server.PostAsync("api/ProductSubs/PostProductSub", new ProductSub { Label = "Gone " + _name, ProductId = data.ProductSub.ProductId });
            var keptSub = await _server.PostAsync("api/ProductSubs/PostProductSub", new ProductSub { Label = "Kept " + _name, ProductId = data.ProductSub.ProductId });
            var goneBrand = await _server.PostAsync("api/ProductBrands/PostProductBrand", new ProductBrand { Brand = "Gone " + _name });
            var keptBrand = await _server.PostAsync("api/ProductBrands/PostProductBrand", new ProductBrand { Brand = "Kept " + _name });
            await using var context = _server.CreatePageContext();
            var dialogs = context.Render<MudDialogProvider>();

            // Only the save refusal is checked for products and categories.
            RefusesSave(context, context.Render<ProductComponent>(), dialogs, product.Name, () => _server.Remove<Product>(product.Id));
            // The refused dialog stays open. Cancelling it keeps the next RefusesSave's
            // Find("form") from matching this stale form.
            dialogs.Press("Cancel");
            RefusesSave(context, context.Render<ProductCategoryComponent>(), dialogs, category.Category, () => _server.Remove<ProductCategory>(category.Id));
            dialogs.Press("Cancel");

            var subs = context.Render<ProductSubComponent>();
            RefusesDelete(context, subs, dialogs, goneSub.Label, () => _server.Remove<ProductSub>(goneSub.Id));
            RefusesSave(context, subs, dialogs, keptSub.Label, () => _server.Remove<ProductSub>(keptSub.Id));
            dialogs.Press("Cancel");

            var brands = context.Render<ProductBrandComponent>();
            RefusesDelete(context, brands, dialogs, goneBrand.Brand, () => _server.Remove<ProductBrand>(goneBrand.Id));
            RefusesSave(context, brands, dialogs, keptBrand.Brand, () => _server.Remove<ProductBrand>(keptBrand.Id));
        }

        [Fact]
        public async Task Plan_is_added_assigned_and_its_trip_started_with_reading_and_position()
        {
            await using var context = _server.CreatePageContext();
            // The stub gives fixed coordinates. The Start Trip step stores them as StartLatLng,
            // which the test expects to be "6.5,79.75": latitude, a comma, then longitude.
            context.JSInterop.Setup<GeoLocationDto>("getGeoLocation").SetResult(new GeoLocationDto { Latitude = 6.5, Longitude = 79.75 });
            var dialogs = context.Render<MudDialogProvider>();
            var page = context.Render<ItineraryPlanComponent>();
            // Waits for the page's first load of plans to finish before opening the form.
            page.WaitForState(() => page.Instance.ItineraryPlans != null);
            page.Press("New Plan");
            page.WaitForElement("form");
            page.Type("Itinerary Name", _name);
            page.Find("form").Submit();
            page.WaitForAssertion(() => Assert.Contains(_name, page.TableText()));

            // Scoping to this plan's row makes Pick's Single search only that row's select.
            var row = page.FindComponents<MudTr>().Single(x => x.Markup.Contains(_name));
            var admin = page.Instance.Users.Single(x => x.UserName == "admin");
            // The assignee select has no label, so a null label matches it. The value is the id of
            // the user named "admin", which the test expects the server to hold.
            await row.Pick<Guid?>(null, admin.Id);
            // After assignment, the plan's row must show the status Pending.
            page.WaitForAssertion(() => Assert.Contains("Pending", page.FindAll("tr").Single(x => x.TextContent.Contains(_name)).TextContent));

            // The button is found by its title. The null-forgiving operator is there because
            // QuerySelector may return null.
            page.FindAll("tr").Single(x => x.TextContent.Contains(_name)).QuerySelector("button[title='Start Trip']")!.Click();
            // A browser's click lands on the Start button that was there before the typed reading
            // re-rendered the dialog, so that button must stay the same one.
            var start = dialogs.WaitForElement("button[type=submit]").GetAttribute("blazor:onclick");
            dialogs.Number("Odometer Reading", 1200);
            // blazor:onclick holds the handler id that bUnit renders. An unchanged id means the
            // reading's re-render kept the same submit handler.
            Assert.Equal(start, dialogs.Find("button[type=submit]").GetAttribute("blazor:onclick"));
            dialogs.Find("button[type=submit]").Click();

            // Starting the trip must move the plan to On Going.
            page.WaitForAssertion(() => Assert.Contains("On Going", page.FindAll("tr").Single(x => x.TextContent.Contains(_name)).TextContent));
            var plan = page.Instance.ItineraryPlans.Single(x => x.ItineraryName == _name);
            // Comparing one tuple checks the assignee, the odometer reading and the stubbed
            // position together.
            Assert.Equal((admin.Id, 1200, "6.5,79.75"), (plan.AssigneeId.Value, plan.StartOdometerReading.Value, plan.StartLatLng));
        }

        [Fact]
        public async Task Plan_form_stays_open_and_says_so_when_the_server_refuses_the_save()
        {
            var plan = await _server.PostAsync("api/ItineraryPlans/PostItineraryPlan", new ItineraryPlan { ItineraryName = _name });
            await using var context = _server.CreatePageContext();
            var page = context.Render<ItineraryPlanComponent>();

            // The plan's edit form is inline on the page, so the page is passed as the form.
            RefusesSave(context, page, page, _name, () => _server.Remove<ItineraryPlan>(plan.Id));
        }

        [Fact]
        public async Task Odometer_dialog_shows_the_reading_it_is_handed()
        {
            await using var context = _server.CreatePageContext();
            var dialogs = context.Render<MudDialogProvider>();

            // The dialog is opened directly through IDialogService, inside dialogs.InvokeAsync so
            // it runs on the renderer's dispatcher. It is handed 1500 as its reading.
            await dialogs.InvokeAsync(() => context.Services.GetRequiredService<IDialogService>().ShowAsync<GetOdoMeterReadingComponent>("End Trip",
                new DialogParameters<GetOdoMeterReadingComponent> { { x => x.OdoMeterReading, 1500 } }));

            // The test expects the dialog's MudNumericField<int> to show the reading it was
            // handed.
            dialogs.WaitForAssertion(() => Assert.Equal(1500, dialogs.FindComponent<MudNumericField<int>>().Instance.Value));
        }

        [Fact]
        public async Task Sales_order_dialog_edits_an_order_then_New_adds_one_with_a_payment_term_to_the_visit()
        {
            var data = TestData.Create(_server);
            var term = await _server.PostAsync("api/PaymentTerms/PostPaymentTerm", new PaymentTerm { Term = _name });
            await using var context = _server.CreatePageContext();
            var dialogs = context.Render<MudDialogProvider>();
            // The page lists only the orders of data's visit.
            var page = context.Render<SaleOrderComponent>(p => p.Add(x => x.ItineraryTrackerId, data.Tracker.Id));
            // The click retries until the orders have loaded, because First throws while no Edit
            // button exists. Only the first order's Edit button is pressed.
            page.WaitForAssertion(() => page.FindComponents<MudIconButton>().First(x => x.Instance.Icon == Icons.Material.Filled.Edit).Find("button").Click());
            dialogs.WaitForElement("form");
            // Passing a double makes Number search MudNumericField<double>. An int literal would
            // look for MudNumericField<int> instead.
            dialogs.Number("Negotiated Margin", 3.5);
            dialogs.Find("form").Submit();
            // The existing order's payment term, with its space stripped, is followed by the new
            // margin 3.5.
            page.WaitForAssertion(() => Assert.Contains("30days3.5", page.TableText()));

            page.Press("New");
            dialogs.WaitForElement("form");

            dialogs.WaitForState(() => dialogs.FindComponents<MudSelectItem<Guid?>>().Count > 0);
            await dialogs.Pick("Payment Terms", (Guid?)term.Id);
            dialogs.Number("Negotiated Margin", 12.5);
            dialogs.Find("form").Submit();

            page.WaitForAssertion(() => Assert.Contains($"{_name}12.5", page.TableText()));
            // The edited order must still be listed after the new one is added.
            Assert.Contains("30days3.5", page.TableText());
        }

        [Fact]
        public async Task Sales_order_dialog_stays_open_and_says_so_when_the_server_refuses_the_save()
        {
            var data = TestData.Create(_server);
            var term = await _server.PostAsync("api/PaymentTerms/PostPaymentTerm", new PaymentTerm { Term = _name });
            // The order uses a term named _name, so RefusesSave finds its row by that text.
            var order = await _server.PostAsync("api/SalesOrders/PostSalesOrder", new SalesOrder { ItineraryTrackerId = data.Tracker.Id, PaymentTermId = term.Id });
            await using var context = _server.CreatePageContext();
            var dialogs = context.Render<MudDialogProvider>();
            var page = context.Render<SaleOrderComponent>(p => p.Add(x => x.ItineraryTrackerId, data.Tracker.Id));

            RefusesSave(context, page, dialogs, _name, () => _server.Remove<SalesOrder>(order.Id));
        }

        [Fact]
        public async Task Sales_order_item_dialog_adds_an_item_to_the_order()
        {
            var data = TestData.Create(_server);
            var sub = await _server.PostAsync("api/ProductSubs/PostProductSub", new ProductSub { Label = _name, ProductId = data.ProductSub.ProductId });
            await using var context = _server.CreatePageContext();
            var dialogs = context.Render<MudDialogProvider>();
            // The page lists only the items of data's order.
            var page = context.Render<SaleOrderItemComponent>(p => p.Add(x => x.SalesOrderId, data.Order.Id));
            page.Press("New");
            dialogs.WaitForElement("form");

            dialogs.WaitForState(() => dialogs.FindComponents<MudSelectItem<Guid?>>().Count > 0);
            // The new sub's id is chosen, so its _name label appears in the row.
            await dialogs.Pick("Product", (Guid?)sub.Id);
            dialogs.Number("Order Quantity", 7);
            dialogs.Find("form").Submit();

            // The test expects "Milk", then the label _name, then the quantity 7 in the row.
            page.WaitForAssertion(() => Assert.Contains($"Milk{_name}7", page.TableText()));
        }

        [Fact]
        public async Task Sales_order_item_dialog_stays_open_and_says_so_when_the_server_refuses_the_save()
        {
            var data = TestData.Create(_server);
            var sub = await _server.PostAsync("api/ProductSubs/PostProductSub", new ProductSub { Label = _name, ProductId = data.ProductSub.ProductId });
            var item = await _server.PostAsync("api/SalesOrderItems/PostSalesOrderItem", new SalesOrderItem { SalesOrderId = data.Order.Id, ProductSubId = sub.Id, OrderQuantity = 3 });
            await using var context = _server.CreatePageContext();
            var dialogs = context.Render<MudDialogProvider>();
            var page = context.Render<SaleOrderItemComponent>(p => p.Add(x => x.SalesOrderId, data.Order.Id));

            RefusesSave(context, page, dialogs, _name, () => _server.Remove<SalesOrderItem>(item.Id));
        }

        [Fact]
        public async Task Stock_status_dialog_adds_a_stock_row_to_the_visit()
        {
            var data = TestData.Create(_server);
            var brand = await _server.PostAsync("api/ProductBrands/PostProductBrand", new ProductBrand { Brand = _name });
            await using var context = _server.CreatePageContext();
            var dialogs = context.Render<MudDialogProvider>();
            // The page lists only the stock rows of data's visit.
            var page = context.Render<StockStatusComponent>(p => p.Add(x => x.ItineraryTrackerId, data.Tracker.Id));
            page.Press("New");
            dialogs.WaitForElement("form");

            dialogs.WaitForState(() => dialogs.FindComponents<MudSelectItem<Guid?>>().Count > 0);
            await dialogs.Pick("Product Brand", (Guid?)brand.Id);
            // The product is picked by the sub that data's stock row uses.
            await dialogs.Pick("Product", data.Stock.ProductSubId);
            dialogs.Number("Shelf Qty", 11);
            dialogs.Number("Mini Store Qty", 6);
            dialogs.Find("form").Submit();

            // The test expects the brand name, then "Milk1L", then the shelf quantity 11 and the
            // mini store quantity 6. With white space stripped these run together as "116".
            page.WaitForAssertion(() => Assert.Contains($"{_name}Milk1L116", page.TableText()));
        }

        [Fact]
        public async Task Stock_status_page_says_so_when_the_server_refuses_a_delete_or_a_save()
        {
            var data = TestData.Create(_server);
            var rows = new List<StockStatus>();
            // Each stock row gets a brand of its own, so the helpers can find each row by its
            // brand text.
            foreach (var name in new[] { "Gone " + _name, "Kept " + _name })
            {
                var brand = await _server.PostAsync("api/ProductBrands/PostProductBrand", new ProductBrand { Brand = name });
                rows.Add(await _server.PostAsync("api/StocksStatus/PostStockStatus", new StockStatus { ItineraryTrackerId = data.Tracker.Id, ProductSubId = data.ProductSub.Id, ProductBrandId = brand.Id }));
            }
            await using var context = _server.CreatePageContext();
            var dialogs = context.Render<MudDialogProvider>();
            var page = context.Render<StockStatusComponent>(p => p.Add(x => x.ItineraryTrackerId, data.Tracker.Id));

            // rows[0] is the "Gone" row and rows[1] the "Kept" row, in the order the loop posted
            // them.
            RefusesDelete(context, page, dialogs, "Gone " + _name, () => _server.Remove<StockStatus>(rows[0].Id));
            RefusesSave(context, page, dialogs, "Kept " + _name, () => _server.Remove<StockStatus>(rows[1].Id));
        }

        [Fact]
        public async Task Report_shows_each_plan_with_its_visits_orders_items_and_stock()
        {
            var data = TestData.Create(_server);
            await using var context = _server.CreatePageContext();

            var page = context.Render<ReportsComponent>();

            page.WaitForAssertion(() =>
            {
                // Single picks the one top-level panel whose text holds data's plan name. The
                // checks below must all hold within that panel.
                var plan = page.FindAll(".mud-expansion-panels > .mud-expand-panel").Single(x => x.TextContent.Contains(data.Plan.ItineraryName)).TextContent;
                Assert.Contains("UnAssigned", plan);
                Assert.Contains("Main street", plan);
                Assert.Contains("30 days", plan);
                Assert.Contains("Milk1L12", plan);
                Assert.Contains("Milk1LDairyFresh42", plan);
            });
        }

        [Fact]
        public async Task Visits_page_adds_one_visit_for_each_branch_ticked_in_the_dialog()
        {
            var data = TestData.Create(_server);
            // A fresh plan starts with no visits, so the count check below sees only the ones
            // added here.
            var plan = await _server.PostAsync("api/ItineraryPlans/PostItineraryPlan", new ItineraryPlan { ItineraryName = _name });
            var second = await _server.PostAsync("api/Branches/PostBranch", new Branch { BranchName = _name, CustomerId = data.Branch.CustomerId, ShippingLocationId = data.City.Id });
            await using var context = _server.CreatePageContext();
            var dialogs = context.Render<MudDialogProvider>();
            var page = context.Render<ItineraryTrackerComponent>(p => p.Add(x => x.ItineraryPlanId, plan.Id));
            page.WaitForState(() => page.Instance.ItineraryTrackers != null);
            page.Press("Add Branches");

            // Waits until the dialog's table lists the new branch before clicking any row.
            dialogs.WaitForState(() => dialogs.FindAll("tbody tr").Any(x => x.TextContent.Contains(_name)));
            // Clicking a row ticks it in the dialog.
            dialogs.FindAll("tbody tr").Single(x => x.TextContent.Contains(_name)).Click();
            // First rather than Single, so other rows showing the same text do not fail the
            // lookup.
            dialogs.FindAll("tbody tr").First(x => x.TextContent.Contains("Main street")).Click();
            dialogs.Press("Add");

            // The new visit's row shows the branch name, the text the test expects from data's
            // customer and city, and the status Pending.
            page.WaitForAssertion(() => Assert.Contains($"{_name}CornerShopTestCityPending", page.TableText()));
            // Exactly two visits show that one visit was added for each ticked branch.
            Assert.Equal(2, page.Instance.ItineraryTrackers.Count);
            Assert.All(page.Instance.ItineraryTrackers, x => Assert.Equal(plan.Id, x.ItineraryPlanId));
        }

        [Fact]
        public async Task Note_and_complete_dialogs_stay_open_and_say_so_when_the_server_refuses_the_save()
        {
            var data = TestData.Create(_server);
            var plan = await _server.PostAsync("api/ItineraryPlans/PostItineraryPlan", new ItineraryPlan { ItineraryName = _name });
            var visit = await _server.PostAsync("api/ItineraryTrackers/PostItineraryTracker", new ItineraryTracker { ItineraryPlanId = plan.Id, BranchId = data.Branch.Id });
            await using var context = _server.CreatePageContext();
            context.JSInterop.Setup<GeoLocationDto>("getGeoLocation").SetResult(new GeoLocationDto { Latitude = 6.5, Longitude = 79.75 });
            var dialogs = context.Render<MudDialogProvider>();
            var page = context.Render<ItineraryTrackerComponent>(p => p.Add(x => x.ItineraryPlanId, plan.Id));
            // Waits until the page has loaded the single visit. Only then is the visit removed
            // behind the page.
            page.WaitForState(() => page.Instance.ItineraryTrackers?.Count == 1);
            _server.Remove<ItineraryTracker>(visit.Id);

            // The Note dialog saves the visit that the server no longer has.
            page.Find("button[title='Note']").Click();
            dialogs.WaitForElement("form");
            dialogs.Find("form").Submit();
            dialogs.WaitForAssertion(() => Assert.Contains("Save failed!", context.Snackbars()));
            Assert.NotEmpty(dialogs.FindAll("form"));

            // The note dialog stays open: closing it would reload the list without the removed visit.
            context.Services.GetRequiredService<ISnackbar>().Clear();
            page.Find("button[title='Complete']").Click();
            // The Note dialog is still open, so the Complete dialog is the second form, and the
            // test waits for it.
            dialogs.WaitForState(() => dialogs.FindAll("form").Count == 2);
            dialogs.FindAll("form")[1].Submit();
            dialogs.WaitForAssertion(() => Assert.Contains("Save failed!", context.Snackbars()));
            // The page's copy of the visit must still be incomplete after the refused save.
            Assert.False(page.Instance.ItineraryTrackers.Single().isCompleted);
        }
    }
}
