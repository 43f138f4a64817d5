using System.ComponentModel.DataAnnotations;

namespace SalesTracker.Shared.Auth
{
    /// <summary>
    /// What the sign-in page posts to api/Users/Login.
    /// </summary>
    public class LoginRequest
    {
        [Required]
        public string UserName { get; set; }
        [Required]
        public string Password { get; set; }
    }
}
