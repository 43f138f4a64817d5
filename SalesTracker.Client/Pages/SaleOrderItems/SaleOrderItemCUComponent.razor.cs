/*
 * Shows a MudBlazor dialog with a form for one sales order item, made of a product-variant select
 * and an order quantity field, both checked by data annotation validation. On initialization it
 * loads the product variants from the API, and the select is only drawn once that list has
 * arrived. Field edits are written straight into the SalesOrderItem parameter object. A valid
 * submit sends the object with POST when adding or PUT when editing, chosen by _isEditMode.
 * Success closes the cascaded dialog with Ok(true), while a failed response shows a snackbar error
 * and leaves the dialog open.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace SalesTracker.Client.Pages.SaleOrderItems
{
    [Authorize]
    public class SaleOrderItemCUComponent : ComponentBase
    {
        [Inject]
        private LoaderService LoaderService { get; set; }
        [Inject]
        private IDialogService DialogService { get; set; }
        [Inject]
        private HttpClient http { get; set; }
        /// <summary>
        /// Supplied by the enclosing dialog; Cancel and HandleValidSubmit call it without a null
        /// check, so both need the component to be rendered inside a MudDialog.
        /// </summary>
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; }
        [Inject]
        private ISnackbar SnackBar { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// The form edits this instance in place as the user types, so its fields change before any
        /// save request is made.
        /// </summary>
        [Parameter]
        public SalesOrderItem SalesOrderItem { get; set; } = new SalesOrderItem();
        /// <summary>
        /// Decides both the HTTP verb in HandleValidSubmit (PUT when true, POST when false) and the
        /// submit button caption.
        /// </summary>
        [Parameter]
        public bool _isEditMode { get; set; }

        /// <summary>
        /// Stays null until OnInitializedAsync has received the list; the render checks for null
        /// instead of showing an empty select.
        /// </summary>
        public List<ProductSub> ProductSubs { get; set; }

        /// <summary>
        /// The render tree is built by hand; each sequence number is a fixed constant at its call
        /// site, which lets the diffing match elements between renders.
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
                    // DataAnnotationsValidator reads the validation attributes of this model, and
                    // ValidationMessage components further down show its errors.
                    cardBuilder.AddComponentParameter(6, "Model", SalesOrderItem);
                    // EditForm only invokes this callback after validation passes, so
                    // HandleValidSubmit never runs with a model that fails validation.
                    cardBuilder.AddComponentParameter(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                    cardBuilder.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                    {
                        formBuilder.OpenComponent<DataAnnotationsValidator>(9);
                        formBuilder.CloseComponent();

                        formBuilder.OpenComponent<MudCardContent>(11);
                        formBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(contentBuilder =>
                        {
                            // While the list is loading, only the quantity field is rendered; the
                            // product select and its validation message appear on a later render.
                            if (ProductSubs != null)
                            {
                                contentBuilder.OpenComponent<MudSelect<Guid?>>(13);
                                contentBuilder.AddComponentParameter(14, "Margin", Margin.Dense);
                                contentBuilder.AddComponentParameter(15, "Label", "Product");
                                contentBuilder.AddComponentParameter(16, "Variant", Variant.Outlined);
                                contentBuilder.AddComponentParameter(17, "AnchorOrigin", Origin.BottomCenter);
                                contentBuilder.AddComponentParameter(18, "value", SalesOrderItem.ProductSubId);
                                // Writes the chosen Id back into the model, giving two-way binding
                                // without the @bind syntax.
                                contentBuilder.AddComponentParameter(19, "valueChanged", EventCallback.Factory.Create<Guid?>(this, value => SalesOrderItem.ProductSubId = value));
                                contentBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(selectBuilder =>
                                {
                                    foreach (var item in ProductSubs)
                                    {
                                        selectBuilder.OpenComponent<MudSelectItem<Guid?>>(21);
                                        selectBuilder.AddComponentParameter(22, "Value", item.Id);
                                        selectBuilder.AddAttribute(23, "ChildContent", (RenderFragment)(itemBuilder =>
                                        {
                                            // The caption joins product name and variant label, so
                                            // name "Shirt" with label "Large" reads "Shirt -
                                            // Large"; this reads item.Product.Name, so each
                                            // ProductSub must arrive with its Product filled in.
                                            itemBuilder.AddContent(24, item.Product.Name);
                                            itemBuilder.AddContent(25, " - ");
                                            itemBuilder.AddContent(26, item.Label);
                                        }));
                                        selectBuilder.CloseComponent();
                                    }
                                }));
                                contentBuilder.CloseComponent();

                                contentBuilder.OpenComponent<ValidationMessage<Guid?>>(28);
                                // The expression ties this message to the ProductSubId field, so
                                // only errors for that field are shown here.
                                contentBuilder.AddComponentParameter(29, "For", (Expression<Func<Guid?>>)(() => SalesOrderItem.ProductSubId));
                                contentBuilder.CloseComponent();
                            }

                            contentBuilder.OpenComponent<MudNumericField<int>>(30);
                            contentBuilder.AddComponentParameter(31, "Label", "Order Quantity");
                            contentBuilder.AddComponentParameter(32, "Margin", Margin.Dense);
                            contentBuilder.AddComponentParameter(33, "Variant", Variant.Outlined);
                            contentBuilder.AddComponentParameter(34, "Value", SalesOrderItem.OrderQuantity);
                            // Same manual binding as the select: each change of the numeric field
                            // replaces OrderQuantity on the model.
                            contentBuilder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<int>(this, value => SalesOrderItem.OrderQuantity = value));
                            contentBuilder.CloseComponent();

                            contentBuilder.OpenComponent<ValidationMessage<int>>(37);
                            contentBuilder.AddComponentParameter(38, "For", (Expression<Func<int>>)(() => SalesOrderItem.OrderQuantity));
                            contentBuilder.CloseComponent();
                        }));
                        formBuilder.CloseComponent();

                        formBuilder.OpenComponent<MudCardActions>(40);
                        formBuilder.AddAttribute(41, "ChildContent", (RenderFragment)(actionsBuilder =>
                        {
                            actionsBuilder.OpenComponent<MudButton>(42);
                            actionsBuilder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                            actionsBuilder.AddComponentParameter(44, "Class", "ml-auto");
                            actionsBuilder.AddAttribute(45, "ChildContent", (RenderFragment)(buttonBuilder =>
                            {
                                buttonBuilder.AddContent(46, "Cancel");
                            }));
                            actionsBuilder.CloseComponent();

                            actionsBuilder.OpenComponent<MudButton>(48);
                            actionsBuilder.AddComponentParameter(49, "Variant", Variant.Filled);
                            // Being a submit button, a click goes through EditForm validation
                            // rather than calling HandleValidSubmit directly.
                            actionsBuilder.AddComponentParameter(50, "ButtonType", ButtonType.Submit);
                            actionsBuilder.AddComponentParameter(51, "Color", Color.Primary);
                            actionsBuilder.AddComponentParameter(52, "Class", "ml-auto");
                            actionsBuilder.AddAttribute(53, "ChildContent", (RenderFragment)(buttonBuilder =>
                            {
                                // "Save" in edit mode, "Add" when creating a new item.
                                buttonBuilder.AddContent(54, _isEditMode ? "Save" : "Add");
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

        private void Cancel()
        {
            // Closes the dialog with a cancelled result and sends nothing to the server, although
            // edits already written into SalesOrderItem stay on that object.
            MudDialog.Cancel();
        }
        protected override async Task OnInitializedAsync()
        {
            // The first render happens before this await completes, so the select is missing until
            // the list arrives.
            ProductSubs = await http.GetFromJsonAsync<List<ProductSub>>("api/ProductSubs/GetProductSubs");
            // Requests a render with the loaded list so the product select is drawn.
            StateHasChanged();
        }
        public async Task HandleValidSubmit()
        {
            HttpResponseMessage response;
            // New items are posted; existing ones are updated by Id.
            if (!_isEditMode)
            {
                response = await http.PostAsJsonAsync("api/SalesOrderItems/PostSalesOrderItem", SalesOrderItem);
            }
            else
            {
                // The item's Id goes both in the query string and inside the JSON body.
                response = await http.PutAsJsonAsync($"api/SalesOrderItems/PutSalesOrderItem?Id={SalesOrderItem.Id}", SalesOrderItem);
            }
            // The dialog closes with Ok(true) only once the server saved the item; a refused save
            // keeps it open and says so.
            if (!response.IsSuccessStatusCode)
            {
                // Returning here keeps the dialog and its entered values, so the user can correct
                // them or try again.
                SnackBar.Add("Save failed!", Severity.Error);
                return;
            }
            // The true value tells the code that opened the dialog that the item was saved.
            MudDialog.Close(DialogResult.Ok(true));
        }
    }
}
