using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using classmon.Mon;
using FenneRo;
using Xunit;

namespace Student.Tests
{
    /// <summary>
    /// Starts the stand-in teacher and sets up the back end the way the app does. The app's
    /// files go to the folder that test.runsettings gives as $HOME.
    /// </summary>
    public class TeacherFixture : IDisposable
    {
        public const int Port = 4180;
        public const string Id = "teacher@example.org";
        public const string Room = "home";
        public string Host = "127.0.0.1:" + Port;
        public string Dir = Path.Combine(Path.GetTempPath(), "student-tests-teacher");
        Process teacher;
        List<string> lines = new List<string>();

        public TeacherFixture()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            foreach (string f in new[] { "servers.dat", "teachers.dat", "student.ini" })
                File.Delete(Path.Combine(home, f));
            Directory.CreateDirectory(Dir);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "teacher.exe");
            teacher = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" --port {1} --dir \"{2}\"", exe, Port, Dir))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            teacher.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            teacher.BeginOutputReadLine();
            Assert.True(WaitLine("listening", 60) != null, string.Join("\n", lines) + teacher.HasExited);

            Ini.init(clib.work("student.ini"));
            Ini.do_set(En.server_ip, Host);
            MonClient.sd.name = "Ann Lee";
            MonClient.start_thread();
            Misc.init();
        }

        /// <summary>
        /// A line that the teacher printed, containing text, waited for up to seconds; from
        /// leaves out the lines printed before Mark() gave it.
        /// </summary>
        public string WaitLine(string text, int seconds, int from = 0)
        {
            string found = null;
            WaitFor(() => { lock (lines) found = lines.Skip(from).FirstOrDefault(l => l.Contains(text)); return found != null; }, seconds);
            return found;
        }

        public int Mark()
        {
            lock (lines) return lines.Count;
        }

        public List<string> Lines(int from)
        {
            lock (lines) return lines.Skip(from).ToList();
        }

        public void Type(string line)
        {
            teacher.StandardInput.WriteLine(line);
            teacher.StandardInput.Flush();
        }

        public static bool WaitFor(Func<bool> done, int seconds)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
                if (done()) return true;
            return false;
        }

        public static Server Find(string user)
        {
            lock (Server.list)
                return Server.list.Find(s => s.username == user);
        }

        /// <summary>
        /// Joins the teacher's class once, as the Connect screen does, and waits for the login.
        /// </summary>
        public Server LoggedIn()
        {
            if (MonClient.cur_server != null) return MonClient.cur_server;
            Server s = new Server("Teacher", Host, Room, Id, true, false);
            lock (Server.list) Server.list.Add(s);
            MonClient.join_classroom_start(s, x => { });
            Assert.True(WaitFor(() => MonClient.cur_server == s, 30));
            return s;
        }

        public void Dispose()
        {
            clib.set_exit();
            teacher.Kill();
        }
    }

    [CollectionDefinition("teacher")]
    public class TeacherCollection : ICollectionFixture<TeacherFixture>
    {
    }
}
