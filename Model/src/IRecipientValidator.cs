/*
 * Declares async retrieval of MailInfo for a recipient-sender pair and a validity check on it.
 */
using System.Threading.Tasks;

namespace Model
{
    public interface IRecipientValidator
    {
        Task<MailInfo> GetInformationAsync(string recipient, string sender);
        bool IsValidReceiver(MailInfo mi);
    }
}
