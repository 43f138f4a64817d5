/*
 * A named country that holds its provinces; new countries start active.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class Country
    {
        public Guid Id { get; set; }
        [Required]
        public string CountryName { get; set; }
        public ICollection<Province> Provinces { get; set; }
        public bool isActive { get; set; } = true;
    }
}
