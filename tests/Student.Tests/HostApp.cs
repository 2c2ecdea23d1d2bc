using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Student.Tests
{
    /// <summary>
    /// The app started in the Android host, as the README starts it, with its own home folder
    /// and the lookup service set to the stand-in teacher. Lines are typed as a user types them.
    /// </summary>
    public class HostApp : IDisposable
    {
        public string Home = Path.Combine(Path.GetTempPath(), "student-tests-app-" + Guid.NewGuid().ToString("N"));
        Process host;
        List<string> lines = new List<string>();

        /// <param name="name">The student's name already set, or null to be asked.</param>
        public HostApp(string name, string crash = null)
        {
            Directory.CreateDirectory(Home);
            File.WriteAllText(Path.Combine(Home, "student.ini"), "server_ip~127.0.0.1:" + TeacherFixture.Port + "~\n" + (name == null ? "" : "student_name~" + name + "~\n"));
            if (crash != null) File.WriteAllText(Path.Combine(Home, "crash_last.txt"), crash);
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "android.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            psi.EnvironmentVariables["HOME"] = Home;
            host = Process.Start(psi);
            host.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            host.ErrorDataReceived += (s, e) => { };
            host.BeginOutputReadLine();
            host.BeginErrorReadLine();
        }

        public void Type(string line)
        {
            host.StandardInput.WriteLine(line);
            host.StandardInput.Flush();
        }

        /// <summary>The screen as "show" prints it, from "screen:" to "end".</summary>
        public string Show()
        {
            int from;
            lock (lines) from = lines.Count;
            Type("show");
            int end = -1;
            TeacherFixture.WaitFor(() => { lock (lines) end = lines.FindIndex(from, l => l == "end"); return end >= 0; }, 10);
            lock (lines)
            {
                List<string> block = lines.GetRange(from, end < 0 ? lines.Count - from : end - from);
                int start = block.FindLastIndex(l => l.StartsWith("screen:"));
                return string.Join("\n", block.Skip(Math.Max(0, start)));
            }
        }

        /// <summary>Shows the screen until it holds text; the last screen shown either way.</summary>
        public string WaitScreen(string text, int seconds = 20)
        {
            string screen = null;
            TeacherFixture.WaitFor(() => (screen = Show()).Contains(text), seconds);
            Assert.True(screen.Contains(text), "no \"" + text + "\" in:\n" + screen + "\n" + Printed());
            return screen;
        }

        /// <summary>The number of the view whose line holds text.</summary>
        public string Number(string text)
        {
            Match m = Regex.Match(Show(), "^(\\d+) .*" + Regex.Escape(text), RegexOptions.Multiline);
            Assert.True(m.Success, text + " not on screen");
            return m.Groups[1].Value;
        }

        /// <summary>"N R": list N and its row R, the first row that holds text.</summary>
        public string RowOf(string text)
        {
            string list = null;
            foreach (string line in WaitScreen(text).Split('\n'))
            {
                Match m = Regex.Match(line, "^(\\d+) |^   row (\\d+): .*" + Regex.Escape(text));
                if (m.Groups[1].Success) list = m.Groups[1].Value;
                else if (m.Success) return list + " " + m.Groups[2].Value;
            }
            return null;
        }

        public void Tap(string text)
        {
            Type("tap " + Number(text));
        }

        /// <summary>Types into the field whose line holds field.</summary>
        public void TypeInto(string field, string text)
        {
            Type("type " + Number(field) + " " + text);
        }

        public bool WaitPrinted(string text, int seconds = 20)
        {
            return TeacherFixture.WaitFor(() => { lock (lines) return lines.Any(l => l.Contains(text)); }, seconds);
        }

        public string Printed()
        {
            lock (lines) return string.Join("\n", lines);
        }

        public void Dispose()
        {
            if (!host.HasExited) host.Kill();
            host.WaitForExit();
        }
    }
}
