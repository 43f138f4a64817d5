/*
 * Renders a page of sub products as a MudBlazor table, built by hand through RenderTreeBuilder
 * calls rather than Razor markup. On first load it fetches the full list from the API. The
 * toolbar's New button and each row's edit button open ProductSubCUComponent as a dialog, passing
 * the object and a mode flag. The delete button asks for confirmation before sending a DELETE
 * request. After a create dialog that is not cancelled, after any edit dialog closes, and after a
 * confirmed delete, Initialized fetches the whole list again, so the table is always rebuilt from
 * server data rather than patched locally.
 */
using MudBlazor;
using SalesTracker.Client.Pages.Component;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using System.Net.Http.Json;
using System.Net.Http;


namespace SalesTracker.Client.Pages.ProductSubs
{
    /// <summary>
    /// Marks the routed page as requiring an authorized user; the page itself does no further
    /// checks.
    /// </summary>
    [Authorize]
    [Route("/ProductSub")]
    public class ProductSubComponent : ComponentBase
    {
        [Inject]
        private LoaderService LoaderService { get; set; }
        [Inject]
        private IDialogService DialogService { get; set; }
        [Inject]
        private HttpClient http { get; set; } = null!;
        [Inject]
        private ISnackbar SnackBar { get; set; } = null!;
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Null until the first fetch finishes, and whenever the endpoint returns a JSON null; each
        /// reload replaces the whole list object rather than changing it in place.
        /// </summary>
        public List<ProductSub>? ProductSubs { get; set; }
        /// <summary>
        /// Holds the object being edited: Edit points it at a row's own instance and ReturnBack
        /// swaps in a fresh one.
        /// </summary>
        public ProductSub ProductSub { get; set; } = new();
        /// <summary>
        /// ProductSubCU sets it to false and Edit sets it to true just before each dialog opens;
        /// that value is what the dialog receives as its mode.
        /// </summary>
        public bool _isEditMode = false;
        /// <summary>
        /// Within this class it is only ever set back to false, by ReturnBack.
        /// </summary>
        public bool _isCreateMode = false;

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match frames between renders;
        /// they must stay constant per call site and must not be computed in loops or conditionals.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // Child content is passed as a RenderFragment lambda; the nested builder writes the
            // frames that appear inside the opened component.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Sub Products")));
            builder.CloseComponent();

            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudGrid>(5);
                container.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(7);
                    grid.AddComponentParameter(8, "xs", 12);
                    grid.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudPaper>(10);
                        item.AddComponentParameter(11, "Elevation", 2);
                        item.AddComponentParameter(12, "Class", "pa-2");
                        item.AddAttribute(13, "ChildContent", (RenderFragment)(paper =>
                        {
                            // The toolbar is rendered before the table inside the same paper, so
                            // it sits above the table.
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
            builder.OpenComponent<MudGrid>(20);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(22);
                grid.AddComponentParameter(23, "xs", 12);
                grid.AddAttribute(24, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(25);
                    item.AddComponentParameter(26, "Elevation", 0);
                    item.AddComponentParameter(27, "Class", "d-flex");
                    item.AddAttribute(28, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.AddMarkupContent(29, "<h3>Sub Products</h3>");
                        paper.OpenComponent<MudSpacer>(30);
                        paper.CloseComponent();
                        paper.OpenComponent<MudButton>(31);
                        paper.AddComponentParameter(32, "Variant", Variant.Filled);
                        // A new ProductSub is created on every click, so the create dialog never
                        // receives a row's object or the ProductSub property.
                        paper.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ProductSubCU(new ProductSub())));
                        paper.AddComponentParameter(34, "StartIcon", Icons.Material.Filled.Add);
                        paper.AddComponentParameter(35, "Color", Color.Primary);
                        paper.AddComponentParameter(36, "Size", Size.Small);
                        paper.AddAttribute(37, "ChildContent", (RenderFragment)(button => button.AddContent(38, "New")));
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
            builder.OpenComponent<MudGrid>(40);
            builder.AddAttribute(41, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(42);
                grid.AddComponentParameter(43, "xs", 12);
                grid.AddAttribute(44, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(45);
                    item.AddComponentParameter(46, "Elevation", 0);
                    item.AddAttribute(47, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.OpenComponent<MudTable<ProductSub>>(48);
                        paper.AddComponentParameter(49, "Elevation", 0);
                        // Passes the current list reference; after Initialized assigns a new list,
                        // the next render hands that new list to the table.
                        paper.AddComponentParameter(50, "Items", ProductSubs);
                        paper.AddComponentParameter(51, "Hover", true);
                        paper.AddComponentParameter(52, "Breakpoint", Breakpoint.Sm);
                        paper.AddComponentParameter(53, "HeaderContent", (RenderFragment)RenderHeader);
                        // For each item the table calls this template with the item as context;
                        // the inner lambda receives the row builder and forwards both to
                        // RenderRow.
                        paper.AddComponentParameter(54, "RowTemplate", (RenderFragment<ProductSub>)(context => row => RenderRow(row, context)));
                        paper.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTh>(60);
            builder.AddAttribute(61, "ChildContent", (RenderFragment)(cell => cell.AddContent(62, "Name")));
            builder.CloseComponent();
            builder.OpenComponent<MudTh>(63);
            builder.AddAttribute(64, "ChildContent", (RenderFragment)(cell => cell.AddContent(65, "Product")));
            builder.CloseComponent();
            builder.OpenComponent<MudTh>(66);
            builder.AddAttribute(67, "ChildContent", (RenderFragment)(cell => cell.AddContent(68, "Category")));
            builder.CloseComponent();
            // This empty fourth header cell lines up with the column that holds the edit and
            // delete buttons.
            builder.OpenComponent<MudTh>(69);
            builder.CloseComponent();
        }

        private void RenderRow(RenderTreeBuilder builder, ProductSub context)
        {
            builder.OpenComponent<MudTd>(70);
            // DataLabel is the caption shown beside the value when the table switches to its
            // stacked layout below the Sm breakpoint set in RenderTable.
            builder.AddComponentParameter(71, "DataLabel", "Name");
            builder.AddAttribute(72, "ChildContent", (RenderFragment)(cell => cell.AddContent(73, context.Label)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(74);
            builder.AddComponentParameter(75, "DataLabel", "Product");
            // This expects each item to arrive with Product loaded, and the next cell also expects
            // Product.ProductCategory; if either is null, rendering the row throws.
            builder.AddAttribute(76, "ChildContent", (RenderFragment)(cell => cell.AddContent(77, context.Product.Name)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(78);
            builder.AddComponentParameter(79, "DataLabel", "Category");
            builder.AddAttribute(80, "ChildContent", (RenderFragment)(cell => cell.AddContent(81, context.Product.ProductCategory.Category)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(82);
            builder.AddComponentParameter(83, "DataLabel", "Edit");
            builder.AddAttribute(84, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudIconButton>(85);
                cell.AddComponentParameter(86, "ButtonType", ButtonType.Button);
                cell.AddComponentParameter(87, "Size", Size.Small);
                // The lambda captures this row's context, so each button edits or deletes the
                // object of its own row.
                cell.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
                cell.AddComponentParameter(89, "Variant", Variant.Filled);
                cell.AddComponentParameter(90, "Color", Color.Primary);
                cell.AddComponentParameter(91, "Icon", Icons.Material.Filled.Edit);
                cell.CloseComponent();

                cell.OpenComponent<MudIconButton>(92);
                cell.AddComponentParameter(93, "ButtonType", ButtonType.Button);
                cell.AddComponentParameter(94, "Size", Size.Small);
                cell.AddComponentParameter(95, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                cell.AddComponentParameter(96, "Variant", Variant.Filled);
                cell.AddComponentParameter(97, "Color", Color.Error);
                cell.AddComponentParameter(98, "Icon", Icons.Material.Filled.Delete);
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            await Initialized();
        }

        protected async Task Initialized()
        {
            // GetFromJsonAsync throws on a non-success status, so a failed load surfaces as an
            // exception from OnInitializedAsync or from whichever handler awaited this method.
            ProductSubs = await http.GetFromJsonAsync<List<ProductSub>>("/api/ProductSubs/GetProductSubs");
            // Requests a re-render as soon as the list is replaced, including when this runs in
            // the middle of a dialog or delete handler.
            StateHasChanged();
        }

        protected async Task ProductSubCU(ProductSub productSub)
        {
            // Resets the flag so the dialog opens in create mode even if an earlier Edit left it
            // true.
            _isEditMode = false;
            // The keys come from nameof on the dialog's members, so they stay matched to its
            // parameter names if those members are renamed.
            DialogParameters parameters = new DialogParameters
                {
                    { nameof(ProductSubCUComponent.ProductSub), productSub },
                    { nameof(ProductSubCUComponent._isEditMode), _isEditMode } // Pass edit mode status
                };
            DialogOptions options = new()
            {
                CloseOnEscapeKey = true,
                Position = DialogPosition.TopCenter
            };

            var dialog = await DialogService.ShowAsync<ProductSubCUComponent>("New", parameters, options);
            // Completes only when the dialog closes; until then the handler stays suspended here.
            var result = await dialog.Result;
            // A cancelled create dialog, for example one closed with Escape, skips the reload and
            // leaves the table as it was.
            if (!result.Canceled)
            {
                await Initialized();
            }
            StateHasChanged();

        }

        /// <summary>
        /// The dialog receives the same object that is shown in the table row, not a copy. Any
        /// edits it makes to that object can show in the row until the reload that follows the
        /// dialog, saved or cancelled.
        /// </summary>
        protected async Task Edit(ProductSub productSub)
        {
            // The property now points at the row's own instance and keeps that reference until
            // ReturnBack replaces it.
            ProductSub = productSub;
            _isEditMode = true;

            DialogParameters parameters = new DialogParameters
                {
                    { nameof(ProductSubCUComponent.ProductSub), productSub },
                    { nameof(ProductSubCUComponent._isEditMode), _isEditMode } // Pass edit mode status
                };
            DialogOptions options = new()
            {
                CloseOnEscapeKey = true,
                Position = DialogPosition.TopCenter
            };

            var dialog = await DialogService.ShowAsync<ProductSubCUComponent>("Edit", parameters, options);
            // Once the dialog closes, saved or cancelled, the whole list is fetched again, so rows
            // reflect the server state rather than the edited object.
            await dialog.Result;
            await Initialized();
            StateHasChanged();


        }

        protected async Task Delete(ProductSub productSub)
        {
            // These typed parameters set the confirmation dialog's message, confirm-button label
            // and error colour.
            var parameters = new DialogParameters<MudDialogComponent>
            {
                { x => x.ContentText, "Do you really want to delete these records? This process cannot be undone." },
                { x => x.ButtonText, "Delete" },
                { x => x.Color, Color.Error }
            };

            var options = new DialogOptions
            {
                CloseOnEscapeKey = true,
                CloseButton = true,
                MaxWidth = MaxWidth.ExtraSmall,
                Position = DialogPosition.TopCenter
            };

            // Show returns the dialog reference straight away, and its Result is then awaited the
            // same way as in the other handlers.
            var dialog = DialogService.Show<MudDialogComponent>("Delete", parameters, options);
            var result = await dialog.Result;
            // Only a confirmation that is not cancelled sends the request; dismissing with Escape
            // or the close button sends nothing and leaves the list unchanged.
            if (!result.Canceled)
            {
                // The message follows the response status; the reload follows whenever the
                // request itself completes.
                var response = await http.DeleteAsync($"/api/ProductSubs/DeleteProductSub?id={productSub.Id}");
                // The snackbar call receives the raw response and no status check is made here, so
                // the reload below runs for failed and successful deletes alike.
                SnackBar.AddDeleteResult(response);
                await Initialized();
            }

        }

        /// <summary>
        /// Restores the default state, a blank ProductSub with both mode flags false, and
        /// re-renders so any view depending on that state updates.
        /// </summary>
        protected void ReturnBack()
        {
            // Assigning a new instance drops the link to the row object that Edit stored, so later
            // changes through ProductSub cannot alter a row in the table.
            ProductSub = new();
            _isEditMode = false;
            _isCreateMode = false;
            StateHasChanged();
        }
    }
}
