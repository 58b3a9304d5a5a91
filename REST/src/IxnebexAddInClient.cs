/*
 * Implements the client contract with Flurl requests built from path segments on two IRestClient
 * instances: one for the address book search and one for everything else. The connection check and
 * the mailbox, mail address, address book and list validation calls go through AsyncRetryHelper.
 * Each attempt calls Create again, so after SwitchToAlternativeUrl the next attempt targets the
 * new base URL. Sending mail and every contact and organisation lookup make a single request
 * without retry or failover. Blocking lookups wait on the task's Result, so their failures surface
 * wrapped in an AggregateException.
 */
using Flurl.Http;
using Model;
using Model.NgDP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Model.Mitdk;

namespace REST
{
    public class IxnebexAddInClient : IIxnebexAddInClient
    {
        private readonly IRestClient client;
        /// <summary>
        /// Used only by DoAddressbookSearch, so the address book keeps its own base URL and
        /// failover list.
        /// </summary>
        private readonly IRestClient adressBookClient;

        public IxnebexAddInClient(IRestClient client, IRestClient addressBookClient)
        {
            this.client = client;           
          this.adressBookClient = addressBookClient;           
        }

        public Task<DateTime> CheckConnection()
        {
            // With retry count 0, there is one attempt on the current URL and, if an alternative
            // URL exists, one more after switching, with no delay in between.
            return AsyncRetryHelper.RetryOnExceptionAsync(() => client.Create("alivecheck").GetJsonAsync<DateTime>(), () => client.HasAlternativeUrl, () => client.SwitchToAlternativeUrl(), 0);
        }

        public Task<SecureMailBoxInfo> GetMailBoxes()
        {
            // Retry 2 times = 3 kald
            return AsyncRetryHelper.RetryOnExceptionAsync(() => client.Create("mailboxinfo").GetJsonAsync<SecureMailBoxInfo>(), () => client.HasAlternativeUrl, () => client.SwitchToAlternativeUrl(), 2); 
        }

        public Task<MailInfo> GetMailInfo(string mailaddress, string senderMailAddress)
        {
            // A blank sender queries mailaddress/{mailaddress}; otherwise the route becomes
            // mailaddress/{mailaddress}/mailbox/{senderMailAddress}.
            if (string.IsNullOrWhiteSpace(senderMailAddress))
            {
                return AsyncRetryHelper.RetryOnExceptionAsync(() => client.Create("mailaddress", mailaddress).GetJsonAsync<MailInfo>(), () => client.HasAlternativeUrl, () => client.SwitchToAlternativeUrl(), 2);
            }

            return AsyncRetryHelper.RetryOnExceptionAsync(() => client.Create("mailaddress", mailaddress, "mailbox", senderMailAddress).GetJsonAsync<MailInfo>(), () => client.HasAlternativeUrl, () => client.SwitchToAlternativeUrl(), 2);
        }

        public Task<IEnumerable<MailRecipient>> DoAddressbookSearch(string key)
        {
            return AsyncRetryHelper.RetryOnExceptionAsync(() => adressBookClient.Create("addresses", key).GetJsonAsync<IEnumerable<MailRecipient>>(), () => adressBookClient.HasAlternativeUrl, () => adressBookClient.SwitchToAlternativeUrl(), 2);
        }
      /// <summary>
      /// Posts the whole list as JSON to mailaddress/_cprCvrlistvalidation/{senderMailAddress} and
      /// returns only InvalidAdresses from the reply. The post, the read and the deserialisation
      /// all sit inside the retry lambda, so the list is posted again on each attempt.
      /// </summary>
      public async Task<List<string>> CheckCprCvrList(List<string> cprCvrList, string senderMailAddress)
      {
            return await AsyncRetryHelper.RetryOnExceptionAsync(async () =>
                   { var response = client.Create("mailaddress", "_cprCvrlistvalidation", senderMailAddress).PostJsonAsync(cprCvrList);
                     var resText = await response.Result.GetStringAsync();                     
                     return JsonConvert.DeserializeObject<AddressListValidationInfo>(resText).InvalidAdresses;
                   }, () => client.HasAlternativeUrl, () => client.SwitchToAlternativeUrl(), 2);                                   
        }

        // Udsender en mail
        public async Task<string> SendMailDetails(MailDetailsDto details)
      {
        // One attempt only: a retry after the server has received the mail would send it again.
        var mailResult = await client.Create("maildetails").PostJsonAsync(details).ReceiveString();

        return mailResult;
			}

    /// <summary>
    /// When orgCvr is blank, the org segment is dropped: ngdp/cprorcvrcheck/{cvrOrCpr} is used
    /// instead of ngdp/org/{orgCvr}/cprorcvrcheck/{cvrOrCpr}.
    /// </summary>
    public async Task<Contact> LookupContactAsync(string cvrOrCpr, string orgCvr)
    {
      if (string.IsNullOrWhiteSpace(orgCvr))
      {
        return await client.Create("ngdp", "cprorcvrcheck", cvrOrCpr).GetJsonAsync<Contact>();
      }

      return await client.Create("ngdp", "org", orgCvr, "cprorcvrcheck", cvrOrCpr).GetJsonAsync<Contact>();
    }

    /// <summary>
    /// The Mitdk variants always include org/{orgCvr}, with no alternative route for a blank
    /// orgCvr.
    /// </summary>
    public async Task<MitdkContact> MitdkLookupContactAsync(string cvrOrCpr, string orgCvr)
    {
      return await client.Create("mitdk", "org", orgCvr, "cprorcvrcheck", cvrOrCpr).GetJsonAsync<MitdkContact>();
    }

    /// <summary>
    /// Uses the same routes as LookupContactAsync, but blocks the calling thread until the response
    /// is deserialised.
    /// </summary>
    public Contact LookupContact(string cvrOrCpr, string orgCvr)
    {
      if (string.IsNullOrWhiteSpace(orgCvr))
      {
        return client.Create("ngdp", "cprorcvrcheck", cvrOrCpr).GetJsonAsync<Contact>().Result;              
      }

      return client.Create("ngdp", "org", orgCvr, "cprorcvrcheck", cvrOrCpr).GetJsonAsync<Contact>().Result;      
    }

    public MitdkContact MitdkLookupContact(string cvrOrCpr, string orgCvr)
    {
      return client.Create("mitdk", "org", orgCvr, "cprorcvrcheck", cvrOrCpr).GetJsonAsync<MitdkContact>().Result;
    }

    /// <summary>
    /// Follows the same blank-orgCvr rule as LookupContactAsync, on the cvrlookup route.
    /// </summary>
    public async Task<LookupOrganisation> LookupOrganisationAsync(string cvr, string orgCvr)
    {
      if (string.IsNullOrWhiteSpace(orgCvr))
      {
        return await client.Create("ngdp", "cvrlookup", cvr).GetJsonAsync<LookupOrganisation>();
      }

      return await client.Create("ngdp", "org", orgCvr, "cvrlookup", cvr).GetJsonAsync<LookupOrganisation>();
    }

    public async Task<MitdkLookupOrganisation> MitdkLookupOrganisationAsync(string cvr, string orgCvr)
    {
      return await client.Create("mitdk", "org", orgCvr, "cvrlookup", cvr).GetJsonAsync<MitdkLookupOrganisation>();
    }

    public LookupOrganisation LookupOrganisation(string cvr, string orgCvr)
    {
      if (string.IsNullOrWhiteSpace(orgCvr))
      {
        return client.Create("ngdp", "cvrlookup", cvr).GetJsonAsync<LookupOrganisation>().Result;
      }

      return client.Create("ngdp", "org", orgCvr, "cvrlookup", cvr).GetJsonAsync<LookupOrganisation>().Result;
    }

    public MitdkLookupOrganisation MitdkLookupOrganisation(string cvr, string orgCvr)
    {
      return client.Create("mitdk", "org", orgCvr, "cvrlookup", cvr).GetJsonAsync<MitdkLookupOrganisation>().Result;
    }

    /// <summary>
    /// The search text is sent as the JSON body of a POST to ngdp/org/{orgCvr}/search. The reply is
    /// read as a string and deserialised with Newtonsoft rather than Flurl's JSON reader.
    /// </summary>
    public CvrSearchResult LookupOrganisations(string searchString, string orgCvr)
    {
      var response = client.Create("ngdp", "org", orgCvr, "search").PostJsonAsync(searchString).ReceiveString();            
      return JsonConvert.DeserializeObject<CvrSearchResult>(response.Result);           
    }

    public MitdkCvrSearchResult MitdkLookupOrganisations(string searchString, string orgCvr)
    {
      var response = client.Create("mitdk", "org", orgCvr, "search").PostJsonAsync(searchString).ReceiveString();
      return JsonConvert.DeserializeObject<MitdkCvrSearchResult>(response.Result);
    }

    /// <summary>
    /// Only the POST receives the token; reading the response body afterwards is not tied to it.
    /// </summary>
    public async Task<CvrSearchResult> LookupOrganisationsAsync(string searchString, string orgCvr, CancellationTokenSource cancellationTokenSource)
    {
      var response = await client.Create("ngdp", "org", orgCvr, "search").PostJsonAsync(searchString, cancellationTokenSource.Token);
      return JsonConvert.DeserializeObject<CvrSearchResult>(await response.GetStringAsync());
    }

    public async Task<MitdkCvrSearchResult> MitdkLookupOrganisationsAsync(string searchString, string orgCvr, CancellationTokenSource cancellationTokenSource)
    {
      var response = await client.Create("mitdk", "org", orgCvr, "search").PostJsonAsync(searchString, cancellationTokenSource.Token);
      return JsonConvert.DeserializeObject<MitdkCvrSearchResult>(await response.GetStringAsync());
    }
	}

  /// <summary>
  /// Shape of the list validation reply; only InvalidAdresses is read, and Newtonsoft matches that
  /// property name case-insensitively by default.
  /// </summary>
  public class AddressListValidationInfo
  {
    public List<string> InvalidAdresses { get; set; }
  }
}
