/*
 * Renders a MudBlazor dialog holding a one-field form for a product category, with the render tree
 * built by hand in BuildRenderTree rather than in Razor markup. The EditForm checks the bound
 * ProductCategory with data annotations and, when it is valid, calls HandleValidSubmit. That
 * method POSTs a new category or PUTs an existing one depending on _isEditMode, then ends the
 * dialog through the cascaded MudDialogInstance. The caller supplies both parameters, and the
 * Cancel button ends the dialog without sending any request.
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
using System.Text.Json;

namespace SalesTracker.Client.Pages.ProductCategories
{
    [Authorize]
    public class ProductCategoryCUComponent : ComponentBase
    {
        [Inject] private LoaderService LoaderService { get; set; }
        [Inject] IDialogService DialogService { get; set; }
        [Inject] HttpClient http { get; set; }
        [Inject] ISnackbar SnackBar { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Cascaded by the dialog host when this component is opened through IDialogService; Cancel
        /// and HandleValidSubmit both end the dialog through it.
        /// </summary>
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// In edit mode this is the same instance the list displays, so the two-way binding below
        /// changes that row live until the list reloads when the dialog closes.
        /// </summary>
        [Parameter] public ProductCategory ProductCategory { get; set; } = new();
        /// <summary>
        /// Chooses PUT over POST in HandleValidSubmit and sets the submit button's label: "Save"
        /// when true, "Add" when false.
        /// </summary>
        [Parameter] public bool _isEditMode { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals that the renderer uses to match frames between
            // renders, so they must not be computed; here they are unique across the whole tree,
            // and a new frame needs its own unused number.
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<MudCard>(2);
                dialog.AddAttribute(3, "Elevation", 0);
                dialog.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<EditForm>(5);
                    // The form validates this same instance that the text field writes into, so
                    // the DataAnnotationsValidator checks exactly what the user typed.
                    card.AddAttribute(6, "Model", ProductCategory);
                    // EditForm raises OnValidSubmit only after the EditContext validates with no
                    // messages; the Submit-typed button below is what starts that check.
                    card.AddAttribute(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                    card.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                    {
                        form.OpenComponent<DataAnnotationsValidator>(9);
                        form.CloseComponent();
                        form.OpenComponent<MudCardContent>(10);
                        form.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
                        {
                            content.OpenComponent<MudTextField<string>>(12);
                            content.AddAttribute(13, "Label", "Product Category");
                            content.AddAttribute(14, "Margin", Margin.Dense);
                            content.AddAttribute(15, "Variant", Variant.Outlined);
                            // The Value and ValueChanged pair is the hand-written form of a
                            // two-way binding; without the ValueChanged callback, typing would
                            // never reach ProductCategory.Category.
                            content.AddAttribute(16, "Value", ProductCategory.Category);
                            content.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ProductCategory.Category = value));
                            content.CloseComponent();
                            content.OpenComponent<ValidationMessage<string>>(18);
                            // The For expression names the Category field in the EditContext, so
                            // this shows only that property's validation messages.
                            content.AddAttribute(19, "For", (Expression<Func<string>>)(() => ProductCategory.Category));
                            content.CloseComponent();
                        }));
                        form.CloseComponent();
                        form.OpenComponent<MudCardActions>(20);
                        form.AddAttribute(21, "ChildContent", (RenderFragment)(actions =>
                        {
                            actions.OpenComponent<MudButton>(22);
                            // Cancel ends the dialog as canceled, so the caller sees Canceled and
                            // does not treat the form as saved.
                            actions.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                            actions.AddAttribute(24, "Class", "ml-auto");
                            actions.AddAttribute(25, "ChildContent", (RenderFragment)(button => button.AddContent(26, "Cancel")));
                            actions.CloseComponent();
                            actions.OpenComponent<MudButton>(27);
                            actions.AddAttribute(28, "Variant", Variant.Filled);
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
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        void Cancel() => MudDialog.Cancel();
        /// <summary>
        /// Runs only once validation passes. The dialog closes with Ok only when the server saved
        /// the category; a refused request keeps it open and says so.
        /// </summary>
        public async Task HandleValidSubmit()
        {

            HttpResponseMessage response;
            // A false flag means a new category, posted without an Id in the URL.
            if (!_isEditMode)
            {
                response = await http.PostAsJsonAsync("api/ProductCategories/PostProductCategory", ProductCategory);
            }
            else
            {
                // The Id is sent in the query string as well as in the JSON body.
                response = await http.PutAsJsonAsync($"api/ProductCategories/PutProductCategory?Id={ProductCategory.Id}", ProductCategory);
            }
            // Any non-success status stops here, before the dialog is closed.
            if (!response.IsSuccessStatusCode)
            {
                SnackBar.Add("Save failed!", Severity.Error);
                return;
            }

            // Closing with Ok is what makes the list page reload.
            MudDialog.Close(DialogResult.Ok(true));
        }

    }
}
