/*
 * Returns the active countries with their provinces, districts and active shipping locations in
 * one query, for the client to walk as a tree.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Entities;
using DataAccessLayer;

namespace SalesTracker.Controller.API
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class CountriesController : ControllerBase
    {
        private readonly AppDbContext _context;

        public CountriesController(AppDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The whole location tree that the city page walks; deleted cities drop out of it.
        /// </summary>
        [HttpGet]
        public async Task<ActionResult<IEnumerable<Country>>> GetCountries()
        {
            // Only countries and shipping locations are filtered on isActive; provinces and
            // districts come back whatever their flag.
            return await _context.Countries
                .Include(s => s.Provinces)
                    .ThenInclude(s => s.Districts)
                    .ThenInclude(s => s.ShippingLocations.Where(x => x.isActive))
                .Where(x => x.isActive)
                .ToListAsync();
        }
    }
}
