/*
 * Serves itinerary plans over action-named routes. The list carries each plan's active visits,
 * single reads return the plan without its visits, and delete only sets isActive to false.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Entities;
using DataAccessLayer;

namespace SalesTracker.Controller.API
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class ItineraryPlansController : ControllerBase
    {
        private readonly AppDbContext _context;

        public ItineraryPlansController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<ItineraryPlan>>> GetItineraryPlans()
        {
            // The plan table counts each plan's visits, so deleted ones stay out.
            return await _context.ItineraryPlans
                .Include(s => s.ItineraryTrackers.Where(x => x.isActive))
                .Where(x => x.isActive)
                .ToListAsync();
        }

        [HttpGet]
        public async Task<ActionResult<ItineraryPlan>> GetItineraryPlan(Guid id)
        {
            // FindAsync loads no visits and ignores isActive, so a deleted plan is still found by
            // its key.
            var itineraryPlan = await _context.ItineraryPlans.FindAsync(id);

            if (itineraryPlan == null)
            {
                return NotFound();
            }

            return itineraryPlan;
        }

        [HttpPut]
        public async Task<IActionResult> PutItineraryPlan(Guid id, ItineraryPlan itineraryPlan)
        {
            // The id in the query string must equal the body's Id; otherwise the answer is 400 and
            // nothing is saved.
            if (id != itineraryPlan.Id)
            {
                return BadRequest();
            }

            // Only the plan itself is marked Modified; visits sent inside the body are not
            // written.
            _context.Entry(itineraryPlan).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A failed concurrency check on a plan that has since disappeared becomes 404;
                // otherwise it is rethrown.
                if (!ItineraryPlanExists(id))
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
        public async Task<ActionResult<ItineraryPlan>> PostItineraryPlan(ItineraryPlan itineraryPlan)
        {
            // Add tracks the whole posted graph, so any visits included in the plan are inserted
            // with it.
            _context.ItineraryPlans.Add(itineraryPlan);
            await _context.SaveChangesAsync();

            return CreatedAtAction("GetItineraryPlan", new { id = itineraryPlan.Id }, itineraryPlan);
        }

        [HttpDelete]
        public async Task<IActionResult> DeleteItineraryPlan(Guid id)
        {
            var itineraryPlan = await _context.ItineraryPlans.FindAsync(id);
            if (itineraryPlan == null)
            {
                return NotFound();
            }

            // Only the plan's flag changes; its visits keep their own isActive, though the list
            // hides them along with the plan.
            itineraryPlan.isActive = false;
            _context.ItineraryPlans.Update(itineraryPlan);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        private bool ItineraryPlanExists(Guid id)
        {
            return _context.ItineraryPlans.Any(e => e.Id == id);
        }
    }
}
