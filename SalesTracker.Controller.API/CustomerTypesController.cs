/*
 * Serves customer types over routes named after each action, e.g.
 * api/CustomerTypes/GetCustomerTypes. Delete only clears isActive and the list filters on that
 * flag, so removed types drop out of lists while their rows stay.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Entities;
using DataAccessLayer;

namespace SalesTracker.Controller.API
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class CustomerTypesController : ControllerBase
    {
        private readonly AppDbContext _context;

        public CustomerTypesController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<CustomerType>>> GetCustomerTypes()
        {
            // Customers loading their type still get an inactive one, since only this list filters
            // on the flag.
            return await _context.CustomerTypes.Where(x => x.isActive).ToListAsync();
        }

        [HttpGet]
        public async Task<ActionResult<CustomerType>> GetCustomerType(Guid id)
        {
            // The lookup by key ignores isActive, so the id of a removed type still returns it.
            var customerType = await _context.CustomerTypes.FindAsync(id);

            if (customerType == null)
            {
                return NotFound();
            }

            return customerType;
        }

        [HttpPut]
        public async Task<IActionResult> PutCustomerType(Guid id, CustomerType customerType)
        {
            if (id != customerType.Id)
            {
                return BadRequest();
            }

            // Attaching as Modified updates every column from the posted object; fields left out
            // of the body are written as their defaults.
            _context.Entry(customerType).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // SaveChanges raises this when the update touched no row; if the key is gone the
                // caller gets 404, otherwise the error is rethrown.
                if (!CustomerTypeExists(id))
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
        public async Task<ActionResult<CustomerType>> PostCustomerType(CustomerType customerType)
        {
            _context.CustomerTypes.Add(customerType);
            await _context.SaveChangesAsync();

            // The new key is read after SaveChangesAsync, and CreatedAtAction puts it in the
            // Location header as ?id=.
            return CreatedAtAction("GetCustomerType", new { id = customerType.Id }, customerType);
        }

        [HttpDelete]
        public async Task<IActionResult> DeleteCustomerType(Guid id)
        {
            var customerType = await _context.CustomerTypes.FindAsync(id);
            if (customerType == null)
            {
                return NotFound();
            }

            // The row stays, so customers referencing it still load, and repeating the call
            // returns 204 again because the lookup ignores the flag.
            customerType.isActive = false;
            _context.CustomerTypes.Update(customerType);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        private bool CustomerTypeExists(Guid id)
        {
            return _context.CustomerTypes.Any(e => e.Id == id);
        }
    }
}
