// Stand-in for Mono.Android's Android.Content (Context, ContextWrapper, Intent, ActivityFlags, DialogClickEventArgs):
// the contexts of the stand-in phone, and intents that hold their action, data, flags and extras.
using System;
using System.Collections.Generic;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";

        public abstract Resources Resources { get; }
        public abstract string PackageName { get; }
        public abstract Context ApplicationContext { get; }
        public abstract AssetManager Assets { get; }
        public abstract PackageManager PackageManager { get; }

        public abstract Context CreateConfigurationContext(Configuration overrideConfiguration);
        public abstract Java.Lang.Object GetSystemService(string name);
        public abstract void StartActivity(Intent intent);
    }

    /// <summary>The phone's own context: one package, its resources, assets and system services.</summary>
    internal sealed class ContextImpl : Context
    {
        static readonly Dictionary<string, Java.Lang.Object> Services = new Dictionary<string, Java.Lang.Object>();
        readonly Resources _resources;

        internal ContextImpl(string packageName, Configuration configuration)
        {
            PackageName = packageName;
            _resources = new Resources(configuration);
        }

        public override Resources Resources => _resources;
        public override string PackageName { get; }
        public override Context ApplicationContext => Android.App.Application.Context;
        public override AssetManager Assets { get; } = new AssetManager();
        public override PackageManager PackageManager { get; } = new PackageManager();

        public override Context CreateConfigurationContext(Configuration overrideConfiguration)
            => new ContextImpl(PackageName, new Configuration(overrideConfiguration));

        public override Java.Lang.Object GetSystemService(string name)
        {
            lock (Services)
            {
                if (!Services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        NotificationService => new Android.App.NotificationManager(),
                        InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        _ => null
                    };
                    if (service != null)
                        Services[name] = service;
                }
                return service;
            }
        }

        /// <summary>
        /// Starting an activity only records the intent; nothing is created or run, unlike Android,
        /// which launches the activity the intent resolves to.
        /// </summary>
        public override void StartActivity(Intent intent) => Android.App.Instrumentation.RecordStart(intent);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(Context @base)
        {
            BaseContext = @base;
        }

        /// <summary>A wrapper nobody attached yet works on the application's own context.</summary>
        public Context BaseContext { get; private set; }

        /// <summary>
        /// An unattached wrapper falls back to the application context, whereas on Android a
        /// ContextWrapper with no base throws NullPointerException on such calls.
        /// </summary>
        Context Base => BaseContext ?? Android.App.Application.Context;

        protected virtual void AttachBaseContext(Context @base)
        {
            // Attaching twice just replaces the base here; Android throws IllegalStateException
            // once a base context is set.
            BaseContext = @base;
        }

        internal void Attach(Context @base) => AttachBaseContext(@base);

        public override Resources Resources => Base.Resources;
        public override string PackageName => Base.PackageName;
        public override Context ApplicationContext => Base.ApplicationContext;
        public override AssetManager Assets => Base.Assets;
        public override PackageManager PackageManager => Base.PackageManager;
        public override Context CreateConfigurationContext(Configuration overrideConfiguration) => Base.CreateConfigurationContext(overrideConfiguration);
        public override Java.Lang.Object GetSystemService(string name) => Base.GetSystemService(name);
        public override void StartActivity(Intent intent) => Base.StartActivity(intent);
    }

    [Flags]
    public enum ActivityFlags
    {
        ReorderToFront = 0x20000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        /// <summary>The activity class this intent names, if it names one.</summary>
        public Type Component { get; set; }
        public ActivityFlags Flags { get; private set; }
        /// <summary>
        /// Categories is an empty list when none were added, whereas Android's getCategories
        /// returns null.
        /// </summary>
        public IList<string> Categories { get; } = new List<string>();

        /// <summary>Null while nothing was put, as on Android.</summary>
        public Bundle Extras => _extras;

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (_extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public override string ToString() => $"Intent {{ act={Action} dat={Data} cmp={Component?.FullName} flg=0x{(int)Flags:x} }}";
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}
