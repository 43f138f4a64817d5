/*
 * Shows a dialog that creates or edits one ProductSub. It first loads the product list from the
 * API. A valid submit then either posts a new record or puts the existing one by its Id, and
 * closes the dialog with a true result.
 */
using Microsoft.AspNetCore.Components;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using MudBlazor;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;

namespace SalesTracker.Client.Pages.ProductSubs
{
    [Authorize]
    public partial class ProductSubCUComponent
    {
        [CascadingParameter]
        MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// Defaults to false, so a dialog opened without this parameter creates a new record.
        /// </summary>
        [Parameter]
        public bool _isEditMode { get; set; }


        [Inject]
        private LoaderService LoaderService { get; set; } 

        [Parameter]
        public ProductSub ProductSub { get; set; } = new ProductSub();

        [Inject]
        private IDialogService DialogService { get; set; }

        [Inject]
        private HttpClient http { get; set; }

        [Inject]
        private ISnackbar SnackBar { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        private List<Product> Products { get; set; } 
        private void Cancel()
        {
            // Ends the dialog as canceled, so the caller never gets the Ok(true) result.
            MudDialog.Cancel();
        }
        protected override async Task OnInitializedAsync()
        {
            // Products stays null until this request returns.
            Products = await http.GetFromJsonAsync<List<Product>>("api/Products/GetProducts");
        }
        public async Task HandleValidSubmit()
        {
            HttpResponseMessage response;
            if(!_isEditMode)
            {
                response = await http.PostAsJsonAsync("api/ProductSubs/PostProductSub", ProductSub);
            }
            else
            {
                // The Id goes in the query string as well as in the serialized body.
                response = await http.PutAsJsonAsync($"api/ProductSubs/PutProductSub?Id={ProductSub.Id}", ProductSub);
            }

            // Closes with Ok(true) only when the server saved the record; a refused save keeps
            // the dialog open and says so.
            if (!response.IsSuccessStatusCode)
            {
                SnackBar.Add("Save failed!", Severity.Error);
                return;
            }
            MudDialog.Close(DialogResult.Ok(true));
        }
    }
}
