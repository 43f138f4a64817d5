/*
 * Shows a form that creates or edits a Customer. At the top is a header with a back icon. Below it
 * an EditForm holds a name field and a customer-type dropdown, both checked by data-annotation
 * validation. On initialization the component loads the customer types from the API to fill the
 * dropdown. On a valid submit it POSTs the customer when creating or PUTs it when editing. A
 * non-success status shows an error snackbar; otherwise the saved Customer goes to the parent
 * through CustomerCU. The back icon only raises ReturnBack, so navigation is left to the parent.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SalesTracker.Client.Pages.Component;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace SalesTracker.Client.Pages.Customers;

[Authorize]
public class CustomerCUComponent : ComponentBase
    {
        [Inject] LoaderService LoaderService { get; set; } = null!;
        [Inject] IDialogService DialogService { get; set; } = null!;
        [Inject] HttpClient http { get; set; } = null!;
        [Inject] ISnackbar SnackBar { get; set; } = null!;
        [Inject] NavigationManager NavigationManager { get; set; } = null!;
        /// <summary>
        /// Defaults to an empty instance so create mode can bind without a parameter. The fields
        /// write straight into this object, so in edit mode the parent's instance changes as the
        /// user types, before anything is saved.
        /// </summary>
        [Parameter] public Customer Customer{ get; set; } = new Customer();
        [Parameter] public EventCallback<Customer> CustomerCU { get; set; } 
        /// <summary>
        /// This one flag chooses the header text, the button label ("Save" or "Add"), and whether
        /// the submit POSTs or PUTs.
        /// </summary>
        [Parameter] public bool _isEditMode { get; set; }
    /// <summary>
    /// This list starts empty and is replaced by the fetched list in OnInitializedAsync, so the
    /// first render shows a dropdown with no options.
    /// </summary>
    public List<CustomerType> CustomerTypes = new List<CustomerType>();
        [Parameter] public EventCallback ReturnBack { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(2);
                grid.AddComponentParameter(3, "xs", 12);
                grid.AddAttribute(4, "ChildContent", (RenderFragment)(gridItem =>
                {
                    gridItem.OpenComponent<MudPaper>(5);
                    gridItem.AddComponentParameter(6, "Elevation", 0);
                    gridItem.AddComponentParameter(7, "Class", "d-flex");
                    gridItem.AddAttribute(8, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.OpenElement(9, "h3");
                        paper.AddContent(10, "Customer - ");
                        // For example, edit mode renders the heading "Customer - Edit -" and
                        // create mode renders "Customer - Create".
                        paper.AddContent(11, _isEditMode ? "Edit -" : "Create");
                        paper.CloseElement();
                        paper.OpenComponent<MudSpacer>(13);
                        paper.CloseComponent();
                        paper.OpenComponent<MudIcon>(15);
                        // The icon is given as raw SVG path markup, the same form MudBlazor's
                        // built-in icon constants use.
                        paper.AddComponentParameter(16, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>");
                        paper.AddComponentParameter(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
                        paper.AddComponentParameter(18, "Color", Color.Default);
                        paper.CloseComponent();
                    }));
                    gridItem.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudCard>(20);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<EditForm>(22);
                card.AddComponentParameter(23, "Model", Customer);
                card.AddComponentParameter(24, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                // EditForm passes its EditContext into this fragment. The DataAnnotationsValidator
                // placed first attaches annotation rules to that context, so the fields and
                // messages below report against it.
                card.AddAttribute(25, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<DataAnnotationsValidator>(26);
                    form.CloseComponent();

                    form.OpenComponent<MudCardContent>(28);
                    form.AddAttribute(29, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudTextField<string>>(30);
                        content.AddComponentParameter(31, "Label", "Name");
                        content.AddComponentParameter(32, "Margin", Margin.Dense);
                        content.AddComponentParameter(33, "Variant", Variant.Outlined);
                        content.AddComponentParameter(34, "Value", Customer.Name);
                        // Value and ValueChanged together form a manual two-way binding: typing
                        // writes into Customer.Name, and the callback re-renders this component so
                        // Value shows the stored text.
                        content.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Customer.Name = value));
                        content.CloseComponent();

                        content.OpenComponent<ValidationMessage<string>>(37);
                        // The For expression ties this message to Customer.Name, so only
                        // validation errors for that property appear here.
                        content.AddComponentParameter(38, "For", (Expression<Func<string>>)(() => Customer.Name));
                        content.CloseComponent();

                        // GetFromJsonAsync can return null if the response body is JSON null. In
                        // that case the dropdown and its validation message are left out entirely
                        // instead of throwing during render.
                        if (CustomerTypes != null)
                        {
                            content.OpenComponent<MudSelect<Guid?>>(39);
                            content.AddComponentParameter(40, "Margin", Margin.Dense);
                            content.AddComponentParameter(41, "Label", "Customer Type");
                            content.AddComponentParameter(42, "Variant", Variant.Outlined);
                            content.AddComponentParameter(43, "AnchorOrigin", Origin.BottomCenter);
                            content.AddComponentParameter(44, "value", Customer.CustomerTypeId);
                            // The selection is stored as a nullable Guid, so a customer with no
                            // CustomerTypeId starts with nothing selected.
                            content.AddComponentParameter(45, "valueChanged", EventCallback.Factory.Create<Guid?>(this, value => Customer.CustomerTypeId = value));
                            content.AddAttribute(46, "ChildContent", (RenderFragment)(select =>
                            {
                                // Each type becomes one option whose value is its Id and whose
                                // text is its Type. With two types, the dropdown shows two
                                // entries, and choosing one stores that type's Id in
                                // Customer.CustomerTypeId.
                                foreach (var item in CustomerTypes)
                                {
                                    select.OpenComponent<MudSelectItem<Guid?>>(47);
                                    select.AddComponentParameter(48, "Value", item.Id);
                                    select.AddAttribute(49, "ChildContent", (RenderFragment)(option =>
                                    {
                                        option.AddContent(50, item.Type);
                                    }));
                                    select.CloseComponent();
                                }
                            }));
                            content.CloseComponent();

                            content.OpenComponent<ValidationMessage<Guid?>>(52);
                            content.AddComponentParameter(53, "For", (Expression<Func<Guid?>>)(() => Customer.CustomerTypeId));
                            content.CloseComponent();
                        }
                    }));
                    form.CloseComponent();

                    form.OpenComponent<MudCardActions>(55);
                    form.AddAttribute(56, "ChildContent", (RenderFragment)(actions =>
                    {
                        actions.OpenComponent<MudButton>(57);
                        actions.AddComponentParameter(58, "Variant", Variant.Filled);
                        // As a submit button it makes the EditForm run validation, and
                        // HandleValidSubmit is called only when every annotation passes.
                        actions.AddComponentParameter(59, "ButtonType", ButtonType.Submit);
                        actions.AddComponentParameter(60, "Color", Color.Primary);
                        actions.AddComponentParameter(61, "Class", "ml-auto");
                        actions.AddAttribute(62, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddContent(63, _isEditMode ? "Save" : "Add");
                        }));
                        actions.CloseComponent();
                    }));
                    form.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Any failure of this request propagates out of initialization. The awaited result
            // replaces the empty list, and the new render fills the dropdown.
            CustomerTypes = await http.GetFromJsonAsync<List<CustomerType>>("/api/CustomerTypes/GetCustomerTypes");
            StateHasChanged();

        }
        private async Task HandleValidSubmit()
        
                {
                    HttpResponseMessage response;
                    // A false flag means a new customer, sent with POST; true means an existing
                    // one, sent with PUT.
                    if (_isEditMode is false){
                        response = await http.PostAsJsonAsync("api/customers/PostCustomer", Customer);
                    }
                    else
                    {
                        // The Id travels in the query string, and the full customer goes in the
                        // JSON body.
                        response = await http.PutAsJsonAsync($"api/customers/PutCustomer?Id={Customer.Id}",Customer);
                    }
                    // On a non-success status the method shows an error snackbar and returns
                    // early. CustomerCU is not raised, and the form keeps the values the user
                    // entered so they can try again.
                    if (!response.IsSuccessStatusCode)
                    {
                        SnackBar.Add("Save failed!", Severity.Error);
                        return;
                    }
                    
            // This runs once the server has saved the customer. An exception from the request
            // skips it.
            await CustomerCU.InvokeAsync(Customer);
                        StateHasChanged();
                }
        /// <summary>
        /// If the parent supplied no ReturnBack handler, the default EventCallback has no delegate
        /// and InvokeAsync does nothing, so the back icon has no effect.
        /// </summary>
        public void Back()
        {
            ReturnBack.InvokeAsync();
        }

}
