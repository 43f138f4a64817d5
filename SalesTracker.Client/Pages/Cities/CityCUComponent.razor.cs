/*
 * Dialog form that creates or updates a shipping location, with the caller's _isEditMode parameter
 * choosing which. District options are fetched once on initialization, and a valid submit sends
 * City to the ShippingLocations API by POST or PUT.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using System.Net.Http.Json;
using MudBlazor;

namespace SalesTracker.Client.Pages.Cities
{
    [Authorize]
    public partial class CityCUComponent
    {
        /// <summary>
        /// Supplied only when the component is shown as a MudBlazor dialog; Cancel and the submit
        /// handler both call it.
        /// </summary>
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; }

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

        [Parameter]
        public ShippingLocation City { get; set; } = new ShippingLocation();

        private List<District> Districts { get; set; }=new List<District>();
        [Parameter]
        public bool _isEditMode { get; set; }
        private void Cancel() => MudDialog.Cancel();

        protected  override async Task OnInitializedAsync()
        {
            // GetFromJsonAsync throws on a non-success status, so a failed load propagates out of
            // initialization.
            Districts = await http.GetFromJsonAsync<List<District>>("api/Districts/GetDistricts");

            StateHasChanged();
        }

        /// <summary>
        /// Reached only after DataAnnotations validation passes. The dialog closes with Ok(true)
        /// only when the server saved the city; otherwise it stays open with the input.
        /// </summary>
        public async Task HandleValidSubmit()
        {
            HttpResponseMessage response;
            if (_isEditMode==false)
            {
                response = await http.PostAsJsonAsync("api/ShippingLocations/PostShippingLocation", City);
            }
            else
            {
                // The Id travels in the query string as well as in the body.
                response = await http.PutAsJsonAsync($"api/ShippingLocations/PutShippingLocation?Id={City.Id}", City);
            }
            if (!response.IsSuccessStatusCode)
            {
                SnackBar.Add("Save failed!", Severity.Error);
                return;
            }
            MudDialog.Close(DialogResult.Ok(true));
        }
    }
}
