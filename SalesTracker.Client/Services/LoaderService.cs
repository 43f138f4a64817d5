namespace SalesTracker.Client.Services
{
    /// <summary>
    /// The handler under the pages' HttpClient: raises OnLoadingStateChanged(true) when the first
    /// of the running requests starts and (false) when the last one ends.
    /// </summary>
    public class LoaderService : DelegatingHandler
    {
        private int _running;

        public event Action<bool> OnLoadingStateChanged;

        public LoaderService() : base(new HttpClientHandler())
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (_running++ == 0)
            {
                OnLoadingStateChanged?.Invoke(true);
            }
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            finally
            {
                if (--_running == 0)
                {
                    OnLoadingStateChanged?.Invoke(false);
                }
            }
        }
    }
}
