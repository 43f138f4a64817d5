/*
 * A named payment term that sales orders point to; new rows start active.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class PaymentTerm
    {
        public Guid Id { get; set; }
        [Required]
        public string Term { get; set; }
        public bool isActive { get; set; } = true;
    }
}
