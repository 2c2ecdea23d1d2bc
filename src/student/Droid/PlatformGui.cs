/*
 * Android side of the shared GUI object: carries out generic GUI requests by starting activities
 * with request codes, showing dialogs and toasts, and running actions on the tab host's UI thread.
 * Most calls reach an activity by casting a screen reference, usually tabs_screen, to ScreenRef.
 * Image capture takes two steps: ImageSelect stores the callback, the context and a new media URI
 * and starts the camera with request code 1002, and ImageSelect_cb then reads that URI, shrinks
 * and rotates the picture, writes it to work files and calls the stored callback. Status texts are
 * only stored in public fields.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Uri = Android.Net.Uri;


using FenneRo;

using student.UI;

using LordaRel.XImage;
using LordaRel.MWLib;
using LordaRel.DroidGui;




namespace Student.Droid
{
	class PlatformGui : GenericGui
	{
		/// <summary>
		/// Static, so the constructor's instance is shared by every PlatformGui.
		/// </summary>
		static App app;

		public string status_line0 = "";
		public string status_line1 = "";
		public string status_line2 = "";

		Uri imageUri;
		Context image_select_context;   // needed for file URI

		public PlatformGui(App app_instance)
		{
			app = app_instance;
		}

		public override void startup_complete()
		{
			app.kill_startup_timer();
		}

		public AppActivity app_activity()
		{
			return (tabs_screen as ScreenRef).activity as AppActivity;
		}

		public override void event_on_gui_thread(Action fn)
		{
			Activity activity = (tabs_screen as ScreenRef).activity;
			// With no activity behind the tab screen the action is dropped, not queued.
			if (activity == null)	return;

			activity.RunOnUiThread ( fn );
		}

		public override void show_crash_warning(Action done_cb)
		{
			Activity a = (tabs_screen as ScreenRef).activity;
			
			var alert = new AlertDialog.Builder(a);
			alert.SetTitle("EyeStudy Crashed?");
			alert.SetMessage("Please report this to the developer via email so we can fix this.\n\nNote: you will be able to review the message before it gets sent.");
			alert.SetNegativeButton("No Thanks", delegate(object o, DialogClickEventArgs e)
			{
				done_cb();
			});
			alert.SetPositiveButton("OK", delegate(object o, DialogClickEventArgs e)
			{
				// done_cb is passed to send_crash_report along with the crash information.
				app.send_crash_report( done_cb, GenericGui.crash_info() );
			});
			alert.Show();
		}

		public override void NameSelect(
				  GenericScreenRef gsr,
				  Action<string, bool> completion_cb,
				  bool initial)
		{
			// The base class runs first, then the name editor opens with request code 1001 and an
			// empty FirstData extra.
			base.NameSelect(gsr, completion_cb, initial);

			Activity a = (gsr as ScreenRef).activity;
			Intent i = new Intent(a, typeof(EditNameScreen));
			i.PutExtra ("FirstData", "");
			i.AddFlags( ActivityFlags.SingleTop );
			a.StartActivityForResult (i, 1001);
		}


		public override void show_connect_screen( GenericScreenRef gsr )
		{
			// Skipped while the connect screen reports too_soon or visible, so repeated requests
			// do not stack it.
			if (ConnectScreen .too_soon ()
			||  ConnectScreen .visible () ) return;

			Activity a = (gsr as ScreenRef).activity;
			Intent i = new Intent(a, typeof(ConnectScreen));
			i.AddFlags( ActivityFlags.SingleTop );
			a.StartActivityForResult (i, 1003 );
		}

		public override void show_join_screen( GenericScreenRef gsr )
		{
			// Skipped within 4000 milliseconds of the choose screen's last OnCreate or while it is
			// in front.
			if (ChooseScreen .too_soon ()
			||  ChooseScreen .visible () ) return;

			Activity a = (gsr as ScreenRef).activity;
			Intent i = new Intent(a, typeof(ChooseScreen));
			i.AddFlags( ActivityFlags.SingleTop );
			a.StartActivityForResult(i, 1004);
		}


		public override void status1_update(string txt)
		{
			status_line0 = txt;
		}

		public override void status2_update(string line1, string line2)
		{
			status_line1 = line1;
			status_line2 = line2;
		}

		public override
		void tab_highlight_update( MonUrl  tab, int val )
		{
			// Without a tab screen there is no highlight to change.
			if (tabs_screen == null) return;

			AppActivity aa = (tabs_screen as ScreenRef).activity as AppActivity;

			aa.tab_highlight_update(tab, val);
		}

		public void show_settings_screen( GenericScreenRef gsr )
		{
			Activity a = (gsr as ScreenRef).activity;
			Intent i = new Intent(a, typeof(SettingsScreen));
			i.AddFlags( ActivityFlags.SingleTop );
			a.StartActivityForResult (i, 1006);
		}

		public override void ImageSelect(
				  GenericScreenRef gsr,
				  Action callback,
				  bool camera,
				  bool initial)
		{
			// Stored statically, for ImageSelect_cb to call when the picture has been saved.
			do_img_sel_callback = callback;

			Activity a = (gsr as ScreenRef).activity;
			image_select_context = a;	// save for later

			ContentValues values = new ContentValues();
			// An empty MediaStore entry gives the camera a URI to write the picture to;
			// ImageSelect_cb reads the same URI.
			imageUri = image_select_context.ContentResolver.Insert(
						 Android.Provider.MediaStore.Images.Media.ExternalContentUri,
						 values);
			
			Intent intent = new Intent("android.media.action.IMAGE_CAPTURE");
			
			intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, imageUri);

			intent.PutExtra("outputFormat",
							Android.Graphics.Bitmap.CompressFormat.Jpeg.ToString());

			a.StartActivityForResult(intent, 1002);
		}

		static Action do_img_sel_callback;

		public void ImageSelect_cb(Intent data)
		{
 			var imageStream =
				image_select_context.ContentResolver .OpenInputStream (imageUri);

			var img = XImage.FromStream(imageStream);
			imageStream.Close();

			// An unreadable picture passes an empty string and false to ImageSelect_cb, and the
			// stored callback is not called here.
			if (img.image == null)
			{
				ImageSelect_cb ("", false);
				return;
			}


			// Fits the picture within 200 by 200, then rotates it by -90.
			img = img .ResizeMax (200, 200);
			img = img .Rotate (-90);

			string temp_file = clib.work(
				"face.jpg" );
				
			string send_file = clib.work("face_send.jpg");

			clib.imsg( "Saving to file {0}", temp_file );

			// File.Copy without overwrite throws if the target exists, so any earlier
			// face_send.jpg is deleted first; the copy is made only after face.jpg is written.
			if (System.IO.File.Exists(send_file))
			{
				System.IO.File.Delete(send_file);
			}

			img .SaveFileJpeg(temp_file);

			System.IO.File.Copy(temp_file, send_file );

			do_img_sel_callback();
		}


		public override void take_screenshot()
		{
			AppActivity aa = (tabs_screen as ScreenRef).activity as AppActivity;
			Display d =  aa.WindowManager.DefaultDisplay;
			View v = aa.the_root_view;

			XImage xim = new XImage();

			// The bitmap has the display's size and the root view draws into it; the PNG is then
			// sent with the "setimage" tag.
			xim.image = Android.Graphics.Bitmap.CreateBitmap(d .Width, d .Height,
				  Android.Graphics.Bitmap.Config.Argb8888);

			Android.Graphics.Canvas c = new Android.Graphics.Canvas(xim.image);

			v.Draw( c );
			string name = clib.work("screen.png");
			xim.SaveFilePng(name);

            classmon.Mon.MonClient.send_picture_start(name, "setimage");
		}

		public override void check_for_upgrade()
		{
			clib.imsg("TODO: check for upgrade");
		}

		public override void warning_show_one(string text, System.Action cb)
		{
			// The callback runs right after the short toast is shown, without waiting for it to
			// disappear.
			Android.Widget.Toast .MakeText(app_activity() .Application,
										   text, Android.Widget.ToastLength .Short).Show();

			cb();
		}
	}
}
