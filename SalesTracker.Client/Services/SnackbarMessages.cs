using MudBlazor;

namespace SalesTracker.Client.Services
{
    /// <summary>
    /// The messages the pages show for the server's answer to a request.
    /// </summary>
    public static class SnackbarMessages
    {
        /// <summary>
        /// Says whether the server deleted the record.
        /// </summary>
        public static void AddDeleteResult(this ISnackbar snackBar, HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                snackBar.Add("Successfully Deleted!", Severity.Success);
            }
            else
            {
                snackBar.Add("Delete failed!", Severity.Error);
            }
        }
    }
}
