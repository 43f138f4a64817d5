/*
 * Serves payment terms from the injected AppDbContext, with each action reached by name under
 * api/PaymentTerms. The list returns only active terms, and there are also a by-key read, a
 * full-entity update, an insert and a soft delete. After a concurrency failure, PaymentTermExists
 * decides between answering 404 and rethrowing.
 */
using DataAccessLayer;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualBasic;
using SalesTracker.Shared.Auth;
using SalesTracker.Shared.Entities;
using System.Reflection.Metadata;

namespace SalesTracker.Controller.API
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class PaymentTermsController : ControllerBase
    {
        private readonly AppDbContext _context;
        public PaymentTermsController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<PaymentTerm>>> GetPaymentTerms()
        {
            // The isActive condition is translated into the database query, so inactive terms are
            // never loaded.
            return await _context.PaymentTerms.Where(x => x.isActive).ToListAsync();
        }

        [HttpGet]
        public async Task<ActionResult<PaymentTerm>> GetPaymentTerm(Guid id)
        {
            // There is no isActive check here, so a soft-deleted term can still be fetched by its
            // id.
            var paymentTerm = await _context.PaymentTerms.FindAsync(id);

            if (paymentTerm == null)
            {
                return NotFound();
            }

            return paymentTerm;
        }

        [HttpPut]
        public async Task<IActionResult> PutPaymentTerm(Guid id, PaymentTerm paymentTerm)
        {
            if (id != paymentTerm.Id)
            {
                return BadRequest();
            }

            // Every mapped column is overwritten from the body; an id that matches no row makes
            // the save throw a concurrency exception, which is then answered with 404.
            _context.Entry(paymentTerm).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!PaymentTermExists(id))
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
        public async Task<ActionResult<PaymentTerm>> PostPaymentTerm(PaymentTerm paymentTerm)
        {
            _context.PaymentTerms.Add(paymentTerm);
            await _context.SaveChangesAsync();

            // Responds with 201 and a Location header built from the GetPaymentTerm action and the
            // saved term's Id.
            return CreatedAtAction("GetPaymentTerm", new { id = paymentTerm.Id }, paymentTerm);
        }

        [HttpDelete]
        public async Task<IActionResult> DeletePaymentTerm(Guid id)
        {
            var paymentTerm = await _context.PaymentTerms.FindAsync(id);
            if (paymentTerm == null)
            {
                return NotFound();
            }

            // Soft delete: the term stays stored but no longer appears in GetPaymentTerms.
            paymentTerm.isActive = false;
            _context.PaymentTerms.Update(paymentTerm);
            await _context.SaveChangesAsync();

            return NoContent();
        }

        private bool PaymentTermExists(Guid id)
        {
            return _context.PaymentTerms.Any(e => e.Id == id);
        }
    }
}
