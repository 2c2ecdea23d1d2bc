/*
 * Shows a settings page with the package version and the library version, plus a button that opens
 * LogScreen. The layout is built in code on each OnStart.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics.Drawables;
using LordaRel;
using LordaRel.DroidGui;
using LordaRel.DroidLib;
using Android.Webkit;
using student.UI;
using classmon.Mon;
using LordaRel.XImage;
using Ionic.Zlib;
using FenneRo;
using Android.Content;

namespace Student.Droid 
{
    [Activity(Label= "Settings")]			
    public class SettingsScreen : ActivityBase
    {
        public SettingsScreen() : base() 
        {
	    }
		student.UI.GenericGui gc = student.UI.GenericGui.Instance;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }
        protected override void OnStart()
        {
            base.OnStart();
            SetupView(); 
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
		}
        void SetupView()
		{
			// VersionName comes from the installed package, and clib.Version is shown beside it in
			// parentheses.
			var pi = PackageManager.GetPackageInfo(PackageName, 0);
            LinearLayout layout = new LinearLayout(this);
            layout.Orientation = Orientation.Vertical;

            TextView ver = new TextView(this);
            ver.Text = "Version: " + pi.VersionName + " ( " + clib.Version() + " )";
            ver.Gravity=GravityFlags.CenterHorizontal;
            layout.AddView(ver);

			Button log_btn = new Button(this);
			log_btn.Text = "View Debug Log";
			// Opens the debug log screen; see show_log.
			log_btn.Click += (object a, EventArgs b) => {
                show_log();
			};
            layout.AddView(log_btn);

            SetContentView (layout);
        }
        void show_log()
        {
            // SingleTop means that if LogScreen is already at the top of the task, no second copy
            // of it is created.
            Intent intent = new Intent( this, typeof(LogScreen) );
            intent.AddFlags( ActivityFlags.SingleTop );
            this.StartActivityForResult( intent, 1010 );
        }
    }
}
