/*
 * Renders a page listing the sales orders of one itinerary tracker, with a breadcrumb trail, a
 * toolbar with a New button and a MudBlazor table. The page is built through RenderTreeBuilder
 * calls instead of markup. OnInitializedAsync loads the list through Initialized, which is also
 * called again after a confirmed create, any edit dialog and a confirmed delete. Creating and
 * editing both go through SalesOrderCU, which opens SaleOrderCUComponent as a dialog and reads the
 * shared _isEditMode flag for its title and mode, so callers set that flag first. Deleting asks
 * for confirmation in a MudDialogComponent before sending the DELETE request.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SalesTracker.Client.Pages.Component;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using System.Net.Http.Json;

namespace SalesTracker.Client.Pages.SaleOrders
{
    /// <summary>
    /// The route's guid constraint means the tracker segment must parse as a Guid for this page to
    /// match.
    /// </summary>
    [Authorize]
    [Route("/ItinerayPlan/ItineraryTracker/SalesOrder/{ItineraryTrackerId:guid}")]
    public class SaleOrderComponent : ComponentBase
    {
        /// <summary>
        /// Raw SVG markup, passed to MudIconButton's Icon parameter in the same slot where the
        /// named Material icons go.
        /// </summary>
        private const string ItemsIcon = "<g fill-rule=\"evenodd\"><path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 3v8h8V3H3zm6 6H5V5h4v4zm-6 4v8h8v-8H3zm6 6H5v-4h4v4zm4-16v8h8V3h-8zm6 6h-4V5h4v4zm-6 4v8h8v-8h-8zm6 6h-4v-4h4v4z\"/></g>";

        [Inject] private HttpClient http { get; set; } = null!;
        [Inject] private ISnackbar SnackBar { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private LoaderService LoaderService { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Parameter] public Guid ItineraryTrackerId { get; set; }
        /// <summary>
        /// Read from the query string, not the route; it is used only for the breadcrumb link and
        /// the items link in each row.
        /// </summary>
        [SupplyParameterFromQuery] public Guid ItinerayPlanId { get; set; }
        public SalesOrder SalesOrder { get; set; } = new SalesOrder();
        /// <summary>
        /// Null until Initialized finishes its first request, so the first render passes the table
        /// no list.
        /// </summary>
        public List<SalesOrder> SalesOrders { get; set; }
        /// <summary>
        /// Read by SalesOrderCU to choose the dialog title and to decide whether to reload; Edit
        /// sets it and the New button clears it.
        /// </summary>
        public bool _isEditMode;
        public bool _isCreateMode;
        /// <summary>
        /// Rebuilt in OnParametersSetAsync, so the links follow a change of the query-string plan
        /// id.
        /// </summary>
        private List<BreadcrumbItem> _items;

        /// <summary>
        /// Each RenderFragment lambda gets its own builder and starts its own sequence numbers at
        /// 0. The literals must stay fixed per call site so Blazor's diff can match frames between
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBreadcrumbs>(0);
            builder.AddComponentParameter(1, "Items", _items);
            builder.CloseComponent();

            builder.OpenComponent<MudContainer>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudGrid>(0);
                container.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(0);
                    grid.AddComponentParameter(1, "xs", 12);
                    grid.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudPaper>(0);
                        item.AddComponentParameter(1, "Elevation", 2);
                        item.AddComponentParameter(2, "Class", "pa-2");
                        item.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
                        {
                            // The toolbar and the table write into the same fragment, which is why
                            // they use the separate 10 and 20 sequence ranges.
                            RenderToolbar(paper);
                            RenderTable(paper);
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderToolbar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(10);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(0);
                grid.AddComponentParameter(1, "xs", 12);
                grid.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(0);
                    item.AddComponentParameter(1, "Elevation", 0);
                    item.AddComponentParameter(2, "Class", "d-flex");
                    item.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.AddMarkupContent(0, "<h2>Sales Orders</h2>");
                        paper.OpenComponent<MudSpacer>(1);
                        paper.CloseComponent();
                        paper.OpenComponent<MudButton>(2);
                        paper.AddComponentParameter(3, "Variant", Variant.Filled);
                        // The flag is cleared before the call, so the dialog opens titled "New"
                        // with a fresh order. The SalesOrder property is left untouched.
                        paper.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _isEditMode = false; return SalesOrderCU(new SalesOrder()); }));
                        paper.AddComponentParameter(5, "StartIcon", Icons.Material.Filled.Add);
                        paper.AddComponentParameter(6, "Color", Color.Primary);
                        paper.AddComponentParameter(7, "Size", Size.Small);
                        paper.AddAttribute(8, "ChildContent", (RenderFragment)(button => button.AddContent(0, "New")));
                        paper.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(20);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(0);
                grid.AddComponentParameter(1, "xs", 12);
                grid.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(0);
                    item.AddComponentParameter(1, "Elevation", 0);
                    item.AddAttribute(2, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.OpenComponent<MudTable<SalesOrder>>(0);
                        paper.AddComponentParameter(1, "Items", SalesOrders);
                        paper.AddComponentParameter(2, "Hover", true);
                        paper.AddComponentParameter(3, "Breakpoint", Breakpoint.Sm);
                        paper.AddComponentParameter(4, "Elevation", 0);
                        // The header is a plain RenderFragment. RowTemplate takes a
                        // RenderFragment<SalesOrder>, so MudTable calls RenderRow once per item to
                        // get that row's fragment.
                        paper.AddComponentParameter(5, "HeaderContent", (RenderFragment)RenderHeader);
                        paper.AddComponentParameter(6, "RowTemplate", (RenderFragment<SalesOrder>)RenderRow);
                        paper.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Three labelled columns plus one empty MudTh above the action cell, so the header has as
        /// many cells as each row's four.
        /// </summary>
        private static void RenderHeader(RenderTreeBuilder builder)
        {
            AddHeaderCell(builder, "Payment Term");
            AddHeaderCell(builder, "Negotiated Margine");
            AddHeaderCell(builder, "Delivery Expected Date");
            builder.OpenComponent<MudTh>(0);
            builder.CloseComponent();
        }

        private static void AddHeaderCell(RenderTreeBuilder builder, string text)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// The returned fragment captures context, so each row's buttons act on that row's own
        /// order instance.
        /// </summary>
        private RenderFragment RenderRow(SalesOrder context) => builder =>
        {
            AddCell(builder, "Payment Term", cell => cell.AddContent(0, context.PaymentTerms.Term));
            AddCell(builder, "Negotiated Margine", cell => cell.AddContent(0, context.NegotiatedMargin));
            // A missing date renders as empty content. A present one is formatted with the current
            // culture's short date pattern.
            AddCell(builder, "Delivery Expected Date", cell => cell.AddContent(0, context.DeliveryExpectedDate?.ToShortDateString()));
            AddCell(builder, "Action", cell =>
            {
                AddIconButton(cell, Icons.Material.Filled.Edit, Color.Primary, onClick: () => Edit(context));
                AddIconButton(cell, Icons.Material.Filled.Delete, Color.Error, onClick: () => Delete(context));
                // This button navigates through Href instead of a handler, and it passes both the
                // tracker and plan ids along in the query string.
                AddIconButton(cell, ItemsIcon, Color.Default,
                    href: $"/ItinerayPlan/ItineraryTracker/SalesOrder/Item/{context.Id}?ItineraryTrackerId={ItineraryTrackerId}&ItinerayPlanId={ItinerayPlanId}");
            });
        };

        /// <summary>
        /// DataLabel is the caption MudTable shows beside the cell when the table stacks its
        /// columns below the Sm breakpoint set in RenderTable.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, string dataLabel, RenderFragment content)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddComponentParameter(1, "DataLabel", dataLabel);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// onClick and href are optional and added independently. Their sequence numbers 3 and 4
        /// stay the same whether or not the frame is emitted, which keeps the conditional frames
        /// diffable.
        /// </summary>
        private void AddIconButton(RenderTreeBuilder builder, string icon, Color color, Func<Task>? onClick = null, string? href = null)
        {
            builder.OpenComponent<MudIconButton>(0);
            builder.AddComponentParameter(1, "ButtonType", ButtonType.Button);
            builder.AddComponentParameter(2, "Size", Size.Small);
            if (onClick != null)
            {
                builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            }
            if (href != null)
            {
                builder.AddComponentParameter(4, "Href", href);
            }
            builder.AddComponentParameter(5, "Variant", Variant.Filled);
            builder.AddComponentParameter(6, "Color", color);
            builder.AddComponentParameter(7, "Icon", icon);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            await Initialized();
        }
        /// <summary>
        /// Runs on every parameter update, not only once, and contains no awaits.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            _items = new List<BreadcrumbItem>
            {
                new("Itineray Plan", href: "/ItinerayPlan", disabled: false),
                new("Itinerary Tracker", href: $"/ItinerayPlan/ItineraryTracker/{ItinerayPlanId}", disabled: false),
                new("Sales Order", href:null, disabled: true)
            };
        }
        /// <summary>
        /// Fetches every order for the current tracker id and replaces the whole list.
        /// GetFromJsonAsync throws on a non-success status, and the exception propagates to the
        /// caller.
        /// </summary>
        protected async Task Initialized()
        {
            SalesOrders = await http.GetFromJsonAsync<List<SalesOrder>>($"/api/SalesOrders/GetSalesOrders?ItineraryTrackerId={ItineraryTrackerId}");
            StateHasChanged();
        }
        protected async Task Edit(SalesOrder salesOrder)
        {
            // The row's own instance is handed on, not a copy, so edits made in the dialog act on
            // the object the table is showing until the list reloads when the dialog closes.
            SalesOrder = salesOrder;
            // Must be set before SalesOrderCU runs, because that method reads the flag for the
            // dialog title, the passed mode and the reload decision.
            _isEditMode = true;
            await SalesOrderCU(salesOrder);
        }
        protected async Task Delete(SalesOrder salesOrder)
        {
            // Fills the confirmation dialog's text, button label and colour through expressions
            // bound to its properties.
            var param = new DialogParameters<MudDialogComponent>
            {
                {x => x.ContentText, "Do you really want to delete these records? This process cannot be undone."},
                {x => x.ButtonText, "Delete"},
                {x => x.Color, Color.Error}
            };

            var options = new DialogOptions
            {
                CloseOnEscapeKey = true,
                CloseButton = true,
                MaxWidth = MaxWidth.ExtraSmall,
                Position = DialogPosition.TopCenter,

            };

            // Show returns the dialog reference at once; awaiting Result waits until the user
            // confirms, cancels or closes it.
            var result = await DialogService.Show<MudDialogComponent>("Delete", param, options).Result;

            // Only a confirmed dialog sends the request. The list is reloaded after any response,
            // and AddDeleteResult receives the response to report it.
            if (result.Canceled == false)
            {
                var response = await http.DeleteAsync($"/api/SalesOrders/DeleteSalesOrder?id={salesOrder.Id}");
                SnackBar.AddDeleteResult(response);
                await Initialized();
            }
        }
        /// <summary>
        /// Clears both mode flags and replaces the selected order with a fresh one, then forces a
        /// re-render.
        /// </summary>
        protected void ReturnBack()
        {
            SalesOrder = new SalesOrder();
            _isEditMode = false;
            _isCreateMode = false;
            StateHasChanged();
        }
        private async Task SalesOrderCU(SalesOrder salesOrder)
        {
            // The tracker id is stamped onto the order before the dialog opens, so a new order is
            // tied to this page's tracker.
            salesOrder.ItineraryTrackerId = ItineraryTrackerId;

            // The mode is passed by the string name "_isEditMode", which has to match a parameter
            // name on SaleOrderCUComponent.
            var param = new DialogParameters<SaleOrderCUComponent>
            {
                { x => x.SalesOrder, salesOrder },
                { "_isEditMode", _isEditMode }
            };

            var options = new DialogOptions
            {
                CloseOnEscapeKey = true,
            };

            // The same flag picks the title: "Edit" when set, otherwise "New".
            var dialog = await DialogService.ShowAsync<SaleOrderCUComponent>(_isEditMode ? "Edit" : "New", param, options);
            var result = await dialog.Result;

            // The list is reloaded when the dialog was confirmed, or after an edit, whose dialog
            // changed the row in place. The re-render below happens in either case.
            if (result.Canceled == false || _isEditMode)
            {
                await Initialized();
            }

            StateHasChanged();
        }
    }
}
