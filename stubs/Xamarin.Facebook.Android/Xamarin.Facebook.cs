// Stand-in for the Facebook SDK's callback manager (Xamarin.Facebook.Android, namespace Xamarin.Facebook): activity
// results go to the callbacks registered for their request code; none is registered here, so each result is
// kept in Received and reported as not handled.
using System.Collections.Generic;
using Android.Content;

namespace Xamarin.Facebook
{
    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();

        sealed class CallbackManager : ICallbackManager
        {
            /// <summary>No Facebook login or share callback is ever registered, so no result is handled.</summary>
            public bool OnActivityResult(int requestCode, int resultCode, Intent data)
            {
                lock (Received)
                    Received.Add((requestCode, resultCode, data));
                return false;
            }
        }

        /// <summary>Every activity result passed to a callback manager, in order.</summary>
        public static readonly List<(int RequestCode, int ResultCode, Intent Data)> Received = new List<(int, int, Intent)>();
    }
}
