/*
 * Lets the user mark one itinerary tracker as done from a dialog. A visit-purpose select and a
 * reason field write straight into the ItineraryTracker parameter, inside an EditForm checked by
 * data annotations. A valid submit calls HandleValidSubmit, which asks the browser for its
 * position through a JavaScript function, stores it on the tracker, sets the completion flag and
 * PUTs the whole entity. The dialog closes with Ok on success and stays open with a message on
 * failure. The fields are bound to the passed object itself, so edits reach that instance as they
 * are made, even if the dialog is then cancelled.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using SalesTracker.Client.Pages.ProductCategories;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Dto;
using SalesTracker.Shared.Entities;
using System.Globalization;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Text.Json;
using Task = System.Threading.Tasks.Task;

namespace SalesTracker.Client.Pages.ItineraryTrackers

{
    [Authorize]
    public class ItineraryTrackerCompleteComponent : ComponentBase
    {
        /// <summary>
        /// Used only to call the page's getGeoLocation function when the form is submitted.
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private LoaderService LoaderService { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private HttpClient http { get; set; }
        [Inject] private ISnackbar SnackBar { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// EditForm needs a non-null Model, so this default keeps the form working when no tracker
        /// is passed. When a caller does supply an instance, that instance receives every edit
        /// directly.
        /// </summary>
        [Parameter] public ItineraryTracker ItineraryTracker { get; set; } = new ItineraryTracker();
        /// <summary>
        /// Read only to pick the caption of the submit button.
        /// </summary>
        [Parameter] public bool _isEditMode { get; set; }

        /// <summary>
        /// Cascaded by MudBlazor's dialog service. Cancel and HandleValidSubmit both end the dialog
        /// through it.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// Leaves without saving. Values already entered stay on ItineraryTracker, since the inputs
        /// bind to it directly.
        /// </summary>
        void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Sequence numbers are fixed literals that rise within each builder so the renderer can
        /// diff frames. Any new node needs its own unique, ascending numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<MudCard>(2);
                dialogBuilder.AddComponentParameter(3, "Elevation", 0);
                dialogBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.OpenComponent<EditForm>(5);
                    // EditForm builds its EditContext around this model and builds a new one
                    // whenever a different object is passed.
                    cardBuilder.AddComponentParameter(6, "Model", ItineraryTracker);
                    // The EditContext argument is dropped. HandleValidSubmit runs only after
                    // validation reports no errors.
                    cardBuilder.AddComponentParameter(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                    cardBuilder.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                    {
                        // Must sit inside the form so the EditContext picks up the data-annotation
                        // rules. Without it, every submit counts as valid.
                        formBuilder.OpenComponent<DataAnnotationsValidator>(9);
                        formBuilder.CloseComponent();

                        formBuilder.OpenComponent<MudCardContent>(11);
                        formBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(contentBuilder =>
                        {
                            contentBuilder.OpenComponent<MudSelect<string>>(13);
                            contentBuilder.AddComponentParameter(14, "Margin", Margin.Dense);
                            contentBuilder.AddComponentParameter(15, "Label", "Visit Purpose");
                            contentBuilder.AddComponentParameter(16, "Variant", Variant.Outlined);
                            contentBuilder.AddComponentParameter(17, "AnchorOrigin", Origin.BottomCenter);
                            // The value and valueChanged pair writes the picked item's value
                            // string into CompetedStatus. What gets stored is each item's value
                            // parameter, not the text it shows.
                            contentBuilder.AddComponentParameter(18, "value", ItineraryTracker.CompetedStatus);
                            contentBuilder.AddComponentParameter(19, "valueChanged", EventCallback.Factory.Create<string>(this, value => ItineraryTracker.CompetedStatus = value));
                            contentBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(selectBuilder =>
                            {
                                selectBuilder.OpenComponent<MudSelectItem<string>>(21);
                                selectBuilder.AddComponentParameter(22, "value", "1st Visit");
                                selectBuilder.AddAttribute(23, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(24, "Completed")));
                                selectBuilder.CloseComponent();

                                selectBuilder.OpenComponent<MudSelectItem<string>>(26);
                                selectBuilder.AddComponentParameter(27, "value", "For Order");
                                selectBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(29, "For Order")));
                                selectBuilder.CloseComponent();

                                selectBuilder.OpenComponent<MudSelectItem<string>>(31);
                                selectBuilder.AddComponentParameter(32, "value", "For Sampling");
                                selectBuilder.AddAttribute(33, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(34, "For Sampling")));
                                selectBuilder.CloseComponent();

                                selectBuilder.OpenComponent<MudSelectItem<string>>(36);
                                selectBuilder.AddComponentParameter(37, "value", "Merchandising");
                                selectBuilder.AddAttribute(38, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(39, "Merchandising")));
                                selectBuilder.CloseComponent();

                                selectBuilder.OpenComponent<MudSelectItem<string>>(41);
                                selectBuilder.AddComponentParameter(42, "value", "Not Visited");
                                selectBuilder.AddAttribute(43, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(44, "Not Visited")));
                                selectBuilder.CloseComponent();

                                selectBuilder.OpenComponent<MudSelectItem<string>>(46);
                                selectBuilder.AddComponentParameter(47, "value", "Shifted To Next Week");
                                selectBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(49, "Shifted To Next Week")));
                                selectBuilder.CloseComponent();
                            }));
                            contentBuilder.CloseComponent();

                            contentBuilder.OpenComponent<MudTextField<string>>(51);
                            contentBuilder.AddComponentParameter(52, "Label", "Reason");
                            contentBuilder.AddComponentParameter(53, "Margin", Margin.Dense);
                            contentBuilder.AddComponentParameter(54, "Variant", Variant.Outlined);
                            contentBuilder.AddComponentParameter(55, "Lines", 5);
                            // Writes to CompetedStatusReason as the field changes, on the same
                            // object the form validates.
                            contentBuilder.AddComponentParameter(56, "Value", ItineraryTracker.CompetedStatusReason);
                            contentBuilder.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ItineraryTracker.CompetedStatusReason = value));
                            contentBuilder.CloseComponent();

                            contentBuilder.OpenComponent<ValidationMessage<string>>(59);
                            // The expression names both the model and the property, so messages
                            // appear only for errors the EditContext records on
                            // CompetedStatusReason of this same instance.
                            contentBuilder.AddComponentParameter(60, "For", (Expression<Func<string>>)(() => ItineraryTracker.CompetedStatusReason));
                            contentBuilder.CloseComponent();
                        }));
                        formBuilder.CloseComponent();

                        formBuilder.OpenComponent<MudCardActions>(62);
                        formBuilder.AddAttribute(63, "ChildContent", (RenderFragment)(actionsBuilder =>
                        {
                            actionsBuilder.OpenComponent<MudButton>(64);
                            // A plain button rather than a submit button, so it skips validation
                            // and closes through Cancel.
                            actionsBuilder.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                            actionsBuilder.AddComponentParameter(66, "Class", "ml-auto");
                            actionsBuilder.AddAttribute(67, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(68, "Cancel")));
                            actionsBuilder.CloseComponent();

                            actionsBuilder.OpenComponent<MudButton>(70);
                            actionsBuilder.AddComponentParameter(71, "Variant", Variant.Filled);
                            // The submit type makes the EditForm validate and then run
                            // HandleValidSubmit. The button has no OnClick of its own.
                            actionsBuilder.AddComponentParameter(72, "ButtonType", ButtonType.Submit);
                            actionsBuilder.AddComponentParameter(73, "Color", Color.Primary);
                            actionsBuilder.AddComponentParameter(74, "Class", "ml-auto");
                            actionsBuilder.AddAttribute(75, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(76, _isEditMode ? "Done" : "Done")));
                            actionsBuilder.CloseComponent();
                        }));
                        formBuilder.CloseComponent();
                    }));
                    cardBuilder.CloseComponent();
                }));
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Order matters: location is read first, then the record is flagged complete and saved,
        /// and the dialog closes with Ok only after the PUT succeeds.
        /// </summary>
        public async Task HandleValidSubmit()
        {
            // Waits on the browser for a GeoLocationDto. A JavaScript error comes back here as an
            // exception, before anything on the tracker has changed.
            var geoLocationDto = await JSRuntime.InvokeAsync<GeoLocationDto>("getGeoLocation");
            // Stored as "latitude,longitude", e.g. 14.5 and 121.03 become "14.5,121.03"; ToString
            // uses the invariant culture, so a culture with a comma decimal separator adds no
            // extra commas.
            ItineraryTracker.LatLng = geoLocationDto.Latitude.ToString(CultureInfo.InvariantCulture)+","+geoLocationDto.Longitude.ToString(CultureInfo.InvariantCulture);

            // Set before the PUT so the body that is sent already marks the visit done.
            ItineraryTracker.isCompleted = true;
            // The id travels in the query string and the full entity in the body; a refused save
            // takes the flag back and keeps the dialog open.
            var response = await http.PutAsJsonAsync<ItineraryTracker>($"api/ItineraryTrackers/PutItineraryTracker?Id={ItineraryTracker.Id}", ItineraryTracker);
            if (!response.IsSuccessStatusCode)
            {
                // Only the flag is reset. LatLng and the two bound fields keep their new values,
                // ready for another submit.
                ItineraryTracker.isCompleted = false;
                SnackBar.Add("Save failed!", Severity.Error);
                return;
            }
            MudDialog.Close(DialogResult.Ok(true));
        }

      
    }
}
