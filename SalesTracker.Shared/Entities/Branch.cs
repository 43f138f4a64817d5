/*
 * Holds a customer's branch and ties it to a shipping location, recording contacts and shop
 * assessment details. Both links are required in a posted body, and a new branch starts active.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class Branch
    {
        public Guid Id { get; set; }
        /// <summary>
        /// This is nullable so that [Required] can reject a body that leaves the customer out; a
        /// plain Guid would default to the empty Guid and pass validation.
        /// </summary>
        [Required]
        public Guid? CustomerId { get; set; }
        public Customer Customer { get; set; }
        [Required]
        public string BranchName { get; set; }
        public string BuildingNo { get; set; }
        [Required]
        public Guid? ShippingLocationId { get; set; }
        public ShippingLocation ShippingLocation { get; set; }
        public string StreetName { get; set; }
        public string LocationMapping { get; set; }
        public string ContactPerson1 { get; set; }
        public string ContactPerson1Name { get; set; }
        public string ContactPerson2 { get; set; }
        public string ContactPerson2Name { get; set; }
        public double ShopSqft { get; set; }
        public string CrowedRange { get; set; }
        public string ShopAppearance { get; set; }
        public string FinancialStrength { get; set; }
        public string PayCredibility { get; set; }
        public string SalesRepRecomendation { get; set; }
        public bool isActive { get; set; } = true;
    }
}
