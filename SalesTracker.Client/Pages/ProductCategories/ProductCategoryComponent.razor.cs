/*
 * Shows the product category page at /Category: it loads every category from the API when
 * initialized and lists them in a MudTable, with edit and delete buttons on each row and a New
 * button in the header. New and Edit open ProductCategoryCUComponent as a dialog, passing the
 * category and an edit flag. Delete first asks for confirmation in a separate dialog and then
 * calls the delete endpoint. After each dialog finishes, Initialized may fetch the list again and
 * request a render, replacing ProductCategories wholesale so that the table shows what the server
 * returned rather than local edits.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using MudBlazor;
using SalesTracker.Client.Pages.Component;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using System.Net.Http.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace SalesTracker.Client.Pages.ProductCategories
{
    [Authorize]
    [Route("/Category")]
    public class ProductCategoryComponent : ComponentBase
    {
        /// <summary>
        /// Icon markup passed unchanged to the buttons' StartIcon and Icon parameters.
        /// </summary>
        private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        [Inject] private LoaderService LoaderService { get; set; }
        [Inject] IDialogService DialogService { get; set; }
        [Inject] HttpClient http { get; set; }
        [Inject] ISnackbar SnackBar { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Set by Edit and reset by ReturnBack; the dialog gets its category through its
        /// parameters, not from this property.
        /// </summary>
        public ProductCategory ProductCategory { get; set; } = new();
        /// <summary>
        /// Null until the first GET finishes; each reload replaces the whole list rather than
        /// changing items in place.
        /// </summary>
        public List<ProductCategory> ProductCategories { get; set; }
        /// <summary>
        /// Overwritten at the start of ProductCategoryCU and Edit, then copied into the dialog
        /// parameters.
        /// </summary>
        public bool _isEditMode = false;
        public bool _isCreateMode = false;

        /// <summary>
        /// The page title, then a container, grid, item and paper whose content comes from
        /// RenderHeader and RenderTable.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Category")));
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
                            // Both helpers write into the same builder, so their top-level
                            // sequence numbers (0–1 in RenderHeader, 20–21 in RenderTable) must
                            // not overlap.
                            RenderHeader(paper);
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

        private void RenderHeader(RenderTreeBuilder builder)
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
                        paper.AddMarkupContent(9, "<h3>Product Category</h3>");
                        paper.OpenComponent<MudSpacer>(10);
                        paper.CloseComponent();
                        paper.OpenComponent<MudButton>(11);
                        paper.AddAttribute(12, "Variant", Variant.Filled);
                        // A fresh ProductCategory opens the form empty, and ProductCategoryCU
                        // passes a false edit flag, so saving it POSTs.
                        paper.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ProductCategoryCU(new ProductCategory())));
                        paper.AddAttribute(14, "StartIcon", AddIcon);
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
            builder.OpenComponent<MudGrid>(20);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(22);
                grid.AddAttribute(23, "xs", 12);
                grid.AddAttribute(24, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(25);
                    item.AddAttribute(26, "Elevation", 0);
                    item.AddAttribute(27, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.OpenComponent<MudTable<ProductCategory>>(28);
                        paper.AddAttribute(29, "Elevation", 0);
                        // The table shows whatever list ProductCategories holds at render time, so
                        // it changes on the next render after Initialized replaces the list.
                        paper.AddAttribute(30, "Items", ProductCategories);
                        paper.AddAttribute(31, "Hover", true);
                        // Below the Sm breakpoint the table stacks each row, and the DataLabel
                        // values below label the stacked cells.
                        paper.AddAttribute(32, "Breakpoint", Breakpoint.Sm);
                        paper.AddAttribute(33, "HeaderContent", (RenderFragment)(header =>
                        {
                            header.OpenComponent<MudTh>(34);
                            header.AddAttribute(35, "ChildContent", (RenderFragment)(cell => cell.AddContent(36, "Category")));
                            header.CloseComponent();
                            header.OpenComponent<MudTh>(37);
                            header.CloseComponent();
                        }));
                        // The context is the category of each row; the edit and delete lambdas
                        // capture it, so each button acts on its own row.
                        paper.AddAttribute(38, "RowTemplate", (RenderFragment<ProductCategory>)(context => row =>
                        {
                            row.OpenComponent<MudTd>(39);
                            row.AddAttribute(40, "DataLabel", "Category");
                            row.AddAttribute(41, "ChildContent", (RenderFragment)(cell => cell.AddContent(42, context.Category)));
                            row.CloseComponent();
                            row.OpenComponent<MudTd>(43);
                            row.AddAttribute(44, "DataLabel", "Edit");
                            row.AddAttribute(45, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenComponent<MudIconButton>(46);
                                cell.AddAttribute(47, "ButtonType", ButtonType.Button);
                                cell.AddAttribute(48, "Size", Size.Small);
                                cell.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
                                cell.AddAttribute(50, "Variant", Variant.Filled);
                                cell.AddAttribute(51, "Color", Color.Primary);
                                cell.AddAttribute(52, "Icon", EditIcon);
                                cell.CloseComponent();
                                cell.OpenComponent<MudIconButton>(53);
                                cell.AddAttribute(54, "ButtonType", ButtonType.Button);
                                cell.AddAttribute(55, "Size", Size.Small);
                                cell.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                                cell.AddAttribute(57, "Variant", Variant.Filled);
                                cell.AddAttribute(58, "Color", Color.Error);
                                cell.AddAttribute(59, "Icon", DeleteIcon);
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

        protected override async Task OnInitializedAsync()
        {
            await Initialized();
        }

        /// <summary>
        /// Fetches the full list and requests a render; OnInitializedAsync, ProductCategoryCU, Edit
        /// and Delete all call it.
        /// </summary>
        protected async Task Initialized()
        {
            // GetFromJsonAsync throws on a non-success status instead of returning a value, so any
            // failure comes out of this call as an exception.
            ProductCategories = await http.GetFromJsonAsync<List<ProductCategory>>("/api/ProductCategories/GetProductCategories");
            // Requests a render with the new list; when this is called from OnInitializedAsync,
            // the framework also renders after initialization.
            StateHasChanged();
        }
        protected async Task ProductCategoryCU(ProductCategory productCategory)
        {
            // Forces create mode, so the dialog POSTs and its button reads "Add".
            _isEditMode = false;
            var parameters = new DialogParameters<ProductCategoryCUComponent>
{
    {x => x.ProductCategory, productCategory},
    {x => x._isEditMode, _isEditMode}
};
            var options = new DialogOptions { CloseOnEscapeKey = true, Position = DialogPosition.Center };
            var dialog = await DialogService.ShowAsync<ProductCategoryCUComponent>("New", parameters, options);
            // Awaiting Result waits until the dialog closes, whether by save, Cancel or Escape.
            var result = await dialog.Result;

            // The list is fetched again only when the dialog closed with Ok, which
            // HandleValidSubmit does only after a successful save.
            if (!result.Canceled)
            {
                await Initialized();
            }
            StateHasChanged();
        }

        protected async Task Edit(ProductCategory productCategory)
        {
            // The row instance itself goes to the dialog, so edits typed there change the listed
            // object; the reload below replaces it, whether the dialog was saved or cancelled.
            ProductCategory = productCategory;
            // With the flag true, the dialog PUTs to the category's Id and labels its button
            // "Save".
            _isEditMode = true;

            var parameters = new DialogParameters<ProductCategoryCUComponent>
    {
        { x => x.ProductCategory, productCategory },
        { x => x._isEditMode, _isEditMode }
    };

            var options = new DialogOptions { CloseOnEscapeKey = true, Position = DialogPosition.Center };
            var dialog = await DialogService.ShowAsync<ProductCategoryCUComponent>("Edit", parameters, options);
            // The result is not checked, because the reload below runs for both a saved and a
            // canceled edit.
            await dialog.Result;

            await Initialized();
            StateHasChanged();
        }
        protected async Task Delete(ProductCategory productCategory)
        {
            // Only the text, button label and color are set here; the confirmation dialog's own
            // behaviour decides what Canceled means.
            var parameters = new DialogParameters<MudDialogComponent>
{
    {x => x.ContentText, "Do you really want to delete these records? This process cannot be undone."},
    {x => x.ButtonText, "Delete"},
    {x => x.Color, Color.Error}
};
            var options = new DialogOptions { CloseOnEscapeKey = true, CloseButton = true, MaxWidth = MaxWidth.ExtraSmall, Position = DialogPosition.Center };
            // Show returns the dialog reference at once; awaiting its Result is what blocks until
            // the user chooses.
            var dialog = DialogService.Show<MudDialogComponent>("Delete", parameters, options);
            var result = await dialog.Result;


            // The delete request is sent only when the confirmation was not canceled; otherwise
            // nothing is sent and the list is not fetched again.
            if (!result.Canceled)
            {
                // The message follows the response status; the reload afterwards shows what the
                // server actually holds.
                HttpResponseMessage response = await http.DeleteAsync($"/api/ProductCategories/DeleteProductCategory?id={productCategory.Id}");
                SnackBar.AddDeleteResult(response);
                await Initialized();
            }

        }
        /// <summary>
        /// Sets the page state back to its defaults, with a new empty ProductCategory and both
        /// flags false, then requests a render.
        /// </summary>
        protected void ReturnBack()
        {
            ProductCategory = new();
            _isEditMode = false;
            _isCreateMode = false;
            StateHasChanged();
        }
    }
}
