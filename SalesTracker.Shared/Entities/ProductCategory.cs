/*
 * A named category that products point to; new rows start active.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class ProductCategory
    {
        public Guid Id { get; set; }
        [Required]
        public string Category { get; set; }
        public bool isActive { get; set; } = true;
    }
}
