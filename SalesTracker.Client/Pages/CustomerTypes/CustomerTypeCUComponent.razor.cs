/*
 * Shows a header and a one-field form for creating or editing a single CustomerType passed in by a
 * parent. The text field writes straight into that object, and EditForm runs data-annotation
 * validation before HandleValidSubmit is allowed to run. A valid submit sends the object to the
 * API: POST when _isEditMode is false, PUT with the Id when it is true. On success the same object
 * goes back through CustomerTypeCU. On failure a snackbar shows an error and the form stays open.
 * The header icon raises ReturnBack so the parent can close the form.
 */
using System.Linq.Expressions;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;

namespace SalesTracker.Client.Pages.CustomerTypes
{
    [Authorize]
    public class CustomerTypeCUComponent : ComponentBase
    {
        [Inject] private LoaderService LoaderService { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private HttpClient http { get; set; }
        [Inject] private ISnackbar SnackBar { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Parameter]
        public EventCallback<CustomerType> CustomerTypeCU { get; set; }
        [Parameter]
        public CustomerType CustomerType { get; set; } = new CustomerType();
        [Parameter]
        public bool _isEditMode { get; set; }
        [Parameter]
        public EventCallback ReturnBack { get; set; }

        /// <summary>
        /// The render tree is built by hand. Each sequence number must stay the same for a given
        /// call site on every render, because Blazor pairs old and new frames by these numbers when
        /// it diffs.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(2);
                grid.AddAttribute(3, "xs", 12);
                grid.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(5);
                    item.AddAttribute(6, "Elevation", 0);
                    item.AddAttribute(7, "Class", "d-flex");
                    item.AddAttribute(8, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.OpenElement(9, "h3");
                        paper.AddContent(10, "CustomerType - ");
                        // In create mode the header reads "CustomerType - Create"; in edit mode it
                        // reads "CustomerType - Edit -".
                        paper.AddContent(11, _isEditMode ? "Edit -" : "Create");
                        paper.CloseElement();
                        paper.OpenComponent<MudSpacer>(13);
                        paper.CloseComponent();
                        paper.OpenComponent<MudIcon>(15);
                        paper.AddAttribute(16, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>");
                        paper.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
                        paper.AddAttribute(18, "Color", Color.Default);
                        paper.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudCard>(20);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<EditForm>(22);
                // The form's EditContext wraps this object, so validation and the text field both
                // work on the parent's instance and not on a copy.
                card.AddAttribute(23, "Model", CustomerType);
                card.AddAttribute(24, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                card.AddAttribute(25, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<DataAnnotationsValidator>(26);
                    form.CloseComponent();

                    form.OpenComponent<MudCardContent>(28);
                    form.AddAttribute(29, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudTextField<string>>(30);
                        content.AddAttribute(31, "Label", "Type");
                        content.AddAttribute(32, "Margin", Margin.Dense);
                        content.AddAttribute(33, "Variant", Variant.Outlined);
                        content.AddAttribute(34, "Value", CustomerType.Type);
                        // Value is one-way; without this handler the typed text would never reach
                        // CustomerType.Type, and the submit would send the old value.
                        content.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { CustomerType.Type = value; }));
                        content.CloseComponent();
                        content.OpenComponent<ValidationMessage<string>>(37);
                        // Ties the message to the Type property, so only errors for that field are
                        // shown here.
                        content.AddAttribute(38, "For", (Expression<Func<string>>)(() => CustomerType.Type));
                        content.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<MudCardActions>(40);
                    form.AddAttribute(41, "ChildContent", (RenderFragment)(actions =>
                    {
                        actions.OpenComponent<MudButton>(42);
                        actions.AddAttribute(43, "Variant", Variant.Filled);
                        // A submit button makes EditForm validate first; HandleValidSubmit runs
                        // only when DataAnnotationsValidator reports no errors.
                        actions.AddAttribute(44, "ButtonType", ButtonType.Submit);
                        actions.AddAttribute(45, "Color", Color.Primary);
                        actions.AddAttribute(46, "Class", "ml-auto");
                        actions.AddAttribute(47, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddContent(48, _isEditMode ? "Save" : "Add");
                        }));
                        actions.CloseComponent();
                    }));
                    form.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private async Task HandleValidSubmit()
        {
            HttpResponseMessage response;
            if (!_isEditMode)
            {
                response = await http.PostAsJsonAsync("api/customerTypes/PostCustomerType", CustomerType);
            }
            else
            {
                // The Id travels in the query string and again inside the JSON body.
                response = await http.PutAsJsonAsync($"api/customerTypes/PutCustomerType?Id={CustomerType.Id}", CustomerType);
            }
            // A refused request keeps the form open and says so; the parent callback is not run.
            if (!response.IsSuccessStatusCode)
            {
                SnackBar.Add("Save failed!", Severity.Error);
                return;
            }

            // Fires after the server saved the change so the parent can reload data that includes
            // it.
            await CustomerTypeCU.InvokeAsync(CustomerType);
            // Re-renders this form after the parent has handled the saved object.
            StateHasChanged();
        }

        public void Back()
        {
            // Raises the parent's ReturnBack without waiting for it; this component does not reset
            // its own state.
            ReturnBack.InvokeAsync();
        }
    }


}
