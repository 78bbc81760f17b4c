// Stand-in for Xamarin.Essentials AppInfo, VersionTracking, DeviceInfo, DeviceDisplay and MainThread (Xamarin.Essentials): values of the running program and host; MainThread is the phone's main thread (Looper.MainLooper).
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials
{
    public enum AppTheme { Unspecified, Light, Dark }

    public static class AppInfo
    {
        static Assembly App => Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        public static string Name => App.GetName().Name;
        public static string PackageName => App.GetName().Name;
        public static Version Version => App.GetName().Version ?? new Version(1, 0, 0, 0);
        public static string VersionString => Version.ToString(3);
        public static string BuildString => Version.Build.ToString();
        /// <summary>The host has no theme setting for the app.</summary>
        public static AppTheme RequestedTheme => AppTheme.Unspecified;
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => AppInfo.VersionString;
        public static string CurrentBuild => AppInfo.BuildString;
    }

    public readonly struct DevicePlatform
    {
        readonly string _name;
        DevicePlatform(string name) => _name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public override string ToString() => _name ?? string.Empty;
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public static class DeviceInfo
    {
        public static string Name => Environment.MachineName;
        public static string Model => RuntimeInformation.OSDescription;
        public static Version Version => Environment.OSVersion.Version;
        public static string VersionString => Version.ToString();
        /// <summary>This program is the app's Android build, run on a host that stands in for the phone.</summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public enum DisplayOrientation { Unknown, Portrait, Landscape }

    public enum DisplayRotation { Unknown, Rotation0, Rotation90, Rotation180, Rotation270 }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation)
        {
            Width = width; Height = height; Density = density; Orientation = orientation; Rotation = rotation;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
        public DisplayRotation Rotation { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo) => DisplayInfo = displayInfo;
        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>A phone-sized portrait screen until the host reports another.</summary>
        public static DisplayInfo MainDisplayInfo { get; private set; } = new DisplayInfo(1080, 1920, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0);

        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;

        /// <summary>The host's screen changed (e.g. it was turned): stores it and raises MainDisplayInfoChanged.</summary>
        public static void SetMainDisplayInfo(DisplayInfo displayInfo)
        {
            if (displayInfo.Equals(MainDisplayInfo)) return;
            MainDisplayInfo = displayInfo;
            MainDisplayInfoChanged?.Invoke(null, new DisplayInfoChangedEventArgs(displayInfo));
        }
    }

    public static class MainThread
    {
        /// <summary>Runs the action at once on the phone's main thread, else posts it there.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Android.OS.Looper.MainLooper.IsCurrentThread)
                action();
            else
                new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action);
        }
    }
}
