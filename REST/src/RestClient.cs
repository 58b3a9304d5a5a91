/*
 * Turns path segments into a Flurl request under the current base URL, and forwards failover
 * queries and switches to the properties object.
 */
using Flurl;
using Flurl.Http;
using Model;
using Newtonsoft.Json;

namespace REST
{
    public class RestClient : IRestClient
    {
        private readonly IRestClientProperties properties;

        public RestClient(IRestClientProperties properties)
        {
            this.properties = properties;
        }

        public IFlurlRequest Create(params string[] segments)
        {
            // ApiUrl is read on every call, so requests created after a switch use the new URL.
            var uri = properties.ApiUrl;

            // Basic auth is added only when both username and password are non-empty; otherwise
            // the request carries no credentials.
            if(!string.IsNullOrEmpty(properties.Username) && !string.IsNullOrEmpty(properties.Password))
            {
                return uri.AppendPathSegments(segments).WithBasicAuth(properties.Username, properties.Password);
            }
            
            return new FlurlRequest(uri.AppendPathSegments(segments));
        }

       public bool HasAlternativeUrl => properties.HasAlternativeUrl;

       

        public void SwitchToAlternativeUrl()
        {
            properties.SwitchToAlternativeUrl();
        }


    }
}
