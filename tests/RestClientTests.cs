/*
 * Drives the add-in's REST client against Flurl's HttpTest and checks the requests it makes: paths
 * built from the arguments, verbs, JSON bodies and basic auth. Responses are queued in the order
 * the calls happen, or bound to a URL pattern where a test switches URL. The last tests cover the
 * retry rules and how RestClientProperties steps through a semicolon-separated URL list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl.Http;
using Flurl.Http.Testing;
using REST;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The client as the add-in builds it, with Flurl's HttpTest answering every call: no test
    /// opens a connection.
    /// </summary>
    public class IxnebexAddInClientTests : IDisposable
    {
        private const string Api = "http://api-one.test/addin";
        private const string AlternativeApi = "http://api-two.test/addin";
        private const string AddressBook = "http://book.test/ab";

        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own fake
        /// and call log, which Dispose releases.
        /// </summary>
        private readonly HttpTest _http = new HttpTest();

        /// <summary>
        /// Only the API client gets the URL list and the credentials. The address book client
        /// always has one URL and no login.
        /// </summary>
        private static IxnebexAddInClient Client(string apiUrls = Api, string username = null, string password = null) =>
            new IxnebexAddInClient(
                new RestClient(new RestClientProperties(apiUrls, username, password)),
                new RestClient(new RestClientProperties(AddressBook, null, null)));

        public void Dispose() => _http.Dispose();

        [Fact]
        public async Task Reads_mailboxes_mail_info_and_the_address_book()
        {
            // Queued responses are used first in, first out, matching the four calls below: the
            // mailbox list, two mail info lookups, then the address book search.
            _http.RespondWithJson(new { MailBoxes = new[] { new { MailAddress = "own@firm.dk", Name = "Own", OwnMailBox = true } } })
                 .RespondWithJson(new { MailAddress = "anna@other.dk", SecureTypes = new[] { "TLS" }, IsMailGuardWhitelisted = true })
                 .RespondWithJson(new { MailAddress = "anna@other.dk" })
                 .RespondWithJson(new[] { new { Name = "Anna", MailAddress = "anna@other.dk" } });
            var client = Client();

            var boxes = await client.GetMailBoxes();
            var info = await client.GetMailInfo("anna@other.dk", "own@firm.dk");
            // A blank sender mailbox drops the mailbox segment from the path, as the check on the
            // bare address path shows.
            await client.GetMailInfo("anna@other.dk", " ");
            var found = await client.DoAddressbookSearch("ann");

            Assert.True(Assert.Single(boxes.MailBoxes).OwnMailBox);
            // The single secure type "TLS" makes TlsOrLower true and renders as " (TLS)", leading
            // space included.
            Assert.True(info.TlsOrLower());
            Assert.Equal(" (TLS)", info.SupportedTypes());
            Assert.True(info.IsMailGuardWhitelisted);
            Assert.Equal("Anna", Assert.Single(found).Name);
            _http.ShouldHaveCalled(Api + "/mailboxinfo").WithVerb(HttpMethod.Get).Times(1);
            _http.ShouldHaveCalled(Api + "/mailaddress/anna@other.dk/mailbox/own@firm.dk").Times(1);
            _http.ShouldHaveCalled(Api + "/mailaddress/anna@other.dk").Times(1);
            _http.ShouldHaveCalled(AddressBook + "/addresses/ann").Times(1);
        }

        [Fact]
        public async Task Lookups_put_the_organisation_cvr_in_the_path_when_there_is_one()
        {
            _http.RespondWithJson(new { cprNumber = "0101901234", mailboxSubscription = new { publicRegistrationStatus = "REGISTERED" }, nemSmsSubscription = new { mobileNumber = "12345678" } });
            var client = Client();

            // With a cvr, the path gains "/org/{cvr}" before the lookup; null or an empty string
            // leaves it out, as the next two calls show. The mitdk calls use the same shape under
            // "/mitdk".
            var contact = await client.LookupContactAsync("0101901234", "11111111");
            await client.LookupContactAsync("0101901234", null);
            await client.LookupOrganisationAsync("22222222", "");
            client.LookupOrganisation("22222222", "11111111");
            await client.MitdkLookupContactAsync("0101901234", "11111111");
            client.MitdkLookupOrganisation("22222222", "11111111");

            Assert.Equal("REGISTERED", contact.MailboxSubscription.PublicRegistrationStatus);
            Assert.NotNull(contact.NemSmsSubscription);
            _http.ShouldHaveCalled(Api + "/ngdp/org/11111111/cprorcvrcheck/0101901234").Times(1);
            _http.ShouldHaveCalled(Api + "/ngdp/cprorcvrcheck/0101901234").Times(1);
            _http.ShouldHaveCalled(Api + "/ngdp/cvrlookup/22222222").Times(1);
            _http.ShouldHaveCalled(Api + "/ngdp/org/11111111/cvrlookup/22222222").Times(1);
            _http.ShouldHaveCalled(Api + "/mitdk/org/11111111/cprorcvrcheck/0101901234").Times(1);
            _http.ShouldHaveCalled(Api + "/mitdk/org/11111111/cvrlookup/22222222").Times(1);
        }

        [Fact]
        public async Task Searches_post_the_text_and_read_the_organisations_found()
        {
            _http.RespondWithJson(new { CvrSearchItems = new[] { new { Name = "Firma A/S", CvrNumber = "22222222" } } });
            var client = Client();

            // The search text goes as the JSON body of a POST to ".../org/{cvr}/search", not in
            // the path.
            var ngDp = await client.LookupOrganisationsAsync("firma", "11111111", new CancellationTokenSource());
            var mitdk = client.MitdkLookupOrganisations("firma", "11111111");

            Assert.Equal("22222222", Assert.Single(ngDp.CvrSearchItems).CvrNumber);
            Assert.Equal("Firma A/S", Assert.Single(mitdk.CvrSearchItems).Name);
            _http.ShouldHaveCalled(Api + "/ngdp/org/11111111/search").WithVerb(HttpMethod.Post).WithRequestJson("firma");
            _http.ShouldHaveCalled(Api + "/mitdk/org/11111111/search").WithVerb(HttpMethod.Post).WithRequestJson("firma");
        }

        [Fact]
        public async Task The_cpr_cvr_list_check_returns_the_entries_the_server_rejected()
        {
            _http.RespondWithJson(new { InvalidAdresses = new[] { "123" } });
            var list = new List<string> { "0101901234", "123" };

            // The method returns the server's InvalidAdresses list as it came, here just "123".
            var invalid = await Client().CheckCprCvrList(list, "own@firm.dk");

            Assert.Equal(new[] { "123" }, invalid);
            _http.ShouldHaveCalled(Api + "/mailaddress/_cprCvrlistvalidation/own@firm.dk").WithVerb(HttpMethod.Post).WithRequestJson(list);
        }

        [Fact]
        public async Task Mail_details_are_posted_and_the_reply_returned()
        {
            _http.RespondWith("stored 1");
            var details = new Model.MailDetailsDto { Sender = "own@firm.dk", Subject = "Sag", Recipients = new List<string> { "anna@other.dk" } };

            Assert.Equal("stored 1", await Client().SendMailDetails(details));
            _http.ShouldHaveCalled(Api + "/maildetails").WithVerb(HttpMethod.Post).WithRequestJson(details);

            // A failed send is not retried, since the server may already have the mail.
            _http.RespondWith("down", 500);
            await Assert.ThrowsAsync<FlurlHttpException>(() => Client().SendMailDetails(details));
            // There are two calls in all: the successful one, and a single attempt at the failing
            // one.
            _http.ShouldHaveCalled(Api + "/maildetails").Times(2);
        }

        [Fact]
        public async Task Basic_auth_is_sent_only_with_both_username_and_password()
        {
            _http.RespondWithJson(DateTime.UtcNow).RespondWithJson(DateTime.UtcNow);

            // An empty password counts as missing, so the second call sends no Authorization
            // header. The count of exactly two calls also shows that neither check was repeated.
            await Client(Api, "user", "secret").CheckConnection();
            await Client(Api, "user", "").CheckConnection();

            Assert.Equal(2, _http.CallLog.Count);
            _http.ShouldHaveCalled(Api + "/alivecheck").WithBasicAuth("user", "secret").Times(1);
            Assert.False(_http.CallLog[1].Request.Headers.Contains("Authorization"));
        }

        [Fact]
        public async Task A_failing_url_is_left_for_the_alternative_and_stays_left()
        {
            var now = new DateTime(2026, 12, 15, 12, 0, 0, DateTimeKind.Utc);
            // Responses are bound to URL patterns rather than queued, so each base URL answers the
            // same way however often it is called.
            _http.ForCallsTo(Api + "/*").RespondWith("down", 503);
            _http.ForCallsTo(AlternativeApi + "/*").RespondWithJson(now);
            var client = Client(Api + ";" + AlternativeApi);

            Assert.Equal(now, await client.CheckConnection());
            await client.CheckConnection();

            // The first check fails once on Api and then succeeds on the alternative. The second
            // check goes straight to the alternative, so the client keeps the switched URL rather
            // than going back to the first. The path is stripped so that only the base URLs are
            // compared.
            Assert.Equal(new[] { Api, AlternativeApi, AlternativeApi }, _http.CallLog.Select(c => c.Request.Url.ToString().Replace("/alivecheck", "")));
        }

        [Fact]
        public async Task Without_an_alternative_a_call_is_tried_three_times_then_fails()
        {
            _http.RespondWith("down", 500);

            // With only one URL, the client makes three attempts on it before the exception
            // surfaces.
            await Assert.ThrowsAsync<FlurlHttpException>(() => Client().GetMailBoxes());

            _http.ShouldHaveCalled(Api + "/mailboxinfo").Times(3);
        }

        [Fact]
        public async Task Lookups_are_tried_once_and_never_switch_url()
        {
            _http.RespondWith("down", 500);
            var client = Client(Api + ";" + AlternativeApi);

            await Assert.ThrowsAsync<FlurlHttpException>(() => client.LookupContactAsync("0101901234", "11111111"));
            // The synchronous lookup surfaces the failure wrapped in an AggregateException, while
            // the async one throws the Flurl exception itself.
            Assert.Throws<AggregateException>(() => client.MitdkLookupContact("0101901234", "11111111"));

            // Two calls were made for two lookups, both on the first URL: there was no retry and
            // no switch.
            Assert.Equal(2, _http.CallLog.Count);
            Assert.All(_http.CallLog, c => Assert.StartsWith(Api, c.Request.Url.ToString()));
        }
    }

    public class RestClientPropertiesTests
    {
        [Fact]
        public void Switching_cycles_through_the_urls_and_skips_empty_entries()
        {
            // Empty entries between and after the semicolons are skipped, leaving two URLs.
            // Switching moves to the next URL and wraps back to the first.
            var properties = new RestClientProperties("http://a;;http://b;", "u", "p");

            Assert.True(properties.HasAlternativeUrl);
            Assert.Equal("http://a", properties.ApiUrl);
            properties.SwitchToAlternativeUrl();
            Assert.Equal("http://b", properties.ApiUrl);
            properties.SwitchToAlternativeUrl();
            Assert.Equal("http://a", properties.ApiUrl);
        }

        [Fact]
        public void No_url_or_one_url_has_no_alternative()
        {
            // A null list gives a null ApiUrl, and one URL alone has no alternative.
            Assert.Null(new RestClientProperties(null, null, null).ApiUrl);
            Assert.False(new RestClientProperties("http://a", null, null).HasAlternativeUrl);
        }
    }
}
