/*
 * Route page that lists customers in a table and swaps the table for a create or edit form in the
 * same panel. Two flags choose the view: _isCreateMode or _isEditMode renders CustomerCUComponent
 * bound to Customer, and both false renders a header with a New Customer button plus the table.
 * The list comes from a GET in Initialized, which runs on first load and again after a save, a
 * delete or a return from the form. The form child reports back through the CustomerCU and
 * ReturnBack callbacks. Both callbacks clear the flags and put a fresh Customer in place, so the
 * table shows again.
 */
using System.Net.Http.Json;
using MudBlazor;
using SalesTracker.Shared.Entities;
using Microsoft.AspNetCore.Authorization;
using SalesTracker.Client.Pages.Component;
using SalesTracker.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Color = MudBlazor.Color;

namespace SalesTracker.Client.Pages.Customers
{
    [Route("/Customer")]
    [Authorize]
    public class CustomerComponent : ComponentBase
    {
        [Inject] private LoaderService LoaderService { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private HttpClient http { get; set; }
        [Inject] private ISnackbar SnackBar { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Null until the first GET finishes, so the first render hands the table a null Items.
        /// </summary>
        public List<Customer> Customers { get; set; }
        /// <summary>
        /// The object the form edits: a fresh instance for create, or the table's own row object
        /// for edit.
        /// </summary>
        public Customer Customer { get; set; } = new Customer();
        /// <summary>
        /// Set by Edit from a table row; it is also passed to the form child so the child knows it
        /// is editing.
        /// </summary>
        public bool _isEditMode;
        /// <summary>
        /// Set by the New Customer button. It is checked before _isEditMode, and the table view is
        /// shown only while both flags are false.
        /// </summary>
        public bool _isCreateMode;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, "Customer");
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudContainer>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudGrid>(6);
                container.AddAttribute(7, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(8);
                    grid.AddAttribute(9, "xs", 12);
                    grid.AddAttribute(10, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudPaper>(11);
                        item.AddAttribute(12, "Elevation", 2);
                        item.AddAttribute(13, "Class", "pa-2");
                        item.AddAttribute(14, "ChildContent", (RenderFragment)(paper =>
                        {
                            // The button that sets _isCreateMode is only rendered in the table
                            // view, where _isEditMode is false, so this branch passes false to the
                            // form.
                            if (_isCreateMode)
                            {
                                paper.OpenComponent<CustomerCUComponent>(15);
                                paper.AddAttribute(16, "CustomerCU", EventCallback.Factory.Create<Customer>(this, CustomerCU));
                                paper.AddAttribute(17, "Customer", Customer);
                                paper.AddAttribute(18, "ReturnBack", EventCallback.Factory.Create(this, ReturnBack));
                                paper.AddAttribute(19, "_isEditMode", _isEditMode);
                                paper.CloseComponent();
                            }
                            else if (_isEditMode)
                            {
                                // Uses sequence numbers different from the create branch, so
                                // Blazor treats the two form instances as different components.
                                paper.OpenComponent<CustomerCUComponent>(20);
                                paper.AddAttribute(21, "CustomerCU", EventCallback.Factory.Create<Customer>(this, CustomerCU));
                                paper.AddAttribute(22, "Customer", Customer);
                                paper.AddAttribute(23, "ReturnBack", EventCallback.Factory.Create(this, ReturnBack));
                                paper.AddAttribute(24, "_isEditMode", _isEditMode);
                                paper.CloseComponent();
                            }
                            else
                            {
                                paper.OpenComponent<MudGrid>(25);
                                paper.AddAttribute(26, "ChildContent", (RenderFragment)(headerGrid =>
                                {
                                    headerGrid.OpenComponent<MudItem>(27);
                                    headerGrid.AddAttribute(28, "xs", 12);
                                    headerGrid.AddAttribute(29, "ChildContent", (RenderFragment)(headerItem =>
                                    {
                                        headerItem.OpenComponent<MudPaper>(30);
                                        headerItem.AddAttribute(31, "Elevation", 0);
                                        headerItem.AddAttribute(32, "Class", "d-flex");
                                        headerItem.AddAttribute(33, "ChildContent", (RenderFragment)(headerPaper =>
                                        {
                                            headerPaper.OpenElement(34, "h3");
                                            headerPaper.AddContent(34, "Customers");
                                            headerPaper.CloseElement();
                                            headerPaper.OpenComponent<MudSpacer>(35);
                                            headerPaper.CloseComponent();
                                            headerPaper.OpenComponent<MudButton>(37);
                                            headerPaper.AddAttribute(38, "Variant", Variant.Filled);
                                            // Creating the callback with this as receiver makes
                                            // Blazor re-render the page after the flag is set, and
                                            // that render takes the create branch.
                                            headerPaper.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _isCreateMode = true; }));
                                            headerPaper.AddAttribute(40, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                                            headerPaper.AddAttribute(41, "Color", Color.Primary);
                                            headerPaper.AddAttribute(42, "Size", Size.Small);
                                            headerPaper.AddAttribute(43, "ChildContent", (RenderFragment)(button =>
                                            {
                                                button.AddContent(44, "New Customer");
                                            }));
                                            headerPaper.CloseComponent();
                                        }));
                                        headerItem.CloseComponent();
                                    }));
                                    headerGrid.CloseComponent();
                                }));
                                paper.CloseComponent();

                                paper.OpenComponent<MudTable<Customer>>(45);
                                // A reload replaces the whole list object, and the table then
                                // renders from the new list.
                                paper.AddAttribute(46, "Items", Customers);
                                paper.AddAttribute(47, "Hover", true);
                                paper.AddAttribute(48, "Elevation", 0);
                                paper.AddAttribute(49, "Breakpoint", Breakpoint.Sm);
                                paper.AddAttribute(50, "HeaderContent", (RenderFragment)(header =>
                                {
                                    header.OpenComponent<MudTh>(51);
                                    header.AddAttribute(52, "ChildContent", (RenderFragment)(th =>
                                    {
                                        th.AddContent(53, "Name");
                                    }));
                                    header.CloseComponent();
                                    header.OpenComponent<MudTh>(55);
                                    header.AddAttribute(56, "ChildContent", (RenderFragment)(th =>
                                    {
                                        th.AddContent(57, "Type");
                                    }));
                                    header.CloseComponent();
                                    // Empty header cell above the per-row button column, so the
                                    // column count matches the rows.
                                    header.OpenComponent<MudTh>(59);
                                    header.CloseComponent();
                                }));
                                paper.AddAttribute(60, "RowTemplate", (RenderFragment<Customer>)(context => row =>
                                {
                                    row.OpenComponent<MudTd>(61);
                                    row.AddAttribute(62, "DataLabel", "Name");
                                    row.AddAttribute(63, "ChildContent", (RenderFragment)(td =>
                                    {
                                        td.AddContent(64, context.Name);
                                    }));
                                    row.CloseComponent();
                                    row.OpenComponent<MudTd>(66);
                                    row.AddAttribute(67, "DataLabel", "Type");
                                    row.AddAttribute(68, "ChildContent", (RenderFragment)(td =>
                                    {
                                        // Each customer returned by the GET must carry its
                                        // CustomerType, because this cell reads its Type for every
                                        // row.
                                        td.AddContent(69, context.CustomerType.Type);
                                    }));
                                    row.CloseComponent();
                                    row.OpenComponent<MudTd>(71);
                                    row.AddAttribute(72, "DataLabel", "Edit");
                                    row.AddAttribute(73, "ChildContent", (RenderFragment)(td =>
                                    {
                                        td.OpenComponent<MudIconButton>(74);
                                        td.AddAttribute(75, "ButtonType", ButtonType.Button);
                                        td.AddAttribute(76, "Size", Size.Small);
                                        // The lambda captures this row's object, so Edit receives
                                        // the instance the table is showing and not a copy.
                                        td.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
                                        td.AddAttribute(78, "Variant", Variant.Filled);
                                        td.AddAttribute(79, "Color", Color.Primary);
                                        td.AddAttribute(80, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                                        td.CloseComponent();
                                        td.OpenComponent<MudIconButton>(82);
                                        td.AddAttribute(83, "ButtonType", ButtonType.Button);
                                        td.AddAttribute(84, "Size", Size.Small);
                                        // Same capture as the edit button. The row goes to Delete,
                                        // which asks for confirmation before any request is sent.
                                        td.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                                        td.AddAttribute(86, "Variant", Variant.Filled);
                                        td.AddAttribute(87, "Color", Color.Error);
                                        td.AddAttribute(88, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
                                        td.CloseComponent();
                                    }));
                                    row.CloseComponent();
                                }));
                                paper.CloseComponent();
                            }
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Loads the list once when the page first initialises.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await Initialized();
        }

        /// <summary>
        /// Replaces Customers with the server's list, then asks for a render so the table updates
        /// even when this is called outside an event handler.
        /// </summary>
        protected async Task Initialized()
        {
            Customers = await http.GetFromJsonAsync<List<Customer>>("/api/Customers/GetCustomers");
            StateHasChanged();
        }

        /// <summary>
        /// Runs when the form child reports a successful save. The list is reloaded first, and then
        /// the form state is reset, so the table that reappears already holds the saved data. The
        /// passed customer is not read; the fresh list is used instead.
        /// </summary>
        protected async Task CustomerCU(Customer customer)
        {
            await Initialized();
            StateHasChanged();
            // A new instance is needed so the next create does not start from the object just
            // saved, which may also be a row in the old list.
            Customer = new Customer();
            _isEditMode = false;
            _isCreateMode = false;
        }

        /// <summary>
        /// Hands the live row object to the form, so edits show in the table before saving, until
        /// a save or ReturnBack reloads the list.
        /// </summary>
        protected async Task Edit(Customer customer)
        {
            Customer = customer;
            _isEditMode = true;
        }

        /// <summary>
        /// Builds a confirmation dialog with delete wording and an error colour, then waits for its
        /// result. The request is sent only when the result is not cancelled.
        /// </summary>
        protected async Task Delete(Customer customer)
        {
            var parameters = new DialogParameters<MudDialogComponent>();
            parameters.Add(x => x.ContentText, "Do you really want to delete these records? This process cannot be undone.");
            parameters.Add(x => x.ButtonText, "Delete");
            parameters.Add(x => x.Color, Color.Error);

            var options = new DialogOptions
            {
                CloseOnEscapeKey = true,
                CloseButton = true,
                MaxWidth = MaxWidth.ExtraExtraLarge,
                Position = DialogPosition.TopCenter
            };

            // Show returns at once; awaiting Result below pauses this handler until the user
            // closes the dialog.
            var dialog = DialogService.Show<MudDialogComponent>("Delete", parameters, options);
            var result = await dialog.Result;

            if (!result.Canceled)
            {
                // The message follows the status the server returns.
                var response = await http.DeleteAsync($"/api/Customers/DeleteCustomer?id={customer.Id}");
                SnackBar.AddDeleteResult(response);
                // The list is reloaded whatever status came back, so the table shows what the
                // server now holds.
                await Initialized();
            }

        }

        /// <summary>
        /// Leaves the form and reloads, so changes made to a live row object without saving leave
        /// the screen.
        /// </summary>
        protected async Task ReturnBack()
        {
            // Clearing both flags sends the next render back to the table view; the reload then
            // replaces any row object the form had changed.
            Customer = new Customer();
            _isEditMode = false;
            _isCreateMode = false;
            // Renders the table view at once, before the GET finishes; Initialized renders again
            // when the fresh list arrives.
            StateHasChanged();
            await Initialized();
        }

    }
}
