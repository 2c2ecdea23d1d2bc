/*
 * Feeds a list of Server entries to an Android list view, one card per server showing the
 * classroom and teacher name above the host text. Servers are appended with Add. GetView fills a
 * reused or newly inflated card for a position, and GetItemAtPosition returns the Server itself or
 * null.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.App;
using Android.Views;
using classmon.Mon;

namespace Student.Droid
{
	public class ServerListAdapter : BaseAdapter
	{
		Activity context;
		public List<Server> items;

		public ServerListAdapter (Activity context)
		{
			this.context = context;
			items = new List<Server> ();
		}


		public void Add (Server s)
		{
			items.Add (s);
		}

		#region implemented abstract members of BaseAdapter

		public override int Count {
			get {
				return items.Count;
			}
		}

		public override Java.Lang.Object GetItem (int position)
		{
			// Returns the position, not the Server; GetItemAtPosition is the way to get the
			// Server.
			return position;
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var s = items [position];


			// Reuses the recycled row when the list offers one, else inflates the card layout; the
			// root is expected to be a LinearLayout.
			var view = (convertView ?? context.LayoutInflater.Inflate (
				Resource.Layout.card1,
				parent, false)) as LinearLayout;

			var classroom_text = view.FindViewById<TextView> (Resource.Id.textView1);
			var host_text = view.FindViewById<TextView> (Resource.Id.textView2);

			classroom_text.Text = s.classroom + "   " + s.teachername;
			host_text.Text = s.host_extra ();

			return view;
		}

		#endregion

		public Server GetItemAtPosition (int position)
		{
			// Positions past the end, or any position on an empty list, give null instead of
			// throwing.
			if (items.Count == 0 || position > items.Count - 1)
				return null;
			return items [position];
		}
	}

}
