/*
 * Shows the student the classes found so far and lets them join one or open the teacher list
 * editor. OnCreate wires the views, calls init once, and starts a repeating tick_tock. The first
 * tick starts an online lookup for each saved teacher id. Later ticks call init again whenever
 * Server.version differs from the version init last recorded. init copies Server.list into
 * displayed_servers, which MyAdapter and the item click read. The static shown_at and is_visible
 * fields let other code ask, through too_soon and visible, whether this screen was opened recently
 * or is in the foreground.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.OS;

using LordaRel;
using LordaRel.DroidGui;
using LordaRel.XImage;
using FenneRo;
using classmon.Mon;

namespace Student.Droid
{
	/// <summary>
	/// show a list of classes available on the local network
	/// seperatly, a list of teachers id's to lookup on the internet
	/// join a class, or edit the list of teachers
	/// </summary>
	[Activity (Label = "Join Class ")]			
	public class ConnectScreen : ActivityBase
	{
        /// <summary>
        /// Holds the Server.version seen by the last init; tick_tock rebuilds the list whenever the
        /// two differ.
        /// </summary>
        int ver = -1;
		ListView listViewP;
		LinearLayout listViewL;
		ServerListAdapter listAdapter;

        Button byTeacherButton;
        Button cancelButton;
        TextView scanningLabel, teachersInfoLabel, teachersDetailLabel;
        /// <summary>
        /// Snapshot of Server.list taken by init; the adapter and the click handler index into this
        /// copy, so rows stay stable between rebuilds.
        /// </summary>
        List<Server> displayed_servers;
        /// <summary>
        /// Makes sure the per-teacher online lookups start only once for each instance of the
        /// screen, on the first tick.
        /// </summary>
        bool scanned;
        student.UI.GenericGui gc = student.UI.GenericGui.Instance;
        /// <summary>
        /// Static so too_soon can be called without an instance; OnCreate resets it each time the
        /// screen is created.
        /// </summary>
        public static DateTime shown_at;
        /// <summary>
        /// Set by OnResume and cleared by OnPause, so it is true only while the screen is in the
        /// foreground.
        /// </summary>
        public static bool is_visible;

        /// <summary>
        /// Class row is an inner class that allows us to create a custom view for our ListView
        /// </summary>
        public class MyAdapter : BaseAdapter
        {
            ConnectScreen outer;

            public MyAdapter(ConnectScreen outer)
            {
                this.outer = outer;
            }

            public override int Count
            {
                get { return outer.displayed_servers.Count; }
            }

            /// <summary>
            /// Returns the position itself rather than a Server; callers that need the row's Server
            /// use GetItemAtPosition.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                return position;
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var list = outer.displayed_servers;
                var activity = outer;

                var s = list[position];
                // Reuses the recycled row view when the ListView supplies one, and otherwise
                // inflates the row layout without attaching it to the parent.
                var view = (convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.row, parent, false)) as LinearLayout;
                TextView text_top = view.FindViewById(Resource.Id.Name) as TextView;
                TextView text_bot = view.FindViewById(Resource.Id.Path) as TextView;

                text_top.Text = s.classroom + "   " + s.teachername;
                text_bot.Text = s.username + "  -  " + s.host_extra();

                // Servers whose visible() is true get a green name line (RGB 0,153,0); all others
                // are black.
                if (s.visible())
                    text_top.SetTextColor(Android.Graphics.Color.Rgb(0, 153, 0));
                else
                    text_top.SetTextColor(Android.Graphics.Color.Black);
                
                text_bot.SetTextColor(Android.Graphics.Color.Rgb(128, 128, 128));

                return view;
            }
            public Server GetItemAtPosition(int position)
            {
                return outer.displayed_servers[position];
            }

        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Recorded before any setup, so too_soon measures from the moment creation began.
            shown_at = DateTime.Now;

            SetContentView (Resource.Layout.connect_screen);
			listViewP = FindViewById<ListView> (Resource.Id.connectRowsListViewP);
            scanningLabel = FindViewById<TextView> (Resource.Id.connectScanningLabel);
			byTeacherButton = FindViewById<Button> (Resource.Id.connectByTeacherButton);
			cancelButton = FindViewById<Button> (Resource.Id.connectCancelButton);
            teachersInfoLabel = FindViewById<TextView>(Resource.Id.connectTeachersInfoLabel);

			listViewP.TextFilterEnabled = true;
			listViewP.ItemClick += (object sender, AdapterView.ItemClickEventArgs args) =>
			{
                // Indexes the snapshot, so the position matches the rows built from the same
                // displayed_servers list.
                Server s = displayed_servers[args.Position];
                if (s == null) return;
                // Starts the join with cb_status as its progress callback, then closes this screen
                // without waiting for the join to finish.
                MonClient.join_classroom_start(s, this.cb_status);
                Finish();
			};
			byTeacherButton.Click += (object a, EventArgs b) => {
                edit_teachers();
			};
			cancelButton.Click += (object a, EventArgs b) => {
                Finish();
			};
			
			init();
            // Same units as LogScreen's one-second poll, so tick_tock runs about five times a
            // second until OnDestroy calls tick_stop.
            tick_start(0.2);
            student.UI.GenericGui.showing_connect = true;
        }

        /// <summary>
        /// Status messages from the join are only written to the log through clib.imsg.
        /// </summary>
        void cb_status(string x)
        {
            clib.imsg("STATUS: (where to display??) " + x);
        }
        public override void tick_tock()
        {
            if(!scanned)
            {
                scanned = true;
                foreach (Teacher t in Teacher.list)
                    Server.find_by_teacher_start(t.username);
            }
            if (ver != Server.version)
                init();
        }
        /// <summary>
        /// Rebuilds the list and the teacher label from the current shared state, then records
        /// Server.version so tick_tock skips further rebuilds until it changes.
        /// </summary>
        void init()
        {
            if (Server.list.Count == 0)
            {
                // With no servers, only the adapter field is cleared; the ListView keeps whatever
                // adapter it had before.
                listAdapter = null;
            }
            else
            {
                displayed_servers = new List<Server>();
                foreach (Server s in Server.list)
                {
                    displayed_servers.Add(s);
                }
                scanningLabel.Text = "Scanning local network for available classes, select class to join:";

            	// MonoTouch needed this setup monkey dance, not sure if it's need here or not.
				listViewP.Adapter = new MyAdapter (this);
				(listViewP.Adapter as MyAdapter).NotifyDataSetChanged();
            }
            // Joins teacher usernames with ", ", so usernames t1 and t2 give "t1, t2"; an empty
            // list leaves the string empty and picks the "not searching" text.
            string teachstr="";
            foreach (Teacher t in Teacher.list)
            {
                if(teachstr.Length>0)teachstr+=", ";
                teachstr+=t.username;
            }
            if (teachstr.Length == 0)
                teachersInfoLabel.Text = "Not searching online by teacher id.";
            else
                teachersInfoLabel.Text = "Also searching online for classes by: " + teachstr;

            ver = Server.version;
        }
		/// <summary>
		/// Edits the teachers.
		/// </summary>
		void edit_teachers()
		{
            Intent intent = new Intent( this, typeof(ConnectTeacherScreen) );
            intent.AddFlags( ActivityFlags.SingleTop );
            // Request code 1000 is the one OnActivityResult receives when the teacher editor
            // closes.
            StartActivityForResult( intent, 1000 );
        }
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            switch (requestCode)
            {
                case 1000:
                    break;

            }
            // Runs for every result code, so the teacher label is rebuilt after the editor closes
            // whether or not anything was saved.
            init();
        }
        protected override void OnResume()
        {
            base.OnResume();
            is_visible = true;
        }
        protected override void OnPause()
        {
            base.OnPause();
            is_visible = false;
        }
		protected override void OnDestroy()
		{
			tick_stop();
			base.OnDestroy();
            student.UI.GenericGui.showing_connect = false;
        }
        public static bool too_soon()
        {
            // True for less than 4000 ms after the last OnCreate; for example, 3500 ms after
            // shown_at it returns true, and 4200 ms after it returns false.
            return (DateTime.Now - shown_at).TotalMilliseconds < 4000;
        }
        public static bool visible()
        {
            return is_visible;
        }
	}
}
