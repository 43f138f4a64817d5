/*
 * Authorized Blazor page at /Product that lists products from the API and opens MudBlazor dialogs
 * to create, edit or delete them. Create and edit share ProductCUComponent, and the _isEditMode
 * flag passed as a dialog parameter tells them apart. Delete first shows a confirmation dialog,
 * then calls the delete endpoint with the product's id. After a dialog closes, Initialized
 * refetches the whole list and re-renders.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Net.Http.Json;
using SalesTracker.Shared.Entities;
using SalesTracker.Client.Pages.Component;
using SalesTracker.Client.Services;
using Microsoft.AspNetCore.Authorization;

namespace SalesTracker.Client.Pages.Products
{
    [Authorize]
    [Route("/Product")]
    public partial class ProductComponent : ComponentBase
    {
        [Inject]
        LoaderService LoaderService { get; set; }

        [Inject]
        IDialogService DialogService { get; set; }

        [Inject]
        HttpClient http { get; set; }

        [Inject]
        ISnackbar SnackBar { get; set; }

        [Inject]
        NavigationManager NavigationManager { get; set; }

        public Product Product { get; set; } = new();

        /// <summary>
        /// Stays null until the first fetch in Initialized completes.
        /// </summary>
        public List<Product> Products { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await Initialized();
        }

        protected async Task Initialized()
        {
            // Replaces the whole list on every call; GetFromJsonAsync throws on a non-success
            // status, and that exception reaches whichever handler called this.
            Products = await http.GetFromJsonAsync<List<Product>>("/api/Products/GetProducts");

            StateHasChanged();
        }

        public bool _isEditMode;

        public bool _isCreateMode;

        protected async Task ProductCU(Product product)
        {
            // Passing false makes the shared dialog run in create mode for the given product.
            _isEditMode = false;

            var parameters = new DialogParameters<ProductCUComponent>
            {
                { x => x.Product, product },
                { x => x._isEditMode, _isEditMode }
            };

            var options = new DialogOptions()
            {
                CloseOnEscapeKey = true,
                Position = DialogPosition.TopCenter
            };

            var dialog = await DialogService.ShowAsync<ProductCUComponent>("New", parameters, options);
            var result = await dialog.Result;

            // A cancelled create leaves the list as it is, so no refetch is needed.
            if (!result.Canceled)
            {
                await Initialized();
            }

            StateHasChanged();
        }

        protected async Task Edit(Product product)
        {
            // Product now refers to the same instance as the row, not a copy.
            Product = product;

            _isEditMode = true;

            var parameters = new DialogParameters<ProductCUComponent>
            {
                { x => x.Product, product },
                { x => x._isEditMode, _isEditMode }
            };

            var options = new DialogOptions()
            {
                CloseOnEscapeKey = true,
                Position = DialogPosition.TopCenter
            };

            var dialog = await DialogService.ShowAsync<ProductCUComponent>("Edit", parameters, options);
            await dialog.Result;

            // Unlike creation, a cancelled edit reloads too: the dialog edited the row's own object.
            await Initialized();

            StateHasChanged();
        }

        protected async Task Delete(Product product)
        {
            var parameters = new DialogParameters<MudDialogComponent>
            {
                { x => x.ContentText, "Do you really want to delete these records? This process cannot be undone." },
                { x => x.ButtonText, "Delete" },
                { x => x.Color, Color.Error }
            };

            var options = new DialogOptions()
            {
                CloseOnEscapeKey = true,
                CloseButton = true,
                MaxWidth = MaxWidth.ExtraSmall,
                Position = DialogPosition.TopCenter
            };

            // Show returns the dialog reference at once; the user's choice arrives through the
            // awaited Result.
            var dialog = DialogService.Show<MudDialogComponent>("Delete", parameters, options);
            var result = await dialog.Result;

            if (!result.Canceled)
            {
                // The id goes in the query string, so the endpoint receives it as a query
                // parameter rather than in the route or body.
                var response = await http.DeleteAsync($"/api/Products/DeleteProduct?id={product.Id}");

                // The message follows the response status; the reload below follows in every case.
                SnackBar.AddDeleteResult(response);

                await Initialized();
            }
        }

        protected void ReturnBack()
        {
            // A fresh Product and both flags set to false put the page back to its default state
            // before re-rendering.
            Product = new();

            _isEditMode = false;

            _isCreateMode = false;

            StateHasChanged();
        }
    }
}
