/*
 * Connection settings: the current API URL, credentials and switching among alternative URLs.
 */
namespace REST
{
    public interface IRestClientProperties
    {
        string ApiUrl { get; }

        
        string Username { get;  }
        string Password { get; set; }

        bool HasAlternativeUrl { get; }
        void SwitchToAlternativeUrl();     
     }
}
