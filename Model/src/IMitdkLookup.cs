/*
 * Declares the Mitdk lookups for a single contact, a single organisation and an organisation
 * search, each in a blocking and a Task-returning form, with orgCvr passed on every call.
 */
using System.Threading;
using System.Threading.Tasks;
using Model.Mitdk;

namespace Model
{
    public interface IMitdkLookup
    {
        MitdkContact LookupContact(string cvrOrCpr, string orgCvr);
        Task<MitdkContact> LookupContactAsync(string cvrOrCpr, string orgCvr);
        MitdkLookupOrganisation LookupOrganisation(string cvr, string orgCvr);
        Task<MitdkLookupOrganisation> LookupOrganisationAsync(string cvr, string orgCvr);
        MitdkCvrSearchResult LookupOrganisations(string searchString, string orgCvr);
        /// <summary>
        /// Takes a CancellationTokenSource despite the parameter name, matching IDataAccess.
        /// </summary>
        Task<MitdkCvrSearchResult> LookupOrganisationsAsync(string searchString, string orgCvr, CancellationTokenSource cancellationToken);
    }
}
