using System;
using System.IO;
using System.Text;
using System.Web;

namespace FenneRo
{
    /// <summary>
    /// Shared helpers: the log, the app's work folder, number and string conversions, the version
    /// and the exit flag that the back end's threads watch.
    /// </summary>
    public static class clib
    {
        static readonly object log_lock = new object();
        static volatile bool exiting;
        static string version = "";
        static int build;

        /// <summary>
        /// Writes a line to the console and appends it to imsg.log. With no arguments the text
        /// is written as it is, so braces in it need no escaping.
        /// </summary>
        public static void imsg(string format, params object[] args)
        {
            string line = args.Length == 0 ? format : string.Format(format, args);
            lock (log_lock)
            {
                Console.WriteLine(line);
                try
                {
                    File.AppendAllText(log_file("imsg.log"), DateTime.Now.ToString("HH:mm:ss ") + line + "\n");
                }
                catch (Exception)
                {
                    // The log is best effort; the console still has the line.
                }
            }
        }

        /// <summary>
        /// A file in the app's own folder: the files folder on a phone, $HOME elsewhere.
        /// </summary>
        public static string work(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), name);
        }

        public static string log_file(string name)
        {
            return work(name);
        }

        public static void create_path_if(string fname)
        {
            string dir = Path.GetDirectoryName(fname);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }

        public static string fileonly(string fname)
        {
            return Path.GetFileName(fname);
        }

        /// <summary>
        /// Like C's atoi: leading blanks and a sign, then digits; anything else ends the number,
        /// and no digits give 0. Example: " 200 OK" gives 200.
        /// </summary>
        public static int atoi(string s)
        {
            if (s == null) return 0;
            int i = 0, sign = 1;
            long n = 0;
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            if (i < s.Length && (s[i] == '-' || s[i] == '+'))
            {
                if (s[i] == '-') sign = -1;
                i++;
            }
            while (i < s.Length && s[i] >= '0' && s[i] <= '9' && n <= int.MaxValue)
                n = n * 10 + (s[i++] - '0');
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, sign * n));
        }

        /// <summary>
        /// Seconds since 1970 (UTC), the scale of date_to_utc.
        /// </summary>
        public static long time()
        {
            return date_to_utc(DateTime.UtcNow);
        }

        public static long date_to_utc(DateTime d)
        {
            return (long)(d.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        public static bool is_exit()
        {
            return exiting;
        }

        /// <summary>
        /// Called when the program ends: the back end's threads stop at their next turn.
        /// </summary>
        public static void set_exit()
        {
            exiting = true;
        }

        public static void set_Version(string v)
        {
            version = v;
        }

        public static string Version()
        {
            return version;
        }

        public static void set_Build(int b)
        {
            build = b;
        }

        public static string url_encode(string s)
        {
            return HttpUtility.UrlEncode(s, Encoding.UTF8);
        }

        /// <summary>
        /// Escapes a value for a query string, spaces as %20.
        /// </summary>
        public static string url_space_encode(this string s)
        {
            return Uri.EscapeDataString(s ?? "");
        }

        public static string[] string_words(this string s)
        {
            return s.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static byte[] tobyte(this string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        /// <summary>
        /// The URL-decoded value of name= in a reply whose pairs are split by &amp;, spaces or
        /// line ends; null when the name is absent. Example: "+OK session=ab&amp;active=true"
        /// gives "ab" for session.
        /// </summary>
        public static string get_param(this string s, string name)
        {
            foreach (string pair in s.Split(new char[] { '&', ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (pair.StartsWith(name + "="))
                    return HttpUtility.UrlDecode(pair.Substring(name.Length + 1), Encoding.UTF8);
            }
            return null;
        }
    }
}
