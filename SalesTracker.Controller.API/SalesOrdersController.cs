/*
 * Serves sales order reads and writes over HTTP from the injected database context, and each
 * action is reached at api/SalesOrders/ plus its method name. The list read returns active orders,
 * optionally narrowed to one visit, each with its payment term attached. Updates replace the whole
 * stored row, a save that touches no row becomes 404 when the id no longer exists, and delete
 * clears the active flag instead of removing the row.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Entities;
using DataAccessLayer;

namespace SalesTracker.Controller.API
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class SalesOrdersController : ControllerBase
    {
        private readonly AppDbContext _context;

        public SalesOrdersController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<SalesOrder>>> GetSalesOrders(Guid? ItineraryTrackerId)
        {
            // A null ItineraryTrackerId returns every active order, and a given id keeps only that
            // visit's orders. Order items are not attached here.
            return await _context.SalesOrders
                .Include(s => s.PaymentTerms)
                .Where(x => x.isActive && (ItineraryTrackerId == null || x.ItineraryTrackerId == ItineraryTrackerId))
                .ToListAsync();
        }

        [HttpGet]
        public async Task<ActionResult<SalesOrder>> GetSalesOrder(Guid id)
        {
            var salesOrder = await _context.SalesOrders.FindAsync(id);

            if (salesOrder == null)
            {
                return NotFound();
            }

            return salesOrder;
        }

        [HttpPut]
        public async Task<IActionResult> PutSalesOrder(Guid id, SalesOrder salesOrder)
        {
            // A mismatch between the route id and the body's Id answers 400 before anything is
            // tracked.
            if (id != salesOrder.Id)
            {
                return BadRequest();
            }

            _context.Entry(salesOrder).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!SalesOrderExists(id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return NoContent();
        }

        [HttpPost]
        public async Task<ActionResult<SalesOrder>> PostSalesOrder(SalesOrder salesOrder)
        {
            _context.SalesOrders.Add(salesOrder);
            await _context.SaveChangesAsync();

            // The 201 answer links to GetSalesOrder using the key that Add set on the entity.
            return CreatedAtAction("GetSalesOrder", new { id = salesOrder.Id }, salesOrder);
        }

        [HttpDelete]
        public async Task<IActionResult> DeleteSalesOrder(Guid id)
        {
            var salesOrder = await _context.SalesOrders.FindAsync(id);
            if (salesOrder == null)
            {
                return NotFound();
            }

            salesOrder.isActive = false;
            _context.SalesOrders.Update(salesOrder);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        private bool SalesOrderExists(Guid id)
        {
            return _context.SalesOrders.Any(e => e.Id == id);
        }
    }
}
