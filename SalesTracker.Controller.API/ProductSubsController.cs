/*
 * Exposes create, read, update and soft-delete HTTP endpoints for ProductSub records through the
 * injected EF Core context. The list endpoint returns only active records, with each record's
 * product and its category loaded, sorted by label. Delete clears isActive instead of removing the
 * row, so deleted records leave the list but can still be fetched by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using DataAccessLayer;
using SalesTracker.Shared.Entities;

namespace SalesTracker.Controller.API
{
    /// <summary>
    /// The action token puts the method name in the URL, e.g. api/ProductSubs/GetProductSub?id=....
    /// </summary>
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class ProductSubsController : ControllerBase
    {
        private readonly AppDbContext _context;

        public ProductSubsController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<ProductSub>>> GetProductSubs()
        {
            // Only rows with isActive true are returned, with Product and Product.ProductCategory
            // loaded eagerly.
            return await _context.ProductSubs
                .Include(s => s.Product).ThenInclude(s => s.ProductCategory)
                .Include(s => s.Product)
                .Where(x => x.isActive)
                .OrderBy(s => s.Label)
                .ToListAsync();
        }

        [HttpGet]
        public async Task<ActionResult<ProductSub>> GetProductSub(Guid id)
        {
            // FindAsync ignores isActive, so soft-deleted records are still returned here.
            var productSub = await _context.ProductSubs.FindAsync(id);

            if (productSub == null)
            {
                return NotFound();
            }

            return productSub;
        }

        [HttpPut]
        public async Task<IActionResult> PutProductSub(Guid id, ProductSub productSub)
        {
            if (id != productSub.Id)
            {
                return BadRequest();
            }

            // Marking the whole entity Modified makes SaveChanges write every mapped column from
            // the request body, not just the changed ones.
            _context.Entry(productSub).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure on a row that no longer exists becomes 404; any other
                // concurrency failure is rethrown.
                if (!ProductSubExists(id))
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
        public async Task<ActionResult<ProductSub>> PostProductSub(ProductSub productSub)
        {
            _context.ProductSubs.Add(productSub);
            await _context.SaveChangesAsync();

            // The Location header points at GetProductSub with the id that was set when the row
            // was saved.
            return CreatedAtAction("GetProductSub", new { id = productSub.Id }, productSub);
        }

        [HttpDelete]
        public async Task<IActionResult> DeleteProductSub(Guid id)
        {
            var productSub = await _context.ProductSubs.FindAsync(id);
            if (productSub == null)
            {
                return NotFound();
            }

            // Soft delete: the row stays in the table, but GetProductSubs now filters it out.
            productSub.isActive = false;
            _context.ProductSubs.Update(productSub);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        private bool ProductSubExists(Guid id)
        {
            return _context.ProductSubs.Any(e => e.Id == id);
        }
    }
}
