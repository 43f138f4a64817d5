/*
 * Shows a MudBlazor dialog that asks for an odometer reading, building its markup in code in
 * BuildRenderTree. The numeric field is bound two-way to OdoMeterReading, and the EditForm runs
 * data-annotation validation before it calls HandleValidSubmit. Submitting closes the dialog with
 * an Ok result that carries the reading, while Cancel closes it with no value. The caller supplies
 * the starting reading and the trip flag, and the flag only changes the submit button's label.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using SalesTracker.Client.Services;
using SalesTracker.Client.Pages.ItineraryPlans;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace SalesTracker.Client.Pages.ItineraryPlans
{
    [Authorize]
    public class GetOdoMeterReadingComponent : ComponentBase
    {
        [Inject] private LoaderService LoaderService { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private HttpClient http { get; set; }
        [Inject] private ISnackbar SnackBar { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Handle to the hosting dialog. Both Cancel and HandleValidSubmit close through it, so a
        /// MudDialogInstance must be cascaded to this component before either button is used.
        /// </summary>
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// Only picks the submit label: true shows "Start", and the default false shows "End".
        /// </summary>
        [Parameter] public bool _isTripStart { get; set; } = false;
        /// <summary>
        /// Starts as the caller's value and is overwritten on every ValueChanged from the field.
        /// Its value at submit time is what the Ok result carries.
        /// </summary>
        [Parameter, EditorRequired]
        public int OdoMeterReading { get; set; }

        /// <summary>
        /// Nesting is MudDialog, then MudCard, then EditForm, then the content and action sections.
        /// Sequence numbers are constant literals so the renderer can match frames across renders;
        /// the gaps between them do no harm.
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
                    // The component that holds the reading is the form model, so the model and its
                    // EditContext stay the same object from one render to the next.
                    cardBuilder.AddComponentParameter(6, "Model", this);
                    cardBuilder.AddComponentParameter(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                    // EditForm passes its EditContext to this fragment, but the fragment does not
                    // use it.
                    cardBuilder.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                    {
                        // Plugs attribute-based validation into the form's EditContext, so
                        // OnValidSubmit fires only when no errors are reported.
                        formBuilder.OpenComponent<DataAnnotationsValidator>(9);
                        formBuilder.CloseComponent();

                        formBuilder.OpenComponent<MudCardContent>(11);
                        formBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(contentBuilder =>
                        {
                            contentBuilder.OpenComponent<MudNumericField<int>>(13);
                            contentBuilder.AddComponentParameter(14, "Label", "Odometer Reading");
                            contentBuilder.AddComponentParameter(15, "Margin", Margin.Dense);
                            contentBuilder.AddComponentParameter(16, "Variant", Variant.Outlined);
                            // Value and ValueChanged together make a two-way binding. Because the
                            // callback's receiver is this component, it re-renders after each
                            // change and feeds the new value back in.
                            contentBuilder.AddComponentParameter(17, "Value", OdoMeterReading);
                            contentBuilder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<int>(this, value => OdoMeterReading = value));
                            contentBuilder.CloseComponent();

                            contentBuilder.OpenComponent<ValidationMessage<int>>(20);
                            // Names OdoMeterReading on the model (this component), so only
                            // messages for that field appear here.
                            contentBuilder.AddComponentParameter(21, "For", (Expression<Func<int>>)(() => OdoMeterReading));
                            contentBuilder.CloseComponent();
                        }));
                        formBuilder.CloseComponent();

                        formBuilder.OpenComponent<MudCardActions>(23);
                        formBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(actionsBuilder =>
                        {
                            actionsBuilder.OpenComponent<MudButton>(25);
                            actionsBuilder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                            actionsBuilder.AddComponentParameter(27, "Class", "ml-auto");
                            actionsBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(textBuilder =>
                            {
                                textBuilder.AddContent(29, "Cancel");
                            }));
                            actionsBuilder.CloseComponent();

                            actionsBuilder.OpenComponent<MudButton>(31);
                            actionsBuilder.AddComponentParameter(32, "Variant", Variant.Filled);
                            // As a submit button it triggers the EditForm's validation and then
                            // HandleValidSubmit, whereas the Cancel button acts only through its
                            // click handler.
                            actionsBuilder.AddComponentParameter(33, "ButtonType", ButtonType.Submit);
                            actionsBuilder.AddComponentParameter(34, "Color", Color.Primary);
                            actionsBuilder.AddComponentParameter(35, "Class", "ml-auto");
                            actionsBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(textBuilder =>
                            {
                                textBuilder.AddContent(37, _isTripStart ? "Start" : "End");
                            }));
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
        /// Closes the dialog as canceled, so no reading goes back to the caller.
        /// </summary>
        private void Cancel()
        {
            MudDialog.Cancel();
        }

        protected override async Task OnInitializedAsync()
        {

        }


        /// <summary>
        /// EditForm calls this only after validation passes. For example, typing 12500 and pressing
        /// Start closes the dialog with DialogResult.Ok(12500).
        /// </summary>
        public async Task HandleValidSubmit()
        {
            MudDialog.Close(DialogResult.Ok(OdoMeterReading));
        }
    }
}
