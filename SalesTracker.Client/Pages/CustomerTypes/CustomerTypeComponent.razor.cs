/*
 * Code-behind for an authorized page that lists customer types and switches between the list and a
 * create or edit form. The list is fetched from the API on first load and fetched again after each
 * save, delete or return. The CustomerType object and the two mode flags are the state shared
 * between the list and the form.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SalesTracker.Client.Pages.Component;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;

namespace SalesTracker.Client.Pages.CustomerTypes
{
    [Authorize]
    [Route("/CustomerType")]
    public partial class CustomerTypeComponent
    {
        [Inject] private LoaderService LoaderService { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private HttpClient http { get; set; } = null!;
        [Inject] private ISnackbar SnackBar { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        /// <summary>
        /// Stays null until the first GET finishes, so anything that reads it during the first
        /// render must allow for null.
        /// </summary>
        public List<CustomerType> CustomerTypes { get; set; } = null!;
        public CustomerType CustomerType { get; set; } = new();
        /// <summary>
        /// A save and ReturnBack both clear these flags together, which sends the page back to the
        /// list.
        /// </summary>
        public bool _isEditMode = false;
        public bool _isCreateMode = false;

        protected override async Task OnInitializedAsync()
        {
            await Initialized();
        }

        protected async Task Initialized()
        {
            // Replaces the whole list on every call, and a non-success status makes
            // GetFromJsonAsync throw.
            CustomerTypes = await http.GetFromJsonAsync<List<CustomerType>>("/api/CustomerTypes/GetCustomerTypes");
            StateHasChanged();
        }
        /// <summary>
        /// Runs after the form saves: it reloads the list first, then leaves both modes and starts
        /// a fresh object for the next create.
        /// </summary>
        protected async Task CustomerTypeCU(CustomerType customerType)
        {
            await Initialized();
            StateHasChanged();
            _isEditMode = false;
            _isCreateMode = false;
            CustomerType = new();
        }
        protected async Task Edit(CustomerType customerType)
        {
            // The row instance from the table is passed to the form, not a copy, so changes made
            // in the form apply to the listed object until a save or ReturnBack reloads the list.
            CustomerType = customerType;
            _isEditMode = true;
        }
        protected async Task Delete(CustomerType customerType)
        {
            var parameters = new DialogParameters<MudDialogComponent>();
            parameters.Add(x => x.ContentText, "Do you really want to delete these records? This process cannot be undone.");
            parameters.Add(x => x.ButtonText, "Delete");
            parameters.Add(x => x.Color, Color.Error);

            var options = new DialogOptions()
            {
                CloseOnEscapeKey = true,
                CloseButton = true,
                MaxWidth = MaxWidth.ExtraSmall,
                Position = DialogPosition.TopCenter
            };

            var dialog = DialogService.Show<MudDialogComponent>("Delete", parameters, options);
            var result = await dialog.Result;

            // Closing the dialog with Escape or its close button counts as canceled, so only the
            // Delete button sends the request.
            if (!result.Canceled)
            {
                var response = await http.DeleteAsync($"/api/CustomerTypes/DeleteCustomerType?id={customerType.Id}");

                // The list reloads whether the delete succeeded or not.
                SnackBar.AddDeleteResult(response);
                await Initialized();
            }

        }
        protected async Task ReturnBack()
        {
            // Discards the form's object and reloads, so unsaved input is dropped when going back.
            CustomerType = new();
            _isEditMode = false;
            _isCreateMode = false;
            // Renders the list view at once with the old rows, which the fetch below then
            // refreshes.
            StateHasChanged();
            await Initialized();
        }
    }
}
