/*
 * Shows the items of one sales order as a hand-built render tree, with a breadcrumb trail, a New
 * button, and Edit and Delete buttons on each row. On first initialization the items are fetched
 * by SalesOrderId and stored in SalesOrderItems, which the table reads on every render. New and
 * Edit both go through SalesOrderItemCU, which stamps the order id on the item and opens a
 * create-or-update dialog; the shared _isEditMode flag sets that dialog's title and mode, so it
 * must be set before the call. Delete asks for confirmation, calls the delete endpoint and reloads
 * the list.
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

namespace SalesTracker.Client.Pages.SaleOrderItems
{
    /// <summary>
    /// The route's guid constraint means only a URL whose last segment parses as a guid reaches
    /// this page, and that value binds to SalesOrderId.
    /// </summary>
    [Authorize]
    [Route("/ItinerayPlan/ItineraryTracker/SalesOrder/Item/{SalesOrderId:guid}")]
    public class SaleOrderItemComponent : ComponentBase
    {
        [Inject] private LoaderService LoaderService { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        /// <summary>
        /// The API paths below are relative, so they resolve against this client's BaseAddress.
        /// </summary>
        [Inject] private HttpClient http { get; set; } = null!;
        [Inject] private ISnackbar SnackBar { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;


        /// <summary>
        /// Drives the item fetch and is written onto every item sent to the dialog, tying new items
        /// to this order.
        /// </summary>
        [Parameter] public Guid SalesOrderId { get; set; }

        /// <summary>
        /// These two query values are used only to build the breadcrumb links in
        /// OnParametersSetAsync.
        /// </summary>
        [SupplyParameterFromQuery] public Guid ItineraryTrackerId { get; set; }
        [SupplyParameterFromQuery] public Guid ItinerayPlanId { get; set; }

        /// <summary>
        /// Holds the row last chosen for editing. ReturnBack resets it, and SalesOrderItemCU works
        /// on its argument rather than on this property.
        /// </summary>
        public SalesOrderItem SalesOrderItem { get; set; } = new SalesOrderItem();
        /// <summary>
        /// Stays null until the first fetch completes. The table is given whatever this holds at
        /// render time.
        /// </summary>
        public List<SalesOrderItem> SalesOrderItems { get; set; } = null!;

        /// <summary>
        /// Sequence numbers only need to be fixed and increasing within one builder, which is why
        /// each nested fragment starts again at 0. Keeping them constant lets the renderer match
        /// frames across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBreadcrumbs>(0);
            // The trail comes from _items, which OnParametersSetAsync rebuilds each time
            // parameters are set.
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
                            paper.OpenComponent<MudGrid>(0);
                            // The toolbar and the table are passed as method groups, each laid out
                            // in its own MudGrid.
                            paper.AddAttribute(1, "ChildContent", (RenderFragment)RenderToolbar);
                            paper.CloseComponent();

                            paper.OpenComponent<MudGrid>(2);
                            paper.AddAttribute(3, "ChildContent", (RenderFragment)RenderTable);
                            paper.CloseComponent();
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
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudPaper>(0);
                item.AddComponentParameter(1, "Elevation", 0);
                item.AddComponentParameter(2, "Class", "d-flex");
                item.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
                {
                    // Inserted as raw markup; the string is fixed, so no user data goes through
                    // it.
                    paper.AddMarkupContent(0, "<h2>Sales Order Item</h2>");

                    paper.OpenComponent<MudSpacer>(1);
                    paper.CloseComponent();

                    paper.OpenComponent<MudButton>(2);
                    paper.AddComponentParameter(3, "Variant", Variant.Filled);
                    // A fresh item is passed here and _isEditMode is cleared, so the dialog adds a
                    // new item even after an Edit.
                    paper.AddComponentParameter(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _isEditMode = false; return SalesOrderItemCU(new SalesOrderItem()); }));
                    paper.AddComponentParameter(5, "StartIcon", Icons.Material.Filled.Add);
                    paper.AddComponentParameter(6, "Color", Color.Primary);
                    paper.AddComponentParameter(7, "Size", Size.Small);
                    paper.AddAttribute(8, "ChildContent", (RenderFragment)(button => button.AddContent(0, "New")));
                    paper.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudPaper>(0);
                item.AddComponentParameter(1, "Elevation", 0);
                item.AddAttribute(2, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudTable<SalesOrderItem>>(0);
                    // The table receives the current list reference. Because Initialized replaces
                    // the list, the next render hands the table the new one.
                    paper.AddComponentParameter(1, "Items", SalesOrderItems);
                    paper.AddComponentParameter(2, "Hover", true);
                    paper.AddComponentParameter(3, "Breakpoint", Breakpoint.Sm);
                    paper.AddComponentParameter(4, "Elevation", 0);
                    paper.AddAttribute(5, "HeaderContent", (RenderFragment)RenderTableHeader);
                    // For each row item the table calls this with the item; it returns a fragment
                    // that writes that row's cells through RenderTableRow.
                    paper.AddAttribute(6, "RowTemplate", (RenderFragment<SalesOrderItem>)(context => row => RenderTableRow(row, context)));
                    paper.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Four header cells line up with the four cells of each row; the last, empty one sits
        /// above the Action buttons.
        /// </summary>
        private void RenderTableHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(th => th.AddContent(0, "Product")));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(th => th.AddContent(0, "Sub Product")));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(th => th.AddContent(0, "Order Quantity")));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(6);
            builder.CloseComponent();
        }

        private void RenderTableRow(RenderTreeBuilder builder, SalesOrderItem context)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddComponentParameter(1, "DataLabel", "Product");
            // Relies on each item arriving with ProductSub and its Product filled in by the
            // server.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(td => td.AddContent(0, context.ProductSub.Product.Name)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(3);
            builder.AddComponentParameter(4, "DataLabel", "Sub Product");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(td => td.AddContent(0, context.ProductSub.Label)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(6);
            builder.AddComponentParameter(7, "DataLabel", "Order Quantity");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(td => td.AddContent(0, context.OrderQuantity)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(9);
            builder.AddComponentParameter(10, "DataLabel", "Action");
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(td =>
            {
                td.OpenComponent<MudIconButton>(0);
                td.AddComponentParameter(1, "ButtonType", ButtonType.Button);
                td.AddComponentParameter(2, "Size", Size.Small);
                // Each row's lambda captures that row's own context, so the Edit and Delete
                // buttons act on the row they sit in.
                td.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
                td.AddComponentParameter(4, "Variant", Variant.Filled);
                td.AddComponentParameter(5, "Color", Color.Primary);
                td.AddComponentParameter(6, "Icon", Icons.Material.Filled.Edit);
                td.CloseComponent();

                td.OpenComponent<MudIconButton>(7);
                td.AddComponentParameter(8, "ButtonType", ButtonType.Button);
                td.AddComponentParameter(9, "Size", Size.Small);
                td.AddComponentParameter(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                td.AddComponentParameter(11, "Variant", Variant.Filled);
                td.AddComponentParameter(12, "Color", Color.Error);
                td.AddComponentParameter(13, "Icon", Icons.Material.Filled.Delete);
                td.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs once per component instance. Later reloads come from Delete and SalesOrderItemCU
        /// calling Initialized.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await Initialized();
        }
        /// <summary>
        /// Rebuilt on every parameter set so the links follow the current query values. For
        /// example, with ItinerayPlanId P and ItineraryTrackerId T, the Sales Order crumb links to
        /// /ItinerayPlan/ItineraryTracker/SalesOrder/T?ItinerayPlanId=P. The last crumb has no link
        /// and is disabled, marking the current page.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            _items = new List<BreadcrumbItem>
            {
                new BreadcrumbItem("Itineray Plan", "/ItinerayPlan"),
                new BreadcrumbItem("Itinerary Tracker", $"/ItinerayPlan/ItineraryTracker/{ItinerayPlanId}"),
                new BreadcrumbItem("Sales Order", $"/ItinerayPlan/ItineraryTracker/SalesOrder/{ItineraryTrackerId}?ItinerayPlanId={ItinerayPlanId}"),
                new BreadcrumbItem("Sales Order Item", null, disabled: true),
            };
        }

        protected async Task Initialized()
        {
            // The whole list is replaced rather than merged, so the table shows exactly what the
            // server returns for this order.
            SalesOrderItems = await http.GetFromJsonAsync<List<SalesOrderItem>>($"/api/SalesOrderItems/GetSalesOrderItems?SalesOrderId={SalesOrderId}");
            // A null JSON body would leave the list null.
            // StateHasChanged is needed when this runs from an event or dialog continuation, so
            // the table repaints with the new list.
            StateHasChanged();
        }

        /// <summary>
        /// Setting the flag before the call makes the dialog open titled Edit and receive true for
        /// its _isEditMode parameter.
        /// </summary>
        protected async Task Edit(SalesOrderItem salesOrderItem)
        {
            // The row item itself is handed to the dialog, not a copy, so edits in the dialog show
            // in the table until the list reloads when the dialog closes.
            SalesOrderItem = salesOrderItem;
            _isEditMode = true;
            await SalesOrderItemCU(salesOrderItem);
        }
        protected async Task Delete(SalesOrderItem salesOrderItem)
        {
            var parameters = new DialogParameters<MudDialogComponent>();
            // The confirmation dialog is configured through its ContentText, ButtonText and Color
            // parameters.
            parameters.Add(x => x.ContentText, "Do you really want to delete these records? This process cannot be undone.");
            parameters.Add(x => x.ButtonText, "Delete");
            parameters.Add(x => x.Color, Color.Error);
            var options = new DialogOptions { CloseOnEscapeKey = true, CloseButton = true, MaxWidth = MaxWidth.ExtraSmall, Position = DialogPosition.TopCenter };
            // Show returns at once; awaiting Result waits until the dialog closes. Escape or the
            // close button gives a cancelled result, which skips the delete.
            var result = await DialogService.Show<MudDialogComponent>("Delete", parameters, options).Result;
            if (!result.Canceled)
            {
                // The message follows the status the server returns; the reload follows either way.
                var response = await http.DeleteAsync($"/api/SalesOrderItems/DeleteSalesOrderItem?id={salesOrderItem.Id}");
                SnackBar.AddDeleteResult(response);
                await Initialized();
            }

        }

        /// <summary>
        /// Read by SalesOrderItemCU for the dialog title, the dialog parameter and the reload rule.
        /// The Edit path sets it, while the New button and ReturnBack clear it.
        /// </summary>
        public bool _isEditMode = false;
        public bool _isCreateMode = false;

        /// <summary>
        /// Puts the page back to its neutral state by clearing the selected item and both flags,
        /// then forcing a repaint.
        /// </summary>
        protected void ReturnBack()
        {
            SalesOrderItem = new SalesOrderItem();
            _isEditMode = false;
            _isCreateMode = false;
            StateHasChanged();
        }

        private async Task SalesOrderItemCU(SalesOrderItem salesOrderItem)
        {
            // For a new item this links it to the order. For an edit it writes the same id onto
            // the row object itself.
            salesOrderItem.SalesOrderId = SalesOrderId;

            // SalesOrderItem is bound through a typed selector, but _isEditMode is passed by
            // string name, so that name must match a parameter on SaleOrderItemCUComponent
            // exactly.
            DialogParameters parameters = new DialogParameters<SaleOrderItemCUComponent>
            {
                { x => x.SalesOrderItem, salesOrderItem },
                { "_isEditMode", _isEditMode }
            };

            var options = new DialogOptions { CloseOnEscapeKey = true };
            // The title follows the flag: "Edit" when true, otherwise "New".
            var dialog = await DialogService.ShowAsync<SaleOrderItemCUComponent>(_isEditMode ? "Edit" : "New", parameters, options);
            var result = await dialog.Result;

            // The list is reloaded after the dialog confirms, and after a cancelled edit, whose
            // dialog changed the row in place; after a cancelled New it stays as it was.
            if (!result.Canceled || _isEditMode)
            {
                await Initialized();
            }
            // Repaints even when no reload ran, so the page refreshes after any dialog close,
            // including a cancelled New.
            StateHasChanged();
        }

        /// <summary>
        /// Breadcrumb entries for the trail above the grid; OnParametersSetAsync rebuilds this list
        /// each time parameters are set.
        /// </summary>
        private List<BreadcrumbItem> _items = null!;
    }
}
