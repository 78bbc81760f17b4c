// Stand-in for AWSSDK.CognitoIdentity's AmazonCognitoIdentityClient: GetId hands out a new identity "region:guid" and keeps it in the local sign-in store.
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CognitoIdentity.Model;
using Amazon.CognitoIdentityProvider;
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    public interface IAmazonCognitoIdentity
    {
        Task<GetIdResponse> GetIdAsync(GetIdRequest request, CancellationToken cancellationToken = default);
    }

    public class AmazonCognitoIdentityClient : IAmazonCognitoIdentity
    {
        private readonly RegionEndpoint _region;

        public AmazonCognitoIdentityClient(AWSCredentials credentials, RegionEndpoint region)
        {
            _region = region;
        }

        /// <summary>
        /// No request goes to Cognito: every call mints and stores a new local identity, and
        /// credentials are ignored.
        /// </summary>
        public Task<GetIdResponse> GetIdAsync(GetIdRequest request, CancellationToken cancellationToken = default)
        {
            var identityId = new CognitoLocalStore().NewIdentity(request.IdentityPoolId, _region.SystemName);
            return Task.FromResult(new GetIdResponse { IdentityId = identityId, HttpStatusCode = HttpStatusCode.OK });
        }
    }
}
