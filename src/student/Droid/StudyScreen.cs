/*
 * Shows the lesson module in a full-screen WebView, with a translucent refresh button over its
 * bottom-right corner. OnCreate subscribes to the shared GUI's OnLearningChanged event, and
 * OnDestroy removes the same handler. Event values, the "first" sent from OnStart and the button's
 * "reload" all go to update_ui, which picks what to load and defers the load with a short timer.
 * OnSaveInstanceState stores the WebView's state in the bundle.
 */
using System;

using Android .App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Android.Views;
using LordaRel;
using LordaRel.DroidGui;
using LordaRel.DroidLib;
using FenneRo;
using student.UI;
using classmon.Mon;

namespace Student.Droid
{
	// must be one activity per screen otherwies all three screen use same html VIEW
	// with out this tag, the re-orientation will re-creae the screen? O no constructor...
	[Activity(Label="StudyScreen",ConfigurationChanges= Android .Content.PM .ConfigChanges.Orientation | Android .Content.PM .ConfigChanges .ScreenSize | Android.Content.PM.ConfigChanges.KeyboardHidden)]	
	public class StudyScreen : ActivityBase
	{
		class WVC : WebViewClient
		{
			StudyScreen outer;

			public WVC(StudyScreen outer)
			{
				this.outer = outer;
			}
			public override void OnPageFinished (WebView view, string url)
			{
				base.OnPageFinished (view, url);
			}
			public override void OnReceivedError (WebView view, ClientError errorCode, string description, string failingUrl)
			{
				base.OnReceivedError (view, errorCode, description, failingUrl);
				// Clearing with_auto on any load error pushes the app back toward its connect
				// state.
				student.UI.GenericGui.with_auto = false; // force connect state
			}
			/// <summary>
			/// Keeps every link inside this WebView by loading it here and returning true.
			/// </summary>
			public override bool ShouldOverrideUrlLoading (WebView view, string url)
			{
				view.LoadUrl (url);
				return true;
			}
		}

		App app;
		PlatformGui gc;
		WebView browser;
		/// <summary>
		/// Kept in a field so OnDestroy can unsubscribe exactly the delegate that OnCreate added.
		/// </summary>
		EventHandler<LordaRel.MWLib.EventArgs<string>> changed;

        public StudyScreen() : base() 
		{ 
		}
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // only one global menu to be used by all screens of app.
            return this.gc.app_activity().OnMenuItemSelected(featureId, item);
        }
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.app = this.Application as App;
			this.gc =  student.UI.GenericGui.Instance as PlatformGui;
			changed = (object o, LordaRel.MWLib.EventArgs<string> e) => { 
				update_ui(e.Value); 
			};
			gc.OnLearningChanged += changed;
		}
		protected override void OnDestroy()
		{
			gc.OnLearningChanged -= changed;
			base.OnDestroy();
		}
        protected override void OnStart()
        {
            base.OnStart();
            SetupView();
			update_ui("first");
        }
		protected override void OnResume()
		{
			base.OnResume();
			gc.tab_highlight_reset(student.UI.MonUrl.LessonModule);
		}
		void SetupView()
		{
			// The WebView and a full-size FrameLayout are stacked in the RelativeLayout, so the
			// frame can place the refresh button over the page.
			RelativeLayout ll = new RelativeLayout(this);

			browser = new WebView(this);
			browser.Settings.JavaScriptEnabled = true;
			browser.SetWebChromeClient(new WebChromeClient());
			browser.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent);
			browser.SetWebViewClient(new WVC(this));
			ll.AddView (browser);

			FrameLayout layoutBrowserButton = new FrameLayout(this);
			layoutBrowserButton.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent);

			Button button = new Button(this);
			button.Click += (object a, EventArgs b) => {
				update_ui("reload");
			};
			button.SetBackgroundColor(Color.Transparent);
			button.SetBackgroundResource(Resource.Drawable.refreshButton);
			button.Alpha = 0.7f;
			// The button is 44 by 52 pixels, pinned to the bottom-right of the frame over the
			// page, and drawn at 70 percent opacity.
			FrameLayout.LayoutParams bparam = new FrameLayout.LayoutParams(44, 52, Android.Views.GravityFlags.Right | Android.Views.GravityFlags.Bottom);
			layoutBrowserButton.AddView(button,bparam);

			ll.AddView (layoutBrowserButton);
			SetContentView(ll);
		}
        protected override void OnSaveInstanceState(Bundle bundle)
        {
            base.OnSaveInstanceState(bundle);
			// The browser exists only after OnStart has run SetupView, so the state is saved only
			// once it has been created.
			if (this.browser != null)
				this.browser.SaveState(bundle);
        }
		void update_ui(string type)
		{
			// A learning change can arrive before OnStart has created the browser; it is dropped
			// in that case.
			if (this.browser == null) return;
			if (type == "first") type = "force";
			// Without a current server the message replaces the page and the type becomes
			// "noclass", which no later check or timer branch matches, so nothing loads.
			if (MonClient.cur_server == null)
			{
				show_string_spaced(browser, "Not Connected to Class",44);
				type = "noclass";
			}
			// Here "reset" blanks the page and then loads the URL, just as "force" does.
			if (type == "reset")
			{
				browser.LoadData("( ... )", "text/html", null);
				type = "load_url";
			}
			if (type == "force")
			{
				browser.LoadData("( ... )", "text/html", null);
				type = "load_url";
			}
			if (type == "reload") type = "load_url";
			// queue, so browser has time to shutdown.
            XTimer.SetTimeout(10, ()=>{
                 // By the time the timer fires, type has been rewritten to "load_url" or left as
                 // "noclass" or an unknown value, which loads nothing.
                 if (type == "load_url")
                     browser.LoadUrl(gc.classmon_url(MonUrl.LessonModule));
                 else if (type == "text")
                     browser.LoadData("some text", "text/html", null);
                 else if (type == "reload")
                     browser.Reload();
				});
        }
	}
}
