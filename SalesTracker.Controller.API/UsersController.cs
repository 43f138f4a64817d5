/*
 * Lists active users and checks a sign-in request against the stored password hash.
 */
using DataAccessLayer;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SalesTracker.Shared.Auth;
using SalesTracker.Shared.Entities;

namespace SalesTracker.Controller.API
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class UsersController : ControllerBase
    {
        private readonly AppDbContext _context;

        public UsersController(AppDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<User>>> GetUsers()
        {
            return await _context.Users.Where(x => x.isActive).ToListAsync();
        }

        [HttpPost]
        public async Task<ActionResult<User>> Login(LoginRequest request)
        {
            // Only an active user with a matching name can sign in, so a deactivated account is
            // treated like an unknown one.
            var user = await _context.Users.FirstOrDefaultAsync(x => x.isActive && x.UserName == request.UserName);
            // An unknown name and a wrong password both give 401, while a hash that verifies but
            // needs rehashing still counts as a pass.
            if (user == null
                || new PasswordHasher<User>().VerifyHashedPassword(user, user.PasswordHash, request.Password) == PasswordVerificationResult.Failed)
            {
                return Unauthorized();
            }

            return user;
        }
    }
}
