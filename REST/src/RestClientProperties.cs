/*
 * Holds credentials and a failover list of API URLs parsed from one semicolon-separated string,
 * with a cursor on the URL in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace REST
{
    public class RestClientProperties : IRestClientProperties
    {
        private string selectedApiUrl;
        private List<string> apiUrlList = new List<string>();
        public RestClientProperties(string apiUrl, string username, string password)
        {
            // Empty entries are dropped, so "a;;b;" gives [a, b]; a null or empty string gives an
            // empty list and a null ApiUrl.
            apiUrlList = (apiUrl??"").Split(new[] {";"},StringSplitOptions.RemoveEmptyEntries).ToList();
            selectedApiUrl = apiUrlList.FirstOrDefault();
            Username = username;
            Password = password;
        }

        public bool HasAlternativeUrl => apiUrlList.Count > 1;
        public void SwitchToAlternativeUrl()
        {
            // Moves to the URL after the current one and wraps round: with [a, b, c] and c
            // selected, nothing follows, so a is chosen.
            selectedApiUrl = apiUrlList.SkipWhile((a) => a != selectedApiUrl).Skip(1).FirstOrDefault() ?? apiUrlList.FirstOrDefault();            
        }

        public string ApiUrl => selectedApiUrl;
        
        public string Username { get; private set; }
        public string Password { get; set; }

        
    }
}
