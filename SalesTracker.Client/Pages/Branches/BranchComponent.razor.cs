/*
 * Shows the branch list fetched from the API and manages a shared create/edit form plus confirmed
 * deletes. Initialized replaces Branches with a fresh server copy and runs on first load, after a
 * save through BranchCU, after a confirmed delete and in ReturnBack. Branch, _isEditMode and
 * _isCreateMode hold the form state, and BranchCU and ReturnBack both reset it to a new Branch
 * with both flags off.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using SalesTracker.Client.Pages.Component;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using System.Net.Http.Json;
using MudBlazor;




namespace SalesTracker.Client.Pages.Branches
{
    public partial class BranchComponent : ComponentBase
    {
        [Inject] private LoaderService LoaderService { get; set; } = null!;

        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private HttpClient http { get; set; } = null!;
        [Inject] private ISnackbar SnackBar { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        public Branch Branch { get; set; } = new Branch();

        /// <summary>
        /// Edit shares the form with create; the same Branch instance is passed, so form edits act
        /// on the row object shown in the table until ReturnBack or a save reloads the list.
        /// </summary>
        public bool _isEditMode = false;
        public bool _isCreateMode = false;
        /// <summary>
        /// Stays null until the first fetch completes, because the component can render before
        /// OnInitializedAsync finishes.
        /// </summary>
        public List<Branch> Branches { get; set; }
        protected override async Task OnInitializedAsync()
        {
           await Initialized();
        }

        protected async Task Initialized()
        {
            // Replaces the whole list rather than merging, so any unsaved changes to row objects
            // are discarded.
            Branches = await http.GetFromJsonAsync<List<Branch>>("/api/branches/Getbranches");
            StateHasChanged();
        }

        /// <summary>
        /// Reloads first, then clears the form, so the table already shows the saved branch when
        /// the form closes.
        /// </summary>
        protected async Task BranchCU(Branch branch)
        {
            await Initialized();
            StateHasChanged();
            Branch = new Branch();
            _isEditMode = false;
            _isCreateMode = false;
        }
        protected async Task Edit(Branch branch)
        {
            Branch = branch;
            _isEditMode = true;
        }

        protected async Task Delete(Branch branch)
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
                    Position = DialogPosition.Center
                };


            var dialog = DialogService.Show<MudDialogComponent>("Delete", parameters, options);
            // Waits until the dialog closes; Escape or the close button gives a canceled result,
            // so nothing is deleted.
            var result = await dialog.Result;

            if (!result.Canceled)
            {
                // The branch id travels in the query string, not in a request body.
                var response = await http.DeleteAsync($"/api/branches/DeleteBranch?id={branch.Id}");
                // The notice follows the status the delete response carries.
                SnackBar.AddDeleteResult(response);

                await Initialized();
            }
        }

        protected async Task ReturnBack()
        {
            // A new Branch detaches the form from the row object it was editing.
            Branch = new Branch();
            _isEditMode = false;
            _isCreateMode = false;
            StateHasChanged();
            // The reload drops what the form typed into the row object without saving it.
            await Initialized();
        }
    }
}
