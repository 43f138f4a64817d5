/*
 * An order taken on a visit, with a required payment term, optional order and delivery dates, a
 * negotiated margin and its items; the visit id is a plain Guid that validation doesn't check.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class SalesOrder
    {
        public Guid Id { get; set; }
        public Guid ItineraryTrackerId { get; set; }
        [Required]
        public Guid? PaymentTermId { get; set; }
        public PaymentTerm PaymentTerms { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? DeliveryExpectedDate { get; set; }
        public double NegotiatedMargin { get; set; }
        public ICollection<SalesOrderItem> SalesOrderItems { get; set; }
        public bool isActive { get; set; } = true;
    }
}
