/*
 * Registers a user profile and reports success as a bool; AuthMode lists kinds of request
 * authentication.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace DalroNia.Services
{
    public enum AuthMode
    {
        None,
        Bearer,
        RegisterApiKey
    }
    public interface IProfileService
    {
        Task<bool> Register(RegisterRequest request);
    }
}
