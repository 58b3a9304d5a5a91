/*
 * Request factory from path segments, with switching to an alternative base URL.
 */
using Flurl.Http;

namespace REST
{
    public interface IRestClient
    {
        IFlurlRequest Create(params string[] segments);
        bool HasAlternativeUrl { get; }
        void SwitchToAlternativeUrl();
        
    }

}
