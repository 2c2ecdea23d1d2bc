/*
 * Classifies file names by extension to choose preview types and icon names, and formats byte
 * counts and time spans for display. It also reads whole files, their tails or their last lines
 * without throwing, and collects file metadata into FInfo records. Most failures are logged
 * through clib.imsg and replaced by a fallback value instead of being passed on. BackwardReader
 * walks a CRLF-ended file from the end one line at a time, and log_tail uses it to return the last
 * lines in their original order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Drawing;

using FenneRo;

namespace LordaRel.MWLib
{
    public static class mwlib
    {
        /// <summary>
        /// Keeps the origin and width of r and replaces only its height.
        /// </summary>
        public static RectangleF rect_dh(RectangleF r, float height)
        {
            return new RectangleF(r.Left, r.Top, r.Width, height);
        }

        public static bool is_image(string fname) // for preview
        {
            // Lower-casing first makes the suffix check case-insensitive, so "A.PNG" counts as an
            // image.
            string f = fname.ToLower();
            if (f.EndsWith(".jpg") || f.EndsWith(".png") || f.EndsWith(".gif"))
                return true;
            return false;
        }

        public static bool is_text(string fname) // for preview
        {
            // Suffixes are compared after lower-casing, and a name that matches none of these
            // groups is not treated as text.
            string f = fname.ToLower();
            if (f.EndsWith(".txt") || f.EndsWith(".log") || f.EndsWith(".csv"))
                return true;
            if (f.EndsWith(".htm") || f.EndsWith(".html") || f.EndsWith(".tpl") || f.EndsWith(".js"))
                return true;
            if (f.EndsWith(".dat") || f.EndsWith(".ini") || f.EndsWith(".conf"))
                return true;
            if (f.EndsWith(".h") || f.EndsWith(".c") || f.EndsWith(".cs") || f.EndsWith(".xib"))
                return true;
            return false;
        }


        public static string choose_image(string fname) // by extension, filename
        {
            // A trailing .down_tmp is stripped first, so a partial download such as
            // "clip.MKV.down_tmp" gets the icon of its final name. The checks run in order, the
            // first matching suffix wins, and an unmatched name gets file-unknown.png.
            string temp = ".down_tmp";
            if (fname.EndsWith(temp, StringComparison.OrdinalIgnoreCase))
                fname = fname.Substring(0, fname.Length - temp.Length);
            // package
            if (fname.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                return "package-generic.png";
            if (fname.EndsWith(".gz", StringComparison.OrdinalIgnoreCase))
                return "package-generic.png";
            if (fname.EndsWith(".tgz", StringComparison.OrdinalIgnoreCase))
                return "package-generic.png";
            // Because case is ignored, this also matches a lower-case ".z".
            if (fname.EndsWith(".Z", StringComparison.OrdinalIgnoreCase))
                return "package-generic.png";
            if (fname.EndsWith(".gzip", StringComparison.OrdinalIgnoreCase))
                return "package-generic.png";
            if (fname.EndsWith(".tar", StringComparison.OrdinalIgnoreCase))
                return "package-generic.png";
            // exe
            if (fname.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                return "x-application-executable.png";
            // text
            if (fname.EndsWith(".htm", StringComparison.OrdinalIgnoreCase))
                return "x-text-html.png"; // htm,html
            // ".html" does not end in ".htm", so it needs its own check.
            if (fname.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
                return "x-text-html.png";
            if (fname.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
                return "text-plain.png";
            if (fname.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
                return "text-plain.png";
            // pdf
            if (fname.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                return "document-pdf.png";
            // word
            if (fname.EndsWith(".doc", StringComparison.OrdinalIgnoreCase))
                return "document-word.png";
            if (fname.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
                return "document-word.png";
            // xls
            if (fname.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                return "document-spreadsheet.png";
            if (fname.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
                return "document-spreadsheet.png";
            // ppt
            if (fname.EndsWith(".ppt", StringComparison.OrdinalIgnoreCase))
                return "document-presentation.png";
            if (fname.EndsWith(".pptx", StringComparison.OrdinalIgnoreCase))
                return "document-presentation.png";
            // script
            if (fname.EndsWith(".c", StringComparison.OrdinalIgnoreCase))
                return "x-text-script.png";
            if (fname.EndsWith(".h", StringComparison.OrdinalIgnoreCase))
                return "x-text-script.png";
            if (fname.EndsWith(".cpp", StringComparison.OrdinalIgnoreCase))
                return "x-text-script.png";
            if (fname.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
                return "x-text-script.png";
            // video
            if (fname.EndsWith(".avi", StringComparison.OrdinalIgnoreCase))
                return "x-video-generic.png";
            if (fname.EndsWith(".mkv", StringComparison.OrdinalIgnoreCase))
                return "x-video-generic.png";
            // photo
            if (fname.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                return "media-photo.png";
            if (fname.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
                return "media-photo.png";
            if (fname.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
                return "media-photo.png";
            if (fname.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                return "media-photo.png";
            // audio
            if (fname.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                return "media-audio.png";
            if (fname.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase))
                return "media-audio.png";
            if (fname.EndsWith(".m4a", StringComparison.OrdinalIgnoreCase))
                return "media-audio.png";
            return "file-unknown.png";
        }

        public static string int_pretty(long x)
        {
            // Uses decimal units of 1000, not 1024. From 2 units upward the value is truncated to
            // a whole number, and between 1 and 2 units one decimal is kept. For example,
            // 1,500,000 gives 1.5MB and 2,700,000 gives 2MB. Exactly 1000 is not above 1000, so it
            // reads 1000B.
            if (x == 0)
            {
                return "0";
            }
            else if (x >= 2 * 1000 * 1000 * 1000L)
            {
                return string.Format("{0}GB", (int)(x / (1000 * 1000 * 1000.0f)));
            }
            else if (x > 1 * 1000 * 1000 * 1000L)
            {
                return string.Format("{0}GB", ((int)(x / (1000 * 1000 * 1000.0f) * 10)) / 10.0f);
            }
            else if (x >= 2 * 1000 * 1000L)
            {
                return string.Format("{0}MB", (int)(x / (1000 * 1000.0f)));
            }
            else if (x > 1 * 1000 * 1000L)
            {
                return string.Format("{0}MB", ((int)(x / (1000 * 1000.0f) * 10)) / 10.0f);
            }
            else if (x >= 2 * 1000)
            {
                return string.Format("{0}KB", (int)(x / (1000.0f)));
            }
            else if (x > 1 * 1000)
            {
                return string.Format("{0}KB", ((int)(x / (1000.0f) * 10)) / 10.0f);
            }
            else
            {
                return string.Format("{0}B", x);
            }
        }

        public static string ago_pretty(long t)
        {
            // The divisions below treat the delta as seconds on the clock of clib.time(). Each
            // stage converts to the next unit and returns once the value is under that stage's
            // limit. For example, 7,200 becomes 120 minutes and then 2, giving "2 hours ago".
            // Hours stay hours up to 59, so 30 hours reads "30 hours ago".
            string future = "ago";
            long delta = clib.time() - t;
            // A delta of 0 counts as the future but stays under 10 and reads "just now".
            if (delta <= 0)
            {
                delta = Math.Abs(delta);
                future = "in the future";
            }
            if (delta < 10)
            {
                return "just now";
            }
            else if (delta < 60)
            {
                return string.Format("<1 minute {0}", future);
            }
            delta /= 60;
            if (delta <= 1)
            {
                return string.Format("{0} minute {1}", delta, future);
            }
            else if (delta < 60)
            {
                return string.Format("{0} minutes {1}", delta, future);
            }
            delta /= 60;
            if (delta <= 1)
            {
                return string.Format("{0} hour {1}", delta, future);
            }
            else if (delta < 60)
            {
                return string.Format("{0} hours {1}", delta, future);
            }
            delta /= 24;
            if (delta <= 1)
            {
                return string.Format("{0} day {1}", delta, future);
            }
            else if (delta < 60)
            {
                return string.Format("{0} days {1}", delta, future);
            }
            // Weeks, months and years are all computed from this saved day count, not from each
            // other; for example, 100 days gives 14 weeks.
            long days = delta;
            delta = days / 7;
            if (delta <= 1)
            {
                return string.Format("{0} week {1}", delta, future);
            }
            else if (delta < 60)
            {
                return string.Format("{0} weeks {1}", delta, future);
            }
            delta = days / 30;
            if (delta <= 1)
            {
                return string.Format("{0} month {1}", delta, future);
            }
            else if (delta < 12)
            {
                return string.Format("{0} months {1}", delta, future);
            }
            delta = days / 365;
            if (delta <= 1)
            {
                return string.Format("{0} year {1}", delta, future);
            }
            else
            {
                return string.Format("{0} years {1}", delta, future);
            }
        }

        // read file with nice error, kept for compatibility
        public static string safe_read(string fname)
        {
            return safe_readx(fname, 0, 0);
        }

        public static string safe_read_tail(string fname, int tail)
        {
            return safe_readx(fname, 0, tail);
        }

        /// <summary>
        /// Opening with FileShare.ReadWrite lets a file still being written elsewhere be read. When
        /// tail is positive and smaller than the file, reading starts tail bytes before the end: a
        /// 1,000-byte file with tail 200 starts at offset 800, which may fall in the middle of a
        /// line. Any failure returns an "EXCEPTION accessing" text with the file name and the
        /// exception instead of throwing.
        /// </summary>
        public static string safe_readx(string fname, int head, int tail)
        {
            try
            {
                using (FileStream s = new FileStream(
                    fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (tail > 0)
                    {
                        if (s.Length > tail)
                        {
                            s.Seek(s.Length - tail, SeekOrigin.Begin);
                        }
                    }
                    using (StreamReader sr = new StreamReader(s))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                clib.imsg("EXCEPTION: in safe_read [{0}]", fname);
                return "EXCEPTION accessing " + clib.fileonly(fname) + " " + ex.ToString();
            }
        }

        public static long safe_date_to_utc(DateTime d)
        {
            try
            {
                return clib.date_to_utc(d);
            }
            catch (Exception ex)
            {
                clib.imsg("EXCEPTION: in safe_date_to_utc " + ex.ToString());
                // If the conversion fails, the current clib.time() is returned, so callers always
                // get a value.
                return clib.time();
            }
        }

        public static string log_tail(string logname, int maxLines)
        {
            // count numbers the line about to be read, so the loop stops right after line
            // maxLines. If maxLines is zero or negative it never matches and the whole file is
            // read. Lines arrive newest first, so the list is reversed before joining, and each
            // line gets Environment.NewLine appended.
            int count = 1;
            List<string> list = new List<string>();
            BackwardReader osr = new BackwardReader(logname);
            string line;
            while (!osr.SOF)
            {
                line = osr.Readline();
                list.Add(line + Environment.NewLine);
                if (count == maxLines)
                {
                    break;
                }
                ++count;
            }
            osr.Close();
            list.Reverse();
            return string.Join(string.Empty, list.ToArray());
        }

        public static byte[] md5_hash(byte[] bs, int len)
        {
            var m = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // Only the first len bytes of bs are hashed, and the 16-byte MD5 digest is returned in
            // place of the input array.
            bs = m.ComputeHash(bs, 0, len);
            return bs;
        }

        public static List<string> FindFolders(string path)
        {
            var result = new List<string>();
            try
            {
                // Only immediate subfolders are listed. Errors such as a missing or unreadable
                // path are logged, and whatever was collected, possibly nothing, is returned.
                foreach (string subfolder in System.IO.Directory.EnumerateDirectories(path, "*.*", SearchOption.TopDirectoryOnly))
                {
                    result.Add(subfolder);
                }
            }
            catch (Exception ex)
            {
                clib.imsg("Exception FindFiles {0} {1}", path, ex.ToString());
            }
            return result;
        }

        // local convert
        public static string ios_local_folder(string path, string user, string folder)
        {
            // The flattened folder name is placed under Boxes/ and then passed through clib.work.
            path = "Boxes/" + ios_display_name(path, user, folder);
            path = clib.work(path); // iPhone-specific
            return path;
        }

        // show hints about file
        public static string ios_display_name(string path, string user, string folder)
        {
            // A leading slash is dropped and the remaining slashes become underscores, so "/a/b"
            // gives "a_b".
            if (folder.StartsWith("/"))
                folder = folder.Substring(1);
            folder = folder.Replace("/", "_");
            return folder;
        }

        public static FInfo file_info(string fullname)
        {
            long time = 0;
            long size = 0;
            string alt_filename = string.Empty;
            string filename = "unknown";
            // If fullname is missing, two other names are tried in turn: first with
            // ".isyncu_temp_" removed, then that result with ".down_tmp" also removed. The
            // returned FInfo still carries the fullname given, and is_folder is tested on that
            // path.
            FileInfo d = new FileInfo(fullname);
            if (!d.Exists) // .gz being downloaded
            {
                alt_filename = fullname.Replace(".isyncu_temp_", string.Empty);
                d = new FileInfo(alt_filename);
            }
            if (!d.Exists) // .down_temp file being downloaded
            {
                alt_filename = alt_filename.Replace(".down_tmp", string.Empty);
                d = new FileInfo(alt_filename);
            }
            try
            {
                // With no candidate at all the defaults stay; a folder still gives its name and time.
                if (!d.Exists && !Directory.Exists(d.FullName))
                    throw new FileNotFoundException(d.FullName);
                time = mwlib.safe_date_to_utc(d.LastWriteTimeUtc);
                filename = d.Name;
                size = d.Length;
            }
            catch (Exception ex)
            {
                clib.imsg("File info exception, trying for renamed .down_tmp - " + ex.ToString());
            }
            return new FInfo(filename, fullname, size, time, Directory.Exists(fullname));
        }

        public static void file_info_update(FInfo f)
        {
            // Looks the file up again and copies the fresh size and timestamp into f in place. The
            // name is replaced only when the lookup found a different one, such as a name without
            // a temporary suffix.
            FInfo z = file_info(f.fullname);
            if (f.filename != z.filename)
            {
                f.filename = z.filename;
                f.fullname = z.fullname;
            }
            f.timestamp = z.timestamp;
            f.size = z.size;
        }
    }

    // some are dynamically set/reset by a scan
    public class FInfo
    {
        public string filename;
        public string fullname;
        public long size;
        public long timestamp;
        public bool is_folder; // reverse for cross-use
        /// <summary>
        /// The two backintime fields are not set by the constructor, so they start as false and 0.
        /// </summary>
        public bool backintime_current;
        public int backintime_color;

        public FInfo(string xfilename, string xfullname, long xsize, long xtime, bool xfolder)
        {
            filename = xfilename;
            fullname = xfullname;
            size = xsize;
            timestamp = xtime;
            is_folder = xfolder;
        }
    }

    /// <summary>
    /// Reads a file line by line from its end towards its start. The stream is opened shared and
    /// positioned at the end. Each Readline leaves the position at the start of the line it
    /// returned, which is where the next call resumes and what SOF tests. Close releases the file.
    /// </summary>
    public class BackwardReader
    {
        private string path;
        private FileStream fs;
        public BackwardReader(string path)
        {
            this.path = path;
            this.fs = new FileStream(path
                , FileMode.Open
                , FileAccess.Read
                , FileShare.ReadWrite);
            this.fs.Seek(0, SeekOrigin.End);
        }
        /// <summary>
        /// Lines are expected to end in CRLF. For example, on "ab\r\ncd\r\n" (8 bytes), the CRLF at
        /// offsets 6 and 7 sets lend to 6. Scanning back finds '\n' at 3 with '\r' at 2, so "cd" (6
        /// minus 4 bytes) is returned and the position is left at 4. The next call sets lend to 2,
        /// scans down to 0 and returns "ab", after which SOF is true.
        /// </summary>
        public string Readline()
        {
            byte[] buf;
            byte[] charByte = new byte[1];
            long lend = 0;

            this.fs.Seek(0, SeekOrigin.Current);
            lend = this.fs.Position;
            if (this.fs.Length > 1)
            {
                byte[] CRLF = new byte[2];
                // Looks at the two bytes just before the position; if they are CRLF, lend moves
                // before them so the terminator is left out of the line.
                this.fs.Seek(-2, SeekOrigin.Current);
                this.fs.Read(CRLF, 0, 2);
                if (System.Text.ASCIIEncoding.ASCII.GetString(CRLF).Equals("\r\n"))
                {
                    this.fs.Seek(-2, SeekOrigin.Current);
                    lend = this.fs.Position;
                }
            }
            while (this.fs.Position > 0)
            {
                charByte.Initialize();
                this.fs.Read(charByte, 0, 1);
                string ch = System.Text.ASCIIEncoding.ASCII.GetString(charByte);
                // Reading one byte moves forward by one and this seek moves back two, so each pass
                // steps one byte to the left.
                this.fs.Seek(-2, SeekOrigin.Current);
                if (ch.Equals("\n"))
                {
                    this.fs.Read(charByte, 0, 1);
                    ch = System.Text.ASCIIEncoding.ASCII.GetString(charByte);
                    if (ch.Equals("\r"))
                    {
                        // After a CRLF pair the position moves past the '\n', onto the first byte
                        // of the line.
                        this.fs.Seek(1, SeekOrigin.Current);
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            // lend minus the position is the line length in bytes; after reading them the stream
            // seeks back, so the position rests at the line start again.
            int count = int.Parse((lend - this.fs.Position).ToString());
            buf = new byte[count];
            this.fs.Read(buf, 0, count);
            this.fs.Seek(-count, SeekOrigin.Current);
            // ASCII decoding turns any byte above 127 into '?'.
            return System.Text.ASCIIEncoding.ASCII.GetString(buf);
        }
        public bool SOF
        {
            // Becomes true once the first line of the file has been returned.
            get { return this.fs.Position == 0; }
        }
        public void Close()
        {
            this.fs.Close();
        }
    }
}
