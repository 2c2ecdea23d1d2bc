/*
 * Holds shared client state (this client's name, the class name and flags) and runs a background
 * thread that sends queued discussion messages. init starts misc_idle and then reads the classroom
 * setting, so Ini.init must have run before it. dis_send stores one recipient and message under a
 * lock. misc_idle checks every 100 ms, takes the pair, clears it and hands it to Local.dis_send.
 * The remaining methods build small HTML pages around a body, with stylesheet links from
 * Local.server_url.
 */
using System;
using LordaRel.MWLib;
using FenneRo;

namespace classmon.Mon
{
	public class Misc
	{
		public static bool discussion_refresh;
		#region data / variables
		static string xmyname;
		public static string classname = "Home";
		public static bool nocloud = true;
		#endregion

		public static string myname ()
		{
			return xmyname;
		}

		public static string banned_url_reason;

		public static void init ()
		{
			// The thread starts before classname is read and runs until clib.is_exit reports true.
			System.Threading.Thread h = new System.Threading.Thread (new System.Threading.ThreadStart (misc_idle));
			h.Start ();
			classname = Ini.getstring (En.classroom);
		}

		public static string dis_to, dis_msg;
		static readonly object sync = new object ();
		public static bool need_upgrade;

		public static void set_version ()
		{
			clib.set_Version ("1.40");
		}

		public static string landerel ()
		{
			return "https://landerel.org";
		}

		public static void misc_idle ()
		{
			clib.imsg ("Thread: MISC_IDLE STARTED OK");
			for (;;) {
				if (clib.is_exit ())
					break;
				System.Threading.Thread.Sleep (100);

				// Read outside the lock as a cheap check; the pair is then taken and cleared under
				// the lock so each message is sent once.
				if (dis_msg != null) {
					string to, msg;
					lock (sync) {
						to = dis_to;
						msg = dis_msg;
						dis_to = null;
						dis_msg = null;
					}
					clib.imsg ("MISC_IDLE: DIS_SEND EVENT {0} {1}", to, msg);
					// Sent outside the lock so callers of dis_send are not held up while the
					// message goes out.
					Local.dis_send (to, msg);
				}
			}
			clib.imsg ("Thread: MISC_IDLE finished OK");
		}

		public static void dis_send (string to, string msg)
		{
			clib.imsg ("misc: dis_send: {0} {1}", to, msg);
			// dis_to is set before dis_msg because the idle thread sends as soon as it sees
			// dis_msg non-null; the lock keeps the pair together while the idle thread takes it.
			lock (sync) {
				// Only one pending message is kept: a second call before the idle thread runs
				// replaces the first.
				dis_to = to;
				dis_msg = msg;
			}
		}

		public static void set_myname (string x)
		{
			xmyname = x;
		}


		#region web

		public static void http_get (string url)
		{
			// The client is disposed when the call returns.
			using (MyWebClient wc = new MyWebClient ()) {
				wc.UploadValues (url, new System.Collections.Specialized.NameValueCollection (), false);
			}
		}

		#endregion web
		#region occasional junk

		public static string html_blank ()
		{
			const string body = "<p>Blank Page</p>";
			string data = "<!DOCTYPE HTML>\n<html><head>";
			data += html_head ();
			data += "</head><body>" + body;
			data += "</body></html>";
			return data;
		}

		/// <summary>
		/// Both stylesheet links sit under the server URL, so page styling follows whichever server
		/// Local reports.
		/// </summary>
		public static string html_head ()
		{
			string data = String.Empty;
			data += string.Format ("<LINK REL=\"stylesheet\" TYPE=\"text/css\" HREF=\"{0}/web/all.css\">", Local.server_url ());
			data += string.Format ("<LINK REL=\"stylesheet\" TYPE=\"text/css\" HREF=\"{0}/web/style_simple.css\">", Local.server_url ());
			return data;
		}

		public static string html_complete (string body)
		{
			string data = "<!DOCTYPE HTML>\n<html><head>";
			data += html_head ();
			// Removes a DOCTYPE already in the body, matched exactly in upper case, because the
			// wrapper writes its own.
			data += "</head><body>" + body.Replace ("<!DOCTYPE HTML>", "");
			data += "</body></html>";
			return data;
		}

		public static string html_complete_base (string body)
		{
			string data = "<!DOCTYPE HTML>\n<html><head>";
			data += html_head ();
			// The base element makes relative links in the body resolve against the local web
			// server on port 4080.
			data += "<base href=\"http://localhost:4080/\">";
			data += "</head><body>" + body.Replace ("<!DOCTYPE HTML>", "");
			data += "</body></html>";
			return data;
		}

		#endregion

	}
}
