// A plain stand-in of the teacher's server and of the lookup service, for running
// and testing the student app on one machine; not the real server.
//
// Usage: teacher.exe [--port N] [--teacher NAME] [--user ID] [--room ROOM]
//                    [--announce HOST] [--dir DIR]
// Plain HTTP on the port, TLS on port + 1, a UDP announcement every 2 seconds
// to <announce>:4079. Typed lines: board TEXT, lesson TEXT, say TEXT, url URL, shot, quit.

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;

namespace TeacherStub
{
    internal static class Program
    {
        private static int port = 4080;
        private static string teacherName = "Teacher";
        private static string user = "teacher@example.org";
        private static string room = "home";
        private static string announceHost = "127.0.0.1";
        private static string dir = ".";
        private static X509Certificate2 cert;

        private static readonly object sync = new object();
        private static readonly Dictionary<string, string> members = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        private static readonly List<string> discussion = new List<string>();
        private static readonly List<string> teacherLines = new List<string>();
        private static readonly Random random = new Random();
        private static string board = "";
        private static string lesson = "";
        private static string url = "";
        private static int boardCount, lessonCount, discussionCount, chatCount, shotCount, screenshotNumber;

        private static int Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--port": port = int.Parse(value); break;
                    case "--teacher": teacherName = value; break;
                    case "--user": user = value; break;
                    case "--room": room = value; break;
                    case "--announce": announceHost = value; break;
                    case "--dir": dir = value; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            dir = Path.GetFullPath(dir);
            Directory.CreateDirectory(dir);
            cert = LoadCertificate();

            var plain = new TcpListener(IPAddress.Loopback, port);
            var secure = new TcpListener(IPAddress.Loopback, port + 1);
            plain.Start();
            secure.Start();
            Start(() => AcceptLoop(plain, false));
            Start(() => AcceptLoop(secure, true));
            Start(Announce);
            Console.WriteLine("listening on 127.0.0.1:" + port + " (commands over TLS on " + (port + 1) + ")");

            ReadTypedLines();
            Thread.Sleep(Timeout.Infinite); // stdin closed: keep serving until killed
            return 0;
        }

        private static void Start(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        private static X509Certificate2 LoadCertificate()
        {
            string pfx = Path.Combine(dir, "teacher.pfx");
            if (!File.Exists(pfx))
            {
                RunOpenssl("req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 3650 -subj /CN=localhost");
                RunOpenssl("pkcs12 -export -out teacher.pfx -inkey key.pem -in cert.pem -passout pass: "
                    + "-certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            }
            return new X509Certificate2(pfx, "");
        }

        private static void RunOpenssl(string arguments)
        {
            var info = new ProcessStartInfo("openssl", arguments)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(info))
            {
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new Exception("openssl " + arguments + " failed: " + errors);
            }
        }

        private static void Announce()
        {
            using (var udp = new UdpClient())
            {
                while (true)
                {
                    try
                    {
                        byte[] data = Encoding.ASCII.GetBytes(TeacherData());
                        udp.Send(data, data.Length, announceHost, 4079);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("announce failed: " + e.Message);
                    }
                    Thread.Sleep(2000);
                }
            }
        }

        private static string TeacherData()
        {
            return "teacher=" + Enc(teacherName) + "&classroom=" + Enc(room)
                + "&username=" + Enc(user) + "&port=" + port;
        }

        private static void AcceptLoop(TcpListener listener, bool tls)
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Start(() => Serve(client, tls));
            }
        }

        private static void Serve(TcpClient client, bool tls)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    if (tls)
                    {
                        var ssl = new SslStream(stream, false);
                        ssl.AuthenticateAsServer(cert, false, SslProtocols.Tls12, false);
                        stream = ssl;
                    }
                    using (stream)
                    {
                        HandleRequest(stream);
                        Drain(client.Client);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("connection error: " + e.Message);
            }
        }

        // Close gently: stop sending, then read what the client still sends (such as the
        // extra CRLF after a POST body) so that closing does not reset the connection.
        private static void Drain(Socket socket)
        {
            socket.Shutdown(SocketShutdown.Send);
            socket.ReceiveTimeout = 1000;
            byte[] buffer = new byte[1024];
            try
            {
                while (socket.Receive(buffer) > 0)
                {
                }
            }
            catch (SocketException)
            {
            }
        }

        private static void HandleRequest(Stream stream)
        {
            string[] lines = ReadHeader(stream).Split('\n');
            string[] requestLine = lines[0].TrimEnd('\r').Split(' ');
            if (requestLine.Length < 2)
                return;
            string method = requestLine[0], target = requestLine[1];
            Console.WriteLine(method + " " + target);

            int contentLength = 0;
            foreach (string line in lines)
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    int.TryParse(line.Substring(colon + 1).Trim(), out contentLength);
            }
            byte[] body = ReadExactly(stream, Math.Max(0, Math.Min(contentLength, 64 * 1024 * 1024)));

            int question = target.IndexOf('?');
            string path = question < 0 ? target : target.Substring(0, question);
            NameValueCollection query = HttpUtility.ParseQueryString(question < 0 ? "" : target.Substring(question + 1));
            if (body.Length > 0)
                query.Add(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)));

            if (path == "/cmd/client.cgi")
                Reply(stream, "text/plain", Command(query));
            else if (path == "/cmd/lookup.cgi")
                Reply(stream, "text/plain", Lookup(query));
            else if (path.StartsWith("/student/"))
                Reply(stream, "text/html; charset=utf-8", Page(path.Substring("/student/".Length)));
            else
                Reply(stream, "text/plain", "-ERR not found");
        }

        private static string ReadHeader(Stream stream)
        {
            var header = new StringBuilder();
            while (header.Length < 65536)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    break;
                header.Append((char)b);
                int n = header.Length;
                if (n >= 4 && header.ToString(n - 4, 4) == "\r\n\r\n" || n >= 2 && header.ToString(n - 2, 2) == "\n\n")
                    break;
            }
            return header.ToString();
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                    break;
                done += n;
            }
            return buffer;
        }

        private static void Reply(Stream stream, string contentType, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length
                + "\r\nContent-Type: " + contentType + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        private static string Command(NameValueCollection q)
        {
            string cmd = q["cmd"] ?? "";
            string student = q["student_name"] ?? "";
            lock (sync)
            {
                switch (cmd)
                {
                    case "testhost":
                        return q["teacher"] == user ? "+OK data:" + TeacherData() : "-ERR wrong teacher";
                    case "join":
                        if (q["teacher"] != user)
                            return "-ERR wrong teacher";
                        members[student] = q["code"] ?? "";
                        return "+OK";
                    case "login":
                        if (q["teacher"] != user)
                            return "-ERR wrong teacher";
                        if (!members.ContainsKey(student))
                            return "-ERR not a member";
                        if (members[student] != (q["code"] ?? ""))
                            return "-ERR wrong login code";
                        string sid = random.Next().ToString("x8") + random.Next().ToString("x8");
                        sessions[sid] = student;
                        return "+OK session=" + sid + "&active=true";
                }
                if (cmd != "poll" && cmd != "navigating" && cmd != "active" && cmd != "dis_send"
                    && cmd != "setimage" && cmd != "setface")
                    return "-ERR unknown command";

                string who;
                if (!sessions.TryGetValue(q["session"] ?? "", out who))
                    return "-ERR not logged in";
                switch (cmd)
                {
                    case "poll":
                        return "+OK data:blackboard=" + boardCount + "&lesson=" + lessonCount
                            + "&discussion=" + discussionCount + "&chat=" + chatCount
                            + "&shot=" + shotCount + "&url=" + Enc(url);
                    case "navigating":
                    case "active":
                        Console.WriteLine(who + " " + cmd + ": " + q["data"]);
                        return "+OK";
                    case "dis_send":
                        if (q["to"] == "*")
                        {
                            discussion.Add(who + ": " + q["msg"]);
                            discussionCount++;
                        }
                        else
                        {
                            teacherLines.Add(who + ": " + q["msg"]);
                            chatCount++;
                        }
                        return "+OK";
                    default:
                        return SavePicture(cmd, who, q["data"]);
                }
            }
        }

        private static string SavePicture(string cmd, string who, string data)
        {
            byte[] picture;
            try
            {
                picture = Convert.FromBase64String((data ?? "").Trim());
            }
            catch (FormatException)
            {
                return "-ERR bad picture data";
            }
            string name = cmd == "setimage"
                ? "screenshot-" + (++screenshotNumber) + ".png"
                : "face-" + SafeName(who) + ".jpg";
            string file = Path.Combine(dir, name);
            File.WriteAllBytes(file, picture);
            Console.WriteLine("saved " + file);
            return "+OK";
        }

        private static string SafeName(string name)
        {
            var safe = new StringBuilder();
            foreach (char c in name)
                safe.Append(char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.' || c == '@' ? c : '_');
            return safe.Length == 0 ? "student" : safe.ToString();
        }

        private static string Lookup(NameValueCollection q)
        {
            if (q["cmd"] != "connect")
                return "-ERR unknown command";
            return q["teacher"] == user ? "+OK cloudip=&localip=127.0.0.1:" + port : "-ERR unknown teacher";
        }

        private static string Page(string page)
        {
            string title, text;
            lock (sync)
            {
                switch (page)
                {
                    case "blackboard": title = "Blackboard"; text = board; break;
                    case "lessonmodule": title = "Lesson"; text = lesson; break;
                    case "discussion": title = "Discussion"; text = string.Join("\n", discussion); break;
                    case "teacher": title = "Teacher"; text = string.Join("\n", teacherLines); break;
                    default: title = page; text = "This is the page " + page + "."; break;
                }
            }
            string body = HttpUtility.HtmlEncode(text).Replace("\n", "<br>\n");
            return "<html><head><meta charset=\"utf-8\"><title>" + HttpUtility.HtmlEncode(title)
                + "</title></head>\n<body><h1>" + HttpUtility.HtmlEncode(title) + "</h1>\n<p>" + body
                + "</p></body></html>\n";
        }

        private static void ReadTypedLines()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                int space = line.IndexOf(' ');
                string word = space < 0 ? line : line.Substring(0, space);
                string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                lock (sync)
                {
                    switch (word)
                    {
                        case "board": board = rest; boardCount++; Console.WriteLine("blackboard set (" + boardCount + ")"); break;
                        case "lesson": lesson = rest; lessonCount++; Console.WriteLine("lesson set (" + lessonCount + ")"); break;
                        case "say": teacherLines.Add("Teacher: " + rest); chatCount++; Console.WriteLine("said (" + chatCount + ")"); break;
                        case "url": url = rest; Console.WriteLine("url pushed: " + url); break;
                        case "shot": shotCount++; Console.WriteLine("screenshot asked (" + shotCount + ")"); break;
                        case "quit": Console.WriteLine("bye"); Environment.Exit(0); break;
                        case "": break;
                        default: Console.WriteLine("usage: board TEXT | lesson TEXT | say TEXT | url URL | shot | quit"); break;
                    }
                }
            }
        }

        private static string Enc(string value)
        {
            return HttpUtility.UrlEncode(value ?? "");
        }
    }
}
