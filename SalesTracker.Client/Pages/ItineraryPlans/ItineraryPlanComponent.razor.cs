/*
 * Lists itinerary plans from the API and lets an authorized user switch between a table and an
 * edit form, delete a plan after a confirmation dialog, change its assignee, and record the start
 * or end of a trip. Changes go to the API, and each path then calls Initialized, which refetches
 * the whole list and re-renders. The state shared across methods is ItineraryPlan, the form's
 * current item, plus the two mode flags and the Users and ItineraryPlans lists. Trip combines an
 * odometer reading from a dialog with the browser location returned by the JS function
 * getGeoLocation.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using SalesTracker.Client.Pages.Component;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using SalesTracker.Shared.Dto;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
namespace SalesTracker.Client.Pages.ItineraryPlans
{
    [Route("/itinerayplan")]
    [Authorize]
    public partial class ItineraryPlanComponent : ComponentBase
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// The plan bound to the form. It is replaced with a new empty instance whenever the form
        /// closes.
        /// </summary>
        public ItineraryPlan ItineraryPlan { get; set; } = new();
        /// <summary>
        /// This stays null until the first fetch in Initialized completes, so the first render sees
        /// no list.
        /// </summary>
        public List<ItineraryPlan> ItineraryPlans { get; set; } = default!;

        /// <summary>
        /// Both flags are reset to false together by ItineraryPlanCU and ReturnBack.
        /// </summary>
        public bool _isEditMode = false;
        public bool _isCreateMode = false;

        [Inject]
        private LoaderService LoaderService { get; set; } = default!;

        [Inject]
        private IDialogService DialogService { get; set; } = default!;

        [Inject]
        HttpClient http { get; set; } = default!;

        [Inject]
        ISnackbar SnackBar { get; set; } = default!;

        [Inject] NavigationManager NavigationManager { get; set; } = default!;

        /// <summary>
        /// Loaded once here and not refreshed by Initialized.
        /// </summary>
        public List<User> Users = new();

        private List<BreadcrumbItem> _items = default!;

        protected override async Task OnInitializedAsync()
        {
            _items = new List<BreadcrumbItem>
        {
            new BreadcrumbItem("Itineray Plan", href: "/ItinerayPlan", disabled: false)
        };
            // Users are awaited before the plan list, so the two requests run one after the other.
            Users = await http.GetFromJsonAsync<List<User>>("/api/Users/GetUsers");
            await Initialized();
        }

        protected async Task Initialized()
        {
            // Mutations below reload the full list this way instead of patching the local copy.
            ItineraryPlans = await http.GetFromJsonAsync<List<ItineraryPlan>>("/api/ItineraryPlans/GetItineraryPlans");
            StateHasChanged();
        }
        #region Toggle Form or Table Between Views

        /// <summary>
        /// Runs after the form saves. It reloads the list first, then clears the form and both
        /// flags so the table returns with fresh data.
        /// </summary>
        protected async Task ItineraryPlanCU(ItineraryPlan itineraryPlan)
        {
            await Initialized();
            StateHasChanged();
            ItineraryPlan = new();
            _isEditMode = false;
            _isCreateMode = false;
        }

        protected async Task Edit(ItineraryPlan itineraryPlan)
        {
            // The form edits the same instance shown in the table, so unsaved changes appear in
            // the row until the list is reloaded by a save or by ReturnBack.
            ItineraryPlan = itineraryPlan;
            _isEditMode = true;
        }
        #endregion

        #region Delete Data In Table
        protected async Task Delete(ItineraryPlan itineraryPlan)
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

            // Awaiting Result waits until the dialog closes. Escape or the close button give a
            // canceled result, so nothing is deleted.
            var dialog = DialogService.Show<MudDialogComponent>(
                "Delete", parameters, options);
            var result = await dialog.Result;
            if (!result.Canceled)
            {
                // The list is reloaded after the delete request whatever its response, so a failed
                // delete leaves the row visible on reload, and the message says which it was.
                var response = await http.DeleteAsync($"/api/ItineraryPlans/DeleteItineraryPlan?id={itineraryPlan.Id}");
                SnackBar.AddDeleteResult(response);
                await Initialized();
            }
        }
        #endregion

        #region SaveData
        /// <summary>
        /// Unlike ItineraryPlanCU, this clears the form and renders before reloading, so the table
        /// shows the old list until the fetch returns.
        /// </summary>
        protected async Task ReturnBack()
        {
            ItineraryPlan = new();
            _isEditMode = false;
            _isCreateMode = false;
            StateHasChanged();
            await Initialized();
        }

        protected async Task AssigneeChange(ItineraryPlan itineraryPlan, Guid? SelectedAssignee)
        {
            // The row instance is changed in place and the whole plan is sent in the PUT. A null
            // selection clears the assignee.
            itineraryPlan.AssigneeId = SelectedAssignee;
            await http.PutAsJsonAsync($"/api/ItineraryPlans/PutItineraryPlan?Id={itineraryPlan.Id}", itineraryPlan);
            await Initialized();
            StateHasChanged();
        }

        protected async Task Trip(ItineraryPlan itineraryPlan , bool isTripStart)
        {
            var parameters = new DialogParameters<GetOdoMeterReadingComponent>();
            // The parameter is passed by name as a string, so it must match the dialog's parameter
            // name exactly.
            parameters.Add("_isTripStart", isTripStart);
            var options = new DialogOptions
            {
                CloseOnEscapeKey = true,
                Position = DialogPosition.TopCenter
            };

            var dialog = await DialogService.ShowAsync<GetOdoMeterReadingComponent>(isTripStart ? "Start Trip" : "End Trip", parameters, options);
            var result = await dialog.Result;
            

            if (!result.Canceled)
            {
                // Location is requested only after the dialog is confirmed.
                GeoLocationDto geoLocation = await JSRuntime.InvokeAsync<GeoLocationDto>("getGeoLocation");

                if (isTripStart)
                {
                    // The dialog's Data is turned to text and parsed, so "12345" becomes 12345.
                    // Text that is not a whole number throws FormatException before anything is
                    // saved.
                    itineraryPlan.StartOdometerReading = int.Parse(result.Data.ToString());
                    // The time is taken from the local clock of the machine running this
                    // component.
                    itineraryPlan.StartDate = DateTime.Now;
                    // Stored as "latitude,longitude" text with a "." decimal point whatever the
                    // browser locale, so the comma only ever separates the two.
                    itineraryPlan.StartLatLng = geoLocation.Latitude.ToString(CultureInfo.InvariantCulture) + "," + geoLocation.Longitude.ToString(CultureInfo.InvariantCulture);

                }
                else
                {
                    itineraryPlan.EndOdometerReading = int.Parse(result.Data.ToString());
                    itineraryPlan.EndDate = DateTime.Now;
                    itineraryPlan.EndLatLng = geoLocation.Latitude.ToString(CultureInfo.InvariantCulture) + "," + geoLocation.Longitude.ToString(CultureInfo.InvariantCulture);
                }

                await http.PutAsJsonAsync($"/api/ItineraryPlans/PutItineraryPlan?Id={itineraryPlan.Id}", itineraryPlan);
                await Initialized();
            }
           
            // This runs even when the dialog was cancelled.
            StateHasChanged();
        }
        #endregion
    }
}
