// Stand-in for Xamarin.Essentials Browser, Launcher, Email and Share (Xamarin.Essentials): nothing opens on this host, so each request is printed and recorded in a public list (Browser.Opened, Launcher.Opened, Email.Composed, Share.Requests).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
        public FeatureNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException() { }
        public FeatureNotEnabledException(string message) : base(message) { }
        public FeatureNotEnabledException(string message, Exception innerException) : base(message, innerException) { }
    }

    static class Recorder
    {
        public static Task Record<T>(List<T> list, T item, string what)
        {
            // Only the add is locked. Code that reads Opened, Composed or Requests while requests
            // may arrive should lock the same list.
            lock (list) list.Add(item);
            Console.WriteLine($"[{what}] {item}");
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static List<Uri> Opened { get; } = new List<Uri>();

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));
        public static Task OpenAsync(Uri uri) => Recorder.Record(Opened, uri, "Browser");
    }

    public static class Launcher
    {
        public static List<Uri> Opened { get; } = new List<Uri>();

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));
        public static Task OpenAsync(Uri uri) => Recorder.Record(Opened, uri, "Launcher");
    }

    public enum EmailBodyFormat { PlainText, Html }

    public class EmailMessage
    {
        public EmailMessage() { }

        public EmailMessage(string subject, string body, params string[] to)
        {
            Subject = subject;
            Body = body;
            To = new List<string>(to ?? Array.Empty<string>());
        }

        public string Subject { get; set; }
        public string Body { get; set; }
        public EmailBodyFormat BodyFormat { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<string> Cc { get; set; } = new List<string>();
        public List<string> Bcc { get; set; } = new List<string>();

        public override string ToString() => $"To: {string.Join(";", To ?? new List<string>())} Subject: {Subject}";
    }

    public static class Email
    {
        public static List<EmailMessage> Composed { get; } = new List<EmailMessage>();

        /// <summary>
        /// Always completes. Xamarin.Essentials on a phone with no mail app throws
        /// FeatureNotSupportedException, which this stub never does.
        /// </summary>
        public static Task ComposeAsync(EmailMessage message) => Recorder.Record(Composed, message, "Email");
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }

        public override string ToString() => $"{Title} {Text} {Uri}".Trim();
    }

    public static class Share
    {
        public static List<ShareTextRequest> Requests { get; } = new List<ShareTextRequest>();

        public static Task RequestAsync(ShareTextRequest request) => Recorder.Record(Requests, request, "Share");
    }
}
