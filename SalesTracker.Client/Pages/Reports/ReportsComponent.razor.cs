/*
 * Shows a logged-in user every itinerary plan fetched from the reports API as nested MudBlazor
 * expansion panels, built in code rather than markup. Initialized loads the list into
 * ItineraryPlans, and BuildRenderTree walks it. Each plan's title bar shows a status chip, map
 * links, odometer readings and a visit count. Its body nests branch visits, then sales orders and
 * stock status, and ends in tables. The static fragment builders share no state; each captures
 * only the entity it is given, so they can be called in any order during rendering.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using SalesTracker.Client.Providers;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using System.Linq;
using System.Net.Http.Json;
using System.Security.Claims;

namespace SalesTracker.Client.Pages.Reports
{
    [Authorize]
    [Route("/Report")]
    public class ReportsComponent : ComponentBase
    {
        /// <summary>
        /// Prefix of a map search query; AddLocationButton appends a plan's coordinate string to
        /// form the link.
        /// </summary>
        private const string MapSearchUrl = "https://www.google.com/maps/search/?api=1&query=";

        /// <summary>
        /// SVG markup passed as MudBlazor Icon content for the map link buttons.
        /// </summary>
        private const string LocationIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C8.13 2 5 5.13 5 9c0 5.25 7 13 7 13s7-7.75 7-13c0-3.87-3.13-7-7-7zm0 9.5c-1.38 0-2.5-1.12-2.5-2.5s1.12-2.5 2.5-2.5 2.5 1.12 2.5 2.5-1.12 2.5-2.5 2.5z\"/>";

        /// <summary>
        /// SVG markup for the icon wrapped by the visit-count badge.
        /// </summary>
        private const string GridIcon = "<g fill-rule=\"evenodd\"><path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 3v8h8V3H3zm6 6H5V5h4v4zm-6 4v8h8v-8H3zm6 6H5v-4h4v4zm4-16v8h8V3h-8zm6 6h-4V5h4v4zm-6 4v8h8v-8h-8zm6 6h-4v-4h4v4z\"/></g>";

        [Inject] private LoaderService LoaderService { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private HttpClient http { get; set; } = null!;
        [Inject] private ISnackbar SnackBar { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;

        /// <summary>
        /// Stays null until Initialized completes, so the first render can happen with no data;
        /// BuildRenderTree treats null as an empty list.
        /// </summary>
        public List<ItineraryPlan> ItineraryPlans { get; set; }

        protected override async Task OnInitializedAsync()
        {

            await Initialized();
        }

        /// <summary>
        /// Fetches the plans and asks for a re-render; a failed request or bad JSON throws out of
        /// OnInitializedAsync, and a JSON null response leaves the list null, which renders as no
        /// panels.
        /// </summary>
        protected async Task Initialized()
        {

            ItineraryPlans = await http.GetFromJsonAsync<List<ItineraryPlan>>("/api/Reports/GetItineraryPlans");


            StateHasChanged();


        }

        /// <summary>
        /// Renders the page title, then one top-level panel per plan, whose title comes from
        /// RenderPlanTitle and whose body comes from RenderTrackers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Report")));
            builder.CloseComponent();

            builder.OpenComponent<MudExpansionPanels>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(panels =>
            {
                foreach (var itineraryPlan in ItineraryPlans ?? Enumerable.Empty<ItineraryPlan>())
                {
                    // Sequence numbers restart at 0 on each loop pass; this is allowed because
                    // each iteration emits the same frame shape.
                    panels.OpenComponent<MudExpansionPanel>(0);
                    panels.AddComponentParameter(1, "HideIcon", true);
                    panels.AddAttribute(2, "TitleContent", RenderPlanTitle(itineraryPlan));
                    panels.AddAttribute(3, "ChildContent", RenderTrackers(itineraryPlan));
                    panels.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps the toolbar in a flat paper so the panel header holds a single toolbar row.
        /// </summary>
        private static RenderFragment RenderPlanTitle(ItineraryPlan itineraryPlan) => builder =>
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Elevation", 0);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudToolBar>(0);
                paper.AddAttribute(1, "ChildContent", RenderPlanToolbar(itineraryPlan));
                paper.CloseComponent();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Builds the header row: plan name, one status chip, optional map buttons, odometer text,
        /// a spacer and the visit badge. The hard-coded sequence numbers give each optional block
        /// its own range, so renders that take different branches still diff cleanly.
        /// </summary>
        private static RenderFragment RenderPlanToolbar(ItineraryPlan itineraryPlan) => builder =>
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, itineraryPlan.ItineraryName)));
            builder.CloseComponent();

            // Status follows the plan's lifecycle in order. With no assignee it is UnAssigned.
            // With an assignee but no start reading it is Pending. With a start reading but no end
            // reading it is On Going. With both readings it is Completed.
            if (!itineraryPlan.AssigneeId.HasValue)
            {
                // Each chip uses three sequence slots (n, n+1, n+2), so the starts 2, 5, 8 and 11
                // never overlap.
                AddChip(builder, 2, Color.Warning, "UnAssigned");
            }
            else if (!itineraryPlan.StartOdometerReading.HasValue)
            {
                AddChip(builder, 5, Color.Dark, "Pending");
            }
            else if (!itineraryPlan.EndOdometerReading.HasValue)
            {
                AddChip(builder, 8, Color.Primary, "On Going");
            }
            else if (itineraryPlan.EndOdometerReading.HasValue)
            {
                AddChip(builder, 11, Color.Success, "Completed");
            }

            // Each location button uses nine slots (n to n+8), so 14 fills 14–22 and 23 fills
            // 23–31, leaving 32 free for the odometer text.
            if (itineraryPlan.StartOdometerReading.HasValue)
            {
                AddLocationButton(builder, 14, "Start Location", itineraryPlan.StartLatLng);
            }
            // An end location is only linked once the trip has started, even if an end reading
            // exists alone.
            if (itineraryPlan.StartOdometerReading.HasValue && itineraryPlan.EndOdometerReading.HasValue)
            {
                AddLocationButton(builder, 23, "End Location", itineraryPlan.EndLatLng);
            }

            builder.AddContent(32, "[Odometer Start:");
            builder.AddContent(33, itineraryPlan.StartOdometerReading);
            builder.AddContent(34, " | End:");
            builder.AddContent(35, itineraryPlan.EndOdometerReading);
            builder.AddContent(36, " | Diff : ");
            // Lifted nullable subtraction: start 1200 and end 1350 show 150, but if either reading
            // is null the result is null and renders as empty text.
            builder.AddContent(37, itineraryPlan.EndOdometerReading - itineraryPlan.StartOdometerReading);
            builder.AddContent(38, "]");

            // The spacer pushes the badge to the right edge of the toolbar.
            builder.OpenComponent<MudSpacer>(39);
            builder.CloseComponent();

            builder.OpenComponent<MudBadge>(40);
            // A null ItineraryTrackers counts as 0, as RenderTrackers renders it as no visits.
            builder.AddComponentParameter(41, "Content", itineraryPlan.ItineraryTrackers?.Count() ?? 0);
            builder.AddComponentParameter(42, "Color", Color.Success);
            builder.AddComponentParameter(43, "Overlap", true);
            builder.AddComponentParameter(44, "Class", "d-flex ml-auto");
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(badge =>
            {
                badge.OpenComponent<MudIcon>(0);
                badge.AddComponentParameter(1, "Icon", GridIcon);
                badge.AddComponentParameter(2, "class", "ml-auto");
                badge.CloseComponent();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Emits a MudChip with a colour and a text label, using sequence, sequence+1 and
        /// sequence+2; callers must leave those three numbers free.
        /// </summary>
        private static void AddChip(RenderTreeBuilder builder, int sequence, Color color, string text)
        {
            builder.OpenComponent<MudChip<string>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Color", color);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(chip => chip.AddContent(0, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits a small icon button linking to the map search for latLng in a new tab. It uses
        /// sequence to sequence+8, and a null latLng yields the bare prefix.
        /// </summary>
        private static void AddLocationButton(RenderTreeBuilder builder, int sequence, string title, string latLng)
        {
            builder.OpenComponent<MudIconButton>(sequence);
            builder.AddComponentParameter(sequence + 1, "ButtonType", ButtonType.Button);
            builder.AddComponentParameter(sequence + 2, "Size", Size.Small);
            builder.AddComponentParameter(sequence + 3, "Href", MapSearchUrl + latLng);
            builder.AddComponentParameter(sequence + 4, "target", "_blank");
            builder.AddComponentParameter(sequence + 5, "Title", title);
            builder.AddComponentParameter(sequence + 6, "Variant", Variant.Filled);
            builder.AddComponentParameter(sequence + 7, "Color", Color.Transparent);
            builder.AddComponentParameter(sequence + 8, "Icon", LocationIcon);
            builder.CloseComponent();
        }

        /// <summary>
        /// Lists each branch visit of a plan as its own panel titled by branch name; MultiExpansion
        /// lets several visits stay open at once.
        /// </summary>
        private static RenderFragment RenderTrackers(ItineraryPlan itineraryPlan) => builder =>
        {
            builder.OpenComponent<MudExpansionPanels>(0);
            builder.AddComponentParameter(1, "Elevation", 0);
            builder.AddComponentParameter(2, "MultiExpansion", true);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(panels =>
            {
                foreach (var itineraryTracker in itineraryPlan.ItineraryTrackers ?? Enumerable.Empty<ItineraryTracker>())
                {
                    panels.OpenComponent<MudExpansionPanel>(0);
                    panels.AddComponentParameter(1, "Text", itineraryTracker.Branch.BranchName);
                    panels.AddAttribute(2, "ChildContent", RenderTrackerDetails(itineraryTracker));
                    panels.CloseComponent();
                }
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Every visit gets exactly two sub-panels, sales orders then stock status. They are not in
        /// a loop, so they use distinct sequence ranges 0–3 and 4–6.
        /// </summary>
        private static RenderFragment RenderTrackerDetails(ItineraryTracker itineraryTracker) => builder =>
        {
            builder.OpenComponent<MudExpansionPanels>(0);
            builder.AddComponentParameter(1, "MultiExpansion", true);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(details =>
            {
                details.OpenComponent<MudExpansionPanel>(0);
                details.AddComponentParameter(1, "Text", "Sales Orders");
                details.AddComponentParameter(2, "Style", "background-color:#fff");
                details.AddAttribute(3, "ChildContent", RenderSalesOrders(itineraryTracker.SalesOrders));
                details.CloseComponent();

                details.OpenComponent<MudExpansionPanel>(4);
                details.AddComponentParameter(5, "Text", "Stock Status");
                details.AddAttribute(6, "ChildContent", RenderStockStatus(itineraryTracker.StocksStatus));
                details.CloseComponent();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// One panel per sales order, titled by its payment term, holding a table of that order's
        /// items; a null collection shows no panels.
        /// </summary>
        private static RenderFragment RenderSalesOrders(IEnumerable<SalesOrder> salesOrders) => builder =>
        {
            builder.OpenComponent<MudExpansionPanels>(0);
            builder.AddComponentParameter(1, "Elevation", 0);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(orders =>
            {
                foreach (var salesOrder in salesOrders ?? Enumerable.Empty<SalesOrder>())
                {
                    orders.OpenComponent<MudExpansionPanel>(0);
                    orders.AddComponentParameter(1, "Text", salesOrder.PaymentTerms.Term);
                    orders.AddAttribute(2, "ChildContent", (RenderFragment)(orderPanel =>
                    {
                        orderPanel.OpenComponent<MudExpansionPanels>(0);
                        orderPanel.AddAttribute(1, "ChildContent", RenderSalesOrderItems(salesOrder.SalesOrderItems));
                        orderPanel.CloseComponent();
                    }));
                    orders.CloseComponent();
                }
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Table of order lines; the header order from HeaderCells must match the AddCell order in
        /// RowTemplate, or columns misalign.
        /// </summary>
        private static RenderFragment RenderSalesOrderItems(IEnumerable<SalesOrderItem> items) => builder =>
        {
            builder.OpenComponent<MudTable<SalesOrderItem>>(0);
            builder.AddComponentParameter(1, "Items", items);
            builder.AddComponentParameter(2, "Hover", true);
            builder.AddComponentParameter(3, "Breakpoint", Breakpoint.Sm);
            builder.AddComponentParameter(4, "LoadingProgressColor", Color.Info);
            builder.AddAttribute(5, "HeaderContent", HeaderCells("Product", "Sub Product", "Order Quantity"));
            // RowTemplate is a RenderFragment<T>, so MudTable calls it once per item with that
            // item bound.
            builder.AddAttribute(6, "RowTemplate", (RenderFragment<SalesOrderItem>)(item => row =>
            {
                AddCell(row, "Product", item.ProductSub.Product.Name);
                AddCell(row, "Sub Product", item.ProductSub.Label);
                AddCell(row, "Order Quantity", item.OrderQuantity);
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Table of shelf and mini-store quantities per product for a visit, laid out like the
        /// sales order item table.
        /// </summary>
        private static RenderFragment RenderStockStatus(IEnumerable<StockStatus> stocks) => builder =>
        {
            builder.OpenComponent<MudTable<StockStatus>>(0);
            builder.AddComponentParameter(1, "Items", stocks);
            builder.AddComponentParameter(2, "Hover", true);
            builder.AddComponentParameter(3, "Breakpoint", Breakpoint.Sm);
            builder.AddComponentParameter(4, "LoadingProgressColor", Color.Info);
            // Six headers, matching the six AddCell calls below one for one and in the same order.
            builder.AddAttribute(5, "HeaderContent", HeaderCells("Product", "Sub Product", "Product Category", "Product Brand", "Shelf Quantity", "Mini Store Quantity"));
            builder.AddAttribute(6, "RowTemplate", (RenderFragment<StockStatus>)(stock => row =>
            {
                AddCell(row, "Product", stock.ProductSub.Product.Name);
                AddCell(row, "Sub Product", stock.ProductSub.Label);
                AddCell(row, "Product Category", stock.ProductSub.Product.ProductCategory.Category);
                AddCell(row, "Product Brand", stock.ProductBrand.Brand);
                AddCell(row, "Shelf Quantity", stock.ShelfQty);
                AddCell(row, "Mini Store Quantity", stock.MiniStoreQty);
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Emits one MudTh per argument in the order given; each lambda captures its own header
        /// through the foreach variable.
        /// </summary>
        private static RenderFragment HeaderCells(params string[] headers) => builder =>
        {
            foreach (var header in headers)
            {
                builder.OpenComponent<MudTh>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, header)));
                builder.CloseComponent();
            }
        };

        /// <summary>
        /// Emits one MudTd. The value is object? so strings and numbers share one helper, and the
        /// label is the DataLabel MudTable shows beside the value when rows stack below the
        /// breakpoint.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, string label, object? value)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddComponentParameter(1, "DataLabel", label);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, value)));
            builder.CloseComponent();
        }
    }

}
