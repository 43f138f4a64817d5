/*
 * Code-behind for a MudBlazor dialog that creates or edits a sales order. It loads payment terms
 * from the API on initialization, then on valid submit either POSTs a new order or PUTs the
 * existing one by Id, chosen by _isEditMode, and closes through the cascaded MudDialog instance.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using System.Net.Http.Json;

namespace SalesTracker.Client.Pages.SaleOrders
{
    [Authorize]
    public partial class SaleOrderCUComponent
    {
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// Defaults to an empty order, so create mode works when the caller passes none.
        /// </summary>
        [Parameter] public SalesOrder SalesOrder { get; set; } = new();
        [Inject] private LoaderService LoaderService { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private HttpClient http { get; set; }
        [Inject] private ISnackbar SnackBar { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Parameter]
        public bool _isEditMode { get; set; }

        public List<PaymentTerm> PaymentTerms { get; set; }

       
        private void Cancel() => MudDialog.Cancel();


        protected override async Task OnInitializedAsync()
        {

           
            // GetFromJsonAsync throws on a non-success status; PaymentTerms stays null until this
            // returns.
            PaymentTerms = await http.GetFromJsonAsync<List<PaymentTerm>>("api/PaymentTerms/GetPaymentTerms");


            StateHasChanged();

        }

        public async Task HandleValidSubmit()
        {


            HttpResponseMessage response;
            if (!_isEditMode)
            {
                response = await http.PostAsJsonAsync("api/SalesOrders/PostSalesOrder", SalesOrder);

            }
            else
            {
                // Edit mode needs SalesOrder.Id set by the caller, since the Id travels in the
                // query string as well as the body.
                response = await http.PutAsJsonAsync($"api/SalesOrders/PutSalesOrder?Id={SalesOrder.Id}", SalesOrder);


            }

            // Runs only after the POST or PUT call succeeded, so the caller sees Ok(true) once the
            // order is saved; a rejected save keeps the dialog open and says so.
            if (!response.IsSuccessStatusCode)
            {
                SnackBar.Add("Save failed!", Severity.Error);
                return;
            }
            MudDialog.Close(DialogResult.Ok(true));

        }

        
    }
}
