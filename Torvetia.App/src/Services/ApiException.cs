/*
 * Exception for failed API calls, holding the server's HTTP status when a response arrived and
 * null otherwise.
 */
using System.Net;

namespace Torvetia.App.Services;

/// <summary>
/// Thrown when an API call fails. Carries the server's HTTP status code when there
/// is one (see <see cref="Status"/>); null means no response at all.
/// </summary>
public sealed class ApiException : Exception
{
    public ApiException(string message, HttpStatusCode? status = null, Exception? inner = null)
        : base(message, inner) { Status = status; }

    public HttpStatusCode? Status { get; }
}
