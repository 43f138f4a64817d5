/*
 * A named brand that stock counts point to; new rows start active.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class ProductBrand
    {
        public Guid Id { get; set; }
        [Required]
        public string Brand { get; set; }
        public bool isActive { get; set; } = true;
    }
}
