/*
 * Shows a dialog form that edits one ProductBrand's Brand text and saves it to the API. The caller
 * supplies the brand and _isEditMode as dialog parameters, and MudDialog is cascaded in from the
 * hosting dialog. BuildRenderTree binds an EditForm to the brand with data-annotation validation,
 * so HandleValidSubmit runs only for a valid model. HandleValidSubmit sends a POST to create or a
 * PUT to update, chosen by _isEditMode. The Cancel button closes the dialog as cancelled, so
 * callers can tell a save from an abandoned form by the dialog result.
 */
using Microsoft.AspNetCore.Authorization;
using System.Linq.Expressions;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;

namespace SalesTracker.Client.Pages.ProductBrands
{
    [Authorize]
    public class ProductBrandCUComponent : ComponentBase
    {
        /// <summary>
        /// Cancel and HandleValidSubmit close the surrounding dialog through this instance, so the
        /// component relies on being shown by the dialog service.
        /// </summary>
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// True sends a PUT keyed by ProductBrand.Id and labels the submit button "Save"; false
        /// sends a POST and labels it "Add".
        /// </summary>
        [Parameter]
        public bool _isEditMode { get; set; } = false;

        /// <summary>
        /// The form model. The text field writes straight into this object, so the instance the
        /// caller passed in changes as the user types, before any save.
        /// </summary>
        [Parameter]
        public ProductBrand ProductBrand { get; set; } = new ProductBrand();

        public List<ProductSub> ProductSubs { get; set; }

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
        /// Sequence numbers are literal constants per call site so Blazor's diffing can match
        /// frames between renders; a new frame needs its own unused constant, not a computed one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(dialogContent =>
            {
                dialogContent.OpenComponent<MudCard>(2);
                dialogContent.AddAttribute(3, "Elevation", 0);
                dialogContent.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<EditForm>(5);
                    card.AddAttribute(6, "Model", ProductBrand);
                    // EditForm raises OnValidSubmit only after the DataAnnotationsValidator below
                    // passes, so an invalid Brand never reaches the HTTP call.
                    card.AddAttribute(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                    card.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(editContext => form =>
                    {
                        form.OpenComponent<DataAnnotationsValidator>(9);
                        form.CloseComponent();

                        form.OpenComponent<MudCardContent>(10);
                        form.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
                        {
                            content.OpenComponent<MudTextField<string>>(12);
                            content.AddAttribute(13, "Label", "Product Brand");
                            content.AddAttribute(14, "Margin", Margin.Dense);
                            content.AddAttribute(15, "Variant", Variant.Outlined);
                            content.AddAttribute(16, "Value", ProductBrand.Brand);
                            // Value and ValueChanged together form a two-way binding; without this
                            // callback the typed text would never reach ProductBrand.Brand.
                            content.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { ProductBrand.Brand = value; }));
                            content.CloseComponent();

                            content.OpenComponent<ValidationMessage<string>>(18);
                            // The expression points at Brand on the same object given as Model,
                            // which lets the message find that field's validation errors.
                            content.AddAttribute(19, "For", (Expression<Func<string>>)(() => ProductBrand.Brand));
                            content.CloseComponent();
                        }));
                        form.CloseComponent();

                        form.OpenComponent<MudCardActions>(20);
                        form.AddAttribute(21, "ChildContent", (RenderFragment)(actions =>
                        {
                            actions.OpenComponent<MudButton>(22);
                            actions.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                            actions.AddAttribute(24, "Class", "ml-auto");
                            actions.AddAttribute(25, "ChildContent", (RenderFragment)(button => button.AddContent(26, "Cancel")));
                            actions.CloseComponent();

                            actions.OpenComponent<MudButton>(27);
                            actions.AddAttribute(28, "Variant", Variant.Filled);
                            // Submit type makes this button submit the EditForm, which runs
                            // validation first instead of calling a handler directly.
                            actions.AddAttribute(29, "ButtonType", ButtonType.Submit);
                            actions.AddAttribute(30, "Color", Color.Primary);
                            actions.AddAttribute(31, "Class", "ml-auto");
                            actions.AddAttribute(32, "ChildContent", (RenderFragment)(button => button.AddContent(33, _isEditMode ? "Save" : "Add")));
                            actions.CloseComponent();
                        }));
                        form.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                dialogContent.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Closes the dialog with a cancelled result, so the caller's result.Canceled is true and
        /// it skips its reload.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();

        public async Task HandleValidSubmit()
        {
            HttpResponseMessage response;
            if (_isEditMode == false)
            {
                // Create path: the whole brand is serialized as the JSON body.
                response = await http.PostAsJsonAsync("api/ProductBrands/PostProductBrand",ProductBrand);
            }
            else
            {
                // Update path: the Id goes in the query string and the full brand in the body.
                response = await http.PutAsJsonAsync($"api/ProductBrands/PutProductBrand?Id={ProductBrand.Id}", ProductBrand);
            }

            // The dialog closes with an OK result only when the server saved the brand, so the
            // page reloads after a save; a refused one keeps the dialog open.
            if (!response.IsSuccessStatusCode)
            {
                SnackBar.Add("Save failed!", Severity.Error);
                return;
            }
            MudDialog.Close(DialogResult.Ok(true));
        }
    }
}
