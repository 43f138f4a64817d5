/*
 * Serves branch records over action-named routes such as api/Branches/GetBranches. List reads hide
 * inactive rows, while delete only clears isActive, so a deleted branch stays in the table.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Entities;
using DataAccessLayer;

namespace SalesTracker.Controller.API
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class BranchesController : ControllerBase
    {
        private readonly AppDbContext _context;

        public BranchesController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<Branch>>> GetBranches()
        {
            // The branch table, the plan's branch picker and the visit form read all three.
            return await _context.Branches
                .Include(s => s.Customer).ThenInclude(s => s.CustomerType)
                .Include(s => s.ShippingLocation)
                .Where(x => x.isActive)
                .ToListAsync();
        }

        [HttpGet]
        public async Task<ActionResult<Branch>> GetBranch(Guid id)
        {
            // FindAsync does not look at isActive, so a soft-deleted branch is still returned
            // here, without its related rows.
            var branch = await _context.Branches.FindAsync(id);

            if (branch == null)
            {
                return NotFound();
            }

            return branch;
        }

        [HttpPut]
        public async Task<IActionResult> PutBranch(Guid id, Branch branch)
        {
            if (id != branch.Id)
            {
                return BadRequest();
            }

            // Marking the whole entity Modified writes every column from the request body, not
            // only the ones that changed.
            _context.Entry(branch).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency error on a row that no longer exists becomes 404; any other cause
                // is rethrown.
                if (!BranchExists(id))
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
        public async Task<ActionResult<Branch>> PostBranch(Branch branch)
        {
            _context.Branches.Add(branch);
            await _context.SaveChangesAsync();

            // The route has no id segment, so the Location header carries the key as a query
            // string: GetBranch?id= followed by the new key.
            return CreatedAtAction("GetBranch", new { id = branch.Id }, branch);
        }

        [HttpDelete]
        public async Task<IActionResult> DeleteBranch(Guid id)
        {
            var branch = await _context.Branches.FindAsync(id);
            if (branch == null)
            {
                return NotFound();
            }

            // Deleting again finds the same row and returns 204 once more; Update marks all
            // properties modified, so the whole row is rewritten.
            branch.isActive = false;
            _context.Branches.Update(branch);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        private bool BranchExists(Guid id)
        {
            return _context.Branches.Any(e => e.Id == id);
        }
    }
}
