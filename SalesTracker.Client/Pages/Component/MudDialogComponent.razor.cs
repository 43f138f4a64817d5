/*
 * Renders the body of a MudBlazor confirmation dialog: a line of text from ContentText, a Cancel
 * button, and a filled confirm button whose label and color come from parameters. It has to be
 * opened through the dialog service so that MudDialog is cascaded in. Submit closes the dialog
 * with an Ok result carrying true, and Cancel cancels it, so whoever awaits the dialog's result
 * can tell the two outcomes apart.
 */
namespace SalesTracker.Client.Pages.Component;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SalesTracker.Client.Services;

[Authorize]
public class MudDialogComponent : ComponentBase
    {
    [Inject] LoaderService LoaderService { get; set; } = null!;
    [Inject] IDialogService DialogService { get; set; } = null!;
    [Inject] HttpClient http { get; set; } = null!;
    [Inject] ISnackbar SnackBar { get; set; } = null!;
    [Inject] NavigationManager NavigationManager { get; set; } = null!;
    /// <summary>
    /// The hosting dialog supplies this value, so if the component is rendered outside a dialog it
    /// stays null and Submit or Cancel throws a NullReferenceException.
    /// </summary>
    [CascadingParameter] MudDialogInstance MudDialog { get; set; } = null!;        
    [Parameter] public string ContentText  { get; set; }
        [Parameter] public string ButtonText { get; set; }
        [Parameter] public Color Color { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            // DialogContent and DialogActions are the two MudDialog slots; each gets its own
            // render fragment, so the message and the buttons are laid out separately.
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(dialogContent =>
            {
                dialogContent.OpenComponent<MudText>(2);
                dialogContent.AddAttribute(3, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(4, ContentText);
                }));
                dialogContent.CloseComponent();
            }));
            builder.AddAttribute(5, "DialogActions", (RenderFragment)(dialogActions =>
            {
                dialogActions.OpenComponent<MudButton>(6);
                dialogActions.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                dialogActions.AddAttribute(8, "ChildContent", (RenderFragment)(cancelButton =>
                {
                    cancelButton.AddContent(9, "Cancel");
                }));
                // The Cancel button is closed before the confirm button opens, so the two buttons
                // are siblings in the actions area, with Cancel first.
                dialogActions.CloseComponent();

                dialogActions.OpenComponent<MudButton>(11);
                // Only the confirm button takes the Color parameter and the filled variant; Cancel
                // keeps the MudButton defaults.
                dialogActions.AddComponentParameter(12, "Color", Color);
                dialogActions.AddComponentParameter(13, "Variant", Variant.Filled);
                dialogActions.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                dialogActions.AddAttribute(15, "ChildContent", (RenderFragment)(submitButton =>
                {
                    submitButton.AddContent(16, ButtonText);
                }));
                dialogActions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void Submit() => MudDialog.Close(DialogResult.Ok(true));
        private void Cancel() => MudDialog.Cancel();
}
