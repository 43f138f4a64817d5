namespace SalesTracker.Shared.Dto
{
    /// <summary>
    /// The browser's position as window.getGeoLocation resolves it.
    /// </summary>
    public class GeoLocationDto
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
