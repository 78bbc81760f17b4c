// Stand-in for AWSSDK.SimpleEmail's AmazonSimpleEmailServiceClient: SendEmail writes each message as a JSON file into the mail folder (COMBINEDAPP_MAIL_DIR) instead of sending it.
using System;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.SimpleEmail.Model;

namespace Amazon.SimpleEmail
{
    public class AmazonSimpleEmailServiceClient : IDisposable
    {
        /// <summary>
        /// Credentials and region are ignored, whereas the SDK client signs each request with them
        /// and sends it to that region's endpoint.
        /// </summary>
        public AmazonSimpleEmailServiceClient(AWSCredentials credentials, RegionEndpoint region)
        {
        }

        public static string MailDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("COMBINEDAPP_MAIL_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    var root = Environment.GetEnvironmentVariable("COMBINEDAPP_APPDATA");
                    dir = Path.Combine(string.IsNullOrEmpty(root) ? Path.GetTempPath() : root, "sent-mail");
                }
                return dir;
            }
        }

        public async Task<SendEmailResponse> SendEmailAsync(SendEmailRequest request, CancellationToken cancellationToken = default)
        {
            var messageId = Guid.NewGuid().ToString();
            var sent = DateTime.UtcNow;
            // Charset is dropped and nothing is checked, whereas SES returns an error when the
            // source, destination or message is missing.
            var mail = new
            {
                MessageId = messageId,
                Date = sent,
                request.Source,
                ToAddresses = request.Destination?.ToAddresses,
                Subject = request.Message?.Subject?.Data,
                TextBody = request.Message?.Body?.Text?.Data
            };
            Directory.CreateDirectory(MailDirectory);
            var file = Path.Combine(MailDirectory, $"{sent:yyyyMMdd-HHmmssfff}-{messageId}.json");
            await File.WriteAllTextAsync(file, JsonSerializer.Serialize(mail, new JsonSerializerOptions { WriteIndented = true }), cancellationToken);
            return new SendEmailResponse { MessageId = messageId, HttpStatusCode = HttpStatusCode.OK };
        }

        public void Dispose()
        {
        }
    }
}
