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
        /// Picks PUT over POST and switches the submit caption between "Save" and "Add".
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
            MudDialog.Cancel();
        }
        protected override async Task OnInitializedAsync()
        {
            // Until this request completes Products is null and the markup hides the product
            // picker, so only the label field shows at first.
            Products = await http.GetFromJsonAsync<List<Product>>("api/Products/GetProducts");
        }
        public async Task HandleValidSubmit()
        {
            if(!_isEditMode)
            {
                await http.PostAsJsonAsync("api/ProductSubs/PostProductSub", ProductSub);
            }
            else
            {
                // The Id goes in the query string as well as in the body.
                await http.PutAsJsonAsync($"api/ProductSubs/PutProductSub?Id={ProductSub.Id}", ProductSub);
            }

            // Closes with Ok(true) after either request returns, whatever status the server sent
            // back, so callers refreshing on an Ok result will refresh even if the save failed.
            MudDialog.Close(DialogResult.Ok(true));
        }
    }
}
