using System.Threading.Tasks;
using Mosaik.Helpers;

namespace Mosaik.API
{
    public static class SAML
    {
        private class SamlState
        {
            public bool Enabled { get; set; }
            public string Destination { get; set; }
            public string Payload { get; set; }
        }

        /// <summary>Whether SAML sign-in is set up, where to send the user and the SAMLRequest to send.</summary>
        public static async Task<(bool enabled, string destination, string payload)> IsEnabled()
        {
            var s = await REQ.New("login", "saml").WithoutAutoLogin().WithoutBearerToken().GetAsync<SamlState>();
            return s is null ? (false, null, null) : (s.Enabled, s.Destination, s.Payload);
        }
    }
}
