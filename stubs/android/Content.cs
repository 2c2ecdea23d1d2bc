// Stand-in of the Android content members that the app calls: contexts, intents, packages,
// assets and the media store's content resolver.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Graphics.Drawables;
using AndroidHost;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";

        public string PackageName { get { return Host.package_name; } }
        public PM.PackageManager PackageManager { get { return new PM.PackageManager(); } }
        public ContentResolver ContentResolver { get { return new ContentResolver(); } }
        public Res.AssetManager Assets { get { return new Res.AssetManager(); } }
        public Res.Resources Resources { get { return new Res.Resources(); } }

        public object GetSystemService(string name)
        {
            return name == ActivityService ? new ActivityManager() : null;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        internal Type component;
        internal ActivityFlags flags;
        internal string type;
        internal Dictionary<string, object> extras = new Dictionary<string, object>();

        public string Action { get; set; }

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context context, Type type)
        {
            component = type;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            this.flags |= flags;
            return this;
        }

        public Intent SetType(string type)
        {
            this.type = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            object v;
            return extras.TryGetValue(name, out v) ? v as string : null;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            object v;
            return extras.TryGetValue(name, out v) && v is bool ? (bool)v : defaultValue;
        }

        internal object extra(string name)
        {
            object v;
            extras.TryGetValue(name, out v);
            return v;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var i = new Intent(ActionChooser);
            i.extras[ExtraIntent] = target;
            i.extras[ExtraTitle] = title;
            return i;
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public int Which { get; internal set; }
    }

    public class ContentValues
    {
    }

    /// <summary>The media store keeps each inserted picture as a file in the host's folder.</summary>
    public class ContentResolver
    {
        static int count;

        public Android.Net.Uri Insert(Android.Net.Uri table, ContentValues values)
        {
            string file = Path.Combine(Host.media_dir(), "picture" + (++count) + ".jpg");
            File.WriteAllBytes(file, new byte[0]);
            return Android.Net.Uri.Parse(new System.Uri(file).AbsoluteUri);
        }

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            return File.OpenRead(new System.Uri(uri.ToString()).LocalPath);
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        KeyboardHidden = 0x20,
        ScreenSize = 0x400,
    }

    public class PackageInfo
    {
        public string VersionName { get; internal set; }
    }

    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            return new PackageInfo { VersionName = Host.version_name };
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration
    {
    }

    /// <summary>The app's Assets folder beside its assembly.</summary>
    public class AssetManager
    {
        public Stream Open(string name)
        {
            return File.OpenRead(Path.Combine(Host.app_dir, "Assets", name));
        }
    }

    public class Resources
    {
        public Drawable GetDrawable(int id)
        {
            return new Drawable { name = Host.resource_name("Drawable", id) };
        }
    }
}
