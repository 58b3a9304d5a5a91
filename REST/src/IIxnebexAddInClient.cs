/*
 * Declares the client contract for a REST API: a connection check, mailbox and mail address
 * information, address book search, list validation, sending mail details, and contact and
 * organisation lookups. Each lookup comes in pairs: an async form returning a Task and a blocking
 * form returning the result directly. Each lookup also has a plain variant and a Mitdk-prefixed
 * variant with its own result type.
 */
using Model;
using Model.Mitdk;
using Model.NgDP;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace REST
{
    public interface IIxnebexAddInClient
    {
        Task<DateTime> CheckConnection();
        Task<SecureMailBoxInfo> GetMailBoxes();
        Task<MailInfo> GetMailInfo(string mailaddress, string senderMailAddress);
        Task<IEnumerable<MailRecipient>> DoAddressbookSearch(string key);
        Task<List<string>> CheckCprCvrList(List<string> cprCvrList, string senderMailAddress);
        Task<string> SendMailDetails(MailDetailsDto details);
        Task<Contact> LookupContactAsync(string cvrOrCpr, string orgCvr);
        Task<MitdkContact> MitdkLookupContactAsync(string cvrOrCpr, string orgCvr);
        Contact LookupContact(string cvrOrCpr, string orgCvr);
        MitdkContact MitdkLookupContact(string cvrOrCpr, string orgCvr);
        Task<LookupOrganisation> LookupOrganisationAsync(string cvr, string orgCvr);
        Task<MitdkLookupOrganisation> MitdkLookupOrganisationAsync(string cvr, string orgCvr);
        LookupOrganisation LookupOrganisation(string cvr, string orgCvr);
        MitdkLookupOrganisation MitdkLookupOrganisation(string cvr, string orgCvr);
        CvrSearchResult LookupOrganisations(string searchString, string orgCvr);
        MitdkCvrSearchResult MitdkLookupOrganisations(string searchString, string orgCvr);
        /// <summary>
        /// The caller supplies the CancellationTokenSource, and only its token is handed to the
        /// request.
        /// </summary>
        Task<CvrSearchResult> LookupOrganisationsAsync(string searchString, string orgCvr, CancellationTokenSource cancellationTokenSource);
        Task<MitdkCvrSearchResult> MitdkLookupOrganisationsAsync(string searchString, string orgCvr, CancellationTokenSource cancellationTokenSource);
    }
}
