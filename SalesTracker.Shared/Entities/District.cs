/*
 * A named district under a province that holds its shipping locations; its province id is a plain
 * Guid, so validation doesn't require it.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class District
    {
        public Guid Id { get; set; }
        public Guid ProvinceId { get; set; }
        [Required]
        public string DistrictName { get; set; }
        public ICollection<ShippingLocation> ShippingLocations { get; set; }
        public bool isActive { get; set; } = true;
    }
}
