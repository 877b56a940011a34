// Stand-in for Microsoft.Identity.Client (MSAL.NET, Azure AD sign-in). The real package accepts only an
// HTTPS authority and first asks Microsoft's sign-in servers, so it cannot sign in here; a sign-in service
// gets a plain stand-in. This one issues a new access token for the client without any network.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public class ConfidentialClientApplicationBuilder
    {
        private string _clientId;

        public static ConfidentialClientApplicationBuilder Create(string clientId)
        {
            return new ConfidentialClientApplicationBuilder { _clientId = clientId };
        }

        public ConfidentialClientApplicationBuilder WithCertificate(X509Certificate2 certificate) => this;

        public ConfidentialClientApplicationBuilder WithAuthority(Uri authorityUri, bool validateAuthority) => this;

        public ConfidentialClientApplication Build() => new ConfidentialClientApplication(_clientId);
    }

    public class ConfidentialClientApplication
    {
        private readonly string _clientId;

        internal ConfidentialClientApplication(string clientId) { _clientId = clientId; }

        public AcquireTokenForClientParameterBuilder AcquireTokenForClient(IEnumerable<string> scopes)
        {
            return new AcquireTokenForClientParameterBuilder(_clientId);
        }
    }

    public class AcquireTokenForClientParameterBuilder
    {
        private readonly string _clientId;

        internal AcquireTokenForClientParameterBuilder(string clientId) { _clientId = clientId; }

        public Task<AuthenticationResult> ExecuteAsync()
        {
            return Task.FromResult(new AuthenticationResult(_clientId + "." + Guid.NewGuid().ToString("N")));
        }
    }

    public class AuthenticationResult
    {
        internal AuthenticationResult(string accessToken) { AccessToken = accessToken; }

        public string AccessToken { get; }
    }
}
