// Stand-in for Amazon.Extensions.CognitoAuthentication's CognitoUser and CognitoUserPool: the app only constructs them, so they hold what they are given.
using Amazon.CognitoIdentityProvider;

namespace Amazon.Extensions.CognitoAuthentication
{
    public class CognitoUserPool
    {
        public CognitoUserPool(string poolID, string clientID, IAmazonCognitoIdentityProvider provider)
        {
            PoolID = poolID;
            ClientID = clientID;
            Provider = provider;
        }

        public string PoolID { get; }
        public string ClientID { get; }
        public IAmazonCognitoIdentityProvider Provider { get; }
    }

    public class CognitoUser
    {
        public CognitoUser(string userID, string clientID, CognitoUserPool pool, IAmazonCognitoIdentityProvider provider)
        {
            UserID = userID;
            ClientID = clientID;
            UserPool = pool;
            Provider = provider;
        }

        public string UserID { get; }
        public string ClientID { get; }
        public CognitoUserPool UserPool { get; }
        public IAmazonCognitoIdentityProvider Provider { get; }
    }
}
