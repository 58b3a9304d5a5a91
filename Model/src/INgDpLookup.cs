/*
 * Declares the NgDp counterpart of IMitdkLookup: the same six lookup signatures, returning
 * Model.NgDP result types and taking orgCvr on every call.
 */
using Model.NgDP;
using System.Threading;
using System.Threading.Tasks;

namespace Model
{
    public interface INgDpLookup
    {
        Contact LookupContact(string cvrOrCpr, string orgCvr);
        Task<Contact> LookupContactAsync(string cvrOrCpr, string orgCvr);
        LookupOrganisation LookupOrganisation(string cvr, string orgCvr);
        Task<LookupOrganisation> LookupOrganisationAsync(string cvr, string orgCvr);
        CvrSearchResult LookupOrganisations(string searchString, string orgCvr);
        Task<CvrSearchResult> LookupOrganisationsAsync(string searchString, string orgCvr, CancellationTokenSource cancellationToken);
    }
}
