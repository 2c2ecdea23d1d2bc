using System;
using System.Text;
using Android.Content;
using Android.Runtime;
using System.Collections.Generic;
using Android.App;

namespace classmon.Mon
{
	public class Plist
	{
		/// <summary>
		/// Must be set before get_active is called; if it is null the call falls into the catch and
		/// returns "NotFound".
		/// </summary>
		public static Android.Content.Context process_context;
		public Plist ()
		{
		}

		public static void refresh ()
		{
			throw new InvalidOperationException ("Not supported");
		}

		public static string get_list ()
		{
			throw new InvalidOperationException ("Not supported");
		}

        public static string get_active()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                ActivityManager am = process_context.GetSystemService(Context.ActivityService) as ActivityManager;
                // Asks for just one task, the one in front; a missing service or empty list also
                // ends in "NotFound".
                IList<ActivityManager.RunningTaskInfo> tasks = am.GetRunningTasks(1);
                string foregroundTaskPackageName = tasks[0].TopActivity.PackageName;
                // Result looks like "n:android:<package>~t:|", with an empty title part after t:.
                sb.Append("n:android:" + foregroundTaskPackageName + "~t:"+"|");
                return sb.ToString();
            }
            catch
            {
                return "NotFound";
            }
        }

    

        public static void update_end ()
		{
			throw new InvalidOperationException ("Not supported");
		}
	}
}
