/*
 * Lists active districts sorted by name, returned to the client as a flat list.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Entities;
using DataAccessLayer;

namespace SalesTracker.Controller.API
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class DistrictsController : ControllerBase
    {
        private readonly AppDbContext _context;

        public DistrictsController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<District>>> GetDistricts()
        {
            // Ordering happens in the query, so the client gets names in alphabetical order
            // without sorting them itself.
            return await _context.Districts.Where(x => x.isActive).OrderBy(x => x.DistrictName).ToListAsync();
        }
    }
}
