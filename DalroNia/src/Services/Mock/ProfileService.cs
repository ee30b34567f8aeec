/*
 * Completes registration at once with success for any request and sends nothing over the network.
 */
using System.Threading.Tasks;

namespace DalroNia.Services.Mock
{
    public class ProfileService : WebBaseService, IProfileService
    {

        public Task<bool> Register(RegisterRequest request)
        {
            return Task.FromResult(true);
        }

    }
}
