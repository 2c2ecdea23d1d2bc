/*
 * Builds the chat screen's view tree in code. A vertical column holds a web view with a refresh
 * button overlaid in its bottom-right corner, above an input row with an image button, a
 * multi-line text box and a "Post" button. Each call to views creates fresh widgets and stores
 * them in the public fields, so callers attach handlers or load content through those fields only
 * after calling it.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Webkit;

namespace LordaRel.DroidGui
{
	public class ChatControl
	{
		Android.App.Activity activity;

		public WebView browser;
		public Button refresh;

		public ImageButton face;

		public EditText txt;
		public Button post;

		public ChatControl(Android.App.Activity activity)
		{
			this.activity = activity;
		}

		public View views(Activity act)
		{
			// Every widget is built with the activity given to the constructor.
			LinearLayout mess = new LinearLayout(activity);
			mess.Orientation = Orientation.Vertical;
			mess.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);

			FrameLayout ff = new FrameLayout(activity);
			ff.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent, 1);
			browser = new WebView(activity);
			browser.Settings.JavaScriptEnabled = true;
			browser.SetWebChromeClient(new WebChromeClient());

			LinearLayout.LayoutParams br_p = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
			br_p.SetMargins(0,0,0,0);
			browser.LayoutParameters = br_p;
			ff.AddView(browser);

			refresh = new Button(activity);
			refresh.SetBackgroundColor(Color.Transparent);
			refresh.SetBackgroundResource(Resource.Drawable.refresh_shadow);
			refresh.Alpha = 0.7f;
			// The integer sizes are in pixels. The FrameLayout draws children in the order they
			// were added, so the button added after the browser sits on top of it, pinned to the
			// lower-right corner.
			FrameLayout.LayoutParams refresh_p = new FrameLayout.LayoutParams(44, 52, GravityFlags.Right | GravityFlags.Bottom);
			ff.AddView(refresh, refresh_p);

			mess.AddView(ff);

			LinearLayout talk = new LinearLayout(activity);
			talk.Orientation = Orientation.Horizontal;
			talk.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, 260, 1);

			face = new ImageButton(activity);
			face.SetScaleType(ImageView.ScaleType.FitXy);
			face.SetBackgroundColor(Color.Transparent);
			face.Alpha = 0.7f;
			// The face button is a fixed 80x80 pixels at the row's left.
			FrameLayout.LayoutParams face_p = new FrameLayout.LayoutParams(80, 80);
			talk.AddView(face, face_p);

			txt = new EditText(activity);
			txt.InputType = Android.Text.InputTypes.TextFlagMultiLine;
			// This lets the text wrap onto several lines instead of scrolling sideways.
			txt.SetSingleLine(false);
			// A new params object is assigned rather than editing br_p, because the web view still
			// holds the earlier instance and would take on these margins.
			br_p = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent, 1);
			br_p.SetMargins(3, 3, 3, 3);
			txt.LayoutParameters = br_p;
			txt.SetPadding(5,5,5,5);
			// Typed text starts at the top of the tall box instead of being centred vertically.
			txt.Gravity = GravityFlags.Top;
			txt.SetBackgroundColor(Android.Graphics.Color.White);
			txt.SetTextColor(Android.Graphics.Color.Black);
			txt.SetCursorVisible(true);
			talk.AddView(txt);
			post = new Button(activity);
			post.SetPadding(0, 0, 0, 0);
			br_p = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
			br_p.SetMargins(3, 3, 3, 3);
			post.LayoutParameters = br_p;
			post.Text = "Post";
			// The Post button is 100x70 pixels, aligned to the top of the row.
			FrameLayout.LayoutParams post_p = new FrameLayout.LayoutParams(100, 70);
			post_p.Gravity = GravityFlags.Top;
			talk.AddView(post, post_p);

			mess.AddView(talk);

			return mess;
		}
	}
}
