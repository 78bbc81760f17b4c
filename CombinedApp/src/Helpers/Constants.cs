/*
 * Holds the app's per-environment settings and fixed content. Most getters switch on the mutable
 * CurrentEnvironment each time they are read, so changing it moves API, auth, file, viewer, link
 * and push-topic values together. Some getters instead check Device.RuntimePlatform, or return the
 * LocalServer environment variable first when it is set. A few members are plain fields fixed when
 * the class is first initialized. The rest is static content: walkthrough screens,
 * terms-and-privacy HTML, and a privacy policy read from an embedded resource.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using Amazon;
using CombinedApp.Extensions;
using CombinedApp.Models;
using CombinedApp.Views;
using NLog;
using Plugin.Toast;
using Plugin.Toast.Abstractions;

using Xamarin.Essentials;
using Xamarin.Forms;


namespace CombinedApp.Helpers
{
    /// <summary>
    /// Every member is static and shared across the whole process, so assigning a mutable field
    /// here, such as CurrentEnvironment, changes the value for all callers at once.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// These two fields are mutable statics with no environment switch, so the same value
        /// applies in every environment.
        /// </summary>
        public static string AppCenteriOSKey = "YOUR_APPCENTER_IOS_KEY";
        public static string AppCenterAndroidKey = "YOUR_APPCENTER_ANDROID_KEY";

        public const int PinValidityDays = 30;
        /// <summary>
        /// ReadOnlyCollection wraps the list, so Add or Remove through this IList throws
        /// NotSupportedException instead of changing the supported set.
        /// </summary>
        public static readonly IList<string> SupportedLanguages = new ReadOnlyCollection<string>(new List<string> { "en", "es" });
        
        public const int TitleWeight = 10;
        public const int ContentWeight = 2;
        public const int CurrentPackageWeight = 5;
        public const string iOSAppDomainName = "com.example.guides";
        public const string AndroidAppDomainName = "com.example.guides.droid";


        /// <summary>
        /// Defaults to live. Getters that switch on it re-read it on every access, so reassigning
        /// it takes effect on the next read. CognitoSignInUrl is the exception: it is a field built
        /// once during type initialization.
        /// </summary>
        public static Environment CurrentEnvironment = Environment.live;

        /// <summary>
        /// Setting COMBINEDAPP_SERVER (e.g. "http://127.0.0.1:5080/", with the trailing slash): one
        /// local server that stands in for the API, file, link and sign-in hosts below. Unset, the
        /// environment's own hosts are used.
        /// </summary>
        public static string LocalServer => System.Environment.GetEnvironmentVariable("COMBINEDAPP_SERVER");

        /// <summary>
        /// Sentry is given no DSN here, which leaves it off; BuildAgent names the environment it
        /// reports under.
        /// </summary>
        public static string SentryDsn() => "";
        /// <summary>
        /// Uses the enum member's name, so the value is "live", "stage" or "test", and renaming a
        /// member changes what is reported.
        /// </summary>
        public static string BuildAgent => CurrentEnvironment.ToString();

        /// <summary>
        /// The identity side uses eu-west-2 while SNS below uses eu-west-1. The region in
        /// AwsIdentityPoolId's prefix matches this endpoint.
        /// </summary>
        public static RegionEndpoint CognitoIdentityRegion = RegionEndpoint.EUWest2;

        //AWS Profile Attribute List
        public static List<string> ProfileAttributeList = new List<string> {
            "custom:AreaOfPractice",
            "custom:Grade",
            "custom:Profession"
        };

        public static RegionEndpoint SnsRegionEndpoint = RegionEndpoint.EUWest1;


        /// <summary>
        /// The four platform-application ARNs, covering FCM and APNS in dev and prod.
        /// ApplicationArn picks one from the platform and whether the environment is live.
        /// </summary>
        public static string AwsSnsAppArnFcmDev = "arn:aws:sns:eu-west-1:000000000000:app/GCM/CombinedApp_FCM_Dev";
          public static string AwsSnsAppArnFcmProd = "arn:aws:sns:eu-west-1:000000000000:app/GCM/CombinedApp_FCM_Prod";
          public static string AwsSnsAppArnApnsDev = "arn:aws:sns:eu-west-1:000000000000:app/APNS_SANDBOX/CombinedApp_APNS_Dev";
          public static string AwsSnsAppArnApnsProd = "arn:aws:sns:eu-west-1:000000000000:app/APNS/CombinedApp_APNS_Prod";

        public static string AwsIdentityPoolId = "eu-west-2:YOUR_IDENTITY_POOL_ID";
        /// <summary>
        /// Ends in ':', so the topic builders append the environment prefix and topic name straight
        /// after it with no separator.
        /// </summary>
        public static string AwsSnsBase = "arn:aws:sns:eu-west-1:000000000000:";


        #region Walkthrough Screens
        /// <summary>
        /// Expression-bodied, so each read builds a fresh list. Changes a caller makes to the
        /// returned list or its items are gone on the next read.
        /// </summary>
        public static List<WalkthroughModel> WalkthroughItems => new List<WalkthroughModel>
        {   
            new WalkthroughModel
            {
                Title = "Welcome",
                Description = "Welcome to the brand new redesign of MicroGuide. Please let us take a few seconds to walk you through what's changed.",
                IconFilename = "walkthrough_icon_1.png"
            },
            new WalkthroughModel
            {
                Title = "Sign In",
                Description = "If you choose to Sign In using your Google, Facebook or Apple credentials all your guidance sets and settings will automatically move with you to your next device. " +
                "We never access or retain any of this information at any time.",
                IconFilename = "walkthrough_icon_2.png"
            },
            new WalkthroughModel
            {
                Title = "Tools",
                Description = "Look for the Tools option when a guide is loaded. Here you can access Drugs, Calculators and other useful functions for your selected guide.",
				IconFilename = "walkthrough_icon_3.png",
				FormattedDescription = new FormattedString 
				{ 
					Spans = {
						new Span
						{
							// Joined together, the three spans give exactly the Description text
							// above, with only the middle span in bold. Edit both together so the
							// formatted and plain forms keep saying the same thing.
							Text = "Look for the Tools option when a guide is loaded. Here you can access "
						},
						new Span
						{
							Text = "Drugs, Calculators ",
							FontAttributes = FontAttributes.Bold
						},
						new Span
						{
							Text = "and other useful functions for your selected guide."
						}
					}
				}
				,
				IsFormatted = true
			},
            new WalkthroughModel
            {
                Title = "Switch Guides",
                Description = "Tap the 'Switch Guides' button from any page to go directly to your My Guides list to change guidance sets.",
                IconFilename = "walkthrough_icon_4.png"
            },
            new WalkthroughModel
            {
                Title = "Help and Support",
                Description = "You can access Help and Support at any time by going to the ‘About’ page in the app menu.",
                IconFilename = "walkthrough_icon_5.png"
            },
            new WalkthroughModel
            {
                Title = "Walkthrough Complete",
                Description = "Get started using MicroGuide",
                IsLastScreen = true
            }
        };
        #endregion

        #region Cognito

		/// <summary>
		/// Stage and test return the same hosted domain. The default branch runs only for an
		/// Environment value outside the three declared members, such as a cast integer.
		/// </summary>
		public static string CognitoAuthDomain
		{
			get
			{
				switch (CurrentEnvironment)
				{
					case Environment.live:
						return "auth.guides.example";
					case Environment.stage:
						return "YOUR_TEST_DOMAIN.auth.eu-west-2.amazoncognito.com";
					case Environment.test:
						return "YOUR_TEST_DOMAIN.auth.eu-west-2.amazoncognito.com";
					default:
						return "auth.dev-guides.example";
				}
			}
		}

		/// <summary>
		/// Follows the same switch as CognitoAuthDomain: stage and test share one pool id, and live
		/// and the default each have their own.
		/// </summary>
		public static string CognitoAuthPoolId
		{
			get
			{
				switch (CurrentEnvironment)
				{
					case Environment.live:
						return "eu-west-2_LIVE_POOL_ID";
					case Environment.stage:
						return "eu-west-2_TEST_POOL_ID";
					case Environment.test:
						return "eu-west-2_TEST_POOL_ID";
					default:
						return "eu-west-2_DEV_POOL_ID";
				}
			}
		}

		/// <summary>
		/// Stage and test share a client id. Because CognitoSignInUrl is built once, it captures
		/// whichever id this getter returns at type initialization.
		/// </summary>
		public static string CognitoClientId
		{
			get
			{
				switch (CurrentEnvironment)
				{
					case Environment.live:
						return "YOUR_LIVE_CLIENT_ID";
					case Environment.stage:
						return "YOUR_TEST_CLIENT_ID";
					case Environment.test:
						return "YOUR_TEST_CLIENT_ID";
					default:
						return "YOUR_DEV_CLIENT_ID";
				}
			}
		}


		/// <summary>
		/// Both callback properties below build on this value, appending the fixed "oauth2redirect"
		/// path rather than either data-path constant.
		/// </summary>
		public const string CognitoCallbackUrlDomain = "com.googleusercontent.apps.YOUR_GOOGLE_CLIENT_ID";
		public const string CognitoCallbackUrlDataPath = "/oauthRedirect";
		public const string CognitoLogoutUrlDataPath = "/oauthLogoutRedirect";
		//oauth2redirect - this is fixed not dynamically
		public const string CognitoResponseType = "code";
		/// <summary>
		/// CognitoSignInUrl writes "code" and "form_post" literally instead of reading these two
		/// constants, so changing the constants does not change that URL.
		/// </summary>
		public const string CognitoResponseMode = "form_post";

		/// <summary>
		/// A static field, so it is evaluated once during type initialization. Field initializers
		/// run in textual order, so CurrentEnvironment is still live at that point and LocalServer
		/// is read only once. Later changes to either do not show up here, unlike the getters
		/// around it.
		/// </summary>
		public static string CognitoSignInUrl = $"{CognitoAuthUrl}login?client_id={CognitoClientId}&redirect_uri={CognitoCallbackUrlEscaped}&scope={CognitoScope}&response_type=code&response_mode=form_post";

		/// <summary>
		/// Base address of the hosted sign-in pages and their token endpoint, ending in '/'.
		/// </summary>
		public static string CognitoAuthUrl => LocalServer ?? $"https://{CognitoAuthDomain}/";
		public static string CognitoTokenUrl => $"{CognitoAuthUrl}oauth2/token";

		public static string CognitoCallbackUrlEscaped
		{
			// for iOS: "$(PRODUCT_BUNDLE_IDENTIFIER):/$(CALLBACK_PATH)",
			get
			{
				// "%3A%2F" is the percent-encoding of ":/", so this is CognitoCallbackUrl in a
				// form that can sit inside the redirect_uri query parameter.
				return $"{CognitoCallbackUrlDomain}%3A%2Foauth2redirect";
			}
		}

		public static string CognitoCallbackUrl
		{
			// for iOS: "$(PRODUCT_BUNDLE_IDENTIFIER):/$(CALLBACK_PATH)",
			get
			{
				// The unescaped twin of CognitoCallbackUrlEscaped. Both hard-code the same path,
				// so a change to one must be copied to the other.
				return $"{CognitoCallbackUrlDomain}:/oauth2redirect";
			}
		}

		/// <summary>
		/// The default branch returns the live bucket, not a test one. This getter ignores
		/// LocalServer.
		/// </summary>
		public static string S3Url
		{
			get
			{
				switch (CurrentEnvironment)
				{
					case Environment.live:
						return "https://live-rx-package-files.s3.amazonaws.com/";
					case Environment.stage:
						return "https://stage-rx-package-files.s3.amazonaws.com/";
					case Environment.test:
						return "https://test-rx-package-files.s3.amazonaws.com/";
					default:
						return "https://live-rx-package-files.s3.amazonaws.com/";
				}
			}
		}

		public static string CognitoScope
		{
			get
			{
				// In a query string '+' stands for a space, so this requests two scopes, openid
				// and the user-admin scope, when placed into the sign-in URL.
				return "openid+aws.cognito.signin.user.admin";
			}
		}
        #endregion


        //new arns have a letter in the MO shortcode, so we can't assume it's a number
        public static string GetMoTopicArn(string moShortCode)
        {
            // For example, in stage with code "AB1" this gives AwsSnsBase + "stage_mo_AB1". In
            // live the prefix is empty, giving AwsSnsBase + "mo_AB1". The code is inserted as
            // given, without validation.
            return $"{AwsSnsBase}{EnvironmentPrefix}mo_{moShortCode}";
        }


        public static string GetCoreTopicArn()
        {
            // Gives AwsSnsBase + "core" in live, "stage_core" in stage, and "test_core" in test or
            // any other value.
            return $"{AwsSnsBase}{EnvironmentPrefix}core";
        }


        public static string GetAppDisplayName() {
            // string.Contains here is ordinal and case-sensitive, so a package name with different
            // casing of that text returns the second name.
            if (AppInfo.PackageName.Contains("RxGuidelines"))
                return "RxGuidelines";
            else
                return "MicroGuide";
        }

		public static MetricModelType GetMetricModelTypeFromAppName(AppName appName)
		{
			// Parses the string from DescriptionAttr as a MetricModelType member name. Enum.Parse
			// is case-sensitive here and throws ArgumentException when no member matches.
			return (MetricModelType)(Enum.Parse(typeof(MetricModelType), appName.DescriptionAttr()));
		}
		

		// S3 file location
		public static string EnvirontmentCoreFilesZipUrl 
        {
            get 
            {
                if (LocalServer != null) return $"{LocalServer}files/corefiles.zip";
                return $"https://{CurrentEnvironment}-core-files.s3.eu-west-2.amazonaws.com/corefiles.zip";
			}
		}

		/// <summary>
		/// The prefix goes in front of SNS topic names. Live has none, stage uses "stage_", and
		/// test and any other value use "test_".
		/// </summary>
		public static string EnvironmentPrefix
        {
            get
            {
                switch (CurrentEnvironment)
                {
                    case Environment.live:
                        return "";
                    case Environment.stage:
                        return "stage_";
                    case Environment.test:
                        return "test_";
                    default:
                         return "test_";
                }
            }
        }



		public static string EnvironmentApiUrl
		{
			get
			{
				// When LocalServer is set, it replaces the whole base URL in every environment.
				// Each branch ends in '/', so callers can append relative paths directly.
				if (LocalServer != null) return LocalServer;
				switch (CurrentEnvironment)
				{
					case Environment.live:
                        return "https://YOUR_API_ID.execute-api.eu-west-2.amazonaws.com/lbmaster/";
					case Environment.stage:
						return "https://api.stage.guides.example/";
					case Environment.test:
						return "https://api.test.guides.example/";
					default:
						return "https://api.test.guides.example/";
				}
			}
		}

		/// <summary>
		/// This getter does not check LocalServer, so the viewer host follows CurrentEnvironment
		/// even when a local server is configured.
		/// </summary>
		public static string EnvironmentViewerUrl
		{
			get
			{
				switch (CurrentEnvironment)
				{
					case Environment.live:
						 return "https://viewer.guides.example/guide/";  
					case Environment.stage:
						return "https://viewer.stage.guides.example/guide/";
					case Environment.test:
						return "https://viewer.test.guides.example/guide/";
					default:
						return "https://viewer.test.guides.example/guide/";
				}
			}
		}

		/// <summary>
		/// Live and unknown values wait 180000 ms (three minutes); test and stage wait 60000 ms
		/// (one minute).
		/// </summary>
		public static int MetricsIntervalMilliseconds()
		{
			switch (CurrentEnvironment)
			{
				case Environment.live:
					return 180000;
				case Environment.test:
					return 60000;
				case Environment.stage:
					return 60000;
				default:
					return 180000;
			}
		}


        public static string ApplicationArn
        {
            get
            {
                // Device.RuntimePlatform is a string, so the cases compare against the platform
                // name constants.
                switch (Device.RuntimePlatform)
                {
                    case (Device.iOS):
					{
						// On iOS only live returns the production APNS ARN. Any other environment
						// breaks out of the switch and reaches the sandbox ARN returned at the
						// end.
						if (CurrentEnvironment == Environment.live)
						{
							return AwsSnsAppArnApnsProd;
						}
						break;
					}
					case (Device.Android):
                    {
						// Android uses the production FCM ARN in live and the dev FCM ARN
						// otherwise.
						if (CurrentEnvironment == Environment.live)
						{
							return AwsSnsAppArnFcmProd;
						}
						return AwsSnsAppArnFcmDev;
					}
                    default:
					{
						// Any platform other than iOS or Android gets the dev FCM ARN, whatever
						// the environment.
						return AwsSnsAppArnFcmDev;
					}
                }

                // Reached only through the iOS non-live break above; every other path has already
                // returned.
                return AwsSnsAppArnApnsDev;
            }
        }

        public static string GetAppDomainName
        {
            get
            {
                // Any platform that is not iOS gets the Android domain name.
                switch (Device.RuntimePlatform)
                {
                    case (Device.iOS):
                        {
                            return iOSAppDomainName;

                        }
                    case (Device.Android):
                        {
                            return AndroidAppDomainName;

                        }
                    default:
                        {
                            return AndroidAppDomainName;
                        }
                }
            }
        }

        public static string GetHtml(string page)
        {
            // The match is exact and case-sensitive. Any other value, including null, returns the
            // terms HTML.
            if (page == "PrivacyPolicy")
            {
                return GetPrivacyPolicy();
            }
            else
            {
                return TsAndCs;
            }
        }



		public static string BravivexRedirectUrl
		{
			get
			{
				if (LocalServer != null) return $"{LocalServer}partner/link/";
				switch (CurrentEnvironment)
				{
					case Environment.live:
						return "https://YOUR_LINK_API_ID.execute-api.eu-west-1.amazonaws.com/prod/v1/private/link/";
					case Environment.stage:
						return "https://api.staging.partner-link.example/migration/v1/private/link/";
					case Environment.test:
						return "https://api.dev.partner-link.example/migration/v1/private/link/";
					default:
						return "https://YOUR_LINK_API_ID.execute-api.eu-west-1.amazonaws.com/prod/v1/private/link/";
				}
			}
		}

		public static string BravivexApiKey
		{
			get
			{
				// The default branch returns the live key, matching BravivexRedirectUrl, whose
				// default is also the live link host.
				switch (CurrentEnvironment)
				{
					case Environment.live:
						return "YOUR_LIVE_API_KEY";
					case Environment.stage:
						return "YOUR_STAGE_API_KEY";
					case Environment.test:
						return "YOUR_TEST_API_KEY";
					default:
						return "YOUR_LIVE_API_KEY";
				}
			}
		}

		public static string GetBravivexAppLink
		{
			get
			{
				// Returns the store page for the running platform, and an empty string on any
				// other platform.
				switch (Device.RuntimePlatform)
				{
					case (Device.iOS):
						{
							return "https://apps.apple.com/app/id0000000000";

						}
					case (Device.Android):
						{
							return "https://play.google.com/store/apps/details?id=com.example.partnerapp";

						}
					default:
						{
							return "";
						}
				}
			}
		}


		#region Privacy Policy
		/// <returns>A HTML string ready for HTML Viewer to consume</returns>
		public static string GetPrivacyPolicy()
        {
			// Any platform that is not iOS, not only Android, uses the Droid resource prefix.
			var platform = Device.RuntimePlatform == Device.iOS ? "CombinedApp.iOS." : "CombinedApp.Droid.";

            // Resources are looked up in the assembly that defines AboutPage.
            var assembly = typeof(AboutPage).GetTypeInfo().Assembly;

			// Logs every manifest resource name on each call, before the lookup, which helps when
			// a resource name does not match.
			foreach (string a in assembly.GetManifestResourceNames())
				LogManager.GetLogger("Constants").Info("found resource: " + a);

            try
            {
				// GetManifestResourceStream returns null when the name is missing. StreamReader
				// then throws ArgumentNullException, which derives from ArgumentException, so the
				// catch below handles the missing platform resource.
				Stream privacy = assembly.GetManifestResourceStream($"{platform}Resources.PrivacyPolicyUK.html");
				string privacyHtml = "";
				using (var reader = new StreamReader(privacy))
				{
					privacyHtml = reader.ReadToEnd();
				}
                return privacyHtml;
			}
			catch (System.ArgumentException)
			{
				// Falls back to the resource name without a platform prefix. If that resource is
				// also missing, the exception from this second StreamReader escapes the method.
				Stream privacy = assembly.GetManifestResourceStream("CombinedApp.Resources.PrivacyPolicyUK.html");
				string privacyHtml = "";
				using (var reader = new StreamReader(privacy))
				{
					privacyHtml = reader.ReadToEnd();
				}
                return privacyHtml;
			}
        }
        #endregion

        /// <summary>
        /// An interpolated verbatim string, so double quotes are written doubled. Any brace added
        /// to this text would be read as an interpolation hole and must be doubled too. The
        /// stylesheet href is relative, so it resolves against whatever base URL the HTML viewer
        /// uses.
        /// </summary>
        public static string TsAndCs = $@"
    <html>
        <head>
        <meta name=""viewport"" content=""width=device-width, initial-scale=1.0, maximum-scale=4.0, user-scalable=yes"" />
        <link rel=""stylesheet"" type=""text/css"" href=""global/guide.css""></link>
        </head>
        <body>
            <p>The Terms of this User Agreement (this ""Agreement"") are entered into by and between Fernhill Health LTD (the ""Author"") and ""you,"" the user of this application, also known as ""MicroGuide"" (the ""App"").</p>
            <p>Access to and use of the App is provided subject to the terms and conditions set forth herein. By accessing and/or using the App, you hereby agree to these terms and conditions.</p>
            <p>THIS AGREEMENT CONTAINS WARRANTY DISCLAIMERS AND OTHER PROVISIONS THAT LIMIT THE AUTHOR’S LIABILITY TO YOU. PLEASE READ THESE TERMS AND CONDITIONS CAREFULLY AND IN THEIR ENTIRETY, AS USING AND/OR ACCESSING THE App CONSTITUTES ACCEPTANCE OF THESE TERMS AND CONDITIONS IN THEIR TOTALLITY. IF YOU DO NOT AGREE TO BE BOUND TO EACH AND EVERY TERM AND CONDITION SET FORTH HEREIN, PLEASE EXIT THE App IMMEDIATELY AND DO NOT USE OR ACCESS THE App. </p>
            <p>BY ACCESSING THIS App, YOU ACKNOWLEDGE AND AGREE THAT YOU HAVE READ AND UNDERSTOOD THESE TERMS AND CONDITIONS, AND THAT THE PROVISIONS, DISCLOSURES AND DISCLAIMERS SET FORTH HEREIN ARE FAIR AND REASONABLE.</p>
            <p>INFORMATION DISCLAIMER</p>
            <p>The data and all content (Information) set out in the App is not created by the Author or edited by the Author’s employees and, as a result, may not be attributed to the Author or the Author’s employees.</p>
            <p>The Information contained in this App is created and published by specific third parties and reflects the internal processes and procedures of that particular third party. </p>
            <p>Therefore, use of this App by any persons, including health professionals working within establishments not connected with the specific third party do so at their own risk, and the Author or the third party make no representations or guarantees as to the adequacy or completeness of any of the Information contained in this App, or the App's compatibility with any policies or procedures of other third parties, where this App is used by persons other than healthcare professionals directly employed by the specific third party. </p>
            <p>The App is intended as a support tool for health professionals and is provided for reference only. It does not take into account the individual circumstances of a patient and may not contain all the information you require. It should therefore not be used as the sole basis for prescribing any drugs or for the care of any patient. Updates may be released periodically and it is up to you to ensure that you are using the most up to date version available.</p>
            <p>Other than liability for death or personal liability arising out of negligence, the Author shall not be liable for any claims or losses arising from the use or misuse of the App, its contents and any omissions from its contents or otherwise. </p><br>
            <p>THIRD PARTY LINKS DISCLAIMER </p>
            <p>The App may, from time to time, contain links to third party web sites or content not created within the App. The Author or the specific third party that created Information within the App provides these links solely as a convenience to you and not as a guarantee, warranty, or recommendation. </p>
            <p>The Author is not responsible for the content of linked web sites and does not make any representations or warranties regarding the privacy practices of, or the content or accuracy of materials on, such third party websites. If you decide to access linked third-party web sites, you do so at your own risk.</p><br>
            <p>DISCLAIMER OF ALL WARRANTIES</p>
            <p>The Information made available in the App is provided on an ""AS IS"" and ""AS AVAILABLE"" basis without warranties of any kind, either express or implied, including, without limitation, warranties of title, non-infringement and implied warranties of merchantability or fitness for a particular purpose. Without limiting the generality of the foregoing, the Author makes no warranty, representation or guarantee as to the content, sequence, accuracy, timeliness or completeness of the Information, that the Information may be relied upon for any reason or that the Information will be uninterrupted or error free or that any defects can or will be corrected. </p>
            <p>Under no circumstances, as a result of your use of the App, will the Author be liable to you or to any other person for any direct, indirect, special, incidental, exemplary, consequential or other damages under any legal theory, including, without limitation, tort, contract, strict liability or otherwise.</p><br>
            <p>RESERVATION OF INTELLECTUAL PROPERTY RIGHTS</p>
            <p>The Author reserves any and all intellectual property rights in the App.</p><br>
            <p>INVALIDITY </p>
            <p>If any provision of this Agreement is held to be invalid or unenforceable in whole or in part in any jurisdiction, then that provision shall be deemed ineffective in such jurisdiction but shall have no effect on the enforceability of the remaining provisions.</p><br>
            <p>GOVERNING LAW, CONSENT TO JURISDICTION AND LIMITATION ON CLAIMS</p>
            <p>This Agreement and your use of the App shall be governed by and construed in accordance with the laws of England, and you thereby agree to submit to the jurisdiction of courts in England. You further agree that any claims or causes of action arising out of or related to this Agreement and the App, shall be filed within one (1) year after such claim or cause of action arose, or such claim or cause of action shall be forever barred.</p><br>
            <p>ENTIRE AGREEMENT </p>
            <p>You hereby acknowledge that this Agreement represents the entire understanding between you and the Author concerning your use of the App.</p><br>
            <p>MODIFICATION </p>
            <p>The Author may, in the Author’s sole and absolute discretion, modify the terms and conditions of this Agreement in whole or in party at any time for any reason without any notice to you, whether prior or otherwise. Such modified terms and conditions shall supersede these terms and conditions and shall become binding when published online on the App.</p><br>
            <p>WAIVER </p>
            <p>The Author’s failure to exercise or enforce any right or provision of this Agreement shall not be deemed to be a waiver of such right or provision.</p><br>
            <p><strong>PRIVACY POLICY</strong></p>
            <p>This privacy policy tells you how we look after your personal data when you use MicroGuide. </p>
            <p><strong><u>About us</u></strong></p>
            <p>Fernhill Health is a limited liability company incorporated in England and Wales with company number 00000000. whose registered office is at: 1 Example Street, Sampletown AB1 2CD, UK</p>
            <p>We collect, use and are responsible for certain personal information about you. When we do so we are regulated under the Data Protection Act 2018, the UK General Data Protection Regulation and the need to uphold the common law duty of confidentiality.</p>
            <p>We have appointed a Head of Information Governance who is the Data Protection Officer responsible for overseeing questions in relation to this privacy notice. </p>
            <p><strong><u>Contact details</u></strong></p>
            <p>Name or title of data privacy manager: Data Protection Officer 
            <p>Email address: dpo@fernhillhealth.example 
            <p>Postal address: 1 Example Street, Sampletown AB1 2CD</p><br>
            <p><strong><u>The purposes of processing</u></strong></p>
            <p>The purpose of MicroGuide is to provide knowledge support to clinicians and their teams. The App gives access to the published guidance from any Medical Organisation that subscribes to our service.</p>
            <p>Output iOS/Android; when edits are published they are automatically updated on both the apps and web version and are consumed by Clinicians who use the guidance of their hospital.</p><br>
            <p><strong><u>What we collect</u></strong></p>

            <p>When you download the app we collect your:</p>
            <ul>
            <li>Profession</li>
            <li>Practice</li>
            <li>Grade </li>
            <li>Organisation</li>
            </ul>

            <p><strong><u>The lawful basis of processing</u></strong></p>
            <p>The data protection lawful basis for us to process the personal data we collect when you download the app is UK GDPR Article 6(1)(a) in that you have provided it to us with your consent. </p>
            <p>If your Medical Organisation has provided us with your name and email address as a content editor, the data protection lawful basis for us to process is UK GDPR Article 6(1)(b) in that the Medical Organisation and Fernhill Health have entered into a contract for the provision of this product. There is no special category data collected on staff.</p><br>
            <p><strong><u>The recipients or categories of recipients of the personal data</u></strong></p>
            <p>There are a number of Fernhill Health subcontractors who are part of Provider Medical Organisation (DC-DP) contract and must conform to the same information governance rules as Fernhill Health does through separate specific contracts (DP-DP) with Fernhill Health. Fernhill Health have used or are using the following sub-contractors who access personal data under contract to Fernhill Health:
            <ul>
            <li>Email services</li>
            <li>Support function service</li>
            <li>Data hosting services</li>
            <li>Customer Relationship Management software tools</li>
            <li>Customer marketing software tools</li>
            <li>Financial Accounting software</li>
            <li>Analytics software tools</li>
            <li>Team collaboration software tools</li>
            <li>Product delivery software tools</li>
            </ul><br>
            <p><strong><u>The details of transfers of the personal data to any third countries or international organisations</u></strong></p>
            <p>Fernhill Health does not currently use any international sub-contractor that can process personal or special category data outside of the European Union. </p><br>
            <p><strong><u>The retention periods for the personal data</u></strong></p>
            <p>We retain the data that we collect when you download the app until you unsubscribe and uninstall the app.</p>
            <p>The rights available to individuals in respect of the processing</p>
            <p>To stop Fernhill Health processing your information when you have subscribed to one of our services simply unsubscribe and processing will stop from that date. You can also let us know by emailing support@guides-partner.example. </p>
            <p>For any other queries or concerns about Fernhill Health’s processing of your personal data please contact our Data Protection Officer at dpo@fernhillhealth.example </p><br>
            <p><strong><u>The right to lodge a complaint with a supervisory authority</u></strong></p>
            <p>You also have the right to lodge a complaint with a supervisory authority about the processing of your personal data. The supervisory authority in the UK is the Information Commissioner who may be contacted at https://ico.org.uk/concerns/. We would, however, appreciate the chance to deal with your concerns before you approach the ICO so please contact us, or the relevant data controller where we are acting as a data processor, in the first instance.</p>
        </body>
    </html>";


		/// <summary>
		/// Member names flow into strings through ToString, in BuildAgent and the core-files bucket
		/// host. Renaming a member changes those values, and the switches above send any value
		/// outside these three members to their default branch.
		/// </summary>
		public enum Environment
		{
			test,
			stage,
			live
		}
    }
}
