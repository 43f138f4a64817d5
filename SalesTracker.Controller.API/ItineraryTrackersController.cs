/*
 * Serves itinerary tracker records from the injected AppDbContext, with each action reached by
 * name under api/ItineraryTrackers. Reads return the active trackers along with their related
 * records, or one tracker by key. Writes insert one or many trackers, overwrite one by id, or
 * soft-delete one by clearing isActive, and each write ends in a single SaveChangesAsync call.
 */
using DataAccessLayer;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualBasic;
using SalesTracker.Shared.Auth;
using SalesTracker.Shared.Entities;
using System.Reflection.Metadata;

namespace SalesTracker.Controller.API
{
    /// <summary>
    /// Because the route includes the action segment, each method is reached by its own name, for
    /// example GET api/ItineraryTrackers/GetItineraryTrackers.
    /// </summary>
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class ItineraryTrackersController : ControllerBase
    {
        private readonly AppDbContext _context;
        public ItineraryTrackersController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<ItineraryTracker>>> GetItineraryTrackers(Guid? ItineraryPlanId)
        {
            var items = await _context.ItineraryTrackers
                .Include(s => s.Branch)
                     .ThenInclude(s => s.Customer)
                     .ThenInclude(s => s.CustomerType)
                .Include(s => s.Branch)
                     .ThenInclude(s => s.ShippingLocation)
                .Include(s => s.ItineraryPlan)
                .Where(x => x.isActive)
                    .ToListAsync();

            // Clears the collections that point back up the object graph so the returned trackers
            // hold no reference cycles; nothing is saved afterwards, so these nulls never reach
            // the database.
            foreach (var itineraryTracker in items)
            {
                itineraryTracker.Branch.Customer.Branches = null;
                itineraryTracker.Branch.Customer.CustomerType.Customers = null;

                itineraryTracker.Branch.ShippingLocation.Branches = null;

                itineraryTracker.ItineraryPlan.ItineraryTrackers = null;
            }

            // The plan filter runs in memory after every active tracker has been loaded, so a null
            // ItineraryPlanId returns all of them.
            if (ItineraryPlanId != null)
            {
                items = items.Where(x => x.ItineraryPlanId.Equals(ItineraryPlanId)).ToList();
            }

            return items;
        }

        [HttpGet]
        public async Task<ActionResult<ItineraryTracker>> GetItineraryTracker(Guid id)
        {
            // FindAsync does not look at isActive, so a soft-deleted tracker is still returned
            // here.
            var itineraryTracker = await _context.ItineraryTrackers.FindAsync(id);

            if (itineraryTracker == null)
            {
                return NotFound();
            }

            return itineraryTracker;
        }

        [HttpPut]
        public async Task<IActionResult> PutItineraryTracker(Guid id, ItineraryTracker itineraryTracker)
        {
            if (id != itineraryTracker.Id)
            {
                return BadRequest();
            }

            // Marking the whole entity Modified writes every mapped column from the request body,
            // not just the ones that changed.
            _context.Entry(itineraryTracker).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure for a row that no longer exists is answered with 404; any
                // other concurrency failure is rethrown.
                if (!ItineraryTrackerExists(id))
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
        public async Task<ActionResult<ItineraryTracker>> PostItineraryTracker(ItineraryTracker itineraryTracker)
        {
            _context.ItineraryTrackers.Add(itineraryTracker);
            await _context.SaveChangesAsync();

            return CreatedAtAction("GetItineraryTracker", new { id = itineraryTracker.Id }, itineraryTracker);
        }

        [HttpPost]
        public async Task<ActionResult<ItineraryTracker>> PostItineraryTrackers(List<ItineraryTracker> itineraryTrackers)
        {
            foreach (var itineraryTracker in itineraryTrackers)
            {
                _context.ItineraryTrackers.Add(itineraryTracker);                
            }
            // One save covers the whole list; the Location header points at the first item, or
            // carries a null id when the list is empty.
            await _context.SaveChangesAsync();

            return CreatedAtAction("GetItineraryTracker", new { id = itineraryTrackers.FirstOrDefault()?.Id }, itineraryTrackers);
        }

        [HttpDelete]
        public async Task<IActionResult> DeleteItineraryTracker(Guid id)
        {
            var itineraryTracker = await _context.ItineraryTrackers.FindAsync(id);
            if (itineraryTracker == null)
            {
                return NotFound();
            }

            // Deletion is soft: the row stays stored and only drops out of GetItineraryTrackers
            // through its isActive filter.
            itineraryTracker.isActive = false;
            _context.ItineraryTrackers.Update(itineraryTracker);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        private bool ItineraryTrackerExists(Guid id)
        {
            return _context.ItineraryTrackers.Any(e => e.Id == id);
        }
    }
}
