// Stand-in for AWSSDK.CognitoIdentityProvider's AmazonCognitoIdentityProviderClient: answers from the local sign-in store (CognitoLocalStore) instead of the Cognito user pool.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;

namespace Amazon.CognitoIdentityProvider
{
    /// <summary>
    /// The AWS SDK interface has many more operations; this stub declares just these four.
    /// </summary>
    public interface IAmazonCognitoIdentityProvider
    {
        Task<InitiateAuthResponse> InitiateAuthAsync(InitiateAuthRequest request, CancellationToken cancellationToken = default);
        Task<GetUserResponse> GetUserAsync(GetUserRequest request, CancellationToken cancellationToken = default);
        Task<UpdateUserAttributesResponse> UpdateUserAttributesAsync(UpdateUserAttributesRequest request, CancellationToken cancellationToken = default);
        Task<DeleteUserResponse> DeleteUserAsync(DeleteUserRequest request, CancellationToken cancellationToken = default);
    }

    public class AmazonCognitoIdentityProviderClient : IAmazonCognitoIdentityProvider
    {
        private readonly CognitoLocalStore _store = new CognitoLocalStore();

        /// <summary>
        /// Credentials and region are ignored here. The SDK client uses them to sign and send
        /// requests, while this stub reads the local store.
        /// </summary>
        public AmazonCognitoIdentityProviderClient(AWSCredentials credentials, RegionEndpoint region)
        {
        }

        public Task<InitiateAuthResponse> InitiateAuthAsync(InitiateAuthRequest request, CancellationToken cancellationToken = default)
        {
            // Only REFRESH_TOKEN is handled. The real service also accepts flows such as
            // USER_PASSWORD_AUTH, which throw AmazonServiceException here.
            if (request.AuthFlow != AuthFlowType.REFRESH_TOKEN)
            {
                throw new AmazonServiceException($"Auth flow {request.AuthFlow} is not offered by the local sign-in service.");
            }
            string refreshToken = null;
            request.AuthParameters?.TryGetValue("REFRESH_TOKEN", out refreshToken);
            var tokens = _store.Refresh(refreshToken, request.ClientId) ?? throw new NotAuthorizedException("Invalid Refresh Token");
            return Task.FromResult(new InitiateAuthResponse
            {
                AuthenticationResult = new AuthenticationResultType { AccessToken = tokens.AccessToken, IdToken = tokens.IdToken, ExpiresIn = tokens.ExpiresIn, TokenType = "Bearer" },
                HttpStatusCode = HttpStatusCode.OK
            });
        }

        public Task<GetUserResponse> GetUserAsync(GetUserRequest request, CancellationToken cancellationToken = default)
        {
            var response = new GetUserResponse { HttpStatusCode = HttpStatusCode.OK };
            Authorised(request.AccessToken, (d, user) =>
            {
                response.Username = user.Username;
                response.UserAttributes = user.Attributes.Select(a => new AttributeType { Name = a.Key, Value = a.Value }).ToList();
            });
            return Task.FromResult(response);
        }

        public Task<UpdateUserAttributesResponse> UpdateUserAttributesAsync(UpdateUserAttributesRequest request, CancellationToken cancellationToken = default)
        {
            Authorised(request.AccessToken, (d, user) =>
            {
                foreach (var attribute in request.UserAttributes)
                {
                    user.Attributes[attribute.Name] = attribute.Value;
                }
            });
            return Task.FromResult(new UpdateUserAttributesResponse { HttpStatusCode = HttpStatusCode.OK });
        }

        public Task<DeleteUserResponse> DeleteUserAsync(DeleteUserRequest request, CancellationToken cancellationToken = default)
        {
            Authorised(request.AccessToken, CognitoLocalStore.RemoveUser);
            return Task.FromResult(new DeleteUserResponse { HttpStatusCode = HttpStatusCode.OK });
        }

        private void Authorised(string accessToken, Action<CognitoStoreData, CognitoStoredUser> change)
        {
            if (!_store.WithUser(accessToken, change))
            {
                throw new NotAuthorizedException("Access Token has expired or is invalid");
            }
        }
    }

    /// <summary>
    /// The SDK's AuthFlowType defines several flows; this stub has only REFRESH_TOKEN.
    /// </summary>
    public class AuthFlowType : ConstantClass
    {
        public static readonly AuthFlowType REFRESH_TOKEN = new AuthFlowType("REFRESH_TOKEN");

        public AuthFlowType(string value) : base(value)
        {
        }
    }
}
