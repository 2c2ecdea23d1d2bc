/*
 * Starts the Android app and hosts its main tabbed screen. App creates the shared PlatformGui and
 * two repeating timers, one driving tick_tock and one driving timed_startup until
 * kill_startup_timer stops it, and it logs unhandled exceptions to crash_last.txt. AppActivity
 * builds five tabs whose indices 0 to 4 must match the mapping in its click handlers and in
 * tab_highlight_update. It registers itself as the primary screen through App and routes the
 * results of the activities it started by request code. Crash reports are sent through a send
 * intent started with request code 1005, and that result runs the caller's callback.
 */
using System;
using System.IO;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Util;

using LordaRel.DroidLib;
using classmon.Mon;
using student.UI;
using FenneRo;


namespace Student.Droid
{
    [Application(Label = "EyeStudy", Icon = "@drawable/icon")]
    public class App : Application
    {
        /// <summary>
        /// Set by the constructor when Android creates the application, and read through Instance.
        /// </summary>
        static App instance;

        /// <summary>
        /// Created in OnCreate after GenericGui.static_init; it stays null if OnCreate throws
        /// before that point.
        /// </summary>
        PlatformGui gc;

        XTimer heartbeat;
        XTimer startup_timer;


        public App(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            instance = this;
        }

        public static App Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Registers the crash handler first, so failures later in startup are recorded too. Any
        /// exception is logged and swallowed, and the app keeps running with whatever was set up
        /// before it.
        /// </summary>
        public override void OnCreate()
        {
            try
            {
                base.OnCreate();

                register_crash_handler();

                // The version comes from the installed package's version name; the build number is
                // fixed at 1.
                clib.set_Version(this.PackageManager.GetPackageInfo(this.PackageName, 0).VersionName);
                clib.set_Build(1);

                MonClient.is_droid = true;

                GenericGui.static_init();

                gc = new PlatformGui(this);


                // Both timers use an interval of 100; the heartbeat runs for the life of the app,
                // while the startup timer keeps calling timed_startup until kill_startup_timer
                // invalidates it.
                heartbeat = XTimer.SetInterval(100, () =>
                {
                    gc.tick_tock();
                });

                startup_timer = XTimer.SetInterval(100, () =>
                {
                    gc.timed_startup();
                });

            }
            catch (Exception e)
            {
                clib.imsg("App exception {0}", e.ToString());
            }
        }


        /// <summary>
        /// Writes the exception text and the current time to crash_last.txt, replacing any earlier
        /// crash file. Handled is left false, so the runtime still treats the exception as
        /// unhandled.
        /// </summary>
        private void register_crash_handler()
        {


            // register a unhandled exception handler to create an alert box that
            // gives the user the exception information.
            AndroidEnvironment.UnhandledExceptionRaiser += (sender, args) =>
            {

                var x = args.Exception.ToString();

                clib.imsg("Log exception Unhandled, please post to isyncu support page {0}", x);
                File.WriteAllText(clib.work("crash_last.txt"), x + "\r\n\r\n" + DateTime.Now.ToString());

            };

        }

        /// <summary>
        /// Puts the given text in the body of a send intent and shows it in a chooser started from
        /// the current AppActivity, which gc.app_activity() must return; done_cb runs when that
        /// activity result comes back.
        /// </summary>
        public void send_crash_report(Action done_cb, string text)
        {
            var email = new Intent(Android.Content.Intent.ActionSend);
            email.SetType("text/csv");
            email.PutExtra(Intent.ExtraEmail, new string[] { "crash-support@eyestudy.example" });
            email.PutExtra(Intent.ExtraSubject, "EyeStudy (Android) crash report v");
            email.PutExtra(Intent.ExtraText, string.Format("{0}\n\n", text));



            AppActivity aa = gc.app_activity();
            aa.show_crash_send(Intent.CreateChooser(email, "Send mail..."), () =>
            {
                done_cb();
            });
        }


        public override void OnTerminate()
        {
            base.OnTerminate();
            clib.imsg("App terminating");
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            clib.imsg("Low memory warning");
        }


        /// <summary>
        /// Stores the activity as gc.tabs_screen, which the menu actions use; AppActivity passes
        /// null when it is destroyed.
        /// </summary>
        public void register_primary_screen(Activity activity)
        {
            gc.tabs_screen = new ScreenRef(activity);
        }

        /// <summary>
        /// Call at most once: the field is nulled, so a second call would dereference null.
        /// </summary>
        public void kill_startup_timer()
        {
            startup_timer.Invalidate();
            startup_timer = null;
        }


    }

    [Activity(Label = "EyeStudy", ConfigurationChanges=Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class AppActivity : TabActivity
    {
        /// <summary>
        /// Item ids for the options menu, matched in OnMenuItemSelected.
        /// </summary>
        const int StatusId = 1;
        const int ClassConnectId = 2;
        const int SettingsId = 3;

        App app;
        PlatformGui gc;

        /// <summary>
        /// Kept so that tab_indicator can relabel the first tab.
        /// </summary>
        TabHost.TabSpec blackboard_spec;
        
        /// <summary>
        /// Root view of the tab host, captured after the tabs are built.
        /// </summary>
        public View the_root_view;

        /// <summary>
        /// app and gc are set before the GUI is built because the tab click handlers use gc, and
        /// registration makes this activity the screen that menu actions open from.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            app = this.Application as App;
            
            gc = GenericGui.Instance as PlatformGui;

            CreateAppGui();

            app.register_primary_screen(this);

            Plist.process_context = this;
        }


        void CreateAppGui()
        {
            // The no-title feature must be requested before SetContentView, or Android throws.
            this.Window.RequestFeature(WindowFeatures.NoTitle);
            this.SetContentView(Resource.Layout.Main);

            Intent intent;
            TabHost.TabSpec spec;

            // Each tab hosts its own activity; they are added as Blackboard, Study, Browser,
            // Discussion and Teacher, which gives indices 0 to 4.
            intent = new Intent(this, typeof(BlackboardScreen));
            intent.AddFlags(ActivityFlags.NewTask);

            spec = this.TabHost.NewTabSpec("artists");
            spec.SetIndicator("Blackboard",
                              Resources.GetDrawable(Resource.Drawable.ic_tab_artists));
            spec.SetContent(intent);
            this.TabHost.AddTab(spec);

            blackboard_spec = spec;

            intent = new Intent(this, typeof(StudyScreen));
            intent.AddFlags(ActivityFlags.NewTask);

            spec = this.TabHost.NewTabSpec("albums");
            spec.SetIndicator("Study",
                              Resources.GetDrawable(Resource.Drawable.ic_tab_artists));
            spec.SetContent(intent);
            this.TabHost.AddTab(spec);

            intent = new Intent(this, typeof(BrowserScreen));
            intent.AddFlags(ActivityFlags.NewTask);

            spec = this.TabHost.NewTabSpec("songs");
            spec.SetIndicator("Browser",
                              Resources.GetDrawable(Resource.Drawable.ic_tab_artists));
            spec.SetContent(intent);
            this.TabHost.AddTab(spec);

            intent = new Intent(this, typeof(DiscussionScreen));
            intent.AddFlags(ActivityFlags.NewTask);

            spec = this.TabHost.NewTabSpec("songs");
            spec.SetIndicator("Discussion",
                              Resources.GetDrawable(Resource.Drawable.ic_tab_artists));
            spec.SetContent(intent);
            this.TabHost.AddTab(spec);


            intent = new Intent(this, typeof(TeacherScreen));
            intent.AddFlags(ActivityFlags.NewTask);

            spec = this.TabHost.NewTabSpec("songs");
            spec.SetIndicator("Teacher",
                              Resources.GetDrawable(Resource.Drawable.ic_tab_artists));
            spec.SetContent(intent);
            this.TabHost.AddTab(spec);

            this.TabHost.CurrentTab = 0;

            the_root_view = TabHost.RootView;


            // These handlers replace the default tab switching: each tap first resets that tab's
            // highlight through gc, then selects the tab by index, so the MonUrl to index pairs
            // here must match tab_highlight_update.
            View v = this.TabHost.TabWidget.GetChildAt(0);
            v.Click += (a, b) => { gc.tab_highlight_reset(MonUrl.BlackBoard); this.TabHost.CurrentTab = 0; };

            v = this.TabHost.TabWidget.GetChildAt(1);
            v.Click += (a, b) => { gc.tab_highlight_reset(MonUrl.LessonModule); this.TabHost.CurrentTab = 1; };

            v = this.TabHost.TabWidget.GetChildAt(2);
            v.Click += (a, b) => { gc.tab_highlight_reset(MonUrl.Browser); this.TabHost.CurrentTab = 2; };

            v = this.TabHost.TabWidget.GetChildAt(3);
            v.Click += (a, b) => { gc.tab_highlight_reset(MonUrl.Discussion); this.TabHost.CurrentTab = 3; };

            v = this.TabHost.TabWidget.GetChildAt(4);
            v.Click += (a, b) => { gc.tab_highlight_reset(MonUrl.Teacher); this.TabHost.CurrentTab = 4; };


            
        }


        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Request codes route results: 1001 brings a name and camera choice, 1002 an image,
            // and 1005 the return from the crash report chooser started by show_crash_send.
            if (requestCode == 1001)
            {
                // With no result data the callback still runs, with an empty name and camera use
                // taken as true.
                string NameResult = string.Empty;
                bool UsingCamera = true;

                if (data != null)
                {
                    NameResult = data.GetStringExtra("NameResult");
                    UsingCamera = data.GetBooleanExtra("UsingCamera", UsingCamera);
                }

                gc.NameSelect_cb(NameResult, UsingCamera);
            }

            else if (requestCode == 1002)
            {
                // so this bit seems much easier for android, there is no image picker that
                // returns a stream.

                gc.ImageSelect_cb(data);



            }

            else if (requestCode == 1003)
            {
                Console.WriteLine("a");
            }

            else if (requestCode == 1005)
            {
                // Runs the callback saved by show_crash_send; it is not cleared and stays set
                // until the next crash send replaces it.
                crash_report_cb();
            }

        }




        protected override void OnSaveInstanceState(Bundle outState)
        {

            base.OnSaveInstanceState(outState);
        }


        protected override void OnDestroy()
        {
            // Clears the primary screen reference before the activity goes away, so gc.tabs_screen
            // no longer wraps this destroyed activity.
            app.register_primary_screen(null);
            base.OnDestroy();
        }

        Action crash_report_cb;
        

        /// <summary>
        /// Saves done_cb before starting the chooser so that OnActivityResult can run it when code
        /// 1005 returns.
        /// </summary>
        public void show_crash_send(Intent intent, Action done_cb)
        {
            this.crash_report_cb = done_cb;
            this.StartActivityForResult(intent, 1005);
        }

        /// <summary>
        /// The Activity attribute lists keyboard, screen size and orientation changes, so Android
        /// calls this instead of recreating the activity and its tabs on rotation.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // get on with things (ie ignore the message box about that screen changed)
        }

        /// <summary>
        /// Setting the indicator on blackboard_spec after the tab was added may not update the shown
        /// label; the loop colors every tab red whatever item and count are.
        /// </summary>
        public void tab_indicator(int item, int count)
        {
            blackboard_spec.SetIndicator("Blackboard (" + count + ")", Resources.GetDrawable(Resource.Drawable.ic_tab_artists));

            for (int i = 0; i < TabHost.TabWidget.ChildCount; i++)
            {
                TextView tv = (TextView)TabHost.TabWidget.GetChildAt(i).FindViewById(Android.Resource.Id.Title);

                tv.SetTextColor(Color.ParseColor("#ff0000"));

            }

            

        }

        /// <summary>
        /// Adds the Status, class connect and settings items; returning true lets the menu show.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            
            menu.Add(0, StatusId, 0, "Status");
            menu.Add(0, ClassConnectId, 0, Resource.String.menu_class);
            menu.Add(0, SettingsId, 0, Resource.String.menu_settings);

            return true;
        }

        /// <summary>
        /// Status opens the local popup, while class connect and settings go through gc with the
        /// registered tabs screen; other items fall through to the base handler.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            switch (item.ItemId)
            {

                case StatusId:
                    status_popup();
                    return true;
                case ClassConnectId:
                    gc.connect_now(gc.tabs_screen, false);
                    return true;
                case SettingsId:
                    gc.show_settings_screen(gc.tabs_screen);
                    return true;

            }
            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Maps the tab to its index from CreateAppGui and colors its title red when val is
        /// positive and white otherwise; a MonUrl not listed returns unchanged. For example,
        /// (Discussion, 3) turns the fourth tab red and (Discussion, 0) turns it white.
        /// </summary>
        public void tab_highlight_update(MonUrl tab, int val)
        {
            int index = -1;

            switch (tab)
            {
                case MonUrl.BlackBoard:
                    index = 0;
                    break;
                case MonUrl.LessonModule:
                    index = 1;
                    break;
                case MonUrl.Browser:
                    index = 2;
                    break;
                case MonUrl.Discussion:
                    index = 3;
                    break;
                case MonUrl.Teacher:
                    index = 4;
                    break;
            }

            if (index == -1)
                return;

            TextView tv = (TextView)TabHost.TabWidget.GetChildAt(index).FindViewById(Android.Resource.Id.Title);
            if (val > 0)
            {
                tv.SetTextColor(Color.ParseColor("#ff0000"));
            }
            else
            {
                tv.SetTextColor(Color.ParseColor("#ffffff"));

            }
        }

        /// <summary>
        /// Shows gc's three status lines, the first in the title and the other two in the body,
        /// with an OK button that only closes the dialog.
        /// </summary>
        public void status_popup()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle("Connection: " + gc.status_line0);
            builder.SetMessage(gc.status_line1 + "\n" + gc.status_line2);
            builder.SetPositiveButton("OK", delegate(object o, DialogClickEventArgs e)
            {
            });
            builder.Show();
            
        }

    }

}
