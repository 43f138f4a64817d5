/*
 * Serves stock status records over HTTP through Entity Framework Core, with actions routed by name
 * under api/StocksStatus. The list action loads active records together with ProductSub, its
 * Product and ProductBrand, and can narrow them to one itinerary tracker. Delete only clears
 * isActive, so lookup by id still finds removed records. An update writes back the whole record as
 * sent in the body.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Entities;
using DataAccessLayer;
namespace SalesTracker.Controller.API
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class StocksStatusController : ControllerBase
    {
        private readonly AppDbContext _context;

        public StocksStatusController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<StockStatus>>> GetStocksStatus(Guid? ItineraryTrackerId)
        {
            // Every active row and its related entities are loaded before the itinerary filter, so
            // that filter runs in memory over the full active set.
            var dataList = await _context.StocksStatus.Include(s => s.ProductSub).ThenInclude(s => s.Product).Include(s=>s.ProductBrand).Where(x=>x.isActive==true).ToListAsync();
            // With no ItineraryTrackerId every active record is returned; with one, only records
            // whose ItineraryTrackerId equals it.
            if (ItineraryTrackerId.HasValue)
            {
                dataList = dataList.Where(x => x.ItineraryTrackerId.Equals(ItineraryTrackerId)).ToList();
            }

            return dataList;
        }

        [HttpGet]
        public async Task<ActionResult<StockStatus>> GetStockStatus(Guid id)
        {
            // Unlike the list, this lookup includes no related entities and does not check
            // isActive.
            var stockStatus = await _context.StocksStatus.FindAsync(id);

            if (stockStatus == null)
            {
                return NotFound();
            }

            return stockStatus;
        }

        [HttpPut]
        public async Task<IActionResult> PutStockStatus(Guid id, StockStatus stockStatus)
        {
            // A mismatch between the route id and the body's Id returns 400 before anything is
            // saved.
            if (id != stockStatus.Id)
            {
                return BadRequest();
            }

            _context.Entry(stockStatus).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure becomes 404 only when the row is gone; otherwise the
                // exception is rethrown.
                if (!StockStatusExists(id))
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
        public async Task<ActionResult<StockStatus>> PostStockStatus(StockStatus stockStatus)
        {
            _context.StocksStatus.Add(stockStatus);
            await _context.SaveChangesAsync();

            // The 201 response's Location points at GetStockStatus with the saved Id.
            return CreatedAtAction("GetStockStatus", new { id = stockStatus.Id }, stockStatus);
        }

        [HttpDelete]
        public async Task<IActionResult> DeleteStockStatus(Guid id)
        {
            var stockStatus = await _context.StocksStatus.FindAsync(id);
            if (stockStatus == null)
            {
                return NotFound();
            }

            // Soft delete: the row is kept with isActive set to false, so GetStocksStatus no
            // longer lists it.
            stockStatus.isActive = false;
            _context.StocksStatus.Update(stockStatus);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        private bool StockStatusExists(Guid id)
        {
            return _context.StocksStatus.Any(e => e.Id == id);
        }
    }
}
