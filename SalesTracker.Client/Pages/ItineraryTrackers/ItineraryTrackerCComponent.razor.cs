/*
 * Shows a dialog listing every branch from the branches API in a multi-select table and turns the
 * chosen rows into itinerary trackers for one itinerary plan. OnInitializedAsync fills Branches,
 * which the table renders as its items. The table writes each change of selection back into
 * SelectedBranches through its SelectedItemsChanged callback. Add then reads that set, builds one
 * tracker per branch tagged with ItineraryPlanId, posts the whole list in one request and closes
 * the dialog only on success. The markup is built by hand in BuildRenderTree with
 * RenderTreeBuilder calls.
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
using System.Net.Http.Json;
using System.Text.Json;
using Task = System.Threading.Tasks.Task;

namespace SalesTracker.Client.Pages.ItineraryTrackers

{
    [Authorize]
    public class ItineraryTrackerCComponent : ComponentBase
    {
        /// <summary>
        /// Starts as an empty list rather than null, so the first render, which happens before the
        /// fetch completes, shows an empty table. OnInitializedAsync replaces the list instead of
        /// filling it.
        /// </summary>
        public List<Branch> Branches = new List<Branch>();
        /// <summary>
        /// Passed to the table as SelectedItems and replaced by the table's own set on each
        /// selection change, so Add sees the rows ticked at the moment the button is pressed.
        /// </summary>
        public HashSet<Branch> SelectedBranches = new HashSet<Branch>();

        /// <summary>
        /// Fed to the table as SelectOnRowClick, so a click anywhere on a row toggles that row's
        /// selection. The table can write a new value back through its changed callback.
        /// </summary>
        private bool _selectOnRowClick = true;
        /// <summary>
        /// Filled by the reference capture once the table has been rendered, and null until then.
        /// </summary>
        private MudTable<Branch> _table;

        /// <summary>
        /// Cascaded by MudBlazor when the component is opened through the dialog service. Cancel
        /// and Add both call it, so a render outside a dialog leaves them with a null instance.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// Copied onto every tracker that Add creates. If the caller sets nothing, the default
        /// empty Guid is sent as is.
        /// </summary>
        [Parameter] public Guid ItineraryPlanId { get; set; }
        void Cancel() => MudDialog.Cancel();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are literals that rise within each builder so the renderer can
            // match frames between renders. Any inserted node needs its own unique, ascending
            // numbers.
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<MudCard>(2);
                dialogBuilder.AddComponentParameter(3, "Elevation", 0);
                dialogBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.OpenComponent<MudTable<Branch>>(5);
                    cardBuilder.AddComponentParameter(6, "Elevation", 0);
                    cardBuilder.AddComponentParameter(7, "Items", Branches);
                    cardBuilder.AddComponentParameter(8, "Breakpoint", Breakpoint.Sm);
                    cardBuilder.AddComponentParameter(9, "MultiSelection", true);
                    cardBuilder.AddComponentParameter(10, "Hover", true);
                    // Callbacks created with this as receiver re-render this component after they
                    // run, which keeps SelectedBranches and the table in step.
                    cardBuilder.AddComponentParameter(11, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<Branch>>(this, OnRowClick));
                    cardBuilder.AddComponentParameter(12, "SelectedItems", SelectedBranches);
                    cardBuilder.AddComponentParameter(13, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<Branch>>(this, value => SelectedBranches = value));
                    cardBuilder.AddComponentParameter(14, "SelectOnRowClick", _selectOnRowClick);
                    cardBuilder.AddComponentParameter(15, "SelectOnRowClickChanged", EventCallback.Factory.Create<bool>(this, value => _selectOnRowClick = value));
                    cardBuilder.AddAttribute(16, "HeaderContent", (RenderFragment)(headerBuilder =>
                    {
                        headerBuilder.OpenComponent<MudTh>(17);
                        headerBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddContent(19, "Customer Name")));
                        headerBuilder.CloseComponent();

                        headerBuilder.OpenComponent<MudTh>(21);
                        headerBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddContent(23, "Customer Type")));
                        headerBuilder.CloseComponent();

                        headerBuilder.OpenComponent<MudTh>(25);
                        headerBuilder.AddAttribute(26, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddContent(27, "Branch Name")));
                        headerBuilder.CloseComponent();

                        headerBuilder.OpenComponent<MudTh>(29);
                        headerBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddContent(31, "City")));
                        headerBuilder.CloseComponent();

                        headerBuilder.OpenComponent<MudTh>(33);
                        headerBuilder.CloseComponent();
                    }));
                    // Each row reads Customer, Customer.CustomerType and ShippingLocation from the
                    // Branch, so the API must return those navigations filled in. A null one
                    // throws during rendering.
                    cardBuilder.AddAttribute(34, "RowTemplate", (RenderFragment<Branch>)(context => rowBuilder =>
                    {
                        rowBuilder.OpenComponent<MudTd>(35);
                        rowBuilder.AddComponentParameter(36, "DataLabel", "Name");
                        rowBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(tdBuilder => tdBuilder.AddContent(38, context.Customer.Name)));
                        rowBuilder.CloseComponent();

                        rowBuilder.OpenComponent<MudTd>(40);
                        rowBuilder.AddComponentParameter(41, "DataLabel", "Customer Type");
                        rowBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(tdBuilder => tdBuilder.AddContent(43, context.Customer.CustomerType.Type)));
                        rowBuilder.CloseComponent();

                        rowBuilder.OpenComponent<MudTd>(45);
                        rowBuilder.AddComponentParameter(46, "DataLabel", "Branch Name");
                        rowBuilder.AddAttribute(47, "ChildContent", (RenderFragment)(tdBuilder => tdBuilder.AddContent(48, context.BranchName)));
                        rowBuilder.CloseComponent();

                        rowBuilder.OpenComponent<MudTd>(50);
                        rowBuilder.AddComponentParameter(51, "DataLabel", "City");
                        rowBuilder.AddAttribute(52, "ChildContent", (RenderFragment)(tdBuilder => tdBuilder.AddContent(53, context.ShippingLocation.City)));
                        rowBuilder.CloseComponent();
                    }));
                    // Attribute frames must come before the reference capture, so it sits after
                    // the table's last parameter and just before CloseComponent.
                    cardBuilder.AddComponentReferenceCapture(54, value => _table = (MudTable<Branch>)value);
                    cardBuilder.CloseComponent();

                    cardBuilder.OpenComponent<MudCardActions>(56);
                    cardBuilder.AddAttribute(57, "ChildContent", (RenderFragment)(actionsBuilder =>
                    {
                        actionsBuilder.OpenComponent<MudButton>(58);
                        actionsBuilder.AddComponentParameter(59, "Variant", Variant.Filled);
                        actionsBuilder.AddComponentParameter(60, "ButtonType", ButtonType.Submit);
                        actionsBuilder.AddComponentParameter(61, "Color", Color.Primary);
                        actionsBuilder.AddComponentParameter(62, "Class", "ml-auto");
                        // Clicking runs Add. EventCallback awaits the returned task, so the dialog
                        // stays up until the POST has finished.
                        actionsBuilder.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
                        actionsBuilder.AddAttribute(64, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(65, "Add")));
                        actionsBuilder.CloseComponent();
                    }));
                    cardBuilder.CloseComponent();
                }));
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Injected services are set before initialization, so http is ready here. The await
            // lets a first render with the empty list happen before the response arrives.
            Branches = await http.GetFromJsonAsync<List<Branch>>("/api/Branches/GetBranches");

            // Requests a render so the table shows the fetched list.
            StateHasChanged();

        }
        private void OnRowClick(TableRowClickEventArgs<Branch> args)
        {

        }

        /// <summary>
        /// Builds one tracker per selected branch, posts them as a single list and, once they are
        /// saved, closes the dialog with an Ok result so the caller can refresh.
        /// </summary>
        private async Task Add()
        {
            List<ItineraryTracker> itineraryTrackers = new List<ItineraryTracker>();

            // Each entry in the set becomes one tracker. With three rows ticked, three trackers
            // that share ItineraryPlanId are sent, each holding its own branch Id. With nothing
            // ticked, an empty list is posted.
            foreach (var branch in SelectedBranches)
            {
                var itineraryTracker = new ItineraryTracker();
                itineraryTracker.BranchId = branch.Id;
                itineraryTracker.ItineraryPlanId = ItineraryPlanId;
                itineraryTrackers.Add(itineraryTracker);

            }

            // A rejected list keeps the dialog open and says so.
            var response = await http.PostAsJsonAsync("api/ItineraryTrackers/PostItineraryTrackers", itineraryTrackers);
            if (!response.IsSuccessStatusCode)
            {
                SnackBar.Add("Save failed!", Severity.Error);
                return;
            }
            // Runs only after a success status. A transport failure makes PostAsJsonAsync throw,
            // so in that case the dialog is not closed either.
            MudDialog.Close(DialogResult.Ok(true));


        }

        [Inject] private LoaderService LoaderService { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private HttpClient http { get; set; }
        [Inject] private ISnackbar SnackBar { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }

    }
}
