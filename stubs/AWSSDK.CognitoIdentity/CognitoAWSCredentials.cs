// Stand-in for AWSSDK.CognitoIdentity's CognitoAWSCredentials: temporary AWS credentials for the identity pool, generated locally and renewed when they expire.
using System;
using System.Security.Cryptography;
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : RefreshingAWSCredentials
    {
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
        }

        protected override CredentialsRefreshState GenerateNewCredentials()
        {
            var credentials = new ImmutableCredentials(
                "ASIA" + Convert.ToHexString(RandomNumberGenerator.GetBytes(8)),
                Convert.ToBase64String(RandomNumberGenerator.GetBytes(30)),
                Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)));
            return new CredentialsRefreshState(credentials, DateTime.UtcNow.AddHours(1));
        }
    }
}
