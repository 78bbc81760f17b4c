// Stand-in for AWSSDK.CognitoIdentity's GetId request and response (Amazon.CognitoIdentity.Model).
using Amazon.Runtime;

namespace Amazon.CognitoIdentity.Model
{
    public class GetIdRequest
    {
        public string IdentityPoolId { get; set; }
    }

    public class GetIdResponse : AmazonWebServiceResponse
    {
        public string IdentityId { get; set; }
    }
}
