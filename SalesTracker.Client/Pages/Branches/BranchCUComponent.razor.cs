/*
 * Drives a create-or-edit form for a branch. On start it loads the customer and shipping-location
 * lists from the API. On valid submit it sends the branch with POST when creating or PUT when
 * editing, which `_isEditMode` decides. On success it hands the branch to the parent through
 * `BranchCU`; on failure it shows an error snackbar.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SalesTracker.Client.Pages.Login;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using static MudBlazor.CategoryTypes;

namespace SalesTracker.Client.Pages.Branches
{   
    [Authorize]
    public partial class BranchCUComponent
    {

        [Inject] private LoaderService LoaderService { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private HttpClient http { get; set; }
        [Inject] ISnackbar SnackBar { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }

        [Parameter]
        public Branch Branch { get; set; } = new Branch();
        [Parameter] public EventCallback<Branch> BranchCU { get; set; }
        [Parameter] public EventCallback ReturnBack { get; set; }

        public List<Customer> Customers = new List<Customer>();
        public List<ShippingLocation> ShippingLocations = new List<ShippingLocation>();

        [Parameter]
        public bool _isEditMode { get; set; } = false;


        /// <summary>
        /// The two lists are fetched one after the other. `GetFromJsonAsync` throws on a
        /// non-success status, so a failed fetch ends initialization before `StateHasChanged` runs.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            this.Customers = await http.GetFromJsonAsync<List<Customer>>("/api/Customers/GetCustomers");

            this.ShippingLocations = await http.GetFromJsonAsync<List<ShippingLocation>>("/api/ShippingLocations/GetShippingLocations");
            StateHasChanged();
        }

        private async Task HandleValidSubmit()
        {
            HttpResponseMessage response;
            // When `_isEditMode` is false, the branch is created. When it is true, the existing
            // record is updated, identified by `Branch.Id` in the query string.
            if (!_isEditMode)
            {                
                response = await http.PostAsJsonAsync("api/branches/PostBranch", Branch);
            }
            else
            {                
                response = await http.PutAsJsonAsync($"api/branches/PutBranch?Id={Branch.Id}", Branch);                
            }
            // A refused record keeps the form open with the user's input; BranchCU is not raised.
            if (!response.IsSuccessStatusCode)
            {
                SnackBar.Add("Save failed!", Severity.Error);
                return;
            }


            // The parent receives the submitted `Branch` object only after a success status.
            await BranchCU.InvokeAsync(Branch);
            StateHasChanged();
        }

        /// <summary>
        /// Back saves nothing; it only raises `ReturnBack` to the parent.
        /// </summary>
        public void Back()=>ReturnBack.InvokeAsync();
    }
}
