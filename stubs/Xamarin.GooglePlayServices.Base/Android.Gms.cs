// Stand-in for Play services Base/Tasks (Xamarin.GooglePlayServices.Base): Android.Gms.Common's availability check
// (the stand-in phone has Play services), Android.Gms.Tasks' Task/TaskCompletionSource, and
// Android.Gms.Extensions' await support for such a Task.
using System;
using System.Runtime.CompilerServices;
using Android.Content;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int ServiceInvalid = 9;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always answers Success whatever context is passed, unlike Play services, which reports
        /// the state of the services installed on the device.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => errorCode is ConnectionResult.ServiceMissing
            or ConnectionResult.ServiceVersionUpdateRequired or ConnectionResult.ServiceDisabled or ConnectionResult.ServiceInvalid;

        public string GetErrorString(int errorCode) => errorCode switch
        {
            ConnectionResult.Success => "SUCCESS",
            ConnectionResult.ServiceMissing => "SERVICE_MISSING",
            ConnectionResult.ServiceVersionUpdateRequired => "SERVICE_VERSION_UPDATE_REQUIRED",
            ConnectionResult.ServiceDisabled => "SERVICE_DISABLED",
            ConnectionResult.ServiceInvalid => "SERVICE_INVALID",
            _ => "UNKNOWN_ERROR_CODE(" + errorCode + ")"
        };
    }
}

namespace Android.Gms.Tasks
{
    /// <summary>A pending result from Play services; completed through its TaskCompletionSource.</summary>
    public sealed class Task : Java.Lang.Object
    {
        internal readonly System.Threading.Tasks.TaskCompletionSource<Java.Lang.Object> Source =
            new System.Threading.Tasks.TaskCompletionSource<Java.Lang.Object>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);

        internal Task()
        {
        }

        public bool IsComplete => Source.Task.IsCompleted;
        public bool IsSuccessful => Source.Task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion;
        /// <summary>
        /// Reading Result before completion blocks here until the task completes, whereas Play
        /// services' Task throws IllegalStateException when it is not yet complete.
        /// </summary>
        public Java.Lang.Object Result => Source.Task.Result;
        public Exception Exception => Source.Task.Exception?.InnerException;
    }

    public sealed class TaskCompletionSource : Java.Lang.Object
    {
        public Task Task { get; } = new Task();

        public void SetResult(Java.Lang.Object result) => Task.Source.SetResult(result);

        public void SetException(Exception e) => Task.Source.SetException(e);
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => task.Source.Task.GetAwaiter();

        public static System.Threading.Tasks.Task<Java.Lang.Object> AsAsync(this Android.Gms.Tasks.Task task) => task.Source.Task;
    }
}
