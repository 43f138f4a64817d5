/*
 * Serves customer records, each listed with its customer type. Reads of the list skip inactive
 * customers, and the delete action only clears isActive, leaving the row in place.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Entities;
using DataAccessLayer;

namespace SalesTracker.Controller.API
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class CustomersController : ControllerBase
    {
        private readonly AppDbContext _context;

        public CustomersController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<Customer>>> GetCustomers()
        {
            // The type is included whatever its own isActive, so a customer can be listed with a
            // type that no longer appears in the type list.
            return await _context.Customers
                .Include(s => s.CustomerType)
                .Where(x => x.isActive)
                .ToListAsync();
        }

        [HttpGet]
        public async Task<ActionResult<Customer>> GetCustomer(Guid id)
        {
            // Returned without its CustomerType, since FindAsync loads no related rows, and
            // regardless of isActive.
            var customer = await _context.Customers.FindAsync(id);

            if (customer == null)
            {
                return NotFound();
            }

            return customer;
        }

        [HttpPut]
        public async Task<IActionResult> PutCustomer(Guid id, Customer customer)
        {
            // The route id and body id must match, so the query-string key cannot point the update
            // at another row.
            if (id != customer.Id)
            {
                return BadRequest();
            }

            _context.Entry(customer).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // No row was updated: 404 if the customer is gone, otherwise the exception
                // propagates as a server error.
                if (!CustomerExists(id))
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
        public async Task<ActionResult<Customer>> PostCustomer(Customer customer)
        {
            _context.Customers.Add(customer);
            await _context.SaveChangesAsync();

            return CreatedAtAction("GetCustomer", new { id = customer.Id }, customer);
        }

        [HttpDelete]
        public async Task<IActionResult> DeleteCustomer(Guid id)
        {
            var customer = await _context.Customers.FindAsync(id);
            if (customer == null)
            {
                return NotFound();
            }

            // Update flags every property modified, so the whole row is written back with isActive
            // false.
            customer.isActive = false;
            _context.Customers.Update(customer);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        private bool CustomerExists(Guid id)
        {
            return _context.Customers.Any(e => e.Id == id);
        }
    }
}
