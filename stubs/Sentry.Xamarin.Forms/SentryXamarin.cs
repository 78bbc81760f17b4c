// Stand-in for Sentry's Xamarin SDK (Sentry.Xamarin.Forms, namespace Sentry): Init takes the options; with a DSN
// set it reports each unhandled exception as an event, kept in Events and written to standard error.
using System;
using System.Collections.Generic;

namespace Sentry
{
    public class SentryXamarinOptions
    {
        public string Dsn { get; set; }
        public string Environment { get; set; }
        public bool XamarinFormsIntegration { get; internal set; }
    }

    public static class SentryXamarinOptionsExtensions
    {
        public static void AddXamarinFormsIntegration(this SentryXamarinOptions options)
        {
            options.XamarinFormsIntegration = true;
        }
    }

    public static class SentryXamarin
    {
        public static SentryXamarinOptions Options { get; private set; }

        /// <summary>Events reported so far (exception text with the environment).</summary>
        public static readonly List<string> Events = new List<string>();

        public static IDisposable Init(Action<SentryXamarinOptions> configureOptions)
        {
            var options = new SentryXamarinOptions();
            configureOptions(options);
            Options = options;
            if (string.IsNullOrEmpty(options.Dsn))
                return new Subscription(null);

            UnhandledExceptionEventHandler handler = (s, e) =>
            {
                var report = $"[{options.Environment}] {e.ExceptionObject}";
                lock (Events)
                    Events.Add(report);
                Console.Error.WriteLine("Sentry event: " + report);
            };
            AppDomain.CurrentDomain.UnhandledException += handler;
            return new Subscription(handler);
        }

        sealed class Subscription : IDisposable
        {
            UnhandledExceptionEventHandler _handler;

            public Subscription(UnhandledExceptionEventHandler handler)
            {
                _handler = handler;
            }

            public void Dispose()
            {
                if (_handler != null)
                    AppDomain.CurrentDomain.UnhandledException -= _handler;
                _handler = null;
            }
        }
    }
}
