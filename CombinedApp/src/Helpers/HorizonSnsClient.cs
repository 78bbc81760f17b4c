using Amazon.CognitoIdentity;
using Amazon.Runtime;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using CombinedApp.ApiClient.Polly;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CombinedApp.Helpers
{
    /// <summary>
    /// Keeps the device's push subscriptions in step with the general topic and per-organisation
    /// topics. Subscription ARNs are stored in App.UserProfile.SnsSubscriptions keyed by
    /// organisation short code, so a later unsubscribe can find them.
    /// </summary>
    public sealed class HorizonSnsClient : IHorizonSnsService
    {
        private INetworkService _networkService;

        public HorizonSnsClient(INetworkService networkService)
        {
            _networkService = networkService;
        }

        /// <summary>
        /// Subscribes the specified mo.
        /// </summary>
        /// <param name="moShortCode">The mo shortcode.</param>
        public async Task SubscribeToMoTopic(string moShortCode)
        {
            // A null short code is ignored silently. An empty string still goes through and builds
            // a topic ARN from it.
            if (moShortCode == null)
            {
                return;
            }

            // Without a device token there is no platform endpoint to subscribe, so nothing
            // happens until the platform has issued one.
            if (!string.IsNullOrEmpty(App.DeviceToken))
            {
                // Runs before the try block; ValidateEndpointArn catches and logs its own
                // failures, so a failed create leaves EndpointArn empty and the check below skips
                // the subscribe.
                await ValidateEndpointArn().ConfigureAwait(false);

                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet && !string.IsNullOrEmpty(App.EndpointArn))
                    {
                        // Up to 3 retries spaced 1 second apart. A result that arrives without
                        // throwing is returned even when its status is not OK.
                        var subResult = await _networkService.WaitAndRetry(async () => await SubscribeAsync(Constants.GetMoTopicArn(moShortCode), "application", App.EndpointArn), i => TimeSpan.FromSeconds(1), 3);

                        // The profile only records subscriptions the service confirmed. A failed
                        // attempt leaves any earlier ARN for this short code in place.
                        if (subResult.HttpStatusCode == System.Net.HttpStatusCode.OK)
                        {
                            //add subscription to user profile
                            App.UserProfile.SnsSubscriptions[moShortCode] = subResult.SubscriptionArn;
                        }
                        else
                        {
                            // A non-OK status is written to the console only and not sent to App
                            // Center, unlike the exception path below.
                            Console.WriteLine(@"subResult.HttpStatusCode: " + subResult.HttpStatusCode);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(@"SNS Exception Subscribe: " + e);
                    Crashes.TrackError(e, new Dictionary<string, string> { { "SNS Exception - MoTopic", "ShortCode: "+moShortCode } });
                }
            }
        }

        /// <summary>
        /// Creates the platform endpoint when the app holds a device token but no endpoint ARN,
        /// e.g. after app data was cleared. It does nothing once an ARN is held, so a stale ARN is
        /// never checked or replaced here.
        /// </summary>
        private static async Task ValidateEndpointArn()
        {
            if (string.IsNullOrEmpty(App.EndpointArn) && !string.IsNullOrEmpty(App.DeviceToken))
            {
                var request = new CreatePlatformEndpointRequest
                {
                    Token = App.DeviceToken,
                    PlatformApplicationArn = Constants.ApplicationArn
                };
                try
                {
                    //in case the user clears the App data
                    var response = await CreatePlatformEndpointAsync(request).ConfigureAwait(false);
                        // Set in memory and in Preferences so the endpoint survives a restart and
                        // the next call skips creation.
                        App.EndpointArn = response.EndpointArn;

                        //store it in the preferences
                        Preferences.Set("endpointArn", response.EndpointArn);
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(@"SNS Exception ValidateEndpointArn: " + e);
                    Crashes.TrackError(e);
                }
            }
        }

        /// <summary>
        /// Removes the subscription recorded for this short code.
        /// </summary>
        public async Task UnsubscribeFromMoTopic(string moShortCode)
        {
            try
            {
                // The indexer throws KeyNotFoundException when the short code was never recorded.
                // The catch below logs that as an SNS exception rather than treating it as "not
                // subscribed".
                if (Connectivity.NetworkAccess == NetworkAccess.Internet && App.UserProfile.SnsSubscriptions[moShortCode] != null)
                {
                    var unsubResult = await _networkService.WaitAndRetry(async () => await UnsubscribeAsync(new UnsubscribeRequest
                    {
                        SubscriptionArn = App.UserProfile.SnsSubscriptions[moShortCode]
                    }), i => TimeSpan.FromSeconds(1), 3);

                    // On a non-OK status the entry stays in the profile, so a later call retries
                    // with the same ARN.
                    if (unsubResult.HttpStatusCode != System.Net.HttpStatusCode.OK)
                    {
                        Console.WriteLine("SNS ERROR unsubscribe: "+ unsubResult.HttpStatusCode);
                        Crashes.TrackError(new Exception(), new Dictionary<string, string>() { { "SNS Exception", $"Unsubscribe MoTopic - ShortCode:{moShortCode} Error code:{unsubResult.HttpStatusCode}" } });
                        //log to appcenter
                        return;
                    }

                    // Removed only after a confirmed OK, which keeps the profile from forgetting a
                    // subscription that still exists.
                    App.UserProfile.SnsSubscriptions.Remove(moShortCode);
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(@"SNS Exception Unsubscribe: " + e);
                Crashes.TrackError(e,new Dictionary<string, string> { { "SNS Exception", "Unsubscribe MoTopic" } });
            }
        }

        /// <summary>
        /// Subscribes the endpoint to the general topic shared by all devices. Nothing is stored in
        /// the profile, so this can be called repeatedly.
        /// </summary>
        public async Task SubscribeToCoreTopic()
        {
            if (!string.IsNullOrEmpty(App.DeviceToken))
            {
                await ValidateEndpointArn().ConfigureAwait(false);

                try
                {
                    // Unlike the per-organisation path, EndpointArn is not checked for empty here.
                    // If endpoint creation failed, the subscribe is attempted with an empty
                    // endpoint and its failure is caught below.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        var coreSubResult = await _networkService.WaitAndRetry(async () => await SubscribeAsync(Constants.GetCoreTopicArn(), "application", App.EndpointArn), i => TimeSpan.FromSeconds(1), 3);

                        if (coreSubResult.HttpStatusCode != System.Net.HttpStatusCode.OK)
                        {
                            Console.WriteLine(@"coreSubResult.HttpStatusCode: " + coreSubResult.HttpStatusCode);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(@"SNS Exception Subscribe: " + e);
                    Crashes.TrackError(e, new Dictionary<string, string> { { "SNS Exception", "CoreTopic" } });
                }
            }
        }

        #region SimpleNotificationService
        /// <summary>
        /// Initiates the asynchronous execution of the CreatePlatformEndpoint operation.
        /// </summary>
        /// <param name="request">Container for the necessary parameters to execute the CreatePlatformEndpoint operation on AmazonSimpleNotificationServiceClient.</param>
        /// <param name="cancellationToken">
        ///     A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        ///
        /// <returns>The task object representing the asynchronous operation.</returns>
        private static async Task<CreatePlatformEndpointResponse> CreatePlatformEndpointAsync(CreatePlatformEndpointRequest request,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Each call builds fresh Cognito credentials and an SNS client and disposes both, so
            // no client is shared between calls.
            using (var credentials = new CognitoAWSCredentials(Constants.AwsIdentityPoolId, Constants.CognitoIdentityRegion))
            {
                using (var snsClient = new AmazonSimpleNotificationServiceClient(credentials, Constants.SnsRegionEndpoint))
                {
                    // Blocks on the SDK task inside an async method. The caller's await only
                    // resumes after the request has completed on this thread.
                    return snsClient.CreatePlatformEndpointAsync(request, cancellationToken).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
        }
        /// <summary>
        /// Initiates the asynchronous execution of the Subscribe operation.
        /// 
        ///<seealso href="https://docs.aws.amazon.com/goto/WebAPI/sns-2010-03-31/Subscribe">REST API
        ///         Reference for Subscribe Operation</seealso>
        ///
        /// </summary>
        /// <param name="topicArn"> The ARN of the topic you want to subscribe to. </param>
        /// <param name="protocol"> The protocol you want to use. Supported protocols include: </param>
        /// <param name="endpoint"> The endpoint that you want to receive notifications. Endpoints vary by
        /// protocol: </param>
        /// <param name="cancellationToken">
        ///     A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        ///
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<SubscribeResponse> SubscribeAsync(string topicArn, string protocol, string endpoint,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var credentials = new CognitoAWSCredentials(Constants.AwsIdentityPoolId, Constants.CognitoIdentityRegion))
            {
                using (var snsClient = new AmazonSimpleNotificationServiceClient(credentials, Constants.SnsRegionEndpoint))
                {
                    return snsClient.SubscribeAsync(topicArn, protocol, endpoint, cancellationToken).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// Initiates the asynchronous execution of the Subscribe operation.
        /// 
        ///<seealso href="https://docs.aws.amazon.com/goto/WebAPI/sns-2010-03-31/Subscribe">REST API
        ///         Reference for Subscribe Operation</seealso>
        ///
        /// </summary>
        /// <param name="request">Container for the necessary parameters to execute the Subscribe operation on AmazonSimpleNotificationServiceClient.</param>
        /// <param name="cancellationToken">
        ///     A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        ///
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<SubscribeResponse> SubscribeAsync(SubscribeRequest request,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var credentials = new CognitoAWSCredentials(Constants.AwsIdentityPoolId, Constants.CognitoIdentityRegion))
            {
                using (var snsClient = new AmazonSimpleNotificationServiceClient(credentials, Constants.SnsRegionEndpoint))
                {
                    return snsClient.SubscribeAsync(request, cancellationToken).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// Initiates the asynchronous execution of the Unsubscribe operation.
        ///
        ///<seealso href="https://docs.aws.amazon.com/goto/WebAPI/sns-2010-03-31/Unsubscribe">REST API
        ///         Reference for Unsubscribe Operation</seealso>
        ///
        /// </summary>
        /// <param name="request">Container for the necessary parameters to execute the Unsubscribe operation on AmazonSimpleNotificationServiceClient.</param>
        /// <param name="cancellationToken">
        ///     A cancellation token that can be used by other objects or threads to receive notice of cancellation.
        /// </param>
        ///
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<UnsubscribeResponse> UnsubscribeAsync(UnsubscribeRequest request,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var credentials = new CognitoAWSCredentials(Constants.AwsIdentityPoolId, Constants.CognitoIdentityRegion))
            {
                using (var snsClient = new AmazonSimpleNotificationServiceClient(credentials, Constants.SnsRegionEndpoint))
                {
                    return snsClient.UnsubscribeAsync(request, cancellationToken).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
        }
        #endregion
    }
}
