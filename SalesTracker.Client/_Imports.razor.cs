/*
 * Declares an authorized component type in the client namespace. It receives the loader, dialog,
 * HTTP, snackbar and navigation services by injection and adds no render output of its own.
 */
using Microsoft.AspNetCore.Authorization;
using SalesTracker.Client.Services;
using MudBlazor;
using System.Net.Http;
using Microsoft.AspNetCore.Components;

namespace SalesTracker.Client
{
    [Authorize]
    public class _Imports : ComponentBase
    {
        [Inject] private LoaderService LoaderService { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private HttpClient http { get; set; }
        [Inject] private ISnackbar SnackBar { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
    }
}
