/*
 * Shows a dialog form that creates or edits a product. On init it loads product categories from
 * the API. A valid submit posts a new product, or puts the existing one by its Id in edit mode.
 * Success closes the dialog with an Ok result; failure shows an error snackbar instead.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;

namespace SalesTracker.Client.Pages.Products
{
    [Authorize]
    public partial class ProductCUComponent
    {
        #region Parameters
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }

        [Parameter] public Product Product { get; set; } = new Product();

        /// <summary>
        /// False sends a POST to create; true sends a PUT addressed by Product.Id.
        /// </summary>
        [Parameter] public bool _isEditMode { get; set; } = false;

        private List<ProductCategory>? ProductCategories { get; set; }

        #endregion
        #region Functions

        private void Cancel()
        {
            MudDialog.Cancel();
        }
        #endregion



        protected override async Task OnInitializedAsync()
        {
            // Stays null until this request completes.
            ProductCategories = await http.GetFromJsonAsync<List<ProductCategory>>("api/ProductCategories/GetProductCategories");
        }




        public async Task HandleValidSubmit()
        {
            HttpResponseMessage response;
            if (_isEditMode == false)
            {
                response = await http.PostAsJsonAsync<Product>("api/Products/PostProduct", Product);
            }
            else
            {

                response = await http.PutAsJsonAsync<Product>($"api/Products/PutProduct?Id={Product.Id}", Product);

            }

            // On failure the dialog stays open with the entered values.
            if (!response.IsSuccessStatusCode)
            {
                SnackBar.Add("Save failed!", Severity.Error);
                return;
            }
            // Ok(true) tells the opener that the save succeeded.
            MudDialog.Close(DialogResult.Ok(true));

        }

    }
}
