/*
 * Serves the /Brand page: a table of product brands with dialogs to add, edit and delete them.
 * OnInitializedAsync calls Initialized, which loads the list from the API into ProductBrands, and
 * the table renders from that list. The toolbar's New button calls ProductBrandCU, and each row's
 * buttons call Edit or Delete with that row's brand. Each of those handlers opens a dialog, awaits
 * its result and then calls Initialized to refresh the list from the server. BuildRenderTree
 * builds the outer layout and places the RenderToolbar and RenderTable fragments inside one paper.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SalesTracker.Client.Pages.Component;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;

namespace SalesTracker.Client.Pages.ProductBrands
{
    [Authorize]
    [Route("/Brand")]
    public class ProductBrandComponent : ComponentBase
    {
        /// <summary>
        /// Set by ProductBrandCU and Edit just before opening the dialog, forwarded to it as a
        /// parameter, and cleared by ReturnBack.
        /// </summary>
        public bool _isEditMode;
        public bool _isCreateMode;
        /// <summary>
        /// Edit points this at the clicked row and ReturnBack replaces it with a new instance; the
        /// dialogs receive the method argument rather than this property.
        /// </summary>
        public ProductBrand ProductBrand { get; set; } = new ProductBrand();
        /// <summary>
        /// Stays null until the first fetch in Initialized completes, so the first render hands the
        /// table a null Items value.
        /// </summary>
        public List<ProductBrand> ProductBrands { get; set; }

        [Inject]
        private LoaderService LoaderService { get; set; }

        [Inject]
        private IDialogService DialogService { get; set; }

        [Inject]
        private HttpClient http { get; set; }

        [Inject]
        private ISnackbar SnackBar { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Brand")));
            builder.CloseComponent();

            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudGrid>(5);
                container.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(7);
                    grid.AddAttribute(8, "xs", 12);
                    grid.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudPaper>(10);
                        item.AddAttribute(11, "Elevation", 2);
                        item.AddAttribute(12, "Class", "pa-2");
                        item.AddAttribute(13, "ChildContent", (RenderFragment)(paper =>
                        {
                            // Each method group becomes a RenderFragment, and AddContent wraps it
                            // in its own region, which lets both methods start their sequence
                            // numbers at 0 without clashing with this tree.
                            paper.AddContent(14, (RenderFragment)RenderToolbar);
                            paper.AddContent(15, (RenderFragment)RenderTable);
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
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(2);
                grid.AddAttribute(3, "xs", 12);
                grid.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(5);
                    item.AddAttribute(6, "Elevation", 0);
                    item.AddAttribute(7, "Class", "d-flex");
                    item.AddAttribute(8, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.AddMarkupContent(9, "<h3>Product Brands</h3>");
                        paper.OpenComponent<MudSpacer>(10);
                        paper.CloseComponent();
                        paper.OpenComponent<MudButton>(11);
                        paper.AddAttribute(12, "Variant", Variant.Filled);
                        // A fresh ProductBrand makes the dialog open with an empty form and the
                        // default Id.
                        paper.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ProductBrandCU(new ProductBrand())));
                        paper.AddAttribute(14, "StartIcon", Icons.Material.Filled.Add);
                        paper.AddAttribute(15, "Color", Color.Primary);
                        paper.AddAttribute(16, "Size", Size.Small);
                        paper.AddAttribute(17, "ChildContent", (RenderFragment)(button => button.AddContent(18, "New")));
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
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(2);
                grid.AddAttribute(3, "xs", 12);
                grid.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(5);
                    item.AddAttribute(6, "Elevation", 0);
                    item.AddAttribute(7, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.OpenComponent<MudTable<ProductBrand>>(8);
                        paper.AddAttribute(9, "Elevation", 0);
                        // Initialized replaces this list and re-renders, which refreshes the rows
                        // shown here.
                        paper.AddAttribute(10, "Items", ProductBrands);
                        paper.AddAttribute(11, "Hover", true);
                        paper.AddAttribute(12, "Breakpoint", Breakpoint.Sm);
                        paper.AddAttribute(13, "HeaderContent", (RenderFragment)(header =>
                        {
                            header.OpenComponent<MudTh>(14);
                            header.AddAttribute(15, "ChildContent", (RenderFragment)(cell => cell.AddContent(16, "Brand")));
                            header.CloseComponent();
                            header.OpenComponent<MudTh>(17);
                            // Left empty so the header has a cell over the column that holds the
                            // edit and delete buttons.
                            header.CloseComponent();
                        }));
                        // The template runs once per brand, and the click lambdas below capture
                        // that brand, so each button acts on its own row.
                        paper.AddAttribute(18, "RowTemplate", (RenderFragment<ProductBrand>)(brand => row =>
                        {
                            row.OpenComponent<MudTd>(19);
                            row.AddAttribute(20, "DataLabel", "Brand");
                            row.AddAttribute(21, "ChildContent", (RenderFragment)(cell => cell.AddContent(22, brand.Brand)));
                            row.CloseComponent();

                            row.OpenComponent<MudTd>(23);
                            row.AddAttribute(24, "DataLabel", "Edit");
                            row.AddAttribute(25, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenComponent<MudIconButton>(26);
                                cell.AddAttribute(27, "ButtonType", ButtonType.Button);
                                cell.AddAttribute(28, "Size", Size.Small);
                                cell.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(brand)));
                                cell.AddAttribute(30, "Variant", Variant.Filled);
                                cell.AddAttribute(31, "Color", Color.Primary);
                                cell.AddAttribute(32, "Icon", Icons.Material.Filled.Edit);
                                cell.CloseComponent();

                                cell.OpenComponent<MudIconButton>(33);
                                cell.AddAttribute(34, "ButtonType", ButtonType.Button);
                                cell.AddAttribute(35, "Size", Size.Small);
                                cell.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(brand)));
                                cell.AddAttribute(37, "Variant", Variant.Filled);
                                cell.AddAttribute(38, "Color", Color.Error);
                                cell.AddAttribute(39, "Icon", Icons.Material.Filled.Delete);
                                cell.CloseComponent();
                            }));
                            row.CloseComponent();
                        }));
                        paper.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync() //Initializing Component Property
        {
            await Initialized(); //Fetch data to list
        }

        protected async Task Initialized()
        { 
            // GetFromJsonAsync throws on a non-success status or bad JSON, so a failed load
            // propagates out of Initialized and ProductBrands keeps its previous value.
            ProductBrands = await http.GetFromJsonAsync<List<ProductBrand>>("/api/ProductBrands/GetProductBrands"); // Retrieve data from API
            // Re-renders as soon as the list is replaced, rather than waiting for the calling
            // handler to finish.
            this.StateHasChanged(); //Trigger re-render
        }

        /// <summary>
        /// Always opens the dialog in create mode, whatever brand is passed, so the dialog POSTs
        /// it. The list reloads only when the dialog reports a save.
        /// </summary>
        protected async Task ProductBrandCU(ProductBrand productBrand)
        {
            _isEditMode = false; //mark as create mode

            var parameters = new DialogParameters<ProductBrandCUComponent>
            {
                { x => x.ProductBrand, productBrand },
                { x => x._isEditMode, _isEditMode }
            };

            var options = new DialogOptions()
                {
                    CloseOnEscapeKey = true,
                    Position = DialogPosition.TopCenter
                };
            var dialog = await DialogService.ShowAsync<ProductBrandCUComponent>("New", parameters, options);
            var result = await dialog.Result;
            // Canceled is true for the Cancel button and for the Escape key (CloseOnEscapeKey);
            // the dialog closes with OK only after a successful save.
            if (!result.Canceled)
            {
                await Initialized();
            }
            this.StateHasChanged();
        }

        protected async Task Edit(ProductBrand productBrand)
        {
            // Both this property and the dialog parameter refer to the row's own object, not a
            // copy, so typing in the dialog changes the displayed row at once.
            this.ProductBrand = productBrand; //assigning to property
            _isEditMode = true; //mark as edit mode

            var parameters = new DialogParameters<ProductBrandCUComponent>
            {
                {x => x.ProductBrand, productBrand},
                { x => x._isEditMode, _isEditMode }
            };


            var options = new DialogOptions()
                {
                    CloseOnEscapeKey = true,
                    Position = DialogPosition.TopCenter
                };
            var dialog = await DialogService.ShowAsync<ProductBrandCUComponent>("Edit", parameters, options);
            // The result is awaited only to wait for the dialog to close; saved and cancelled
            // outcomes both take the reload below.
            await dialog.Result;
            // A cancelled edit reloads too, since the dialog edited the row's own object.
            await Initialized();
            this.StateHasChanged();
        }

        /// <summary>
        /// Asks for confirmation and, if confirmed, deletes the brand by Id and reloads the list.
        /// If the user backs out, no request is sent and the list is left as is.
        /// </summary>
        protected async Task Delete(ProductBrand productBrand)
        {
            var parameters = new DialogParameters<MudDialogComponent>
            {
                { x => x.ContentText, "Do you really want to delete these records? This process cannot be undone." },
                { x => x.ButtonText, "Delete" },
                { x => x.Color, Color.Error }
            };

            var options = new DialogOptions() {
                CloseOnEscapeKey = true,
                CloseButton = true,
                MaxWidth = MaxWidth.ExtraSmall,
                Position = DialogPosition.TopCenter
            };
            // Show returns the dialog reference at once; the next line waits for the user's
            // choice.
            var dialog = DialogService.Show<MudDialogComponent>("Delete", parameters, options);
            var result = await dialog.Result;


            // The close button and the Escape key both count as cancelling here, because
            // CloseButton and CloseOnEscapeKey are set, so neither sends the delete.
            if (!result.Canceled)
            {
                // The message follows the response status; the reload happens either way.
                var response = await http.DeleteAsync($"/api/ProductBrands/DeleteProductBrand?id={productBrand.Id}");
                SnackBar.AddDeleteResult(response);
                await Initialized();
            }
        }

        /// <summary>
        /// Puts the page back into its starting state: a new empty brand, both mode flags false,
        /// then a re-render.
        /// </summary>
        protected void ReturnBack()
        {
            ProductBrand = new ProductBrand();

            _isEditMode = false;
            _isCreateMode = false;

            this.StateHasChanged();
        }

    }
}
