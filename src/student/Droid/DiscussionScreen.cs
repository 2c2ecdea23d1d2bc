/*
 * Shows the class discussion page in the WebView of a ChatControl and lets the student post to it.
 * OnCreate subscribes to the shared GUI's OnDiscussionChanged event, and OnDestroy removes that
 * same handler. Each event value, like the "first" sent from OnStart and the "reload" sent by the
 * refresh button, goes to update_ui, which turns it into a page load deferred by a short timer.
 * OnStart also rebuilds the view and loads the student's face image.
 */
using System;
using System.IO;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Android.Views;

using LordaRel;
using LordaRel.DroidGui;
using LordaRel.DroidLib;
using LordaRel.XImage;
using FenneRo;
using student.UI;
using classmon.Mon;

namespace Student.Droid
{
	/// <summary>
	/// The listed configuration changes are handled by the activity itself, so rotating or opening
	/// the keyboard does not recreate it and reload the page.
	/// </summary>
	[Activity(Label= "My Activity",ConfigurationChanges = Android .Content.PM .ConfigChanges.Orientation | Android .Content.PM .ConfigChanges .ScreenSize | Android.Content.PM.ConfigChanges.KeyboardHidden)]			
	public class DiscussionScreen : ActivityBase
	{
		/// <summary>
		/// Custom webviewclient used to monitor for load errors.
		/// </summary>
		class WVC : WebViewClient
		{
			DiscussionScreen outer;
            public WVC(DiscussionScreen outer)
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
			/// Loads every link in this same WebView and returns true, so navigation never leaves
			/// the screen for an external browser.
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
        LordaRel.DroidGui.ChatControl chat;
        public DiscussionScreen()
            : base() 
        { 
        }
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // only one global menu to be used by all screens of app.
            return this.gc.app_activity().OnMenuItemSelected(featureId, item);
        }
        static EventHandler bp;
        /// <summary>
        /// Kept in a field so OnDestroy can remove exactly the delegate that OnCreate added.
        /// </summary>
        EventHandler<LordaRel.MWLib.EventArgs<string>> changed;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.app = this.Application as App;
            this.gc = student.UI.GenericGui.Instance as PlatformGui;
			changed = (object o, LordaRel.MWLib.EventArgs<string> e) => { 
				update_ui(e.Value); 
			};
			gc.OnDiscussionChanged += changed;

            chat=new ChatControl(this);
        }
        protected override void OnDestroy()
        {
            gc.OnDiscussionChanged -= changed;
            base.OnDestroy();
        }
        protected override void OnStart()
        {
            base.OnStart();
            // Runs on every start, so the layout is taken from chat again each time the activity
            // becomes visible.
            SetupView();
			update_face();
			update_ui("first");
        }
        protected override void OnResume()
        {
            base.OnResume();
            gc.tab_highlight_reset(student.UI.MonUrl.Discussion );
        }
        void SetupView()
		{
            var layout = chat.views(this);

            chat.browser.SetWebViewClient(new WVC(this));
            chat.refresh.Click += (object a, EventArgs b) => {
				update_ui("reload");
            };
            chat.face.Click += (object a, EventArgs b) => {
            };
            chat.post.Click += (object a, EventArgs b) => {
                action_send();
            };
			this.browser = chat.browser;
			SetContentView(layout);
        }
		void update_ui(string type)
		{
			// "first" and "force" blank the page and then load the URL. "reset" blanks the page
			// and loads nothing. "reload" loads the URL. With no server, a message is shown and
			// nothing is loaded.
			// A discussion change can arrive before OnStart has created the browser.
			if (browser == null) return;
			if (type == "first") type = "force";
			// Without a current server the message replaces the page and the type becomes
			// "noclass", which none of the later checks or the timer branches match, so nothing
			// loads.
			if (MonClient.cur_server == null)
			{
				show_string_spaced(browser, "Not Connected to Class",44);
				type = "noclass";
			}
			if (type == "reset")
			{
				browser.LoadData("( ... )", "text/html", null);
				type = "none";
			}
			if (type == "force")
			{
				browser.LoadData("( ... )", "text/html", null);
				type = "load_url";
			}
			if (type == "reload") type = "load_url";
			// queue, so browser has time to shutdown.
            XTimer.SetTimeout(10, ()=>{
                 // The lambda reads type after all the rewrites above, so by now only "load_url",
                 // "none" or "noclass" can reach it.
                 if (type == "load_url")
                     browser.LoadUrl(gc.classmon_url(MonUrl.Discussion));
                 else if (type == "text")
                     browser.LoadData("some text", "text/html", null);
                 else if (type == "reload")
                     browser.Reload();
            });
		}
        /// <summary>
        /// Returns true when the box is empty or the text was sent, and false when there is no
        /// server; in that case the typed text stays in the box.
        /// </summary>
        public bool action_send()
        {
            EditText txt = chat.txt;
            string text=txt.Text;
            if (text.Length == 0) return true;
            if (MonClient.cur_server == null) return false;
            txt.Text = string.Empty;
            txt.ClearFocus();
            // Sends the text with "*" as the target; the box is cleared and unfocused before the
            // send.
            Misc.dis_send("*",text);
            return true;
        }
        /// <summary>
        /// Tries the saved face.jpg first, then face_copy.jpg, and finally the bundled noone.png
        /// asset, so the face button always gets an image.
        /// </summary>
        void update_face()
        {
            XImage bm = null;
            string file=clib.work("face.jpg");
            if (File.Exists(file))
            {
                bm = XImage.FromFile(file);
            }

            if (bm == null)
            {
                file=clib.work("face_copy.jpg");
                if (File.Exists(file))
                {
                    bm = XImage.FromFile(file);
                }
            }
            if (bm == null)
            {
                using (Stream stream2 = Assets.Open("noone.png"))
                    bm = XImage.FromStream(stream2);
            }
            chat.face.SetImageBitmap(bm.image);
        }
    }
}
