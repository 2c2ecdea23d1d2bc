/*
 * Keeps program settings in two static arrays indexed by the En value: ilist holds each key's file
 * name, label and default, and mydata holds the current text value. init must run first: it
 * registers the entries with addit and then calls load. load reads name~value lines and stores
 * each through do_set, whose name lookup only matches registered entries. Readers use getstring,
 * getint or istrue; writers use do_set and then save, which writes the file that load read. All
 * members are static, so the process has one shared store.
 */
using System;
using System.Linq;
using FenneRo;

namespace classmon.Mon
{
	/// <summary>
	/// Settings store indexed by En value; ilist and mydata hold one slot per key before En.last.
	/// </summary>
	public class Ini
	{
		/// <summary>
		/// Describes one setting: idx is its slot in both arrays, name is the key in the file, and
		/// dflt is what getstring returns while the slot is null or empty. help, etype and hint are
		/// stored but not read in this class.
		/// </summary>
		public struct IniEntry
		{
			public En idx;
			public string name, help, dflt;
			public Etype etype;
			public string hint;

			public IniEntry (En _idx, string _name, string _help, string _dflt, Etype etype, string hint)
			{
				this.idx = _idx;
				this.name = _name;
				this.help = _help;
				this.etype = etype;
				this.dflt = _dflt;
				this.hint = hint;
			}

		}

		/// <summary>
		/// Set by load and reused by save, so save writes to the file that init loaded, even when
		/// that file did not exist.
		/// </summary>
		static string savepath;
		public static IniEntry[] ilist = new IniEntry[(int)En.last];
		/// <summary>
		/// Current values as text, null until loaded or set. save leaves out a null slot.
		/// </summary>
		static string[] mydata = new string[(int)En.last];

		static bool load (string path)
		{
			savepath = path;
			// A missing file is not an error: every slot stays null, so getstring falls back to
			// the defaults.
			if (!System.IO.File.Exists (path)) {
				clib.imsg ("Could not open {0} - Not serious, using defaults", path);
				return true;
			}
			try {
				var tr = new System.IO.StreamReader (path);
				clib.imsg ("loading ini file {0}", path);
				try {
					for (;;) {
						var line = tr.ReadLine ();
						if (line == null)
							break;
						// Splitting on '~', CR and LF with empty parts dropped turns
						// "web_port~4080~" into ["web_port", "4080"]. A line with an empty value,
						// such as "email~~", yields one part and is skipped, so that slot keeps
						// its default. Parts after the second are ignored.
						string[] parts = line.Split ("~\r\n".ToCharArray (), System.StringSplitOptions.RemoveEmptyEntries);
						if (parts.Count () < 2)
							continue;
						do_set (parts [0], parts [1]);
					}
				} catch (Exception e) {
					clib.imsg ("load failed {0}", e.ToString ());
				}
				tr.Close ();
			} catch (Exception e) {
				clib.imsg ("Could not open {0} {1} - Not serious, using defaults", path, e.Message);
				return true;
			}
			return true;
		}

		/// <summary>
		/// Linear scan of ilist by file name; returns the slot index or -1. Only entries registered
		/// by addit carry a name, and the match is exact and case-sensitive.
		/// </summary>
		public static int ini_find (string var)
		{
			foreach (var entry in ilist) {
				if (entry.name == var)
					return (int)entry.idx;
			}
			return -1;
		}

		public static bool istrue (En e)
		{
			string s = mydata [(int)e];
			// Only the exact texts "true" and "TRUE" count. "True", "1" or an unset slot read as
			// false, and the entry's default is not consulted.
			if (string.IsNullOrEmpty (s))
				return false;
			return s == "true" || s == "TRUE";
		}

		public static void do_set (string var, string val)
		{
			// Unknown names are logged and dropped, so a stale key in the file does not fail the
			// load.
			int idx = ini_find (var);
			if (idx < 0) {
				clib.imsg ("do_set( {0} {1}  ) INVALID VARIABLE NOT FOUND", var, val);
				return;
			}
			mydata [idx] = val;
		}

		public static void do_set (En e, bool v)
		{
			do_set (e, v ? "true" : "false");
		}

		/// <summary>
		/// Writes the slot directly with no name lookup. A null val clears it, so save omits the
		/// key and getstring returns the default again.
		/// </summary>
		public static void do_set (En e, string val)
		{
			mydata [(int)e] = val;
		}

		/// <summary>
		/// Rewrites the whole file, one name~value~ line per slot that is not null, in the same
		/// format load parses. load must have run first so that savepath is set.
		/// </summary>
		public static bool save ()
		{
			clib.imsg ("ini:save {0}", savepath);
			var tw = new System.IO.StreamWriter (savepath);
			foreach (var entry in ilist) {
				var value = mydata [(int)entry.idx];
				if (value != null)
					tw.Write (entry.name + "~" + value + "~\r\n");
			}
			tw.Close ();
			return true;
		}

		public static void addit (IniEntry e)
		{
			ilist [(int)e.idx] = e;
		}

		/// <summary>
		/// Entries are registered before load because load resolves each line through ini_find,
		/// which only finds registered names; loading first would drop every line.
		/// </summary>
		public static void init (string path)
		{
			addit (new IniEntry (En.server_ip, "server_ip", "Server IP", "", Etype.STRING, "hint"));
			addit (new IniEntry (En.web_port, "web_port", "Web Port", "4080", Etype.INT, "hint"));
			addit (new IniEntry (En.teacher_name, "teacher", "Teacher", "", Etype.STRING, "hint"));
			addit (new IniEntry (En.classroom, "classroom", "Classroom", "home", Etype.STRING, "hint"));
			addit (new IniEntry (En.student_name, "student_name", "Student Name", "", Etype.STRING, "hint"));
			addit (new IniEntry (En.student_id, "student_id", "Student ID", "", Etype.STRING, "hint"));
			addit (new IniEntry (En.email, "email", "Email", "", Etype.STRING, "hint"));
			addit (new IniEntry (En.pass, "pass", "Pass", "", Etype.STRING, "hint"));
			addit (new IniEntry (En.multihost, "multihost", "Mulstihost", "", Etype.BOOL, "hint"));
			addit (new IniEntry (En.username, "username", "Username", "", Etype.STRING, "hint"));
			addit (new IniEntry (En.manual_host, "manual_host", "Manual Host", "", Etype.STRING, "hint"));
			addit (new IniEntry (En.zipsize, "zipsize", "Zip Size", "", Etype.STRING, "hint"));
			addit (new IniEntry (En.year, "year", "Year instead of grade", "", Etype.BOOL, "hint"));

			load (path);
		}

		public static string getstring (En idx)
		{
			int n = (int)idx;
			// An empty stored value counts as unset, so the default is returned; e.g. web_port
			// stored as "" yields "4080".
			if (string.IsNullOrEmpty (mydata [n]))
				return ilist [n].dflt;
			return mydata [n];
		}

		public static int getint (En idx)
		{
			return clib.atoi (getstring (idx));
		}

	}
}
