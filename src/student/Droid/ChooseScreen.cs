/*
 * Lists the known class servers and lets the student join one, leave without a class, or open a
 * screen to join another teacher. The list is a snapshot of Server.list, rebuilt by init whenever
 * the tick, started with 0.2, sees Server.version change, and again after a child screen returns.
 * Choosing a row stores the server and starts a worker, which either begins joining it or opens
 * it; on success it sets can_close and the next tick closes the screen. Static fields record when
 * the screen was created and whether it is in front, which the GUI checks before opening it again.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using Android.Views.InputMethods;
using System.ComponentModel;

using classmon.Mon;
using FenneRo;

using student.UI;



namespace Student.Droid
{
	[Activity(Label = "Choose Class ")]
	public class ChooseScreen : LordaRel.DroidGui.ActivityBase
	{
		/// <summary>
		/// Snapshot copy of Server.list that the adapter and row clicks index into, so positions
		/// stay fixed until the next init.
		/// </summary>
		List<Server> displayed_servers;

		ListView listView;
		Button joinOtherButton;
		Button noClassButton;
		TextView selectClassLabel;

		/// <summary>
		/// Server chosen by the last row click, read by worker_DoWork.
		/// </summary>
		Server server;
		/// <summary>
		/// Set by the worker once the server is being joined or was opened; the tick clears it and
		/// dismisses the screen, so closing happens from the tick, not from the worker.
		/// </summary>
		bool can_close;
		/// <summary>
		/// Server.version seen at the last init; -1 before the first init, so the first tick
		/// comparison does not depend on a real version value.
		/// </summary>
		int ver = -1;

		GenericGui gc = GenericGui.Instance;

		/// <summary>
		/// Time of the last OnCreate, read by too_soon.
		/// </summary>
		static public DateTime shown_at;
		static public bool is_visible = false;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			shown_at = DateTime .Now;

			SetContentView(Resource.Layout.Choose);


			selectClassLabel = FindViewById<TextView>(Resource.Id.selectClassLabel);
			selectClassLabel .Text = ST .CONNECT_SELECT;

			listView = FindViewById<ListView>(Resource.Id.listView);
			joinOtherButton = FindViewById<Button>(Resource.Id.joinOtherButton);
			noClassButton = FindViewById<Button>(Resource.Id.noClassButton);

			listView.TextFilterEnabled = true;

			listView.ItemClick += (sender, args) => {
				int i = args.Position;

				// Clicks outside the snapshot, including any click while the list is empty, are
				// ignored.
				if (displayed_servers .Count == 0)
				 return;

				if (i > displayed_servers .Count - 1)
				 return;


				Server server = displayed_servers[i];
				select_class(server);

			};


			noClassButton.Click += (o, e) => {
				Finish();
			};

			joinOtherButton.Click += (o, e) => {
				Intent i = new Intent(this, typeof(ConnectTeacherScreen));
				i.AddFlags( ActivityFlags.SingleTop );
				// Request code 1004, the same one PlatformGui uses to open this screen; the result
				// reaches OnActivityResult, which rebuilds the list.
				this .StartActivityForResult (i, 1004);
			};

			init();
			tick_start (0.2);

			// Set here and cleared in OnDestroy, so the flag spans the screen's whole life.
			GenericGui .showing_connect = true;

			setup_worker(worker_DoWork);
		}

		public override void tick_tock()
		{
			if (can_close)
			{
				can_close = false;
				dismiss();
			} 
		
			// E.g. ver 3 and Server.version now 4: the list is copied again and a new adapter set.
			if (ver != Server .version)
				init();
		}

		private void init()
		{
			displayed_servers = new List<Server>();

			foreach (Server server in Server .list)
			{
				displayed_servers.Add(server);
			}

			listView.Adapter = new MyAdapter (this);

			ver = Server.version;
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

			GenericGui .showing_connect = false;
		}

		void select_class(Server s)
		{
			server = s;

			// A click while the worker is busy only replaces server and starts nothing.
			if (worker_busy ()) return;

			worker_run();
		}

		void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			// A server not yet joined starts the join, with cb_status receiving progress text; a
			// joined server is opened directly.
			if (!server .joined)
			{
				MonClient.join_classroom_start(server, cb_status);
			}
			else
			{
				string msg;
				if (!MonClient .open_server(server, out msg, cb_status, true))
				{
					// The screen stays open, and the tick shows the message.
					MonClient .add_user_msg("choose", "Unable to connect: " + msg);
					return;
				}
			}

			// The screen is closed once the join is started or the open worked.
			can_close = true;
		}

		void cb_status(string x)
		{
			// e.g. "Resolving Server DNS"

			clib .imsg("STATUS: (where to display??) " + x);
		}


		public class MyAdapter : BaseAdapter
		{
			ChooseScreen outer;
			public MyAdapter(ChooseScreen outer)
			{	this.outer = outer;	}

			/// <summary>
			/// Counts the snapshot, not Server.list, so the row count stays the same until init
			/// sets a new adapter.
			/// </summary>
			public override int Count
			{	get { return outer.displayed_servers.Count;	}
			}

			public override Java.Lang.Object GetItem(int position)
			{
				// Returns the position as the item; GetItemAtPosition returns the Server itself.
				return position;
			}

			public override long GetItemId(int position)
			{
				return position;
			}



			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var item = outer.displayed_servers[position];
				// A recycled row is reused; otherwise a new ChooseRow is inflated without
				// attaching it, since the list view adds it.
				var view = (convertView ?? outer.LayoutInflater.Inflate(
						Resource.Layout.ChooseRow, parent, false))
						as LinearLayout;

				var classroom_text= (view .FindViewById(Resource.Id.classroom) as TextView);
				var joined_text = (view .FindViewById(Resource.Id.joined) as TextView);
				var teacher_text = (view .FindViewById(Resource.Id.teachername) as TextView);
				var status_text = (view .FindViewById(Resource.Id.status) as TextView);

				classroom_text.Text = item.classroom;

				// A recycled row may have shown another server, so both branches set text and width.
				if (item.joined)
				{
					joined_text.Text = "joined";
					joined_text.SetMinWidth(0);
					joined_text.SetMaxWidth(int.MaxValue);
				}
				else
				{
					joined_text.Text = "";
					// A one-pixel width keeps the empty label from taking space.
					joined_text.SetWidth(1);
				}

				teacher_text.Text = "Teacher: " + item.teachername + " (" + item.username + ")";
				string host = "";
				string h = item.host();
				if (h != null && h.Length > 0)
					host =  " - " + h;

				status_text.Text = "Status: " + item.state() + host;

				Color detail_color = Color.Black;
				Color classroom_color = Color.Black;
				Color joined_color = Color.Black;
				// Classroom color: navy if visible, green if active (green wins when both),
				// otherwise black, and only then the teacher and status lines turn grey. E.g. a
				// visible, inactive server shows a navy name with black detail lines.
				if (item.visible())
					classroom_color = Color.Rgb(  0,   0, 128);
				if (item.isactive)
					classroom_color = Color.Rgb(  0, 128,   0);
				if (classroom_color == Color.Black)
					detail_color  = Color.Rgb(128, 128, 128);

				classroom_text.SetTextColor(classroom_color);
				joined_text.SetTextColor(joined_color);

				teacher_text.SetTextColor(detail_color);
				status_text.SetTextColor(detail_color);

				return view;
			}

			public
			Server GetItemAtPosition(int position)
			{
				return outer.displayed_servers[position];
			}
		}



		public static bool too_soon ()
		{
			// True during the first 4000 milliseconds after the last OnCreate; PlatformGui checks
			// it with visible before opening the screen.
			return ((DateTime .Now - shown_at).TotalMilliseconds < 4000);
		}

		public static bool visible()
		{
			return is_visible;
		}


		protected override void OnActivityResult (int requestCode,
											  Result resultCode,
											  Intent data)
		{
			base .OnActivityResult (requestCode, resultCode, data);

			// in case something changed:
			init ();
		}
	}
}
