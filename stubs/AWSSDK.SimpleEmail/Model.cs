// Stand-in for AWSSDK.SimpleEmail's message types (Amazon.SimpleEmail.Model) that the contact page builds.
using System.Collections.Generic;
using Amazon.Runtime;

namespace Amazon.SimpleEmail.Model
{
    public class SendEmailRequest
    {
        public string Source { get; set; }
        public Destination Destination { get; set; }
        public Message Message { get; set; }
    }

    public class SendEmailResponse : AmazonWebServiceResponse
    {
        public string MessageId { get; set; }
    }

    public class Destination
    {
        /// <summary>
        /// Only To addresses exist here; the SDK's Destination also has CcAddresses and
        /// BccAddresses.
        /// </summary>
        public List<string> ToAddresses { get; set; } = new List<string>();
    }

    public class Message
    {
        public Content Subject { get; set; }
        public Body Body { get; set; }
    }

    public class Body
    {
        public Content Text { get; set; }
    }

    public class Content
    {
        public Content()
        {
        }

        public Content(string data)
        {
            Data = data;
        }

        public string Charset { get; set; }
        public string Data { get; set; }
    }
}
