/*
 * Sends user and device registration details as JSON to the backend "register" action through the
 * shared web base. The HTTP result is reduced to a single success flag. RegisterRequest holds the
 * fields that get serialized.
 */
using System;
using System.Threading.Tasks;

namespace DalroNia.Services
{
    public class RegisterRequest
    {
        public string FirstName { get; set; } 
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Company { get; set; } 
        public string Country { get; set; }
        public bool OptedInToNewsletter { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceManufacturer { get; set; }
        public string DeviceVersionString { get; set; }
        public string DevicePlatform { get; set; }
    }

    public class ProfileService : WebBaseService, IProfileService
    {
        public async Task<bool> Register(RegisterRequest request)
        {
            // Registration authenticates with the API key header rather than a bearer token. Set
            // the mode before posting, because the header is added when the request is sent.
            AuthMode = AuthMode.RegisterApiKey;

            // Zero retries means one attempt only, with a 60 second timeout.
            this.Retries = 0;
            this.TimeOut = 60000;

            // This Post overload expects no body back, so the status code alone decides success.
            var result = await base.Post<RegisterRequest>("register", request);

            if (result.Success)
            {
                return true;
            }

            return false;
        }
    }
}
