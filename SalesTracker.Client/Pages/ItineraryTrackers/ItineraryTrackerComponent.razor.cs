/*
 * Lists the visits of one itinerary plan and keeps that list in step with the server. Initialized
 * fetches the plan's visits by ItineraryPlanId and is where every change ends: ReturnBack after
 * the inline form, ShowAndReload after the add, note and complete dialogs, and Delete after a
 * confirmed delete. The inline form works on the ItineraryTracker property, which Edit points at a
 * row and ReturnBack replaces with a fresh object. No change is merged into the local list; each
 * one is followed by a full refetch.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SalesTracker.Client.Pages.Component;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using System.Net.Http.Json;

namespace SalesTracker.Client.Pages.ItineraryTrackers
{
    /// <summary>
    /// The visits of one itinerary plan: made inline through ItineraryTrackerCUComponent or many
    /// at once through ItineraryTrackerCComponent, noted and completed through their dialogs.
    /// </summary>
    [Route("/ItinerayPlan/ItineraryTracker/{ItineraryPlanId:guid}")]
    [Authorize]
    public partial class ItineraryTrackerComponent : ComponentBase
    {
        /// <summary>
        /// Bound from the route's guid segment; it scopes the list request and is passed on to the
        /// add-branches dialog.
        /// </summary>
        [Parameter] public Guid ItineraryPlanId { get; set; }

        /// <summary>
        /// The object the inline form works on; Edit points it at a list row and ReturnBack resets
        /// it to a new empty object.
        /// </summary>
        public ItineraryTracker ItineraryTracker { get; set; } = new();
        public List<ItineraryTracker> ItineraryTrackers { get; set; } = default!;

        public bool _isEditMode = false;
        public bool _isCreateMode = false;

        [Inject] private LoaderService LoaderService { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] HttpClient http { get; set; } = default!;
        [Inject] ISnackbar SnackBar { get; set; } = default!;
        [Inject] NavigationManager NavigationManager { get; set; } = default!;

        /// <summary>
        /// The second crumb has no link and is disabled, so it only marks the current page.
        /// </summary>
        private List<BreadcrumbItem> _items = new List<BreadcrumbItem>
        {
            new BreadcrumbItem("Itineray Plan", href: "/ItinerayPlan"),
            new BreadcrumbItem("Itinerary Tracker", href: null, disabled: true)
        };

        protected override async Task OnInitializedAsync()
        {
            await Initialized();
        }

        protected async Task Initialized()
        {
            // GetFromJsonAsync throws on a non-success status, so a failed load surfaces as an
            // exception rather than an empty list.
            ItineraryTrackers = await http.GetFromJsonAsync<List<ItineraryTracker>>($"/api/ItineraryTrackers/GetItineraryTrackers?ItineraryPlanId={ItineraryPlanId}");
            StateHasChanged();
        }

        protected async Task ItineraryTrackerCU(ItineraryTracker itineraryTracker)
        {
            // The saved object itself is not used; ReturnBack resets the form, and the refetch
            // shows what the server stored.
            await ReturnBack();
        }

        protected void Edit(ItineraryTracker itineraryTracker)
        {
            // No copy is made, so until the next reload the form and the table row share one
            // object.
            ItineraryTracker = itineraryTracker;
            _isEditMode = true;
        }

        /// <summary>
        /// The form edits the row's own object, so the list is reloaded on the way back.
        /// </summary>
        protected async Task ReturnBack()
        {
            ItineraryTracker = new();
            _isEditMode = false;
            _isCreateMode = false;
            await Initialized();
        }

        protected async Task AddBranches()
        {
            var parameters = new DialogParameters<ItineraryTrackerCComponent> { { x => x.ItineraryPlanId, ItineraryPlanId } };
            await ShowAndReload<ItineraryTrackerCComponent>("Add Branches", parameters);
        }

        protected async Task Note(ItineraryTracker itineraryTracker)
        {
            var parameters = new DialogParameters<ItineraryTrackerNoteComponent> { { x => x.ItineraryTracker, itineraryTracker } };
            await ShowAndReload<ItineraryTrackerNoteComponent>("Note", parameters);
        }

        protected async Task Complete(ItineraryTracker itineraryTracker)
        {
            var parameters = new DialogParameters<ItineraryTrackerCompleteComponent> { { x => x.ItineraryTracker, itineraryTracker } };
            await ShowAndReload<ItineraryTrackerCompleteComponent>("Complete", parameters);
        }

        /// <summary>
        /// The list is reloaded after a confirmed dialog, and also after a cancelled one, since
        /// the note and complete dialogs edit the row in place.
        /// </summary>
        private async Task ShowAndReload<TDialog>(string title, DialogParameters<TDialog> parameters) where TDialog : ComponentBase
        {
            var options = new DialogOptions { CloseOnEscapeKey = true, Position = DialogPosition.TopCenter };
            var dialog = await DialogService.ShowAsync<TDialog>(title, parameters, options);
            // Awaiting the result holds the reload until the dialog closes, whether by its buttons
            // or by the Escape key.
            await dialog.Result;
            await Initialized();
        }

        protected async Task Delete(ItineraryTracker itineraryTracker)
        {
            var parameters = new DialogParameters<MudDialogComponent>();
            parameters.Add(x => x.ContentText, "Do you really want to delete these records? This process cannot be undone.");
            parameters.Add(x => x.ButtonText, "Delete");
            parameters.Add(x => x.Color, Color.Error);

            var options = new DialogOptions
            {
                CloseOnEscapeKey = true,
                CloseButton = true,
                MaxWidth = MaxWidth.ExtraSmall,
                Position = DialogPosition.TopCenter
            };

            var dialog = DialogService.Show<MudDialogComponent>("Delete", parameters, options);
            var result = await dialog.Result;
            // Escape or the close button cancels, which leaves the record and the list untouched.
            if (!result.Canceled)
            {
                var response = await http.DeleteAsync($"/api/ItineraryTrackers/DeleteItineraryTracker?id={itineraryTracker.Id}");
                SnackBar.AddDeleteResult(response);
                // The list is refetched whatever the response, so after an unsuccessful delete the
                // row simply stays in place.
                await Initialized();
            }
        }
    }
}
