/*
 * A named province under a country that holds its districts; the country id is a plain Guid, so
 * validation doesn't require it.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class Province
    {
        public Guid Id { get; set; }
        public Guid CountryId { get; set; }
        [Required]
        public string ProvinceName { get; set; }
        public ICollection<District> Districts { get; set; }
        public bool isActive { get; set; } = true;
    }
}
