/*
 * Lets the user edit the Note and CustomerComment of an existing ItineraryTracker inside a
 * MudBlazor dialog, then saves the whole entry with a PUT. The render tree nests an EditForm in a
 * MudCard inside the dialog. Submitting runs DataAnnotations validation, and only a valid form
 * reaches HandleValidSubmit, which closes the dialog with an Ok result when the server accepts the
 * save. The text fields write straight into the ItineraryTracker instance this component received,
 * before any save. A cancelled dialog or a failed save therefore leaves those edits on that
 * instance.
 */
namespace SalesTracker.Client.Pages.ItineraryTrackers
{
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using MudBlazor;
    using SalesTracker.Client.Services;
    using SalesTracker.Shared.Entities;
    using System;
    using System.Linq.Expressions;
    using System.Net.Http;
    using System.Net.Http.Json;
    using System.Threading.Tasks;

    /// <summary>
    /// Dialog for editing the note and customer comment on an existing entry. It always sends a
    /// PUT, whatever the value of _isEditMode.
    /// </summary>
    [Authorize]
    public class ItineraryTrackerNoteComponent : ComponentBase
    {
        #region - Injects -

        [Inject]
        private LoaderService LoaderService { get; set; } = default!;
        [Inject]
        private IDialogService DialogService { get; set; } = default!;
        /// <summary>
        /// The PUT uses a relative URL, so it resolves against this client's BaseAddress.
        /// </summary>
        [Inject]
        private HttpClient http { get; set; } = default!;
        [Inject]
        private ISnackbar SnackBar { get; set; } = default!;
        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        #endregion

        /// <summary>
        /// Supplied by the enclosing dialog through a cascading value. If the component is rendered
        /// outside a dialog, nothing cascades it and it stays null, so Cancel and a successful save
        /// would throw.
        /// </summary>
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; } = default!;

        /// <summary>
        /// The default instance is used only when the caller passes none. A PUT from it would carry
        /// whatever default Id a new entry has.
        /// </summary>
        [Parameter]
        public ItineraryTracker ItineraryTracker { get; set; } = new ItineraryTracker();
        [Parameter]
        public bool _isEditMode { get; set; }

        /// <summary>
        /// Cancelling does not undo edits that the text fields have already written into
        /// ItineraryTracker.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();
        /// <summary>
        /// Closes the dialog with Ok(true) once the PUT has succeeded. A failed save keeps the
        /// dialog open and says so.
        /// </summary>
        public async Task HandleValidSubmit()
        {

            // Sends the whole entry, not just the two edited fields. The other properties must
            // therefore already hold their current values when the dialog opens.
            var response = await http.PutAsJsonAsync($"api/ItineraryTrackers/PutItineraryTracker?Id={ItineraryTracker.Id}", ItineraryTracker);
            // Only non-success status codes reach this branch. A connection failure makes
            // PutAsJsonAsync throw instead, and that exception leaves the handler without showing
            // the snackbar.
            if (!response.IsSuccessStatusCode)
            {
                SnackBar.Add("Save failed!", Severity.Error);
                return;
            }
            // A caller awaiting the dialog result sees a non-cancelled result whose data is true.
            // Any other outcome comes from Cancel or from dismissing the dialog.
            MudDialog.Close(DialogResult.Ok(true));
        }

        /// <summary>
        /// Sequence numbers here are fixed per call site and are independent of the other
        /// component's numbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The type argument names the MudBlazor dialog component. The cascaded MudDialog
            // property of type MudDialogInstance is not involved in this line.
            builder.OpenComponent<MudDialog>(0);
            // Everything, including the buttons, goes into the DialogContent slot. No dialog title
            // or DialogActions slot is filled, so the actions render inside the card.
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<MudCard>(2);
                dialogBuilder.AddComponentParameter(3, "Elevation", 0);
                dialogBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.OpenComponent<EditForm>(5);
                    cardBuilder.AddComponentParameter(6, "Model", ItineraryTracker);
                    cardBuilder.AddComponentParameter(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                    // EditForm builds its EditContext from the Model given above. The context
                    // argument handed to this fragment is not used.
                    cardBuilder.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                    {
                        // Validation rules come from the attributes declared on the
                        // ItineraryTracker properties. This form adds no rules of its own.
                        formBuilder.OpenComponent<DataAnnotationsValidator>(9);
                        formBuilder.CloseComponent();

                        formBuilder.OpenComponent<MudCardContent>(10);
                        formBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(contentBuilder =>
                        {
                            contentBuilder.OpenComponent<MudTextField<string>>(12);
                            // Setting Lines to 5 renders the field as a five-line text area rather
                            // than a single-line input.
                            contentBuilder.AddComponentParameter(13, "Lines", 5);
                            contentBuilder.AddComponentParameter(14, "Label", "Note");
                            contentBuilder.AddComponentParameter(15, "Margin", Margin.Dense);
                            contentBuilder.AddComponentParameter(16, "Variant", Variant.Outlined);
                            contentBuilder.AddComponentParameter(17, "Value", ItineraryTracker.Note);
                            contentBuilder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { ItineraryTracker.Note = value; }));
                            contentBuilder.CloseComponent();

                            contentBuilder.OpenComponent<ValidationMessage<string>>(19);
                            // The lambda must name the same property as the Value binding above,
                            // so field-level messages for Note appear under this field.
                            contentBuilder.AddComponentParameter(20, "For", (Expression<Func<string>>)(() => ItineraryTracker.Note));
                            contentBuilder.CloseComponent();

                            contentBuilder.OpenComponent<MudTextField<string>>(21);
                            contentBuilder.AddComponentParameter(22, "Lines", 5);
                            contentBuilder.AddComponentParameter(23, "Label", "Customer Comment");
                            contentBuilder.AddComponentParameter(24, "Margin", Margin.Dense);
                            contentBuilder.AddComponentParameter(25, "Variant", Variant.Outlined);
                            contentBuilder.AddComponentParameter(26, "Value", ItineraryTracker.CustomerComment);
                            // Writes into the same model instance the EditForm validates, so a new
                            // comment is checked on the next submit.
                            contentBuilder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { ItineraryTracker.CustomerComment = value; }));
                            contentBuilder.CloseComponent();

                            contentBuilder.OpenComponent<ValidationMessage<string>>(28);
                            contentBuilder.AddComponentParameter(29, "For", (Expression<Func<string>>)(() => ItineraryTracker.CustomerComment));
                            contentBuilder.CloseComponent();
                        }));
                        formBuilder.CloseComponent();

                        formBuilder.OpenComponent<MudCardActions>(30);
                        formBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(actionsBuilder =>
                        {
                            actionsBuilder.OpenComponent<MudButton>(32);
                            // This Cancel button has no ButtonType set. Inside the EditForm it is
                            // not explicitly a submit button, and clicking it only cancels the
                            // dialog.
                            actionsBuilder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                            actionsBuilder.AddComponentParameter(34, "Class", "ml-auto");
                            actionsBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(buttonBuilder =>
                            {
                                buttonBuilder.AddContent(36, "Cancel");
                            }));
                            actionsBuilder.CloseComponent();

                            actionsBuilder.OpenComponent<MudButton>(37);
                            actionsBuilder.AddComponentParameter(38, "Variant", Variant.Filled);
                            // As the form's submit button, it triggers EditForm validation, and
                            // only a valid form invokes HandleValidSubmit.
                            actionsBuilder.AddComponentParameter(39, "ButtonType", ButtonType.Submit);
                            actionsBuilder.AddComponentParameter(40, "Color", Color.Primary);
                            actionsBuilder.AddComponentParameter(41, "Class", "ml-auto");
                            actionsBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(buttonBuilder =>
                            {
                                // Both branches of this expression yield "Save", so the label does
                                // not depend on _isEditMode.
                                buttonBuilder.AddContent(43, _isEditMode ? "Save" : "Save");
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
    }
}
