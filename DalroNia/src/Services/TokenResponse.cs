/*
 * Maps the JSON body of a token reply onto properties. The JsonProperty names match the wire
 * fields, including the dot-prefixed issue and expiry dates. The login helpers in the web base
 * deserialize into it.
 */
using Newtonsoft.Json;
using System;

namespace DalroNia.Services
{
    public class TokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public long ExpiredIn { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty(".issued")]
        public DateTime Issued { get; set; }

        [JsonProperty(".expired")]
        public DateTime Expired { get; set; }
    }
}
