/*
 * Shows shipping locations as a tree of expandable panels, country over province over district,
 * with each district's locations listed in a table, and lets the user add, edit and delete them.
 * The page loads the whole tree as one list of countries from the server when it is first
 * initialized, and reloads it after each dialog that may have changed it. The render method reads
 * only the Countries property, so every reload shows up on the next render. Adding and editing
 * share one dialog component, told apart by the edit-mode flag the page sets just before opening
 * it. Deleting goes through a confirmation dialog and then a delete request by id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SalesTracker.Client.Pages.Component;
using SalesTracker.Client.Services;
using SalesTracker.Shared.Entities;
using System.Net.Http.Json;

namespace SalesTracker.Client.Pages.Cities
{
    [Authorize]
    [Route("/City")]
    public class LocationComponent : ComponentBase
    {
        /// <summary>
        /// SVG path markup handed to MudBlazor as icon values: AddIcon becomes the StartIcon of the
        /// New City button, and EditIcon and DeleteIcon become the icons of the two buttons in
        /// every table row.
        /// </summary>
        private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        [Inject]
        LoaderService LoaderService { get; set; }

        [Inject]
        private IDialogService DialogService { get; set; } = null!;

        [Inject]
        private HttpClient http { get; set; } = null!;

        [Inject]
        private ISnackbar SnackBar { get; set; } = null!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        /// <summary>
        /// Holds the whole country, province, district and location tree. It starts as an empty
        /// list, so a render that happens before the first fetch finishes shows only the header and
        /// no panels. Initialized replaces the list as a whole rather than changing it in place.
        /// </summary>
        public List<Country> Countries { get; set; } = new List<Country>();

        public List<ShippingLocation> ShippingLocations { get; set; } = new List<ShippingLocation>();

        /// <summary>
        /// Set by CityCU and Edit just before a dialog opens, and copied into that dialog's
        /// parameters. After a dialog closes it keeps whichever value was set last.
        /// </summary>
        public bool _isEditMode;

        /// <summary>
        /// Hand-written render tree. Each sequence number is fixed to a place in the code, not to
        /// an item, so inside the foreach loops every panel reuses the same numbers. Because no
        /// keys are set, Blazor's diff matches repeated sibling panels to the previous render by
        /// their position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "City")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n\r\n\r\n\r\n\r\n");

            builder.OpenComponent<MudContainer>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudGrid>(6);
                container.AddAttribute(7, "ChildContent", (RenderFragment)(outerGrid =>
                {
                    outerGrid.OpenComponent<MudItem>(8);
                    outerGrid.AddComponentParameter(9, "xs", 12);
                    outerGrid.AddAttribute(10, "ChildContent", (RenderFragment)(outerItem =>
                    {
                        outerItem.OpenComponent<MudPaper>(11);
                        outerItem.AddComponentParameter(12, "Elevation", 2);
                        outerItem.AddComponentParameter(13, "Class", "pa-2");
                        outerItem.AddAttribute(14, "ChildContent", (RenderFragment)(paper =>
                        {
                            paper.OpenComponent<MudGrid>(15);
                            paper.AddAttribute(16, "ChildContent", (RenderFragment)(headerGrid =>
                            {
                                headerGrid.OpenComponent<MudItem>(17);
                                headerGrid.AddComponentParameter(18, "xs", 12);
                                headerGrid.AddAttribute(19, "ChildContent", (RenderFragment)(headerItem =>
                                {
                                    headerItem.OpenComponent<MudPaper>(20);
                                    headerItem.AddComponentParameter(21, "Elevation", 0);
                                    headerItem.AddComponentParameter(22, "Class", "d-flex");
                                    headerItem.AddAttribute(23, "ChildContent", (RenderFragment)(header =>
                                    {
                                        header.AddMarkupContent(24, "<h3>Locations</h3>\r\n                            ");
                                        header.OpenComponent<MudSpacer>(25);
                                        header.CloseComponent();
                                        header.AddMarkupContent(26, "\r\n                            ");
                                        header.OpenComponent<MudButton>(27);
                                        header.AddComponentParameter(28, "Variant", Variant.Filled);
                                        // Each click opens the add dialog with a new, empty
                                        // ShippingLocation, so a cancelled add leaves nothing
                                        // behind for the next one. The callback is created with
                                        // this component as its receiver, so the page re-renders
                                        // once the handler finishes.
                                        header.AddComponentParameter(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CityCU(new ShippingLocation())));
                                        header.AddComponentParameter(30, "StartIcon", AddIcon);
                                        header.AddComponentParameter(31, "Color", Color.Primary);
                                        header.AddComponentParameter(32, "Size", Size.Small);
                                        header.AddAttribute(33, "ChildContent", (RenderFragment)(button => button.AddContent(34, "New City")));
                                        header.CloseComponent();
                                    }));
                                    headerItem.CloseComponent();
                                }));
                                headerGrid.CloseComponent();
                            }));
                            paper.CloseComponent();
                            paper.AddMarkupContent(35, "\r\n\r\n                ");

                            paper.OpenComponent<MudExpansionPanels>(36);
                            paper.AddComponentParameter(37, "MultiExpansion", true);
                            paper.AddAttribute(38, "ChildContent", (RenderFragment)(countryPanels =>
                            {
                                // The null fallback covers GetFromJsonAsync returning null when
                                // the response body is JSON null. An empty list renders no panels.
                                // Country panels are set to start expanded, while province and
                                // district panels keep MudBlazor's default.
                                foreach (var country in Countries ?? Enumerable.Empty<Country>())
                                {
                                    countryPanels.OpenComponent<MudExpansionPanel>(39);
                                    countryPanels.AddComponentParameter(40, "Text", country.CountryName);
                                    countryPanels.AddComponentParameter(41, "Expanded", true);
                                    countryPanels.AddAttribute(42, "ChildContent", (RenderFragment)(countryPanel =>
                                    {
                                        countryPanel.OpenComponent<MudExpansionPanels>(43);
                                        countryPanel.AddComponentParameter(44, "MultiExpansion", true);
                                        countryPanel.AddComponentParameter(45, "Class", "mt-1");
                                        countryPanel.AddComponentParameter(46, "Elevation", 0);
                                        countryPanel.AddAttribute(47, "ChildContent", (RenderFragment)(provincePanels =>
                                        {
                                            // Provinces and districts are read straight from the
                                            // loaded country objects. Each lambda below captures
                                            // its loop variable, and C# gives every foreach
                                            // iteration its own variable, so each panel's
                                            // fragments keep their own province or district.
                                            foreach (var province in country.Provinces)
                                            {
                                                provincePanels.OpenComponent<MudExpansionPanel>(48);
                                                provincePanels.AddComponentParameter(49, "Text", province.ProvinceName);
                                                provincePanels.AddAttribute(50, "ChildContent", (RenderFragment)(provincePanel =>
                                                {
                                                    provincePanel.OpenComponent<MudExpansionPanels>(51);
                                                    provincePanel.AddComponentParameter(52, "MultiExpansion", true);
                                                    provincePanel.AddComponentParameter(53, "Class", "mt-1");
                                                    provincePanel.AddComponentParameter(54, "Elevation", 0);
                                                    provincePanel.AddAttribute(55, "ChildContent", (RenderFragment)(districtPanels =>
                                                    {
                                                        foreach (var district in province.Districts)
                                                        {
                                                            districtPanels.OpenComponent<MudExpansionPanel>(56);
                                                            districtPanels.AddComponentParameter(57, "Text", district.DistrictName);
                                                            // TitleContent is used in place of a plain text
                                                            // header so the district name can sit in a flex row
                                                            // with a badge. The badge's ml-auto class pushes it
                                                            // to the right edge.
                                                            districtPanels.AddAttribute(58, "TitleContent", (RenderFragment)(titleContent =>
                                                            {
                                                                titleContent.OpenElement(59, "div");
                                                                titleContent.AddAttribute(60, "class", "d-flex");
                                                                titleContent.OpenComponent<MudText>(61);
                                                                titleContent.AddComponentParameter(62, "Class", "mt-1");
                                                                titleContent.AddAttribute(63, "ChildContent", (RenderFragment)(text => text.AddContent(64, district.DistrictName)));
                                                                titleContent.CloseComponent();
                                                                titleContent.AddMarkupContent(65, "\r\n                                                                ");
                                                                titleContent.OpenComponent<MudBadge>(66);
                                                                // Counts the district's locations each time the tree
                                                                // is rendered. For example, a district with three
                                                                // locations shows 3, and a district with none shows
                                                                // 0 above an empty table.
                                                                titleContent.AddComponentParameter(67, "Content", district.ShippingLocations.Count());
                                                                titleContent.AddComponentParameter(68, "Color", Color.Primary);
                                                                titleContent.AddComponentParameter(69, "Overlap", true);
                                                                titleContent.AddComponentParameter(70, "Class", "d-flex ml-auto");
                                                                titleContent.CloseComponent();
                                                                titleContent.CloseElement();
                                                            }));
                                                            districtPanels.AddAttribute(71, "ChildContent", (RenderFragment)(districtPanel =>
                                                            {
                                                                // Each district gets its own table bound to its own
                                                                // location list, and the table renders one row per
                                                                // item through RowTemplate.
                                                                districtPanel.OpenComponent<MudTable<ShippingLocation>>(72);
                                                                districtPanel.AddComponentParameter(73, "Items", district.ShippingLocations);
                                                                districtPanel.AddComponentParameter(74, "Hover", true);
                                                                // Below the Sm breakpoint MudTable switches to a
                                                                // stacked layout, and each cell then shows the
                                                                // DataLabel set on its MudTd.
                                                                districtPanel.AddComponentParameter(75, "Breakpoint", Breakpoint.Sm);
                                                                districtPanel.AddComponentParameter(76, "HeaderContent", (RenderFragment)(tableHeader =>
                                                                {
                                                                    tableHeader.OpenComponent<MudTh>(77);
                                                                    tableHeader.AddAttribute(78, "ChildContent", (RenderFragment)(th => th.AddContent(79, "City")));
                                                                    tableHeader.CloseComponent();
                                                                    tableHeader.AddMarkupContent(80, "\r\n                                                                    ");
                                                                    // This header cell is left empty so the header has a
                                                                    // column above the Action cell in each row.
                                                                    tableHeader.OpenComponent<MudTh>(81);
                                                                    tableHeader.CloseComponent();
                                                                }));
                                                                // RowTemplate receives each row's ShippingLocation
                                                                // as context. Edit and Delete are handed that exact
                                                                // object from the loaded tree, so the edit dialog
                                                                // works on an object that lives inside Countries.
                                                                districtPanel.AddComponentParameter(82, "RowTemplate", (RenderFragment<ShippingLocation>)(context => row =>
                                                                {
                                                                    row.OpenComponent<MudTd>(83);
                                                                    row.AddComponentParameter(84, "DataLabel", "City");
                                                                    row.AddAttribute(85, "ChildContent", (RenderFragment)(td => td.AddContent(86, context.City)));
                                                                    row.CloseComponent();
                                                                    row.AddMarkupContent(87, "\r\n                                                                    ");
                                                                    row.OpenComponent<MudTd>(88);
                                                                    row.AddComponentParameter(89, "DataLabel", "Action");
                                                                    row.AddAttribute(90, "ChildContent", (RenderFragment)(actions =>
                                                                    {
                                                                        actions.OpenComponent<MudIconButton>(91);
                                                                        actions.AddComponentParameter(92, "ButtonType", ButtonType.Button);
                                                                        actions.AddComponentParameter(93, "Size", Size.Small);
                                                                        actions.AddComponentParameter(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
                                                                        actions.AddComponentParameter(95, "Variant", Variant.Filled);
                                                                        actions.AddComponentParameter(96, "Color", Color.Primary);
                                                                        actions.AddComponentParameter(97, "Icon", EditIcon);
                                                                        actions.CloseComponent();
                                                                        actions.AddMarkupContent(98, "\r\n                                                                        ");
                                                                        actions.OpenComponent<MudIconButton>(99);
                                                                        actions.AddComponentParameter(100, "ButtonType", ButtonType.Button);
                                                                        actions.AddComponentParameter(101, "Size", Size.Small);
                                                                        actions.AddComponentParameter(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                                                                        actions.AddComponentParameter(103, "Variant", Variant.Filled);
                                                                        actions.AddComponentParameter(104, "Color", Color.Error);
                                                                        actions.AddComponentParameter(105, "Icon", DeleteIcon);
                                                                        actions.CloseComponent();
                                                                    }));
                                                                    row.CloseComponent();
                                                                }));
                                                                districtPanel.CloseComponent();
                                                            }));
                                                            districtPanels.CloseComponent();
                                                        }
                                                    }));
                                                    provincePanel.CloseComponent();
                                                }));
                                                provincePanels.CloseComponent();
                                            }
                                        }));
                                        countryPanel.CloseComponent();
                                    }));
                                    countryPanels.CloseComponent();
                                }
                            }));
                            paper.CloseComponent();
                        }));
                        outerItem.CloseComponent();
                    }));
                    outerGrid.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Blazor renders the page once while this await is pending, and then again after it
            // completes with the fetched tree.
            await Initialized();
        }

        /// <summary>
        /// Shared by initialization, add, edit and delete; it fetches the full tree each time
        /// instead of patching the single location that changed. A non-success status makes
        /// GetFromJsonAsync throw, which leaves Countries as it was and passes the exception on to
        /// the caller.
        /// </summary>
        protected async Task Initialized()
        {
            Countries = await http.GetFromJsonAsync<List<Country>>("/api/Countries/GetCountries");

            // Asks for a render as soon as the new data arrives, including when this runs in the
            // middle of a dialog handler.
            StateHasChanged();
        }

        /// <summary>
        /// Opens the shared dialog in add mode with the title "New". Awaiting dialog.Result
        /// suspends this handler until the dialog closes.
        /// </summary>
        protected async Task CityCU(ShippingLocation city)
        {
            _isEditMode = false;
            var parameters = new DialogParameters<CityCUComponent>
            {
                { x => x.City, city },
                { x => x._isEditMode, _isEditMode }
            };
            // The dialog can be closed with Escape and is shown at the top centre. The Delete
            // confirmation also gets a close button and an extra-small maximum width.
            var options = new DialogOptions() { CloseOnEscapeKey = true, Position = DialogPosition.TopCenter };
            var dialog = await DialogService.ShowAsync<CityCUComponent>("New", parameters, options);
            var result = await dialog.Result;

            // Only a dialog that was not cancelled causes a reload. For example, closing with
            // Escape gives Canceled true and keeps the current tree.
            if (!result.Canceled)
            {
                await Initialized();
            }
            // Runs on both branches. After a cancel it re-renders the same data.
            StateHasChanged();
        }

        /// <summary>
        /// Opens the same dialog as CityCU, but with the edit flag set to true and the title
        /// "Edit". The row's own object is passed, not a copy.
        /// </summary>
        protected async Task Edit(ShippingLocation city)
        {
            _isEditMode = true;
            var parameters = new DialogParameters<CityCUComponent>
            {
                { x => x.City, city },
                { x => x._isEditMode, _isEditMode }
            };
            var options = new DialogOptions() { CloseOnEscapeKey = true, Position = DialogPosition.TopCenter };
            var dialog = await DialogService.ShowAsync<CityCUComponent>("Edit", parameters, options);
            // The result is awaited only to wait for the dialog to close. Its Canceled flag is not
            // read.
            await dialog.Result;

            // A reload after the edit, saved or cancelled, replaces the whole tree. This drops any
            // object the dialog changed in place along with the rest of the old data.
            await Initialized();
            StateHasChanged();
        }

        /// <summary>
        /// Asks for confirmation first, and only then sends the delete request. The page's data
        /// changes only after the server has been asked to delete the location.
        /// </summary>
        protected async Task Delete(ShippingLocation city)
        {
            // The confirmation dialog is configured entirely through these parameters: its
            // message, the label of its confirm button, and the error colour.
            var parameters = new DialogParameters<MudDialogComponent>
            {
                { x => x.ContentText, "Do you really want to delete these records? This process cannot be undone." },
                { x => x.ButtonText, "Delete" },
                { x => x.Color, Color.Error }
            };

            var options = new DialogOptions() { CloseOnEscapeKey = true, CloseButton = true, MaxWidth = MaxWidth.ExtraSmall, Position = DialogPosition.TopCenter };
            // Show returns the dialog reference straight away instead of through a task. Its
            // Result is awaited in the same way as with ShowAsync.
            var dialog = DialogService.Show<MudDialogComponent>("Delete", parameters, options);
            var result = await dialog.Result;

            // Cancelling, whether with Escape, the close button or the dialog's own cancel, sends
            // nothing to the server and leaves the page as it is.
            if (!result.Canceled)
            {
                // The id goes in the query string, so a location with Id 7 gives
                // /api/ShippingLocations/DeleteShippingLocation?id=7. DeleteAsync returns the
                // response for error statuses as well as for success, so the steps below run in
                // either case.
                var response = await http.DeleteAsync($"/api/ShippingLocations/DeleteShippingLocation?id={city.Id}");

                // The message follows the server's answer, and the list is then rebuilt from the
                // server.
                SnackBar.AddDeleteResult(response);

                await Initialized();
            }
        }
    }
}
