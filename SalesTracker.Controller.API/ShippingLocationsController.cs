/*
 * Serves shipping locations over HTTP through Entity Framework Core, with each action routed by
 * its own name under api/ShippingLocations. The injected context is the only shared state, and
 * every write saves at once. Deletion is soft: the row stays with isActive cleared, so the list
 * hides it while lookup by id still returns it.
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
    public class ShippingLocationsController : ControllerBase
    {
        private readonly AppDbContext _context;

        public ShippingLocationsController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<ShippingLocation>>> GetShippingLocations()
        {
            // Only active rows come back, sorted by City; both the filter and the ordering run in
            // the database query.
            return await _context.ShippingLocations.Where(x=>x.isActive == true).OrderBy(x=>x.City).ToListAsync();
        }


        [HttpGet]
        public async Task<ActionResult<ShippingLocation>> GetShippingLocation(Guid id)
        {
            // FindAsync looks up by primary key and does not check isActive, so a soft-deleted
            // location is still returned here.
            var shippingLocation = await _context.ShippingLocations.FindAsync(id);

            if (shippingLocation == null)
            {
                return NotFound();
            }

            return shippingLocation;
        }

        [HttpPut]
        public async Task<IActionResult> PutShippingLocation(Guid id, ShippingLocation shippingLocation)
        {
            // The route id must equal the body's Id; otherwise nothing is saved and the caller
            // gets 400.
            if (id != shippingLocation.Id)
            {
                return BadRequest();
            }

            // Marking the entity Modified makes the save write every mapped column from the body
            // as sent.
            _context.Entry(shippingLocation).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure for a row that no longer exists becomes 404; any other is
                // rethrown to the caller.
                if (!ShippingLocationExists(id))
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
        public async Task<ActionResult<ShippingLocation>> PostShippingLocation(ShippingLocation shippingLocation)
        {
            _context.ShippingLocations.Add(shippingLocation);
            await _context.SaveChangesAsync();

            // The 201 response's Location points at GetShippingLocation with the saved Id.
            return CreatedAtAction("GetShippingLocation", new { id = shippingLocation.Id }, shippingLocation);
        }

        [HttpDelete]
        public async Task<IActionResult> DeleteShippingLocation(Guid id)
        {
            var shippingLocation = await _context.ShippingLocations.FindAsync(id);
            if (shippingLocation == null)
            {
                return NotFound();
            }

            // The row is kept with isActive set to false, which drops it out of
            // GetShippingLocations.
            shippingLocation.isActive = false;
            _context.ShippingLocations.Update(shippingLocation);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        private bool ShippingLocationExists(Guid id)
        {
            return _context.ShippingLocations.Any(e => e.Id == id);
        }
    }
}
