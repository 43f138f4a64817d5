/*
 * A labelled variant of a required product, the level that order items and stock counts refer to.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class ProductSub
    {
        public Guid Id { get; set; }
        [Required]
        public Guid? ProductId { get; set; }
        public Product Product { get; set; }
        [Required]
        public string Label { get; set; }
        public bool isActive { get; set; } = true;
    }
}
