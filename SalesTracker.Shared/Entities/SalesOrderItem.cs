/*
 * One line of an order: a required product variant and a quantity, with the order id as a plain
 * Guid that validation doesn't check.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class SalesOrderItem
    {
        public Guid Id { get; set; }
        public Guid SalesOrderId { get; set; }
        [Required]
        public Guid? ProductSubId { get; set; }
        public ProductSub ProductSub { get; set; }
        public int OrderQuantity { get; set; }
        public bool isActive { get; set; } = true;
    }
}
