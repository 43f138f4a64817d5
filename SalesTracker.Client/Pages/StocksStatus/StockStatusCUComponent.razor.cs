/*
 * Renders a dialog form for adding or editing a stock-status record, building the component tree
 * by hand with RenderTreeBuilder instead of Razor markup. On initialization it loads the product
 * and brand lists over HTTP, and each dropdown appears only after its list has arrived. Every
 * input writes its value straight back into the StockStatus parameter through a change callback.
 * The EditForm validates that model with data annotations and, only when it is valid, calls
 * HandleValidSubmit, which POSTs or PUTs depending on _isEditMode. The dialog closes with Ok(true)
 * only after a successful save, and Cancel closes it through the same cascaded dialog instance.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace SalesTracker.Client.Pages.StocksStatus
{
    [Authorize]
    public class StockStatusCUComponent : ComponentBase
    {
        /// <summary>
        /// Each nested lambda builds the child content of the component opened just before it.
        /// Sequence numbers are fixed literals so the diffing algorithm can match frames across
        /// renders, so they must stay constant for each source position and increase in source
        /// order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            // DialogContent is the MudDialog fragment that holds the body. The card, form and
            // buttons all live inside it.
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<MudCard>(2);
                dialogBuilder.AddComponentParameter(3, "Elevation", 0);
                dialogBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.OpenComponent<EditForm>(5);
                    // EditForm builds its EditContext from this model, so validation and field
                    // tracking apply to the StockStatus instance the inputs write into.
                    cardBuilder.AddComponentParameter(6, "Model", StockStatus);
                    // The callback is created with this as the receiver, so this component
                    // re-renders after HandleValidSubmit completes. EditForm invokes it only after
                    // validation passes.
                    cardBuilder.AddComponentParameter(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                    // The EditContext argument is not used here. The validator and the
                    // ValidationMessage components get the context through the cascade that
                    // EditForm provides.
                    cardBuilder.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                    {
                        // The validator attaches to the cascaded EditContext and checks the
                        // data-annotation attributes on the model's properties when the form is
                        // submitted.
                        formBuilder.OpenComponent<DataAnnotationsValidator>(9);
                        formBuilder.CloseComponent();
                        formBuilder.AddMarkupContent(10, "\r\n\r\n                ");

                        formBuilder.OpenComponent<MudCardContent>(11);
                        formBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(contentBuilder =>
                        {
                            // The list is still null on the first render, which happens while
                            // OnInitializedAsync awaits. The brand select and its message are
                            // therefore skipped until the list has loaded and a re-render runs.
                            if (ProductBrands != null)
                            {
                                contentBuilder.OpenComponent<MudSelect<Guid?>>(13);
                                contentBuilder.AddComponentParameter(14, "Margin", Margin.Dense);
                                contentBuilder.AddComponentParameter(15, "Label", "Product Brand");
                                contentBuilder.AddComponentParameter(16, "Variant", Variant.Outlined);
                                contentBuilder.AddComponentParameter(17, "AnchorOrigin", Origin.BottomCenter);
                                contentBuilder.AddComponentParameter(18, "value", StockStatus.ProductBrandId);
                                // The selection is written directly into the model. Because the
                                // EventCallback targets this component, the re-render that follows
                                // passes the new value back to the select.
                                contentBuilder.AddComponentParameter(19, "valueChanged", EventCallback.Factory.Create<Guid?>(this, (Guid? value) => StockStatus.ProductBrandId = value));
                                contentBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(itemsBuilder =>
                                {
                                    // One item per brand: the stored value is the brand Id and the
                                    // visible text is the Brand property.
                                    foreach (var brand in ProductBrands)
                                    {
                                        itemsBuilder.OpenComponent<MudSelectItem<Guid?>>(21);
                                        itemsBuilder.AddComponentParameter(22, "Value", brand.Id);
                                        itemsBuilder.AddAttribute(23, "ChildContent", (RenderFragment)(textBuilder =>
                                        {
                                            textBuilder.AddContent(24, brand.Brand);
                                        }));
                                        itemsBuilder.CloseComponent();
                                    }
                                }));
                                contentBuilder.CloseComponent();
                                contentBuilder.AddMarkupContent(25, "\r\n                        ");
                                // AddValidationMessage uses two sequence numbers, here 26 for the
                                // component and 27 for its For parameter, which is why the next
                                // block starts at 28.
                                AddValidationMessage(contentBuilder, 26, () => StockStatus.ProductBrandId);
                            }

                            // Same guard as the brand select: the product select renders only once
                            // ProductSubs has loaded.
                            if (ProductSubs != null)
                            {
                                contentBuilder.OpenComponent<MudSelect<Guid?>>(28);
                                contentBuilder.AddComponentParameter(29, "Margin", Margin.Dense);
                                contentBuilder.AddComponentParameter(30, "Label", "Product");
                                contentBuilder.AddComponentParameter(31, "Variant", Variant.Outlined);
                                contentBuilder.AddComponentParameter(32, "AnchorOrigin", Origin.BottomCenter);
                                contentBuilder.AddComponentParameter(33, "value", StockStatus.ProductSubId);
                                contentBuilder.AddComponentParameter(34, "valueChanged", EventCallback.Factory.Create<Guid?>(this, (Guid? value) => StockStatus.ProductSubId = value));
                                contentBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(itemsBuilder =>
                                {
                                    foreach (var productSub in ProductSubs)
                                    {
                                        itemsBuilder.OpenComponent<MudSelectItem<Guid?>>(36);
                                        itemsBuilder.AddComponentParameter(37, "Value", productSub.Id);
                                        itemsBuilder.AddAttribute(38, "ChildContent", (RenderFragment)(textBuilder =>
                                        {
                                            // Item text joins the product name and the label with
                                            // " - ", so a product "Soap" with label "500ml" shows
                                            // as "Soap - 500ml".
                                            textBuilder.AddContent(39, productSub.Product.Name);
                                            textBuilder.AddContent(40, " - ");
                                            textBuilder.AddContent(41, productSub.Label);
                                        }));
                                        itemsBuilder.CloseComponent();
                                    }
                                }));
                                contentBuilder.CloseComponent();
                                contentBuilder.AddMarkupContent(42, "\r\n                        ");
                                AddValidationMessage(contentBuilder, 43, () => StockStatus.ProductSubId);
                            }

                            // Numbering starts at 45 because the validation message above uses 43
                            // and 44. The Value and ValueChanged pair keeps ShelfQty and the field
                            // in sync.
                            contentBuilder.OpenComponent<MudNumericField<int>>(45);
                            contentBuilder.AddComponentParameter(46, "Label", "Shelf Qty");
                            contentBuilder.AddComponentParameter(47, "Margin", Margin.Dense);
                            contentBuilder.AddComponentParameter(48, "Variant", Variant.Outlined);
                            contentBuilder.AddComponentParameter(49, "Value", StockStatus.ShelfQty);
                            contentBuilder.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => StockStatus.ShelfQty = value));
                            contentBuilder.CloseComponent();
                            contentBuilder.AddMarkupContent(51, "\r\n                    ");
                            // This message takes 52 and 53, so the following markup continues at
                            // 54.
                            AddValidationMessage(contentBuilder, 52, () => StockStatus.ShelfQty);
                            contentBuilder.AddMarkupContent(54, "\r\n\r\n                    ");

                            contentBuilder.OpenComponent<MudNumericField<int>>(55);
                            contentBuilder.AddComponentParameter(56, "Label", "Mini Store Qty");
                            contentBuilder.AddComponentParameter(57, "Margin", Margin.Dense);
                            contentBuilder.AddComponentParameter(58, "Variant", Variant.Outlined);
                            contentBuilder.AddComponentParameter(59, "Value", StockStatus.MiniStoreQty);
                            contentBuilder.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => StockStatus.MiniStoreQty = value));
                            contentBuilder.CloseComponent();
                            contentBuilder.AddMarkupContent(61, "\r\n                    ");
                            AddValidationMessage(contentBuilder, 62, () => StockStatus.MiniStoreQty);
                            contentBuilder.AddMarkupContent(64, "\r\n\r\n                    ");

                            // The picker binds a nullable DateTime, so clearing it leaves
                            // ExpiryDate null rather than a default date.
                            contentBuilder.OpenComponent<MudDatePicker>(65);
                            contentBuilder.AddComponentParameter(66, "Label", "Expiry Date");
                            contentBuilder.AddComponentParameter(67, "Margin", Margin.Dense);
                            contentBuilder.AddComponentParameter(68, "Variant", Variant.Outlined);
                            contentBuilder.AddComponentParameter(69, "Date", StockStatus.ExpiryDate);
                            contentBuilder.AddComponentParameter(70, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => StockStatus.ExpiryDate = value));
                            contentBuilder.CloseComponent();
                            contentBuilder.AddMarkupContent(71, "\r\n                    ");
                            AddValidationMessage(contentBuilder, 72, () => StockStatus.ExpiryDate);
                            contentBuilder.AddMarkupContent(74, "\r\n\r\n                    ");

                            contentBuilder.OpenComponent<MudTextField<string>>(75);
                            contentBuilder.AddComponentParameter(76, "Label", "Comment");
                            contentBuilder.AddComponentParameter(77, "Margin", Margin.Dense);
                            contentBuilder.AddComponentParameter(78, "Variant", Variant.Outlined);
                            contentBuilder.AddComponentParameter(79, "Value", StockStatus.Comment);
                            contentBuilder.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => StockStatus.Comment = value));
                            contentBuilder.CloseComponent();
                            contentBuilder.AddMarkupContent(81, "\r\n                    ");
                            AddValidationMessage(contentBuilder, 82, () => StockStatus.Comment);
                        }));
                        formBuilder.CloseComponent();
                        formBuilder.AddMarkupContent(84, "\r\n                ");

                        formBuilder.OpenComponent<MudCardActions>(85);
                        formBuilder.AddAttribute(86, "ChildContent", (RenderFragment)(actionsBuilder =>
                        {
                            actionsBuilder.OpenComponent<MudButton>(87);
                            // A plain click handler with no submit type, so Cancel closes the
                            // dialog without triggering validation or a save.
                            actionsBuilder.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                            actionsBuilder.AddComponentParameter(89, "Class", "ml-auto");
                            actionsBuilder.AddAttribute(90, "ChildContent", (RenderFragment)(textBuilder =>
                            {
                                textBuilder.AddContent(91, "Cancel");
                            }));
                            actionsBuilder.CloseComponent();
                            actionsBuilder.AddMarkupContent(92, "\r\n                    ");

                            actionsBuilder.OpenComponent<MudButton>(93);
                            actionsBuilder.AddComponentParameter(94, "Variant", Variant.Filled);
                            // Submit type makes the click submit the enclosing EditForm, which
                            // validates first and reaches HandleValidSubmit only when the model is
                            // valid.
                            actionsBuilder.AddComponentParameter(95, "ButtonType", ButtonType.Submit);
                            actionsBuilder.AddComponentParameter(96, "Color", Color.Primary);
                            actionsBuilder.AddComponentParameter(97, "Class", "ml-auto");
                            actionsBuilder.AddAttribute(98, "ChildContent", (RenderFragment)(textBuilder =>
                            {
                                // The same flag that chooses PUT over POST also sets the caption.
                                textBuilder.AddContent(99, _isEditMode ? "Save" : "Add");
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
        /// Opens a ValidationMessage for the field the expression points to and writes the For
        /// parameter at sequence + 1. Callers must leave that next number free.
        /// </summary>
        private static void AddValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
        {
            builder.OpenComponent<ValidationMessage<TValue>>(sequence);
            builder.AddComponentParameter(sequence + 1, "For", field);
            builder.CloseComponent();
        }

        /// <summary>
        /// Supplied by the surrounding dialog. Both Cancel and a successful submit close the dialog
        /// through this instance.
        /// </summary>
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; }
        [Parameter]
        public bool _isEditMode { get; set; }

        /// <summary>
        /// Options for the product select. Each entry's Product and Label form the item text.
        /// </summary>
        public List<ProductSub> ProductSubs { get; set; }

        /// <summary>
        /// Options for the brand select. Null until OnInitializedAsync has fetched them.
        /// </summary>
        private List<ProductBrand> ProductBrands { get; set; }


        private void Cancel()
        {
            MudDialog.Cancel();
        }
        /// <summary>
        /// The two requests run one after the other, products first and then brands.
        /// GetFromJsonAsync throws on a non-success status, so a failure stops initialization
        /// before the later list is assigned.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {

            ProductSubs = await http.GetFromJsonAsync<List<ProductSub>>("api/ProductSubs/GetProductSubs");

            ProductBrands = await http.GetFromJsonAsync<List<ProductBrand>>("api/ProductBrands/GetProductBrands");

            // Asks for a re-render so the dropdowns that were hidden while the lists were null now
            // appear.
            StateHasChanged();
        }
        /// <summary>
        /// Chooses the HTTP verb from _isEditMode and sends the whole StockStatus model as JSON in
        /// the request body.
        /// </summary>
        public async Task HandleValidSubmit()
        {
            HttpResponseMessage response;
            if (!_isEditMode)
            {


                // Add mode: the model goes to the POST endpoint as a new record.
                response = await http.PostAsJsonAsync("api/StocksStatus/PostStockStatus", StockStatus);
            }
            else
            {
                // Edit mode: the record's Id is put in the query string as well as in the body, so
                // a record with Id 42 targets PutStockStatus?Id=42.
                response = await http.PutAsJsonAsync($"api/StocksStatus/PutStockStatus?Id={StockStatus.Id}", StockStatus);
            }
            // The dialog closes with Ok(true) only when the POST or PUT succeeded. The
            // Http*AsJsonAsync calls do not throw on non-success codes, so the status is checked
            // here.
            if (!response.IsSuccessStatusCode)
            {
                // On failure the dialog stays open with the user's entries intact, so the user can
                // correct them and submit again.
                SnackBar.Add("Save failed!", Severity.Error);
                return;
            }
            // Ok(true) tells the code that opened the dialog that the save went through.
            MudDialog.Close(DialogResult.Ok(true));
        }
        [Inject]
        private LoaderService LoaderService { get; set; }
        [Inject]
        private IDialogService DialogService { get; set; }
        /// <summary>
        /// The request paths are relative, so they resolve against this client's base address.
        /// </summary>
        [Inject]
        private HttpClient http { get; set; }
        [Inject]
        private ISnackbar SnackBar { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Defaults to a new, empty record for add mode. In edit mode the caller passes an existing
        /// record, and the inputs write directly into whatever instance is supplied.
        /// </summary>
        [Parameter]
        public StockStatus StockStatus { get; set; } = new();
    }
}
