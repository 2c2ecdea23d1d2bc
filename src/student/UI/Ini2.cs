/*
 * Keeps the student UI settings the same way Ini keeps the monitor's: ilist holds each En2 key's
 * file name and default, and mydata holds the current text. init registers the two entries before
 * load reads name~value lines into them. Callers read with getstring, getint or istrue and write
 * with do_set and save.
 */
using System;
using System.Linq;
using FenneRo;

namespace student.UI
{
	/// <summary>
	/// Settings store. A slot's index is its En2 value; both arrays hold one slot per key before
	/// En2.last.
	/// </summary>
	public class Ini2
	{
		public struct IniEntry
		{
			public En2 idx;
			public string name, help, dflt;
			public Etype etype;
			public string hint;

			public IniEntry (En2 _idx, string _name, string _help, string _dflt, Etype etype, string hint)
			{
				this.idx = _idx;
				this.name = _name;
				this.help = _help;
				this.etype = etype;
				this.dflt = _dflt;
				this.hint = hint;
			}

		}

		static string savepath;
		public static IniEntry[] ilist = new IniEntry[(int)En2.last];
		static string[] mydata = new string[(int)En2.last];

		static bool load (string path)
		{
			savepath = path;
			// No existence check: a missing file raises from the reader, is logged and leaves
			// every slot null, so defaults apply.
			try {
				var tr = new System.IO.StreamReader (path);
				try {
					for (;;) {
						var line = tr.ReadLine ();
						if (line == null)
							break;
						// Same parsing as Ini: "eye_candy~true~" gives ["eye_candy", "true"], and
						// lines with fewer than two parts are skipped.
						string[] a = line.Split ("~\r\n".ToCharArray (), System.StringSplitOptions.RemoveEmptyEntries);
						if (a.Count () < 2)
							continue;
						do_set (a [0], a [1]);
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


		public static int ini_find (string var)
		{
			foreach (var e in ilist) {
				if (e.name == var)
					return (int)e.idx;
			}
			return -1;
		}

		/// <summary>
		/// True only for the exact texts "true" or "TRUE"; null, empty or any other text is false,
		/// whatever the default.
		/// </summary>
		public static bool istrue (En2 e)
		{
			string s = mydata [(int)e];
			if (s == null)
				return false;
			if (s.Length == 0)
				return false;
			if (s == "true")
				return true;
			if (s == "TRUE")
				return true;
			return false;
		}

		public static void do_set (string var, string val)
		{
			// Names not registered by init are logged and ignored.
			int idx = ini_find (var);
			if (idx < 0) {
				clib.imsg ("do_set( {0} {1}  ) INVALID VARIABLE NOT FOUND", var, val);
				return;
			}
			mydata [idx] = val;
		}

		public static void do_set (En2 e, bool v)
		{
			if (v)
				do_set (e, "true");
			else
				do_set (e, "false");
		}

		public static void do_set (En2 e, string val)
		{
			mydata [(int)e] = val;
		}


		/// <summary>
		/// Writes one name~value~ line per set slot to the path load used; unset slots are left
		/// out, so they keep their defaults on the next load.
		/// </summary>
		public static bool save ()
		{
			clib.imsg ("ini:save {0}", savepath);
			var tw = new System.IO.StreamWriter (savepath);
			foreach (var e in ilist) {
				if (mydata [(int)e.idx] != null)
					tw.Write (e.name + "~" + mydata [(int)e.idx] + "~\r\n");
			}
			tw.Close ();
			return true;
		}

		public static void addit (IniEntry e)
		{
			ilist [(int)e.idx] = e;
		}

		public static void init (string path)
		{
			// Registered before load so ini_find can match the names read from the file.
			addit (new IniEntry (En2.ignore_new, "ignore_new", "Ignore new", "", Etype.STRING, "hint"));
			addit (new IniEntry (En2.eye_candy, "eye_candy", "Eye Candy", "", Etype.BOOL, "hint"));

			load (path);
		}

		public static string getstring (En2 idx)
		{
			int n = (int)idx;
			// Null and empty both mean unset and fall back to the entry's default.
			if (mydata [n] == null)
				return ilist [n].dflt;
			if (mydata [n] == string.Empty)
				return ilist [n].dflt;
			return mydata [n];
		}

		public static int getint (En2 idx)
		{
			return clib.atoi (getstring (idx));
		}

	}
}
