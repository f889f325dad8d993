/*
 * Adds the stored authorization, session and company values as headers to each request sent
 * through this handler, then passes it on. The values are static, so they are shared by every
 * instance and are set from outside before requests go out.
 */
namespace GalroVex.Cloud
{
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Sends the signed-in session and the current company with every request.
    /// </summary>
    public class AuthorizationHttpClientHandler : HttpClientHandler
    {
        public const string SessionHeader = "X-GALROVEX-SESSION";
        public const string CompanyHeader = "X-GALROVEX-COMPANY";

        public static string SessionToken { get; set; }
        public static int CompanyID { get; set; }
        public static string Authorization { get; set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A null or empty value adds no header, so a request sent before sign-in goes out
            // without one. TryAddWithoutValidation skips the format checks that Add applies.
            if (!string.IsNullOrEmpty(Authorization))
                request.Headers.TryAddWithoutValidation("Authorization", Authorization);
            if (!string.IsNullOrEmpty(SessionToken))
                request.Headers.TryAddWithoutValidation(SessionHeader, SessionToken);
            // Zero means no company is set. For ID 7, the header carries "7".
            if (CompanyID != 0)
                request.Headers.TryAddWithoutValidation(CompanyHeader, CompanyID.ToString());
            return base.SendAsync(request, cancellationToken);
        }
    }
}
