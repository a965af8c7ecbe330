/*
 * Data request options: None, or IgnorePullRequest.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum RequestDataOptions
    {
        None,
        IgnorePullRequest
    }
}
