/*
 * Shows a create-or-edit form for one ItineraryTracker and saves it to the server. On
 * initialization it loads the branch list and stamps the plan id onto the bound tracker. The
 * select and text fields write user input directly onto that same tracker object. A valid submit
 * posts a new entry or puts an existing one, depending on _isEditMode, then reports the saved
 * object through ItineraryTrackerCU. The back icon only raises ReturnBack.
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
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Net.Http;
    using System.Net.Http.Json;
    using System.Threading.Tasks;

    [Authorize]
    public class ItineraryTrackerCUComponent : ComponentBase
    {
        #region - Injects -

        [Inject]
        private LoaderService LoaderService { get; set; } = default!;
        [Inject]
        private IDialogService DialogService { get; set; } = default!;
        /// <summary>
        /// Used for both the branch lookup and the save. The lookup path starts with a slash, so it
        /// resolves from the host root. The save paths have no leading slash, so they resolve
        /// relative to the BaseAddress path.
        /// </summary>
        [Inject]
        private HttpClient http { get; set; } = default!;
        [Inject]
        private ISnackbar SnackBar { get; set; } = default!;
        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        #endregion
        /// <summary>
        /// Invoked after a successful save with the same tracker object the form edited; the parent
        /// decides what happens next.
        /// </summary>
        [Parameter]
        public EventCallback<ItineraryTracker> ItineraryTrackerCU { get; set; }
        /// <summary>
        /// Raised by the back icon without saving, so any unsaved edits stay on the tracker object.
        /// </summary>
        [Parameter]
        public EventCallback ReturnBack { get; set; }
        /// <summary>
        /// Copied onto the tracker during initialization, overwriting any plan id it already held,
        /// even in edit mode.
        /// </summary>
        [Parameter]
        public Guid ItineraryPlanId { get; set; }
        /// <summary>
        /// The default instance is used when the parent passes none, so create mode then starts
        /// with empty fields.
        /// </summary>
        [Parameter]
        public ItineraryTracker ItineraryTracker { get; set; } = new ItineraryTracker();
        /// <summary>
        /// Chooses PUT or POST, the heading text and the submit label. In edit mode the tracker's
        /// Id must already identify the server record, because it is sent in the query string.
        /// </summary>
        [Parameter]
        public bool _isEditMode { get; set; }
        /// <summary>
        /// Starts as an empty list, so the first render, which happens while the request below is
        /// still pending, shows the select with no options.
        /// </summary>
        public List<Branch> Branches = new List<Branch>();
        protected override async Task OnInitializedAsync()
        {
            // A non-success status makes GetFromJsonAsync throw, so the plan id assignment below
            // does not run in that case.
            Branches = await http.GetFromJsonAsync<List<Branch>>("/api/Branches/GetBranches");
            // A JSON body of "null" would leave Branches null, and the render guard below then
            // hides the customer select.
            // This runs once, on initialization. If the parent later swaps in a different
            // ItineraryTracker or plan id, this copy is not repeated.
            ItineraryTracker.ItineraryPlanId = ItineraryPlanId;
            StateHasChanged();
        }
        /// <summary>
        /// Runs only after DataAnnotations validation passes. The callback fires only when the
        /// server saved the entry; a refused request keeps the form open and says so.
        /// </summary>
        private async Task HandleValidSubmit()
        {
            HttpResponseMessage response;
            if (!_isEditMode)
            {
                // The body carries the whole tracker, including the plan id stamped during
                // initialization.
                response = await http.PostAsJsonAsync("api/ItineraryTrackers/PostItineraryTracker", ItineraryTracker);
            }
            else
            {
                // The Id is sent twice: as the query parameter named Id and inside the JSON body.
                response = await http.PutAsJsonAsync($"api/ItineraryTrackers/PutItineraryTracker?Id={ItineraryTracker.Id}", ItineraryTracker);
            }
            if (!response.IsSuccessStatusCode)
            {
                SnackBar.Add("Save failed!", Severity.Error);
                return;
            }

            // The response body is never read, so values the server assigned are not copied back
            // into the object passed to the parent.
            await ItineraryTrackerCU.InvokeAsync(ItineraryTracker);
            StateHasChanged();
        }
        /// <summary>
        /// Starts the parent's handler and returns without awaiting the task InvokeAsync gives
        /// back.
        /// </summary>
        public void Back()
        {
            ReturnBack.InvokeAsync();
        }

        /// <summary>
        /// The render tree is built by hand. Each integer is a sequence number that the diff uses
        /// to match frames between renders, so each call site must keep its number, and new frames
        /// need numbers that keep the order ascending.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Header row: the heading on the left, then a spacer that pushes the back icon to the
            // right edge of the d-flex paper.
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<MudItem>(2);
                gridBuilder.AddComponentParameter(3, "xs", 12);
                gridBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudPaper>(5);
                    itemBuilder.AddComponentParameter(6, "Elevation", 0);
                    itemBuilder.AddComponentParameter(7, "Class", "d-flex");
                    itemBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(paperBuilder =>
                    {
                        paperBuilder.OpenElement(9, "h3");
                        paperBuilder.AddContent(10, "Branch - ");
                        // In edit mode this reads "Branch - Edit -" followed by the tracker Id;
                        // otherwise it reads "Branch - Create".
                        paperBuilder.AddContent(11, _isEditMode ? "Edit -" + ItineraryTracker.Id.ToString() : "Create");
                        paperBuilder.CloseElement();
                        paperBuilder.OpenComponent<MudSpacer>(12);
                        paperBuilder.CloseComponent();
                        paperBuilder.OpenComponent<MudIcon>(13);
                        // The icon is passed as inline SVG markup rather than a named icon
                        // constant.
                        paperBuilder.AddComponentParameter(14, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>");
                        // Back takes no arguments, so the mouse event data is discarded.
                        paperBuilder.AddComponentParameter(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
                        paperBuilder.AddComponentParameter(16, "Color", Color.Default);
                        paperBuilder.CloseComponent();
                    }));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudCard>(17);
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                // Passing Model makes EditForm build its own EditContext around the tracker, so
                // validation messages are keyed to the tracker's properties.
                cardBuilder.OpenComponent<EditForm>(19);
                cardBuilder.AddComponentParameter(20, "Model", ItineraryTracker);
                // Submitting the form runs validation first, and HandleValidSubmit runs only if it
                // passes.
                cardBuilder.AddComponentParameter(21, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                cardBuilder.AddAttribute(22, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    // Reads the DataAnnotations attributes on the tracker's properties; the
                    // ValidationMessage components below show its results.
                    formBuilder.OpenComponent<DataAnnotationsValidator>(23);
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<MudCardContent>(24);
                    formBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(contentBuilder =>
                    {
                        if (Branches != null)
                        {
                            // Labelled Customer, but the options are branches. Each option shows
                            // the branch name and its customer's name, and its value is the branch
                            // Id.
                            contentBuilder.OpenComponent<MudSelect<Guid?>>(26);
                            contentBuilder.AddComponentParameter(27, "Margin", Margin.Dense);
                            contentBuilder.AddComponentParameter(28, "Label", "Customer");
                            contentBuilder.AddComponentParameter(29, "Variant", Variant.Outlined);
                            contentBuilder.AddComponentParameter(30, "AnchorOrigin", Origin.BottomCenter);
                            contentBuilder.AddComponentParameter(31, "Value", ItineraryTracker.BranchId);
                            // Writing onto the model is the only way the choice reaches the saved
                            // payload. Because the callback is created with this as receiver, the
                            // component re-renders afterwards.
                            contentBuilder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => { ItineraryTracker.BranchId = value; }));
                            contentBuilder.AddAttribute(33, "ChildContent", (RenderFragment)(selectBuilder =>
                            {
                                foreach (var branch in Branches)
                                {
                                    selectBuilder.OpenComponent<MudSelectItem<Guid?>>(34);
                                    // The branch Id becomes the Guid? item value that is compared
                                    // with the tracker's BranchId to show the current selection.
                                    selectBuilder.AddComponentParameter(35, "Value", branch.Id);
                                    selectBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(optionBuilder =>
                                    {
                                        optionBuilder.AddContent(37, branch.BranchName);
                                        optionBuilder.AddContent(38, " - ");
                                        optionBuilder.AddContent(39, branch.Customer.Name);
                                    }));
                                    selectBuilder.CloseComponent();
                                }
                            }));
                            contentBuilder.CloseComponent();

                            contentBuilder.OpenComponent<ValidationMessage<Guid?>>(40);
                            // Must point at the same property the select writes, or messages for
                            // BranchId would not appear here.
                            contentBuilder.AddComponentParameter(41, "For", (Expression<Func<Guid?>>)(() => ItineraryTracker.BranchId));
                            contentBuilder.CloseComponent();
                        }

                        // LatLng is entered as free text and is not parsed or checked by this
                        // component.
                        contentBuilder.OpenComponent<MudTextField<string>>(42);
                        contentBuilder.AddComponentParameter(43, "Label", "LatLng");
                        contentBuilder.AddComponentParameter(44, "Margin", Margin.Dense);
                        contentBuilder.AddComponentParameter(45, "Variant", Variant.Outlined);
                        contentBuilder.AddComponentParameter(46, "Value", ItineraryTracker.LatLng);
                        contentBuilder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { ItineraryTracker.LatLng = value; }));
                        contentBuilder.CloseComponent();

                        contentBuilder.OpenComponent<ValidationMessage<string>>(48);
                        contentBuilder.AddComponentParameter(49, "For", (Expression<Func<string>>)(() => ItineraryTracker.LatLng));
                        contentBuilder.CloseComponent();

                        // Note is bound the same way as LatLng: its Value comes from the model and
                        // ValueChanged writes it back.
                        contentBuilder.OpenComponent<MudTextField<string>>(50);
                        contentBuilder.AddComponentParameter(51, "Label", "Note");
                        contentBuilder.AddComponentParameter(52, "Margin", Margin.Dense);
                        contentBuilder.AddComponentParameter(53, "Variant", Variant.Outlined);
                        contentBuilder.AddComponentParameter(54, "Value", ItineraryTracker.Note);
                        contentBuilder.AddComponentParameter(55, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { ItineraryTracker.Note = value; }));
                        contentBuilder.CloseComponent();

                        contentBuilder.OpenComponent<ValidationMessage<string>>(56);
                        contentBuilder.AddComponentParameter(57, "For", (Expression<Func<string>>)(() => ItineraryTracker.Note));
                        contentBuilder.CloseComponent();

                        contentBuilder.OpenComponent<MudDivider>(58);
                        contentBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    formBuilder.OpenComponent<MudCardActions>(59);
                    formBuilder.AddAttribute(60, "ChildContent", (RenderFragment)(actionsBuilder =>
                    {
                        actionsBuilder.OpenComponent<MudButton>(61);
                        actionsBuilder.AddComponentParameter(62, "Variant", Variant.Filled);
                        // Submit type makes the button trigger the EditForm's submit, so it needs
                        // no click handler of its own.
                        actionsBuilder.AddComponentParameter(63, "ButtonType", ButtonType.Submit);
                        actionsBuilder.AddComponentParameter(64, "Color", Color.Primary);
                        actionsBuilder.AddComponentParameter(65, "Class", "ml-auto");
                        actionsBuilder.AddAttribute(66, "ChildContent", (RenderFragment)(buttonBuilder =>
                        {
                            // Shows "Save" when editing an existing entry and "Add" when creating
                            // one.
                            buttonBuilder.AddContent(67, _isEditMode ? "Save" : "Add");
                        }));
                        actionsBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
