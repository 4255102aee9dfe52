/*
 * Holds the two credential strings posted to Authenticate; the JSON attributes fix both property
 * names.
 */
using Newtonsoft.Json;

namespace RelayServicesHost
{
    public class AuthModel
    {
        [JsonProperty("LanvoLixKey")]
        public string LanvoLixKey { get; set; }

        [JsonProperty("SecretKey")]
        public string SecretKey { get; set; }
    }
}
