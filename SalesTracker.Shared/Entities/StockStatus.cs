/*
 * A stock count taken on a visit for one product variant and one brand, both required, with shelf
 * and store quantities, an optional expiry date and a comment; the visit id is a plain Guid.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Entities
{
    public class StockStatus
    {
        public Guid Id { get; set; }
        public Guid ItineraryTrackerId { get; set; }
        [Required]
        public Guid? ProductSubId { get; set; }
        public ProductSub ProductSub { get; set; }
        [Required]
        public Guid? ProductBrandId { get; set; }
        public ProductBrand ProductBrand { get; set; }
        public int ShelfQty { get; set; }
        public int MiniStoreQty { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public string Comment { get; set; }
        public bool isActive { get; set; } = true;
    }
}
