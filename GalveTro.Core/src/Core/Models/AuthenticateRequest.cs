/*
 * Holds a username and password for a login request.
 */
namespace GalveTro.Core.Models
{
    public class AuthenticateRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
