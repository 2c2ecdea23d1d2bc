/*
 * Android screen for the discussion with the teacher: a chat control with a web view showing the
 * teacher page, a text field, post and refresh buttons and the student's picture. OnCreate
 * subscribes to the GUI's teacher-changed event, and OnStart builds the view and loads the page.
 * OnResume clears the tab highlight, and OnDestroy unsubscribes. update_ui turns a request type
 * into a page load after a short timer delay, and action_send queues the typed text for the
 * teacher through Misc.dis_send.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using LordaRel.MWLib;
using LordaRel.DroidLib;
using student.UI;
using classmon.Mon;

namespace Student.Droid
{
	[Activity (Label = "My Activity")]			
	public class TeacherScreen : LordaRel.DroidGui.ActivityBase
	{
		App app;
		WebView browser;
		PlatformGui gc; // generic context
		LordaRel.DroidGui.ChatControl chat;
		/// <summary>
		/// Kept so OnDestroy can remove the same delegate it added; a new lambda would not match,
		/// and the event would keep this activity alive.
		/// </summary>
		EventHandler<EventArgs<string>> changed;
		#region OVERRIDES

		public override bool OnMenuItemSelected (int featureId, IMenuItem item)
		{
			// Menu handling is passed to the app's main activity.
			return gc.app_activity ().OnMenuItemSelected (featureId, item);
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			app = base.Application as App;
			this.gc = GenericGui.Instance as PlatformGui;
			this.changed = (object o, EventArgs<string> e) => {
				update_ui (e.Value);};
			this.gc.OnTeacherChanged += changed;
			this.chat = new LordaRel.DroidGui.ChatControl (this);
		}

		protected override void OnDestroy ()
		{
			this.gc.OnTeacherChanged -= changed;
			base.OnDestroy ();
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			// The view is built here, not in OnCreate, so browser stays null until the first
			// OnStart.
			SetupView ();
			update_face ();
			this.update_ui ("first");
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			// mark this tab normal .. in case it was highlighted for new discussion
			gc.tab_highlight_reset (student.UI.MonUrl.Teacher);
		}
		#endregion OVERRIDES

		void SetupView ()
		{
			var view = chat.views (this);
			chat.browser.SetWebViewClient (new WVC (this));
			chat.refresh.Click += (a, b) => {
				update_ui ("reload");
			};
			chat.face.Click += (a, b) => {
			};
			chat.post.Click += (a, b) => {
				action_send ();
			};
			browser = chat.browser;
			SetContentView (view);
		}

		/// <summary>
		/// Maps the request type: "first" becomes "force"; with no current server a notice is shown
		/// and nothing more is loaded; "reset" blanks the page and stops; "force" shows a
		/// placeholder and then loads the teacher URL; "reload" loads the URL without the
		/// placeholder. Types with no branch, such as "none" and "noclass", leave the page as it
		/// is.
		/// </summary>
		void update_ui (string type)
		{
			// A teacher change can arrive before OnStart has created the browser.
			if (browser == null)
				return;
			if (type == "first")
				type = "force";
			if (classmon.Mon.MonClient.cur_server == null) {
				show_string_spaced (browser, "Not Connected to Class", 44);
				type = "noclass";
			}

			if (type == "reset") {
				browser.LoadData ("( ... )", "text/html", null);
				type = "none";
			}
			if (type == "force") {
				browser.LoadData ("( ... )", "text/html", null);
				type = "load_url";
			}
			if (type == "reload") {
				type = "load_url";
			}

			// The load runs from a timer callback after the placeholder is set, using type as it
			// was mapped above.
			XTimer.SetTimeout (10, ()=> {
				if (type == "load_url") {
					browser.LoadUrl (gc.classmon_url (student.UI.MonUrl.Teacher));
					return;
				}
				if (type == "text") {
					browser.LoadData ("some text", "text/html", null);
					return;
				}
				if (type == "reload") {
					browser.Reload ();
					return;
				}
			});
		}

		protected override void OnSaveInstanceState (Bundle bundle)
		{
			base.OnSaveInstanceState (bundle);
			if (browser != null)
				browser.SaveState (bundle);
		}

		public bool action_send ()
		{
			string text = chat.txt.Text;
			// Empty text sends nothing but still reports success.
			if (text.Length == 0)
				return true;

			if (classmon.Mon.MonClient.cur_server == null) {
				// Without a server the text stays in the field so it can be sent later.
				return false;
			}
			chat.txt.Text = string.Empty;
			chat.txt.ClearFocus ();
			// Only queues the message; the idle thread in Misc sends it within about 100 ms.
			classmon.Mon.Misc.dis_send (classmon.Mon.MonClient.teacher_name, text);
			return true;
		}

		/// <summary>
		/// Picks the first picture found: face.jpg in the work folder, then face_copy.jpg, then the
		/// bundled noone.png asset.
		/// </summary>
		void update_face ()
		{
			LordaRel.XImage.XImage myface = null;
			var fname = FenneRo.clib.work ("face.jpg");
			if (System.IO.File.Exists (fname))
				myface = LordaRel.XImage.XImage.FromFile (fname);
			if (myface == null) {
				fname = FenneRo.clib.work ("face_copy.jpg");
				if (System.IO.File.Exists (fname))
					myface = LordaRel.XImage.XImage.FromFile (fname);
			}
			if (myface == null)
				using (var stream = Assets.Open ("noone.png"))
					myface = LordaRel.XImage.XImage.FromStream (stream);
			chat.face.SetImageBitmap (myface.image);

		}
		#region web view client / subclass

		class WVC : WebViewClient
		{
			TeacherScreen outer;

			public WVC (TeacherScreen outer)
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
				// Any page load error turns the GUI's with_auto flag off.
				GenericGui.with_auto = false;
			}

			public override bool ShouldOverrideUrlLoading (WebView view, string url)
			{
				// Loads every link in this same web view and reports it handled, so navigation
				// stays on this screen.
				view.LoadUrl (url);
				return true;
			}
		}
		#endregion web view client / subclass
	}
}
