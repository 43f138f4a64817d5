/*
 * A named product in a required category; its variants point back to it by id, and new products
 * start active.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class Product
    {
        public Guid Id { get; set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public Guid? ProductCategoryId { get; set; }
        public ProductCategory ProductCategory { get; set; }
        public bool isActive { get; set; } = true;
    }
}
