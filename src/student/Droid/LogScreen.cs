/*
 * Shows the end of the imsg.log file in a scrolling text view and reloads it each second while the
 * screen is started. An Email button opens a mail chooser with the full log as the message body.
 * tick_tock only redraws when the text read differs from what is already shown.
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
    [Activity(Label= "Debug Log")]			
    public class LogScreen : ActivityBase
    {
		student.UI.GenericGui gc = student.UI.GenericGui.Instance;
		ScrollView scroll;
		TextView log;
		/// <summary>
		/// The last text shown; update_display compares against it to skip redrawing an unchanged
		/// log.
		/// </summary>
		string update_last = string.Empty;

        public LogScreen() : base() { }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }
        protected override void OnStart()
        {
            base.OnStart();
            SetupView();
			update_display();
			// Polls the log once a second, until OnStop.
			tick_start(1);
        }
        protected override void OnStop()
        {
            // Pairs with the tick_start in OnStart, so polling stops while the screen is not
            // visible.
            tick_stop();
            base.OnStop();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
		}
		public override void tick_tock()
		{
			update_display();
		}
		void SetupView()
		{
			var pi = PackageManager.GetPackageInfo(PackageName, 0);
			LinearLayout ll = new LinearLayout(this);
			ll.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent);
			ll.Orientation = Orientation.Vertical;

			this.scroll = new ScrollView(this);
			// Weight 1 lets the scroll area take all height left above the button row.
			this.scroll.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.WrapContent,1);
			ll.AddView(this.scroll);

			log = new TextView(this);
			log.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent);
			this.scroll.AddView(log);

			LinearLayout ll2 = new LinearLayout(this);
			ll2.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.WrapContent);
			Button email = new Button(this);
			email.Text = "Email";
			email.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.WrapContent,1);
			email.Click += (object a, EventArgs b) =>
			{
				// Reads the whole log, not the 25000 tail shown on screen, and passes no
				// completion callback.
				send_log(null, LordaRel.MWLib.mwlib.safe_read(clib.log_file("imsg.log")));
			};
			ll2.AddView(email);

			Button cancel = new Button(this);
			cancel.Text = "Cancel";
			cancel.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.WrapContent,1);
			cancel.Click += (object a, EventArgs b) =>
			{
				Finish ();
			};
			ll2.AddView(cancel);

			ll.AddView (ll2);
			SetContentView (ll);
		}
        void update_display()
        {
			// Only the last 25000 units of the log are read, which bounds how much text is loaded
			// each second.
			var display = LordaRel.MWLib.mwlib.safe_read_tail(clib.log_file("imsg.log"),25000);
			// An empty read leaves the text already shown in place.
			if (display.Length == 0) return;
			if (display.Equals(update_last)) return;
			log.Text = display;
			// A y far beyond the content height moves the view to the bottom, because ScrollView
			// clamps the offset to its content, so the newest lines are visible.
			scroll.ScrollTo (0,1000000);
			update_last = display;
			log.Text = display;
        }
        public void send_log(Action done_cb,string text)
        {
			// The log goes in the message body with two trailing newlines, and the chooser lets
			// the user pick any app that handles ActionSend.
			Intent emailIntent = new Intent(Android.Content.Intent.ActionSend);
			emailIntent.SetType("text/csv");
			emailIntent.PutExtra(Intent.ExtraEmail, new string[] {
				"support@mailhost.example"
			}); 
			emailIntent.PutExtra(Intent.ExtraSubject, "EyeStudy (Android) debug log " );
			emailIntent.PutExtra(Intent.ExtraText, string.Format("{0}\n\n",text));
			this.StartActivityForResult( Intent.CreateChooser(emailIntent, "Send mail..."), 1007 );
        }
    }
}
