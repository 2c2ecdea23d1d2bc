/*
 * Shows the class blackboard page in a full-screen web view, with a translucent refresh button in
 * the bottom-right corner, and reloads it whenever the shared GUI object raises its
 * blackboard-changed event. OnCreate subscribes that handler and OnDestroy removes it, while
 * OnStart builds the view and then asks update_ui for a first load. update_ui turns a request word
 * into an action: it can show a placeholder page at once, and it loads the blackboard address from
 * the shared GUI object later, from a timer. Links clicked in the page load in the same web view,
 * and a load error clears the GUI's with_auto flag.
 */
using LordaRel.DroidGui;
using LordaRel.DroidLib;
using LordaRel.MWLib;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using student.UI;


namespace Student.Droid
{
	[Activity(Label = "My Activity",
			  ConfigurationChanges=(Android.Content.PM.ConfigChanges.Orientation
								  | Android.Content.PM.ConfigChanges.KeyboardHidden
								  | Android.Content.PM.ConfigChanges.ScreenSize ))]
	public class BlackboardScreen : ActivityBase
	{
		App app;
		PlatformGui gc;

		Android.Webkit.WebView browser;
		System.EventHandler<EventArgs<string>> changed;


		public override bool OnMenuItemSelected(int featureId, IMenuItem item)
		{
			// Menu selections go to the tabbed host activity's handler, and its answer is returned
			// as this activity's answer.
			return gc.app_activity().OnMenuItemSelected (featureId, item);
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			app = Application as App;
			gc = GenericGui.Instance as PlatformGui;

			// The handler is added on every OnCreate and removed in OnDestroy, so the GUI singleton
			// does not keep this activity reachable.
			changed = (o, e) => { update_ui(e.Value); };
			gc . OnBlackboardChanged += changed;

		}

		protected override void OnDestroy()
		{
			gc . OnBlackboardChanged -= changed;
			base.OnDestroy();
		}
		
		protected override void OnStart()
		{
			base.OnStart();

			// The view is built on each start, so browser is set before update_ui runs; before the
			// first start browser is null and update_ui does nothing.
			SetupView ();
			update_ui("first");
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Clears the highlight on the blackboard tab once this screen is in front.
			gc .tab_highlight_reset (MonUrl.BlackBoard);
		}


		/// <summary>
		/// Web view client that keeps link navigation inside this screen's web view and clears the
		/// GUI's with_auto flag when a load fails.
		/// </summary>
		private class WVC : Android.Webkit.WebViewClient
		{
			private BlackboardScreen outer;
			public WVC (BlackboardScreen outer)
			{	this.outer = outer; }

			public override void OnPageFinished(Android.Webkit.WebView view, string url)
			{
				base.OnPageFinished(view, url);
			}

			public override void OnReceivedError (Android.Webkit.WebView view,
												  Android.Webkit.ClientError errorCode,
												  string description,
												  string failingUrl)
			{
				base.OnReceivedError (view, errorCode, description, failingUrl);
				student.UI.GenericGui .with_auto = false;
			}

			public override bool ShouldOverrideUrlLoading (Android.Webkit.WebView view, string url)
			{
				// Loading the link through the activity and returning true tells the web view the
				// load is handled here, so no outside browser is started.
				outer .LoadUrl (url);
				return true;
			}
		}


		void SetupView()
		{
			var rlo = new Android.Widget.RelativeLayout (this);

			browser = new Android.Webkit.WebView(this);
			browser.Settings.JavaScriptEnabled = true;
			browser.SetWebChromeClient (new Android.Webkit.WebChromeClient());
			browser.LayoutParameters = new LinearLayout.LayoutParams(
							ViewGroup.LayoutParams.MatchParent,
							ViewGroup.LayoutParams.MatchParent);

			browser.SetWebViewClient (new WVC (this));

			rlo .AddView(browser);


			var fl = new FrameLayout (this);
			fl.LayoutParameters = new LinearLayout.LayoutParams(
				ViewGroup.LayoutParams.MatchParent,
				ViewGroup.LayoutParams.MatchParent);
			rlo.AddView(fl);


			Button refresh_btn = new Button(this);
			refresh_btn.Click += (a, b) => { update_ui("reload"); };
			refresh_btn.SetBackgroundColor(Android.Graphics.Color.Transparent);
			refresh_btn.SetBackgroundResource(Resource.Drawable.refresh);
			refresh_btn.Alpha = 0.7f;
			// 44 by 52 pixels, pinned to the bottom-right of the frame, which was added after the
			// web view and so lies over it.
			FrameLayout.LayoutParams refreshPara = new FrameLayout.LayoutParams(44, 52, GravityFlags.Bottom | GravityFlags.Right);
			fl.AddView(refresh_btn, refreshPara);

			SetContentView(rlo);



		}

		public void LoadUrl( string url )
		{
			browser .LoadUrl (url );
		}

		protected override void OnActivityResult(int requestCode,
											  Result resultCode,
											  Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			var name = data .GetStringExtra ("NameResult");
		}

		/// <summary>
		/// Request words: "first" is treated as "force"; with no current server the not-connected
		/// text is shown and the word becomes "noclass", which loads nothing more; "reset" shows a
		/// placeholder and ends as "none"; "force" shows a placeholder and then loads the
		/// blackboard address; "reload" also becomes a load of that address. E.g.
		/// update_ui("first") with a server: "force", placeholder now, then LoadUrl from the timer.
		/// </summary>
		void update_ui(string type)
		{
			if (browser == null) return;

			if (type == "first") type = "force";


			if (classmon.Mon.MonClient.cur_server == null)
			{
				show_string_spaced(browser, "Not Connected to Class",44);
				type = "noclass";
			}

			if (type == "reset")
			{
				browser .LoadData ("( ... )", "text/html", null);
				type = "none";
			}

			if (type == "force")
			{
				browser .LoadData ("( ... )", "text/html", null);
				type = "load_url";
			}

			if (type == "reload")
			{
				type = "load_url";
			}

			// The final action word is captured by the timer callback, so the page load runs from
			// the timer and not inside this call.
			XTimer .SetTimeout (10, () => {
				if (type == "load_url")
				{
					browser .LoadUrl (gc .classmon_url (MonUrl.BlackBoard));
				}
				else if (type == "text")
				{
					browser .LoadData ("some text", "text/html", null);
				}
				else if (type == "reload")
				{
					browser .Reload ();
				}
			});
		}


		
	}
}
