/*
 * Backs a contact-support screen that checks the typed reply address as it changes and sends the
 * user's message by email through Amazon SES. The entry, message and error flag are bindable
 * properties raised through SetProperty. TextChangedCommand recomputes the error flag from the
 * entry text. SendCommand gets Cognito identity-pool credentials, builds a plain-text body from
 * the form, the user's profile, version info, device token and the tail of a found log file, then
 * sends it. Failures show a toast and are reported to App Center.
 */
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using Amazon.SimpleEmail;
using Amazon.SimpleEmail.Model;
using CombinedApp.Extensions;
using CombinedApp.Helpers;
using CombinedApp.Resources;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CombinedApp.ViewModels
{
    public class ContactPageViewModel : ViewModelBase
    {

        private string _editorText;
        private string _emailEntryText;
        private bool _emailAddressHasError;


        /// <summary>
        /// Each read of the property builds a new command object around the same handler.
        /// </summary>
        public DelegateCommand SendCommand => new DelegateCommand(ExecuteSendCommand);

        public DelegateCommand TextChangedCommand => new DelegateCommand(ExecuteTextChangedCommand);

        private void ExecuteTextChangedCommand()
        {
            // Accepts a dotted local part, then either a domain ending in a label of 2 or more letters or
            // a dotted four-part numeric address.
            var patternEmail = "^[\\w!#$%&'*+\\-/=?\\^_`{|}~]+(\\.[\\w!#$%&'*+\\-/=?\\^_`{|}~]+)*@((([\\-\\w]+\\.)+[a-zA-Z]{2,})|(([0-9]{1,3}\\.){3}[0-9]{1,3}))$";


            // An empty or null entry clears the error, so the field is not flagged before the user
            // has typed anything.
            if (string.IsNullOrEmpty(EmailEntryText))
            {
                EmailAddressHasError = false;
            }
            else
            {
                EmailAddressHasError = !Regex.IsMatch(EmailEntryText, patternEmail);
            }
        }


        public string EmailEntryText
        {
            get => _emailEntryText;
            set => SetProperty(ref _emailEntryText, value);
        }

        public bool EmailAddressHasError
        {
            get => _emailAddressHasError;
            set => SetProperty(ref _emailAddressHasError, value);
        }

        public string EditorText
        {
            get => _editorText;
            set => SetProperty(ref _editorText, value);
        }

        /// <summary>
        /// Runs as async void from the command, so every exception is caught here rather than
        /// returned to the caller.
        /// </summary>
        private async void ExecuteSendCommand()
        {
            try
            {
                // Both using blocks dispose the credentials and the client once the send attempt
                // ends.
                using (var credentials = new CognitoAWSCredentials(Constants.AwsIdentityPoolId, Constants.CognitoIdentityRegion))
                using (var client = new AmazonSimpleEmailServiceClient(credentials, Constants.CognitoIdentityRegion))
                {
                    if (credentials != null)
                    {
                        // GetContentData runs while this request is built, before the inner try,
                        // so an error reading or serializing the body reaches the outer catch
                        // blocks.
                        var sendRequest = new SendEmailRequest
                        {
                            Source = "guide-sender@mailer.example",
                            Destination = new Destination { ToAddresses = new List<string> { "support-inbox@mailer.example" } },
                            Message = new Message
                            {
                                Subject = new Content("MicroGuide - Contact Support"),
                                Body = new Body
                                {
                                    Text = new Content
                                    {
                                        Charset = "UTF-8",
                                        Data = GetContentData()
                                    }
                                }
                            }
                        };
                        try
                        {
                            // The busy flag is raised before the network call and is cleared in
                            // finally whether or not the send succeeds.
                            IsBusy = true;
                            await client.SendEmailAsync(sendRequest);
                            // The page is left only after the send returns without throwing, and
                            // the success toast is posted on the main thread after that.
                            await NavigationService.GoBackAsync();
                            await Device.InvokeOnMainThreadAsync(() => ToastHelper.SendMessage("Message Sent"));
                        }
                        catch (Exception ex)
                        {
                            await Device.InvokeOnMainThreadAsync(() => ToastHelper.SendError("Message failed to send please try again"));
                            // Sends failures are reported with their own label, distinct from the
                            // credential and general failures below.
                            Crashes.TrackError(ex, new Dictionary<string, string> { { "Email Failed to send", "" } });
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    }
                }
            }
            catch (HttpErrorResponseException rex)
            {
                await Device.InvokeOnMainThreadAsync(() => ToastHelper.SendError("Cannot send message. Please try again later."));
                Crashes.TrackError(rex, new Dictionary<string, string> { { "Credentials failed to return", "" } });
            }
            catch (Exception ex)
            {
                await Device.InvokeOnMainThreadAsync(() => ToastHelper.SendError("Cannot send message. Please try again later."));
                Crashes.TrackError(ex, new Dictionary<string, string> { { "Send to support failed", "" } });
            }
        }


        private string GetContentData()
        {
            var stringBuilder = new StringBuilder();
            // Searches the app data directory and all subdirectories for files with that exact
            // name.
            var logFiles = GetAllFiles(FileSystem.AppDataDirectory, "nlog.log");

            stringBuilder.AppendLine("APP NAME: " + AppName.MG.DescriptionAttr() + ", " );
            stringBuilder.AppendLine("EMAIL: " + EmailEntryText + ", ");
            stringBuilder.AppendLine("MESSAGE: " + EditorText + ", ");
            stringBuilder.AppendLine("VERSION INFO " + VersionTracking.CurrentVersion + " BUILD:" + VersionTracking.CurrentBuild);
            // The profile is serialized with the app's server JSON settings, while the
            // subscriptions below use the default settings.
            stringBuilder.AppendLine("PROFILE: " + JsonConvert.SerializeObject(App.UserProfile, Formatting.Indented, App.ServerProfileJsonSettings));
            stringBuilder.AppendLine("SUBSCRIPTIONS: " + JsonConvert.SerializeObject(App.UserProfile.SnsSubscriptions, Formatting.Indented));
            stringBuilder.AppendLine("DEVICE TOKEN: " + App.DeviceToken);

            if (logFiles.Any())
            {
                stringBuilder.AppendLine("ACTIVITY LOG:");
                // Only the first file found is read, even when several match.
                var logText = File.ReadAllText(logFiles.First());
                // Keeps at most the last 100000 characters, for example a 150000-character log is
                // read from index 50000 for 100000 characters, and a 500-character log is kept
                // whole.
                stringBuilder.AppendLine(logText.Substring(Math.Max(0, logText.Length - 100000), Math.Min(logText.Length, 100000)));
            }

            return stringBuilder.ToString();
        }

        public ContactPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            Title = AppResources.ContactSupport;
        }

        private IEnumerable<string> GetAllFiles(string path, string searchPattern)
        {
            // Union merges this directory's matches with the recursive results and drops duplicate
            // paths.
            return Directory.EnumerateFiles(path, searchPattern).Union(
                Directory.EnumerateDirectories(path).SelectMany(d =>
                {
                    try
                    {
                        return GetAllFiles(d, searchPattern);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // An UnauthorizedAccessException from the recursive call gives no files
                        // for that branch, and the search goes on with the other subdirectories.
                        return Enumerable.Empty<string>();
                    }
                }));
        }


    }
}
