/*
 * Provides an in-app web browser: a toolbar row with a back button, an address box and a
 * favourites button, above a web view with a translucent refresh button. Addresses reach
 * browser_url either from the address box, whose resolved input is also written back into the box,
 * or from the shared GUI object's browser-changed event; both paths end in update_ui("load_url").
 * Finished pages, except data: pages, are reported to the class monitor client as a "navigating"
 * command. The event handler is added in OnCreate and removed in OnDestroy, and the view is built
 * in OnStart, so update_ui does nothing before the first start.
 */
using System;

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
	[Activity(Label = "My Activity")]
	public class BrowserScreen : ActivityBase
	{
		App app;
		PlatformGui gc;

		Android.Webkit.WebView browser;
		/// <summary>
		/// Created in OnCreate, before any view exists; its views are placed in the toolbar each
		/// time SetupView runs.
		/// </summary>
		OmniboxControl omnibox;

		/// <summary>
		/// Address that the next "load_url" action opens; set by the browser-changed event and by
		/// navigate_url.
		/// </summary>
		string browser_url;
		System.EventHandler<EventArgs<string>> changed;

		public Button refresh;
		public Button back_btn;
		public Button fwd_btn;
		public Button refr_btn;
		public EditText txt;
		public Button fav_btn;

		public override bool OnMenuItemSelected(int featureId, IMenuItem item)
		{
			return gc.app_activity().OnMenuItemSelected (featureId, item);
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			app = Application as App;
			gc = GenericGui.Instance as PlatformGui;

			// The event's value becomes the current address and is loaded; the address box text is
			// not changed on this path.
			changed = (o, e) =>
			{
				browser_url = e.Value;
				update_ui("load_url");
			};
			gc . OnBrowserChanged += changed;


			omnibox = new OmniboxControl (this);

			// A selection in the address box is resolved and navigated to; the web view argument
			// is not used by navigate_url.
			omnibox.OnSelected += (o, e ) => {
				navigate_url (null, omnibox.ResolveInput () );
			};


		}
		
		protected override void OnDestroy()
		{
			gc . OnBrowserChanged -= changed;
			base.OnDestroy();
		}
		
		protected override void OnStart()
		{
			base.OnStart();

			SetupView ();
			update_ui("first");
		}

		protected override void OnResume()
		{
			base.OnResume();
			gc.tab_highlight_reset (MonUrl.Browser);
		}

		/// <summary>
		/// Writes the address into the box, stores it as browser_url and queues the load; does
		/// nothing while omnibox is null.
		/// </summary>
		private void navigate_url(Android.Webkit.WebView browser, string urlAddress)
		{
			if (omnibox == null) return;

			update_url_start (urlAddress);
			browser_url = urlAddress;
			update_ui("load_url");
				
		}

		/// <summary>
		/// Builds a full-screen web view with a bottom-right refresh button that calls
		/// update_ui("reload"), with no toolbar; OnStart calls SetupView instead.
		/// </summary>
		private void SetupView_old()
		{
			var rlo = new Android.Widget.RelativeLayout (this);

			browser = new Android.Webkit.WebView(this);
			browser.Settings.JavaScriptEnabled = true;
			browser.SetWebChromeClient (new Android.Webkit.WebChromeClient());
			browser.LayoutParameters = new LinearLayout.LayoutParams(
							ViewGroup.LayoutParams.MatchParent,
							ViewGroup.LayoutParams.MatchParent);

			rlo.AddView(browser);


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
			FrameLayout.LayoutParams refreshPara = new FrameLayout.LayoutParams(44, 52, GravityFlags.Bottom | GravityFlags.Right);
			fl.AddView(refresh_btn, refreshPara);

			SetContentView(rlo);
		}

		/// <summary>
		/// Lays out a vertical column: a toolbar row 120 pixels tall, then a frame holding the web
		/// view with the refresh button laid over its bottom-right corner. Click handlers are
		/// attached after SetContentView, and the web view client is set last.
		/// </summary>
		void SetupView()
		{
			var main_layout = new LinearLayout(this);
			main_layout .Orientation = Orientation.Vertical;
			main_layout .LayoutParameters = new LinearLayout.LayoutParams(
													   	ViewGroup .LayoutParams.MatchParent,
													   	ViewGroup .LayoutParams.MatchParent);


			LinearLayout toolbar_layout = new LinearLayout (this);
			toolbar_layout .Orientation = Orientation.Horizontal;
			toolbar_layout .LayoutParameters = new LinearLayout.LayoutParams(
													   ViewGroup.LayoutParams.MatchParent,
													   120, 1 );


			back_btn = new Button(this);
			back_btn.SetBackgroundColor (Android.Graphics.Color.Transparent);
			back_btn.SetBackgroundResource (Resource.Drawable.back);
			FrameLayout.LayoutParams backPara =
				new FrameLayout.LayoutParams(60, 60, GravityFlags.Center);
			toolbar_layout .AddView(back_btn, backPara);


			// The address box supplies its own views, placed between the back and favourites
			// buttons.
			toolbar_layout .AddView (omnibox .views (this));


			// fav_btn

			fav_btn = new Android.Widget.Button(this);
			fav_btn.SetBackgroundColor (Android.Graphics.Color.Transparent);
			fav_btn.SetBackgroundResource (Resource.Drawable.favourites);
			FrameLayout.LayoutParams favPara =
				new FrameLayout.LayoutParams(60, 60, GravityFlags.Right);
			toolbar_layout .AddView(fav_btn, favPara);


			main_layout .AddView(toolbar_layout);



			// frame layout for browser view within a LinearLayout


			var fl = new FrameLayout (this);
			fl.LayoutParameters = new LinearLayout.LayoutParams(
				ViewGroup.LayoutParams.MatchParent,
				ViewGroup.LayoutParams.MatchParent, 1);

			browser = new Android.Webkit.WebView(this);
			browser.Settings.JavaScriptEnabled = true;
			browser.SetWebChromeClient (new Android.Webkit.WebChromeClient());
			var lp0 = new LinearLayout.LayoutParams(
							ViewGroup.LayoutParams.MatchParent,
							ViewGroup.LayoutParams.MatchParent);
			lp0 .SetMargins(0, 0, 0, 0);

			browser.LayoutParameters = lp0;
			
			fl .AddView(browser);


			refresh = new Button(this);
			refresh.SetBackgroundColor(Android.Graphics.Color.Transparent);
			refresh.SetBackgroundResource(Resource.Drawable.refresh);
			refresh.Alpha = 0.7f;
			var rlp = new FrameLayout.LayoutParams(44, 52, GravityFlags.Bottom | GravityFlags.Right);
			// Added after the web view, so it is drawn on top of the page.
			fl .AddView(refresh, rlp);
			


			main_layout .AddView(fl);


			SetContentView(main_layout);



			back_btn.Click += (a, b) => {
				nav_back();
			};

			
			if (fwd_btn != null)
			{
				fwd_btn.Click += (a, b) => {
					nav_fwd();
				};
				refr_btn.Click += (a, b) => {
				};
			}



			fav_btn.Click += (a, b) => {
			};

			// Set last, so the client's outer reference belongs to this screen whose browser field
			// already holds the new web view.
			browser.SetWebViewClient (new WVC (this));
		}



		/// <summary>
		/// Web view client that routes link loads back through this screen and reports finished
		/// pages to the class monitor.
		/// </summary>
		private class WVC : Android.Webkit.WebViewClient
		{
			private BrowserScreen outer;
			public WVC (BrowserScreen outer)
			{	this.outer = outer; }

			public override void OnPageFinished(Android.Webkit.WebView view, string url)
			{
				base.OnPageFinished(view, url);
				// Pages loaded from inline data, such as the placeholders update_ui shows, have a
				// data: address and are not reported as navigation.
				if (url .StartsWith ("data:"))	return;
				
				outer .tell_core (url);
			}

			public override void OnReceivedError (Android.Webkit.WebView view,
												  Android.Webkit.ClientError errorCode,
												  string description,
												  string failingUrl)
			{
				base.OnReceivedError (view, errorCode, description, failingUrl);
				// A failed load clears the shared with_auto flag.
				student.UI.GenericGui .with_auto = false;
			}

			public override bool ShouldOverrideUrlLoading (Android.Webkit.WebView view, string url)
			{
				outer .LoadUrl (url);
				return true;
			}
		}


		/// <summary>
		/// Same request words as the blackboard screen, but with no server check and with
		/// "load_url" opening browser_url: "first" and "force" show a placeholder and then load
		/// browser_url from the timer, "reset" shows a placeholder only, and "reload" becomes
		/// "load_url".
		/// </summary>
		void update_ui(string type)
		{
			if (browser == null) return;

			if (type == "first") type = "force";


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

			XTimer .SetTimeout (10, () => {
				if (type == "load_url")
				{
					browser .LoadUrl (browser_url);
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

		void update_url_start(string address)
		{
			// Only the box's text changes; nothing is loaded here.
			omnibox .set_text (address);
		}

		public void LoadUrl( string url )
		{
			browser .LoadUrl (url );
		}


		void nav_back()
		{
			browser.GoBack();	
		}

		void nav_fwd()
		{
			browser.GoForward();
		}
		
		void tell_core(string url)
		{
			// Queues a "navigating" command carrying the finished page's address for the class
			// monitor client.
			classmon.Mon.MonClient.que_cmd("navigating",
			url);
		}

	}
}
