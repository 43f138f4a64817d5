/*
 * Shows an indeterminate primary-colored progress bar while LoaderService reports loading, and
 * renders nothing otherwise. OnInitialized subscribes to the service's OnLoadingStateChanged
 * event. Each notification stores the new flag and asks for a re-render. Dispose removes the
 * handler, so the service stops calling into a component that has left the page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SalesTracker.Client.Services;

namespace SalesTracker.Client.Pages.Component;

[Authorize]
public class MudLoaderBarComponent : ComponentBase, IDisposable
    {
    [Inject] LoaderService LoaderService { get; set; } = null!;
    [Inject] IDialogService DialogService { get; set; } = null!;
    [Inject] HttpClient http { get; set; } = null!;
    [Inject] ISnackbar SnackBar { get; set; } = null!;
    [Inject] NavigationManager NavigationManager { get; set; } = null!;

    private bool IsLoading { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // When IsLoading is false the render tree is empty, so the bar takes up no space on
            // the page.
            if (IsLoading)
            {
                builder.OpenComponent<MudProgressLinear>(0);
                builder.AddComponentParameter(1, "Color", Color.Primary);
                builder.AddComponentParameter(2, "Indeterminate", true);
                builder.AddComponentParameter(3, "Class", "");
                builder.CloseComponent();
            }
        }

        protected override void OnInitialized()
        {
       LoaderService.OnLoadingStateChanged += HandleLoadingStateChanged;
        }
    
        private void HandleLoadingStateChanged(bool isLoading)
        {
            IsLoading = isLoading;
            // The change comes from a service event and not from a UI event of this component, so
            // Blazor would not re-render on its own without this call.
            StateHasChanged();
        }
    
        public void Dispose()
        {
            LoaderService.OnLoadingStateChanged -= HandleLoadingStateChanged;
        }
}
