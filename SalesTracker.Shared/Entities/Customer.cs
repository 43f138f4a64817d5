/*
 * A named customer of a required type that owns its branches; the type id is nullable so that
 * leaving it out fails validation.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class Customer
    {
        public Guid Id { get; set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public Guid? CustomerTypeId { get; set; }
        public CustomerType CustomerType { get; set; }
        public ICollection<Branch> Branches { get; set; }
        public bool isActive { get; set; } = true;
    }
}
