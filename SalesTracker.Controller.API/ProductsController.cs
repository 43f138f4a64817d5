/*
 * Serves product reads and writes over HTTP from the injected database context, and each action is
 * reached at api/Products/ plus its method name. The list read returns only active products with
 * their category attached, while the read by id returns a row whatever its flag. Delete keeps the
 * row and clears its active flag, so a deleted product drops out of the list but still answers by
 * id.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Entities;
using DataAccessLayer;

namespace SalesTracker.Controller.API
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class ProductsController : ControllerBase
    {
        private readonly AppDbContext _context;

        public ProductsController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<Product>>> GetProducts()
        {
            return await _context.Products
                .Include(s => s.ProductCategory)
                .Where(x => x.isActive)
                .ToListAsync();
        }

        [HttpGet]
        public async Task<ActionResult<Product>> GetProduct(Guid id)
        {
            var product = await _context.Products.FindAsync(id);

            if (product == null)
            {
                return NotFound();
            }

            return product;
        }

        [HttpPut]
        public async Task<IActionResult> PutProduct(Guid id, Product product)
        {
            if (id != product.Id)
            {
                return BadRequest();
            }

            // Marks every column as changed, so the body replaces the whole stored row and any
            // field the client left out is saved with its default.
            _context.Entry(product).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // SaveChanges throws this when the update touched no row; an id that no longer
                // exists becomes 404, and any other cause is rethrown.
                if (!ProductExists(id))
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
        public async Task<ActionResult<Product>> PostProduct(Product product)
        {
            _context.Products.Add(product);
            await _context.SaveChangesAsync();

            // Add gives the Guid key a generated value when the body left it empty, so the 201
            // answer can link to GetProduct with the new id.
            return CreatedAtAction("GetProduct", new { id = product.Id }, product);
        }

        [HttpDelete]
        public async Task<IActionResult> DeleteProduct(Guid id)
        {
            var product = await _context.Products.FindAsync(id);
            if (product == null)
            {
                return NotFound();
            }

            product.isActive = false;
            _context.Products.Update(product);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        private bool ProductExists(Guid id)
        {
            return _context.Products.Any(e => e.Id == id);
        }
    }
}
