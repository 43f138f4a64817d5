/*
 * Shows a form for creating or editing an itinerary plan and saves it through the server API, with
 * the component's render tree built in code. The parent passes in the plan object and the
 * _isEditMode flag, and the form fields write straight into that same object as the user types. On
 * a valid submit, HandleValidSubmit posts a new plan or puts an existing one by its Id. If the
 * server accepts, the plan goes back to the parent through ItineraryPlanCU. Clicking the header
 * icon raises ReturnBack instead.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SalesTracker.Shared.Entities;
using System.Net.Http.Json;
using SalesTracker.Client.Services;

namespace SalesTracker.Client.Pages.ItineraryPlans;

[Authorize]
public class ItineraryPlanCUComponent : ComponentBase
{
    /// <summary>
    /// Raised only after the server accepts a save, and it carries the edited plan.
    /// </summary>
    [Parameter]
    public EventCallback<ItineraryPlan> ItineraryPlanCU { get; set; }
    
    /// <summary>
    /// Raised by Back, and the parent decides what going back means.
    /// </summary>
    [Parameter]
    public EventCallback ReturnBack { get; set; }
    
    [Inject] 
    private LoaderService LoaderService { get; set; }

    [Inject] 
    private IDialogService DialogService { get; set; }
    
    [Inject]
    private HttpClient http { get; set; }
    
    
    [Inject]
    private ISnackbar SnackBar { get; set; }
    
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    
    /// <summary>
    /// Chooses between POST and PUT and sets the header text and button label. When true,
    /// ItineraryPlan must already carry the Id that the PUT is addressed to.
    /// </summary>
    [Parameter]
    public bool _isEditMode { get; set; }
    
    /// <summary>
    /// The default new instance is used only when the parent passes none. Because the fields write
    /// into this object directly, the parent's instance already holds the edits before any save,
    /// and it keeps them even if the save fails.
    /// </summary>
    [Parameter]
    public ItineraryPlan ItineraryPlan { get;  set; } = new ItineraryPlan();

    /// <summary>
    /// Sequence numbers are fixed literals in source order, and Blazor's diff uses them to match
    /// frames across renders. Keep each one unique and constant: add new numbers for new frames
    /// rather than computing or reusing them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<MudItem>(2);
            gridBuilder.AddAttribute(3, "xs", 12);
            gridBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudPaper>(5);
                itemBuilder.AddAttribute(6, "Elevation", 0);
                itemBuilder.AddAttribute(7, "Class", "pa-2 d-flex");
                itemBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(paperBuilder =>
                {
                    paperBuilder.OpenElement(9, "h3");
                    paperBuilder.AddContent(10, "Itinerary Plan - ");
                    // For example, edit mode with the name "North Route" shows "Itinerary Plan -
                    // Edit -North Route", with no space after the second dash.
                    paperBuilder.AddContent(11, _isEditMode ? "Edit -" + ItineraryPlan.ItineraryName : "Create");
                    paperBuilder.CloseElement();
                    paperBuilder.OpenComponent<MudSpacer>(12);
                    paperBuilder.CloseComponent();
                    paperBuilder.OpenComponent<MudIcon>(13);
                    paperBuilder.AddAttribute(14, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>");
                    // Clicking the icon leaves through Back without saving.
                    paperBuilder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
                    paperBuilder.AddAttribute(16, "Color", Color.Default);
                    paperBuilder.CloseComponent();
                }));
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(17);
        builder.AddAttribute(18, "Elevation", 0);
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenComponent<EditForm>(20);
            cardBuilder.AddAttribute(21, "Model", ItineraryPlan);
            // Fires only when validation finds no errors, so HandleValidSubmit never sees a model
            // that fails its annotations.
            cardBuilder.AddAttribute(22, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            cardBuilder.AddAttribute(23, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                // It has to sit inside the EditForm to attach to the form's EditContext. Without
                // it, no annotations are checked and any input submits.
                formBuilder.OpenComponent<DataAnnotationsValidator>(24);
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<MudCardContent>(25);
                formBuilder.AddAttribute(26, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<MudTextField<string>>(27);
                    contentBuilder.AddAttribute(28, "Label", "Itinerary Name");
                    contentBuilder.AddAttribute(29, "Margin", Margin.Dense);
                    contentBuilder.AddAttribute(30, "Variant", Variant.Outlined);
                    contentBuilder.AddAttribute(31, "Value", ItineraryPlan.ItineraryName);
                    // Assigns to the model directly instead of using @bind, and the next render
                    // feeds the new text back in through Value.
                    contentBuilder.AddAttribute(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ItineraryPlan.ItineraryName = value));
                    contentBuilder.CloseComponent();

                    contentBuilder.OpenComponent<ValidationMessage<string>>(33);
                    // The For expression points at the same property the text field edits, so
                    // validation errors for ItineraryName appear here.
                    contentBuilder.AddAttribute(34, "For", (System.Linq.Expressions.Expression<Func<string>>)(() => ItineraryPlan.ItineraryName));
                    contentBuilder.CloseComponent();

                    contentBuilder.OpenComponent<MudDatePicker>(35);
                    contentBuilder.AddAttribute(36, "Label", "Plan Date");
                    contentBuilder.AddAttribute(37, "Margin", Margin.Dense);
                    contentBuilder.AddAttribute(38, "Variant", Variant.Outlined);
                    contentBuilder.AddAttribute(39, "Date", ItineraryPlan.PlanDate);
                    // The value is nullable, so clearing the picker stores null in PlanDate.
                    contentBuilder.AddAttribute(40, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => ItineraryPlan.PlanDate = value));
                    contentBuilder.CloseComponent();

                    contentBuilder.OpenComponent<ValidationMessage<DateTime?>>(41);
                    contentBuilder.AddAttribute(42, "For", (System.Linq.Expressions.Expression<Func<DateTime?>>)(() => ItineraryPlan.PlanDate));
                    contentBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<MudCardActions>(43);
                formBuilder.AddAttribute(44, "ChildContent", (RenderFragment)(actionsBuilder =>
                {
                    actionsBuilder.OpenComponent<MudButton>(45);
                    actionsBuilder.AddAttribute(46, "Variant", Variant.Filled);
                    // A submit button makes the EditForm run validation and then OnValidSubmit.
                    actionsBuilder.AddAttribute(47, "ButtonType", ButtonType.Submit);
                    actionsBuilder.AddAttribute(48, "Color", Color.Primary);
                    actionsBuilder.AddAttribute(49, "Class", "ml-auto");
                    actionsBuilder.AddAttribute(50, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.AddContent(51, _isEditMode ? "Save" : "Add");
                    }));
                    actionsBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
       
    }
    
    private async Task HandleValidSubmit()
    {
        HttpResponseMessage response;
        if (!_isEditMode)
        {
            response = await http.PostAsJsonAsync("/api/ItineraryPlans/PostItineraryPlan", ItineraryPlan);
        }else
        {
            // The Id goes in the query string, so an Id of 7 gives
            // "/api/ItineraryPlans/PutItineraryPlan?Id=7".
            response = await http.PutAsJsonAsync("/api/ItineraryPlans/PutItineraryPlan?Id=" + ItineraryPlan.Id, ItineraryPlan);
        }
        // A refused save keeps the form open with the user's input and says so.
        if (!response.IsSuccessStatusCode)
        {
            SnackBar.Add("Save failed!", Severity.Error);
            return;
        }
        // Fires only after the server saved the plan. It hands back the same instance that was
        // bound to the form.
        await ItineraryPlanCU.InvokeAsync(ItineraryPlan);
        // Re-renders after the parent's handler has finished with the returned plan.
        StateHasChanged();
    }

    public void Back()
    {
        // The call is not awaited, so Back returns before the parent's handler completes. If no
        // handler is bound, the call does nothing.
        ReturnBack.InvokeAsync();
    }
}
