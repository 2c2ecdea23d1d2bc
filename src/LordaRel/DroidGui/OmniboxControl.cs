/*
 * Builds an address bar for an Android activity and turns what the user types into a URL. The bar
 * is a single-line text field with a clear button laid over its right edge. views must run first,
 * because it creates the txt field that every other method reads or writes. A keyboard editor
 * action raises OnSelected, and the clear button empties the field and raises OnReset. Callers
 * then read the text through ResolveInput or cur_url, or replace it with set_text.
 */
using System;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content;
using Android.Graphics;
using Android.Content.PM;
using Android.Runtime;
using Android.Text;
using FenneRo;

namespace LordaRel.DroidGui
{
    public class OmniboxControl
    {
        private Activity activity;
        /// <summary>
        /// While true, editor actions stop raising OnSelected; it starts false.
        /// </summary>
        private bool notify_disable = false;
        
        public EditText txt;

        public OmniboxControl(Activity activity)
        {
            this.activity = activity;
        }
        public event EventHandler<EventArgs> OnSelected;
        public event EventHandler<EventArgs> OnReset;
        public View views(Activity act)
        {
            var fl = new FrameLayout(activity);
            // Weight 1 lets the frame take the spare width of a horizontal LinearLayout parent.
            fl.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent, 1);
            txt = new EditText(activity);
            txt.SetSingleLine();
            var lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent, 1);
            lp.SetMargins(3, 3, 3, 3);
            txt.LayoutParameters = lp;
            // The right padding is wider than the others because the clear button sits on that
            // side.
            txt.SetPadding(5, 5, 20, 5);
            txt.SetBackgroundColor(Android.Graphics.Color.LightGray);
            txt.SetTextColor(Android.Graphics.Color.Black);
            txt.InputType = InputTypes.TextFlagNoSuggestions;
            txt.SetCursorVisible(true);
            txt.EditorAction += (object o, TextView.EditorActionEventArgs e) =>
            {
                navigate();
                e.Handled = false; // pass to activity
            };
            var lpt = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.WrapContent, GravityFlags.CenterVertical | GravityFlags.Right);
            lpt.SetMargins(3, 5, 5, 3);
            fl.AddView(txt, lpt);
            var x = new Button(activity);
            x.SetBackgroundColor(Android.Graphics.Color.Transparent);
            x.SetBackgroundResource(Resource.Drawable.button_cross);
            x.Click += (a, b) =>
            {
                reset_now();
            };
            // The clear button is a fixed 35 by 35 box centred vertically on the right edge, and
            // being added after the text field it draws on top of it.
            var lpx = new FrameLayout.LayoutParams(35, 35, GravityFlags.CenterVertical | GravityFlags.Right);
            lpx.SetMargins(0, 3, 10, 0);
            fl.AddView(x, lpx);
            return fl;
        }

        private void navigate()
        {
            if (notify_disable)
                return;
            // The handler is copied to a local before the null check, so a handler removed between
            // the check and the call cannot cause a null call.
            EventHandler<EventArgs> eh = OnSelected;
            if (eh != null)
                eh(this, EventArgs.Empty);
        }

        private void reset_now()
        {
            // The text is cleared before OnReset so handlers see an empty field, and focus comes
            // back afterwards so typing can resume.
            txt.Text = string.Empty;
            EventHandler<EventArgs> eh = OnReset;
            if (eh != null)
                eh(this, EventArgs.Empty);
            txt.RequestFocus();
        }

        public string ResolveInput()
        {
            string input = txt.Text;
            if (!input.StartsWith("http://") && !input.StartsWith("https://"))
            {
                if (input.Contains("."))
                {
                    input = "http://" + input;
                }
                else
                {
                    input = "http://google.com/search?q=" + clib.url_encode(input);
                }
            }
            txt.Text = input;
            return txt.Text;
        }

        public string cur_url()
        {
            return txt.Text;
        }

        public void set_text(string url)
        {
            txt.Text = url;
        }
    }
}
