/*
 * Serves product brands through list, lookup, update, create and delete actions at
 * api/ProductBrands/ followed by the action name. Delete keeps the row and clears isActive; the
 * list action shows only active brands.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Entities;
using DataAccessLayer;

namespace SalesTracker.Controller.API
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class ProductBrandsController : ControllerBase
    {
        private readonly AppDbContext _context;

        public ProductBrandsController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<ProductBrand>>> GetProductBrands()
        {
            // No order is applied, so brands come back in whatever order the database returns
            // them.
            return await _context.ProductBrands.Where(x => x.isActive).ToListAsync();
        }

        [HttpGet]
        public async Task<ActionResult<ProductBrand>> GetProductBrand(Guid id)
        {
            // Found by key even when inactive, since FindAsync does not filter on the flag.
            var productBrand = await _context.ProductBrands.FindAsync(id);

            if (productBrand == null)
            {
                return NotFound();
            }

            return productBrand;
        }

        [HttpPut]
        public async Task<IActionResult> PutProductBrand(Guid id, ProductBrand productBrand)
        {
            // A mismatch between the query-string id and the body's Id is rejected with 400 before
            // anything is tracked.
            if (id != productBrand.Id)
            {
                return BadRequest();
            }

            // The posted object is attached as a whole, so each of its properties, isActive
            // included, overwrites the stored values.
            _context.Entry(productBrand).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!ProductBrandExists(id))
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
        public async Task<ActionResult<ProductBrand>> PostProductBrand(ProductBrand productBrand)
        {
            _context.ProductBrands.Add(productBrand);
            await _context.SaveChangesAsync();

            // Answers 201 Created with the saved brand in the body and a Location pointing at
            // GetProductBrand?id= plus the new key.
            return CreatedAtAction("GetProductBrand", new { id = productBrand.Id }, productBrand);
        }

        [HttpDelete]
        public async Task<IActionResult> DeleteProductBrand(Guid id)
        {
            var productBrand = await _context.ProductBrands.FindAsync(id);
            if (productBrand == null)
            {
                return NotFound();
            }

            // The row is never removed, so repeating the call keeps returning 204.
            productBrand.isActive = false;
            _context.ProductBrands.Update(productBrand);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        private bool ProductBrandExists(Guid id)
        {
            return _context.ProductBrands.Any(e => e.Id == id);
        }
    }
}
