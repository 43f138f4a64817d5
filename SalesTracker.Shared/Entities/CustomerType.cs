/*
 * A named customer category that groups the customers pointing to it; new rows start active.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class CustomerType
    {
        public Guid Id { get; set; }
        [Required]
        public string Type { get; set; }
        public ICollection<Customer> Customers { get; set; }
        public bool isActive { get; set; } = true;
    }
}
