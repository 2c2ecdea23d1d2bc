// Stand-in of the Android application and activity members that the app calls. The host
// (Host.cs) runs their lifecycle.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidHost;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Application : Context
    {
        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public virtual void OnLowMemory()
        {
        }
    }

    public class Activity : Context
    {
        /// <summary>0 none or destroyed, 1 created (stopped), 2 started (paused), 3 resumed.</summary>
        internal int state;
        internal Activity caller;
        internal int request_code = -1;
        internal bool finishing;
        internal Result result = Result.Canceled;
        internal Intent result_data;
        internal View content;
        internal TabHost tab_owner;
        internal Host.Menu menu;
        internal List<AlertDialog> dialogs = new List<AlertDialog>();

        public Intent Intent { get; set; }
        public Application Application { get { return Host.application; } }
        public Window Window { get { return new Window(); } }
        public IWindowManager WindowManager { get { return new Display(); } }
        public LayoutInflater LayoutInflater { get { return new LayoutInflater(this); } }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        protected internal virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            return false;
        }

        /// <summary>Steps the lifecycle up or down to target, one callback a step.</summary>
        internal void move_to(int target)
        {
            while (state < target)
            {
                state++;
                if (state == 1) OnCreate(null);
                else if (state == 2) OnStart();
                else OnResume();
                children_follow();
            }
            while (state > target)
            {
                if (state == 3) OnPause();
                else if (state == 2) OnStop();
                else OnDestroy();
                state--;
                children_follow();
            }
        }

        internal virtual void children_follow()
        {
        }

        public void SetContentView(int layoutResID)
        {
            SetContentView(Host.inflate(this, layoutResID));
        }

        public void SetContentView(View view)
        {
            content = view;
            if (tab_owner != null) tab_owner.show_current();
        }

        public View FindViewById(int id)
        {
            return content == null ? null : content.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return FindViewById(id) as T;
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public void StartActivity(Intent intent)
        {
            Host.start(this, intent, -1);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Host.start(this, intent, requestCode);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            result = resultCode;
            result_data = data;
        }

        public void Finish()
        {
            Host.finish(this);
        }

        public void RunOnUiThread(Action action)
        {
            Host.run_on_ui(action);
        }
    }

    /// <summary>Runs an activity for each tab; the current one's view is the tab content.</summary>
    public class TabActivity : Activity
    {
        public TabHost TabHost
        {
            get
            {
                TabHost t = FindViewById<TabHost>(Android.Resource.Id.TabHost);
                t.owner = this;
                return t;
            }
        }

        internal override void children_follow()
        {
            TabHost t = FindViewById<TabHost>(Android.Resource.Id.TabHost);
            if (t != null) t.follow();
        }
    }

    public class AlertDialog
    {
        internal Activity owner;
        internal string title, message;
        internal List<Tuple<string, int, EventHandler<DialogClickEventArgs>>> buttons = new List<Tuple<string, int, EventHandler<DialogClickEventArgs>>>();

        public class Builder
        {
            AlertDialog d = new AlertDialog();

            public Builder(Context context)
            {
                d.owner = context as Activity;
            }

            public Builder SetTitle(string title)
            {
                d.title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                d.message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                d.buttons.Add(Tuple.Create(text, -1, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                d.buttons.Add(Tuple.Create(text, -2, handler));
                return this;
            }

            public AlertDialog Show()
            {
                Host.show_dialog(d);
                return d;
            }
        }
    }

    public class ActivityManager
    {
        public class RunningTaskInfo
        {
            public ComponentName TopActivity { get; internal set; }
        }

        /// <summary>The task in front: this app's, with its top activity.</summary>
        public IList<RunningTaskInfo> GetRunningTasks(int maxNum)
        {
            Activity top = Host.top();
            var list = new List<RunningTaskInfo>();
            if (top != null)
                list.Add(new RunningTaskInfo { TopActivity = new ComponentName(Host.package_name, top.GetType().FullName) });
            return list;
        }
    }
}

namespace Android.Content
{
    public class ComponentName
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; private set; }
        public string ClassName { get; private set; }
    }
}
