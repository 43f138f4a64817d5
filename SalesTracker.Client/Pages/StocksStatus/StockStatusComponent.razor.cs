/*
 * A routable page, behind authorization, that lists the stock status records for one itinerary
 * tracker whose id comes from the route, and lets the user add, edit or delete them.
 * OnInitializedAsync builds the breadcrumbs and then calls Initialized, which fetches the list and
 * re-renders; that same call reloads the list after every change. The markup is built by hand:
 * BuildRenderTree nests RenderToolbar and RenderTable, and the table uses RenderHeader and one
 * RenderRow per record. New and Edit both go through StockStatusCU, which reads the shared
 * _isEditMode flag, so callers set that flag first. Delete asks for confirmation, sends a DELETE
 * and reports the response in a snackbar.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SalesTracker.Client.Pages.Component;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace SalesTracker.Client.Pages.StocksStatus;
/// <summary>
/// The route only matches when the last segment parses as a guid.
/// </summary>
[Authorize]
[Route("/ItinerayPlan/ItineraryTracker/stockstatus/{ItineraryTrackerId:guid}")]
public class StockStatusComponent : ComponentBase
{
    /// <summary>
    /// Edit points this at the row's own instance and ReturnBack replaces it with a blank record;
    /// the dialog receives the argument of StockStatusCU, not this property.
    /// </summary>
    public StockStatus StockStatus { get; set; } = new StockStatus();
    [Parameter]
    public Guid ItineraryTrackerId { get; set; }

    /// <summary>
    /// Filled from the query string parameter of the same name and used only for the breadcrumb
    /// link back to the tracker list; it is Guid.Empty when the query omits it.
    /// </summary>
    [SupplyParameterFromQuery]
    public Guid ItinerayPlanId { get; set; }
    public Guid ItineraryPlanId { get; set; }
    [Inject]
    private LoaderService LoaderService { get; set; } = null!;
    [Inject]
    IDialogService DialogService { get; set; } = null!;
    [Inject]
    HttpClient http { get; set; } = null!;
    [Inject]
    ISnackbar SnackBar { get; set; } = null!;
    [Inject]
    NavigationManager NavigationManager { get; set; } = null!;
    /// <summary>
    /// Null until the first fetch completes, and stays null if the server returns null; the table
    /// reads it on every render.
    /// </summary>
    public List<StockStatus> StocksStatus { get; set; }
    /// <summary>
    /// The New button clears this and Edit sets it, each before calling StockStatusCU, which uses
    /// it for the dialog title and the reload rule.
    /// </summary>
    public bool _isEditMode = false;
    public bool _isCreateMode = false;
    private List<BreadcrumbItem> _items;


    /// <summary>
    /// Sequence numbers are fixed literals so the diff can match frames between renders; each
    /// helper restarts at 0 because it renders as its own fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBreadcrumbs>(0);
        builder.AddAttribute(1, "Items", _items);
        builder.CloseComponent();

        builder.OpenComponent<MudContainer>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<MudGrid>(4);
            container.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(6);
                grid.AddAttribute(7, "xs", 12);
                grid.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(9);
                    item.AddAttribute(10, "Elevation", 2);
                    item.AddAttribute(11, "Class", "pa-2");
                    item.AddAttribute(12, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.OpenComponent<MudGrid>(13);
                        paper.AddAttribute(14, "ChildContent", (RenderFragment)RenderToolbar);
                        paper.CloseComponent();

                        paper.OpenComponent<MudGrid>(15);
                        paper.AddAttribute(16, "ChildContent", (RenderFragment)RenderTable);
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
        builder.AddAttribute(1, "xs", 12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudPaper>(3);
            item.AddAttribute(4, "Elevation", 0);
            item.AddAttribute(5, "Class", "d-flex");
            item.AddAttribute(6, "ChildContent", (RenderFragment)(paper =>
            {
                paper.AddMarkupContent(7, "<h3>Stock Status</h3>");
                paper.OpenComponent<MudSpacer>(8);
                paper.CloseComponent();

                paper.OpenComponent<MudButton>(9);
                paper.AddAttribute(10, "Variant", Variant.Filled);
                // A fresh record with edit mode off makes the dialog open empty as "New";
                // returning the task lets the callback await the whole dialog before re-rendering.
                paper.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _isEditMode = false; return StockStatusCU(new StockStatus()); }));
                paper.AddAttribute(12, "StartIcon", Icons.Material.Filled.Add);
                paper.AddAttribute(13, "Color", Color.Primary);
                paper.AddAttribute(14, "Size", Size.Small);
                paper.AddAttribute(15, "ChildContent", (RenderFragment)(button => button.AddContent(16, "New")));
                paper.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "xs", 12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudPaper>(3);
            item.AddAttribute(4, "Elevation", 0);
            item.AddAttribute(5, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudTable<StockStatus>>(6);
                paper.AddAttribute(7, "Items", StocksStatus);
                paper.AddAttribute(8, "Hover", true);
                // Below the Sm breakpoint the table stacks each cell with its DataLabel.
                paper.AddAttribute(9, "Breakpoint", Breakpoint.Sm);
                paper.AddAttribute(10, "Elevation", 0);
                paper.AddAttribute(11, "HeaderContent", (RenderFragment)RenderHeader);
                paper.AddAttribute(12, "RowTemplate", (RenderFragment<StockStatus>)RenderRow);
                paper.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        // These six titles must stay in the same order as the six values in RenderRow.
        foreach (var title in new[] { "Brand", "Product Name", "Sub Product", "Shelf Qty", "Mini Store Qty", "Expiry Date" })
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(th => th.AddContent(2, title)));
            builder.CloseComponent();
        }

        // Empty seventh header over the column that holds the edit and delete buttons.
        builder.OpenComponent<MudTh>(3);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each row needs non-null ProductBrand, ProductSub and ProductSub.Product, since their members
    /// are read directly while rendering.
    /// </summary>
    private RenderFragment RenderRow(StockStatus stockStatus) => builder =>
    {
        // A null ExpiryDate gives a null value and an empty cell; otherwise the date is formatted
        // with the current culture's short date pattern.
        var values = new object?[]
        {
            stockStatus.ProductBrand.Brand,
            stockStatus.ProductSub.Product.Name,
            stockStatus.ProductSub.Label,
            stockStatus.ShelfQty,
            stockStatus.MiniStoreQty,
            stockStatus.ExpiryDate?.ToShortDateString()
        };

        // foreach gives each pass its own variable, so each cell's lambda renders its own value.
        foreach (var value in values)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", "Type");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(td => td.AddContent(3, value)));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudTd>(4);
        builder.AddAttribute(5, "DataLabel", "Edit");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(td =>
        {
            td.OpenComponent<MudIconButton>(7);
            td.AddAttribute(8, "ButtonType", ButtonType.Button);
            td.AddAttribute(9, "Size", Size.Small);
            // The lambda captures this row's record, so the button edits and deletes that record
            // only.
            td.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(stockStatus)));
            td.AddAttribute(11, "Variant", Variant.Filled);
            td.AddAttribute(12, "Color", Color.Primary);
            td.AddAttribute(13, "Icon", Icons.Material.Filled.Edit);
            td.CloseComponent();

            td.OpenComponent<MudIconButton>(14);
            td.AddAttribute(15, "ButtonType", ButtonType.Button);
            td.AddAttribute(16, "Size", Size.Small);
            td.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(stockStatus)));
            td.AddAttribute(18, "Variant", Variant.Filled);
            td.AddAttribute(19, "Color", Color.Error);
            td.AddAttribute(20, "Icon", Icons.Material.Filled.Delete);
            td.CloseComponent();
        }));
        builder.CloseComponent();
    };


    /// <summary>
    /// _items is set before the first await, so it is already there for the render Blazor does when
    /// this method yields.
    /// </summary>
    protected async override Task OnInitializedAsync()
    {
        _items = new List<BreadcrumbItem>
        {
            new BreadcrumbItem("Itineray Plan", href: "/ItinerayPlan"),
            new BreadcrumbItem("Itinerary Tracker", href: $"/ItinerayPlan/ItineraryTracker/{ItinerayPlanId}"),

            new BreadcrumbItem("Stock Status",null , disabled: true)
        };


        await Initialized();
    }

    /// <summary>
    /// GetFromJsonAsync throws on a non-success status, so a failed load propagates out of the
    /// caller.
    /// </summary>
    protected async Task Initialized()
    {

        //get stocks status's record 
        this.StocksStatus = await http.GetFromJsonAsync<List<StockStatus>>($"/api/StocksStatus/GetStocksStatus?ItineraryTrackerId={ItineraryTrackerId}");

        // If the server sends null, StocksStatus stays null.



        StateHasChanged();
    }



    protected async Task Edit(StockStatus stockStatus)
    {
        // This is the same instance the table row displays, so changes made in the dialog show in
        // the row until the reload that follows the dialog.
        StockStatus = stockStatus;
        _isEditMode = true;
        // The flag is set before this call, so the dialog is titled "Edit" and the list reloads
        // even if the dialog is cancelled.
        await StockStatusCU(stockStatus);


    }
    protected async Task Delete(StockStatus stockStatus)
    {
        DialogParameters parameters = new DialogParameters<MudDialogComponent>
        {
            { x => x. ContentText, "Do you really want to delete these records? " +
            "This process cannot be undone." },
            { x => x.ButtonText, "Delete" },
            { x => x.Color, Color.Error }
        };

        var options = new DialogOptions { CloseOnEscapeKey = true, CloseButton = true, MaxWidth = MaxWidth.ExtraSmall, Position = DialogPosition.TopCenter };

        // Result completes when the dialog closes, with Canceled set for Escape, the close button
        // or a cancel.
        var result = await DialogService.Show<MudDialogComponent>("Delete", parameters, options).Result;

        if (!result.Canceled)
        {
            // The list reloads whether or not the delete succeeded; the snackbar shows the
            // outcome.
            var response = await http.DeleteAsync($"/api/StocksStatus/DeleteStockStatus?id={stockStatus.Id}");
            SnackBar.AddDeleteResult(response);
            await Initialized();
        }


    }

    protected void ReturnBack()
    {
        // Resets the edited record and both mode flags, then re-renders.
        StockStatus = new StockStatus();

        _isEditMode = false;
        _isCreateMode = false;
        StateHasChanged();
    }

    private async Task StockStatusCU(StockStatus stockStatus)
    {

        // Stamps the route's tracker id on the record, so a new record belongs to this tracker;
        // for an edit it writes the same id back.
        stockStatus.ItineraryTrackerId = ItineraryTrackerId;


        var parameters = new DialogParameters<StockStatusCUComponent>
        {
            { x => x.StockStatus  , stockStatus  }

        };
        // Passed by name, so the string must match the dialog's parameter name exactly.
        parameters.Add("_isEditMode", _isEditMode);

        var options = new DialogOptions { CloseOnEscapeKey = true };

        // The first await yields the dialog reference and the second waits for the dialog to
        // close.
        var result = await (await DialogService
            .ShowAsync<StockStatusCUComponent>(_isEditMode ? "Edit" : "New", parameters, options))
            .Result;

        // For example, cancelling an Edit after changing a quantity still reloads, so the row
        // shows the server's value again instead of the unsaved change.
        if (!result.Canceled || _isEditMode)
        {

            // Reloads when the dialog was confirmed, or after an edit, whose dialog changed the row
            // in place. A cancelled New leaves the current list as it is.
            await Initialized();
        }

        // Re-renders whether or not a reload happened.
        StateHasChanged();
    }




}
