// Stand-in for AWSSDK.CognitoIdentityProvider's request, response and error types (Amazon.CognitoIdentityProvider.Model) that the app uses.
using System.Collections.Generic;
using Amazon.Runtime;

namespace Amazon.CognitoIdentityProvider.Model
{
    public class AttributeType
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class InitiateAuthRequest
    {
        public AuthFlowType AuthFlow { get; set; }
        public Dictionary<string, string> AuthParameters { get; set; } = new Dictionary<string, string>();
        public string ClientId { get; set; }
    }

    public class AuthenticationResultType
    {
        public string AccessToken { get; set; }
        public string IdToken { get; set; }
        public string RefreshToken { get; set; }
        public int ExpiresIn { get; set; }
        public string TokenType { get; set; }
    }

    public class InitiateAuthResponse : AmazonWebServiceResponse
    {
        public AuthenticationResultType AuthenticationResult { get; set; }
    }

    public class GetUserRequest
    {
        public string AccessToken { get; set; }
    }

    public class GetUserResponse : AmazonWebServiceResponse
    {
        public string Username { get; set; }
        public List<AttributeType> UserAttributes { get; set; } = new List<AttributeType>();
    }

    public class UpdateUserAttributesRequest
    {
        public string AccessToken { get; set; }
        public List<AttributeType> UserAttributes { get; set; } = new List<AttributeType>();
    }

    public class UpdateUserAttributesResponse : AmazonWebServiceResponse
    {
    }

    public class DeleteUserRequest
    {
        public string AccessToken { get; set; }
    }

    public class DeleteUserResponse : AmazonWebServiceResponse
    {
    }

    public class NotAuthorizedException : AmazonServiceException
    {
        public NotAuthorizedException(string message)
            : base(message, ErrorType.Sender, "NotAuthorizedException", null, System.Net.HttpStatusCode.BadRequest)
        {
        }
    }
}
