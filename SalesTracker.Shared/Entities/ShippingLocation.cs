/*
 * A city within a required district that holds the branches shipped to it; new rows start active.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class ShippingLocation
    {
        public Guid Id { get; set; }
        [Required]
        public Guid? DistrictId { get; set; }
        [Required]
        public string City { get; set; }
        public ICollection<Branch> Branches { get; set; }
        public bool isActive { get; set; } = true;
    }
}
