using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SalesTracker.Shared.Entities
{
    public class User
    {
        public Guid Id { get; set; }
        [Required]
        public string UserName { get; set; }
        public string FirstName { get; set; }
        /// <summary>
        /// The hash written by PasswordHasher; it never leaves the server.
        /// </summary>
        [JsonIgnore]
        public string PasswordHash { get; set; }
        public bool isActive { get; set; } = true;
    }
}
