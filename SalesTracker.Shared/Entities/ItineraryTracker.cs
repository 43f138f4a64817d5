/*
 * One visit within a plan: the branch visited, a text position, notes, the customer's comment, an
 * outcome with its reason, a completion flag, and the orders and stock counts taken there. Only
 * the branch is required.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class ItineraryTracker
    {
        public Guid Id { get; set; }
        public Guid ItineraryPlanId { get; set; }
        public ItineraryPlan ItineraryPlan { get; set; }
        [Required]
        public Guid? BranchId { get; set; }
        public Branch Branch { get; set; }
        public string LatLng { get; set; }
        public string Note { get; set; }
        public string CustomerComment { get; set; }
        public string CompetedStatus { get; set; }
        public string CompetedStatusReason { get; set; }
        public bool isCompleted { get; set; }
        public ICollection<SalesOrder> SalesOrders { get; set; }
        public ICollection<StockStatus> StocksStatus { get; set; }
        public bool isActive { get; set; } = true;
    }
}
