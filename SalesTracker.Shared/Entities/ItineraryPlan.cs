/*
 * A named plan of visits, with an optional date, assignee, odometer readings, start and end times,
 * and start and end positions stored as text; only the name is required.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class ItineraryPlan
    {
        public Guid Id { get; set; }
        [Required]
        public string ItineraryName { get; set; }
        public DateTime? PlanDate { get; set; }
        public Guid? AssigneeId { get; set; }
        public int? StartOdometerReading { get; set; }
        public int? EndOdometerReading { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string StartLatLng { get; set; }
        public string EndLatLng { get; set; }
        public ICollection<ItineraryTracker> ItineraryTrackers { get; set; }
        public bool isActive { get; set; } = true;
    }
}
