// Stand-in for Mono.Android's small namespaces: Android.OS (Bundle, Build, IBinder), Android.Runtime
// (AndroidEnvironment, ResourceIdManager), Android.Util (Log), Android.Views (Window, View, SoftInput),
// Android.Views.InputMethods (InputMethodManager: whether the soft keyboard shows), Android.Net (Uri),
// Android.Provider (Settings) and Android.Graphics (Color).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Android.OS
{
    /// <summary>A key/value bag; enumerating it gives its entries.</summary>
    public sealed class Bundle : Java.Lang.Object, IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> _map = new Dictionary<string, object>();

        public ICollection<string> KeySet() => _map.Keys;

        public void PutString(string key, string value) => _map[key] = value;

        /// <summary>Null when the key is missing or its value is not a string.</summary>
        public string GetString(string key) => _map.TryGetValue(key, out var value) ? value as string : null;

        public bool ContainsKey(string key) => _map.ContainsKey(key);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _map.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IBinder
    {
    }

    public sealed class Binder : Java.Lang.Object, IBinder
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in phone runs API level 33.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Offers an exception that escaped to the runtime to the handlers; true when one handled it.</summary>
        internal static bool Raise(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// On the phone this renumbers library resource ids after the app's own. Here one resource compile makes
        /// every id, so there is nothing to renumber.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    /// <summary>Writes log lines as the phone's log shows them, to standard error.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            var line = $"D/{tag}: {msg}";
            Console.Error.WriteLine(line);
            return line.Length;
        }

        public static int Debug(string tag, string format, params object[] args)
            => Debug(tag, string.Format(CultureInfo.InvariantCulture, format, args));
    }
}

namespace Android.Views
{
    [Flags]
    public enum SoftInput
    {
        AdjustUnspecified = 0,
        AdjustResize = 0x10,
        AdjustPan = 0x20
    }

    public class View : Java.Lang.Object
    {
        public Android.OS.IBinder WindowToken { get; } = new Android.OS.Binder();
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View();
        public SoftInput SoftInputMode { get; private set; }
        public Android.Graphics.Color StatusBarColor { get; private set; }

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;

        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
    }
}

namespace Android.Views.InputMethods
{
    [System.Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2
    }

    [System.Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>Whether the soft keyboard is on screen.</summary>
        public bool IsSoftInputShown { get; private set; }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            IsSoftInputShown = true;
            return true;
        }

        /// <summary>True when the keyboard was showing and is now hidden.</summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            var wasShown = IsSoftInputShown;
            IsSoftInputShown = false;
            return wasShown;
        }
    }
}

namespace Android.Net
{
    /// <summary>scheme:[//authority]path[?query][#fragment]; Query and Fragment come back decoded.</summary>
    public sealed class Uri : Java.Lang.Object
    {
        readonly string _text;

        Uri(string text)
        {
            _text = text;
            var rest = text;
            var hash = rest.IndexOf('#');
            if (hash >= 0)
            {
                Fragment = System.Uri.UnescapeDataString(rest.Substring(hash + 1));
                rest = rest.Substring(0, hash);
            }
            var colon = rest.IndexOf(':');
            var slash = rest.IndexOf('/');
            if (colon > 0 && (slash < 0 || colon < slash))
            {
                Scheme = rest.Substring(0, colon);
                rest = rest.Substring(colon + 1);
            }
            // Without "/" after the scheme the uri is opaque (as "package:x.y") and has no path or query.
            if (Scheme != null && !rest.StartsWith("/"))
                return;
            var question = rest.IndexOf('?');
            if (question >= 0)
            {
                Query = System.Uri.UnescapeDataString(rest.Substring(question + 1));
                rest = rest.Substring(0, question);
            }
            if (rest.StartsWith("//"))
            {
                var end = rest.IndexOf('/', 2);
                Authority = end < 0 ? rest.Substring(2) : rest.Substring(2, end - 2);
                rest = end < 0 ? "" : rest.Substring(end);
            }
            Path = System.Uri.UnescapeDataString(rest);
        }

        public string Scheme { get; }
        public string Authority { get; }
        public string Path { get; }
        public string Query { get; }
        public string Fragment { get; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public int ToArgb() => _argb;
        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        /// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString == null || colorString.Length is not (7 or 9) || colorString[0] != '#')
                throw new ArgumentException("Unknown color");
            var value = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (colorString.Length == 7)
                value |= 0xFF000000;
            return new Color(unchecked((int)value));
        }

        public override string ToString() => $"#{unchecked((uint)_argb):X8}";
    }
}
