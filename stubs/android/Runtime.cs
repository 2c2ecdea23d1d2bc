// Stand-in of the Android runtime, OS and Java members that the app calls: the main thread's
// queue (Handler, Looper), the crash hook and the resource designer's id update.
using System;
using System.Collections.Generic;
using System.Reflection;
using AndroidHost;

namespace Java.Lang
{
    public class Object
    {
        internal object value;

        public static implicit operator Object(int value)
        {
            return new Object { value = value };
        }

        public override string ToString()
        {
            return value == null ? base.ToString() : value.ToString();
        }
    }
}

namespace Java.IO
{
    /// <summary>Named only so that the app's using directive has a namespace.</summary>
    public class IOException : System.Exception
    {
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer,
        TransferLocalRef,
        TransferGlobalRef,
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public Exception Exception { get; internal set; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>True when a handler marked the exception handled.</summary>
        internal static bool Raise(Exception e)
        {
            var args = new RaiseThrowableEventArgs { Exception = e };
            var h = UnhandledExceptionRaiser;
            if (h != null) h(null, args);
            return args.Handled;
        }
    }

    /// <summary>Names the app's Resource class, as the build writes it.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; private set; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        static bool done;

        /// <summary>
        /// Calls the app's Resource.UpdateIdValues once, which hands the app's ids on to the
        /// Resource classes of its libraries.
        /// </summary>
        public static void UpdateIdValues()
        {
            if (done) return;
            done = true;
            Type t = Host.resource_class();
            if (t != null)
                t.GetMethod("UpdateIdValues").Invoke(null, null);
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public class Looper
    {
        public static readonly Looper MainLooper = new Looper();
    }

    /// <summary>Posts to the main thread's queue.</summary>
    public class Handler
    {
        public Handler()
        {
        }

        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            Host.post(action, 0);
            return true;
        }

        public bool PostDelayed(Action action, long ms)
        {
            Host.post(action, ms);
            return true;
        }

        public void RemoveCallbacks(Action action)
        {
            Host.remove(action);
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        TextFlagMultiLine = 0x20000,
        TextFlagNoSuggestions = 0x80000,
    }
}

namespace Android.Text.Format
{
    /// <summary>Named only so that the app's using directive has a namespace.</summary>
    public static class Formatter
    {
    }
}

namespace Android.Util
{
    /// <summary>Named only so that the app's using directive has a namespace.</summary>
    public static class Log
    {
    }
}

namespace Android.Media
{
    /// <summary>Named only so that the app's using directive has a namespace.</summary>
    public static class MediaScannerConnection
    {
    }
}

namespace Android.Database
{
    /// <summary>Named only so that the app's using directive has a namespace.</summary>
    public static class DatabaseUtils
    {
    }
}

namespace Android.Net.Wifi
{
    /// <summary>Named only so that the app's using directive has a namespace.</summary>
    public class WifiManager
    {
    }
}

namespace Android.Views.InputMethods
{
    /// <summary>Named only so that the app's using directive has a namespace.</summary>
    public class InputMethodManager
    {
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        internal string text;

        public static Uri Parse(string text)
        {
            return new Uri { text = text };
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.Hardware
{
    public class Camera
    {
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ExtraOutput = "output";

        public static class Images
        {
            public static class Media
            {
                public static readonly Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }
}

namespace Android
{
    /// <summary>The framework's own ids that the app and its layouts use.</summary>
    public static class Resource
    {
        public static class Id
        {
            public const int TabContent = 0x01020011;
            public const int TabHost = 0x01020012;
            public const int Tabs = 0x01020013;
            public const int Title = 0x01020016;
        }
    }
}
