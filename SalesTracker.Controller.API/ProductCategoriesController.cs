/*
 * Serves product categories: listing active ones, reading, updating and adding by key, and a
 * delete that only marks the row inactive. Routes follow the action name, e.g.
 * api/ProductCategories/DeleteProductCategory?id=.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Entities;
using DataAccessLayer;

namespace SalesTracker.Controller.API
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class ProductCategoriesController : ControllerBase
    {
        private readonly AppDbContext _context;

        public ProductCategoriesController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<ProductCategory>>> GetProductCategories()
        {
            // Inactive categories are filtered in the query, so a deleted category leaves this
            // list while its row stays in the table.
            return await _context.ProductCategories.Where(x => x.isActive).ToListAsync();
        }

        [HttpGet]
        public async Task<ActionResult<ProductCategory>> GetProductCategory(Guid id)
        {
            // Looks only at the key; an inactive category is still returned with 200.
            var productCategory = await _context.ProductCategories.FindAsync(id);

            if (productCategory == null)
            {
                return NotFound();
            }

            return productCategory;
        }

        [HttpPut]
        public async Task<IActionResult> PutProductCategory(Guid id, ProductCategory productCategory)
        {
            if (id != productCategory.Id)
            {
                return BadRequest();
            }

            // Attaching as Modified skips a read: EF issues an UPDATE of all columns keyed on Id
            // straight away.
            _context.Entry(productCategory).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // An UPDATE that matched no row ends here; a missing row maps to 404 and anything
                // else is rethrown.
                if (!ProductCategoryExists(id))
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
        public async Task<ActionResult<ProductCategory>> PostProductCategory(ProductCategory productCategory)
        {
            _context.ProductCategories.Add(productCategory);
            await _context.SaveChangesAsync();

            // The route values give the new key to GetProductCategory so the Location header can
            // point at it.
            return CreatedAtAction("GetProductCategory", new { id = productCategory.Id }, productCategory);
        }

        [HttpDelete]
        public async Task<IActionResult> DeleteProductCategory(Guid id)
        {
            var productCategory = await _context.ProductCategories.FindAsync(id);
            if (productCategory == null)
            {
                return NotFound();
            }

            // The delete only sets the flag; 404 comes only when no row has this key.
            productCategory.isActive = false;
            _context.ProductCategories.Update(productCategory);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        private bool ProductCategoryExists(Guid id)
        {
            return _context.ProductCategories.Any(e => e.Id == id);
        }
    }
}
