/*
 * Declares async lookup of a user-interface string by its key.
 */
using System.Threading.Tasks;

namespace Model
{
    public interface IUiStringProvider
    {
        Task<string> GetString(string key);
    }
}
