/*
 * Declares free-text recipient search and a CPR/CVR list check tied to a sender address.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Model
{
    public interface IRecipientSearchProvider
    {
        Task<IEnumerable<MailRecipient>> DoSearch(string key);
        Task<List<string>> CheckCprCvrList(List<string> cprCvrList, string senderMailAddress);
    }
}
