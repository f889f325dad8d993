namespace GalroVex.Services.Interfaces
{
    /// <summary>
    /// Defines the interface for securing storage of credentials.
    /// </summary>
    public interface ISecureStorageService
    {
        /// <summary>
        /// Gets the credentials.
        /// </summary>
        SecureStorageCredentials GetCredentials(string key);

        /// <summary>
        /// Sets the credentials.
        /// </summary>
        bool SetCredentials(string key, SecureStorageCredentials credentials);
    }
}
