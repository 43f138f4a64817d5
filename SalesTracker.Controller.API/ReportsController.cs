using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using DataAccessLayer;
using SalesTracker.Shared.Entities;

namespace SalesTracker.Controller.API
{
    /// <summary>
    /// Routes by action name, so this endpoint is GET api/Reports/GetItineraryPlans.
    /// </summary>
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class ReportsController : ControllerBase
    {
        private readonly AppDbContext _context;

        public ReportsController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<ItineraryPlan>>> GetItineraryPlans()
        {
            // Each Include chain loads one path from the plan down; repeating
            // Include(ItineraryTrackers) is how EF Core branches to a sibling path. Dropping a
            // chain leaves that navigation null in the response. The filters keep only active
            // plans, and of each plan only its active visits, orders, items and stock rows; EF Core
            // applies a collection's filter, set on its first Include, to every chain through it.
            // An empty list comes back when no plan matches.
            return await _context.ItineraryPlans
            .Include(s => s.ItineraryTrackers.Where(x => x.isActive))
                .ThenInclude(s => s.StocksStatus.Where(x => x.isActive))
                .ThenInclude(s => s.ProductSub)
                .ThenInclude(s => s.Product)
                .ThenInclude(s => s.ProductCategory)
            .Include(s => s.ItineraryTrackers)
                .ThenInclude(s => s.StocksStatus)
                .ThenInclude(s => s.ProductBrand)
            .Include(s => s.ItineraryTrackers)
                .ThenInclude(s => s.SalesOrders.Where(x => x.isActive))
                .ThenInclude(s => s.SalesOrderItems.Where(x => x.isActive))
                .ThenInclude(s => s.ProductSub)
                .ThenInclude(s => s.Product)
                .ThenInclude(s => s.ProductCategory)
            .Include(s => s.ItineraryTrackers)
                .ThenInclude(s => s.Branch)
            .Include(s => s.ItineraryTrackers)
                .ThenInclude(s => s.SalesOrders)
                .ThenInclude(s => s.PaymentTerms)
            .Where(x => x.isActive)
            .Include(s => s.ItineraryTrackers)
            .ToListAsync();
        }
    }
}
