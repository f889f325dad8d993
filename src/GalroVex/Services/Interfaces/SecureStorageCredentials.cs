/*
 * Holds a username and password pair as plain string properties.
 */
using GalroVex.Models.Old;

namespace GalroVex.Services.Interfaces
{
    public class SecureStorageCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
