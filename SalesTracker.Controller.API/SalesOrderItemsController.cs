/*
 * Serves order item reads and writes over HTTP from the injected database context, and each action
 * is reached at api/SalesOrderItems/ plus its method name. The list read returns active items,
 * optionally narrowed to one order, with each item's variant and that variant's product attached.
 * Updates replace the stored row, a failed save for a missing id becomes 404, and delete clears
 * the active flag instead of removing the row.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Entities;
using DataAccessLayer;

namespace SalesTracker.Controller.API
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class SalesOrderItemsController : ControllerBase
    {
        private readonly AppDbContext _context;

        public SalesOrderItemsController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<SalesOrderItem>>> GetSalesOrderItems(Guid? SalesOrderId)
        {
            // A null SalesOrderId keeps every active item; passing an order's id returns only that
            // order's active items.
            return await _context.SalesOrderItems
                .Include(s => s.ProductSub).ThenInclude(s => s.Product)
                .Where(x => x.isActive && (SalesOrderId == null || x.SalesOrderId == SalesOrderId))
                .ToListAsync();
        }

        [HttpGet]
        public async Task<ActionResult<SalesOrderItem>> GetSalesOrderItem(Guid id)
        {
            var salesOrderItem = await _context.SalesOrderItems.FindAsync(id);

            if (salesOrderItem == null)
            {
                return NotFound();
            }

            return salesOrderItem;
        }

        [HttpPut]
        public async Task<IActionResult> PutSalesOrderItem(Guid id, SalesOrderItem salesOrderItem)
        {
            if (id != salesOrderItem.Id)
            {
                return BadRequest();
            }

            // Every column is written from the body, so omitted fields are saved with their
            // defaults.
            _context.Entry(salesOrderItem).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // The update touched no row: the answer is 404 when the id is gone, otherwise the
                // exception is rethrown.
                if (!SalesOrderItemExists(id))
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
        public async Task<ActionResult<SalesOrderItem>> PostSalesOrderItem(SalesOrderItem salesOrderItem)
        {
            _context.SalesOrderItems.Add(salesOrderItem);
            await _context.SaveChangesAsync();

            return CreatedAtAction("GetSalesOrderItem", new { id = salesOrderItem.Id }, salesOrderItem);
        }

        [HttpDelete]
        public async Task<IActionResult> DeleteSalesOrderItem(Guid id)
        {
            var salesOrderItem = await _context.SalesOrderItems.FindAsync(id);
            if (salesOrderItem == null)
            {
                return NotFound();
            }

            // The row stays readable by id with its flag false; only the list read filters it out.
            salesOrderItem.isActive = false;
            _context.SalesOrderItems.Update(salesOrderItem);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        private bool SalesOrderItemExists(Guid id)
        {
            return _context.SalesOrderItems.Any(e => e.Id == id);
        }
    }
}
