using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using FenneRo;
using Mylib;

namespace classmon.Mon
{
    /// <summary>
    /// The back end's state and its thread: teacher lookups, queued commands and pictures, the
    /// announcements while scanning, and a poll of the current server about every two seconds.
    /// </summary>
    public static class MonClient
    {
        public static bool is_droid;
        public static Student sd = new Student();
        public static Server cur_server;
        public static string teacher_name;
        public static bool pneed_connect;

        /// <summary>
        /// Teacher ids whose lookup (Server.find_by_teacher) runs on the back end's thread.
        /// </summary>
        public static List<string> background_teacher = new List<string>();

        /// <summary>
        /// The last value of each key decoded from a teacher (the poll counters, url), for the GUI.
        /// </summary>
        public static Pairs state = new Pairs();

        static Queue<string> user_msgs = new Queue<string>();
        static Queue<Action> commands = new Queue<Action>();
        static volatile bool scanning;
        static UdpRecv scanner;
        static DateTime last_poll;

        public const string scan_group = "239.255.40.80";
        public const string scan_port = "4079";

        public static void start_thread()
        {
            Thread t = new Thread(run);
            t.IsBackground = true;
            t.Start();
        }

        static void run()
        {
            clib.imsg("Thread: MONCLIENT STARTED OK");
            while (!clib.is_exit())
            {
                string teacher = null;
                lock (background_teacher)
                {
                    if (background_teacher.Count > 0)
                    {
                        teacher = background_teacher[0];
                        background_teacher.RemoveAt(0);
                    }
                }
                if (teacher != null)
                    Server.find_by_teacher(teacher);

                Action cmd = null;
                lock (commands)
                {
                    if (commands.Count > 0)
                        cmd = commands.Dequeue();
                }
                if (cmd != null)
                    cmd();

                scan();

                if (cur_server != null && DateTime.Now.Subtract(last_poll).TotalSeconds >= 2)
                {
                    last_poll = DateTime.Now;
                    poll();
                }
                Thread.Sleep(100);
            }
            if (scanner != null) scanner.close();
            clib.imsg("Thread: MONCLIENT finished OK");
        }

        public static void scan_servers_begin()
        {
            scanning = true;
        }

        public static void scan_servers_end()
        {
            scanning = false;
        }

        static void scan()
        {
            if (!scanning)
            {
                if (scanner != null) scanner.close();
                scanner = null;
                return;
            }
            try
            {
                if (scanner == null)
                    scanner = new UdpRecv(scan_group, scan_port);
                string data;
                while ((data = scanner.read()) != null)
                    decode_cmd(data, scanner.ip(), true);
            }
            catch (Exception e)
            {
                clib.imsg("scan failed {0}", e.Message);
                scanning = false;
            }
        }

        static void poll()
        {
            Server s = cur_server;
            string reason;
            string d = WebLib.get_web_cmd(string.Format("http://{0}/cmd/client.cgi?cmd=poll&session={1}", s.host(), s.sid), 5, out reason, true);
            if (d == null)
            {
                clib.imsg("poll: no answer {0}", reason);
                pneed_connect = true;
                return;
            }
            if (d.StartsWith("+OK data:"))
                decode_cmd(d.Substring(9), s.host(), false);
        }

        /// <summary>
        /// Decodes one data payload from a teacher: an announcement, a testhost reply or a poll
        /// reply. With username and classroom the server is added, its host as address:port.
        /// </summary>
        public static void decode_cmd(string data, string host, bool isudp)
        {
            data = data.Trim();
            string port = data.get_param("port");
            if (isudp && port != null)
                host = host + ":" + port;
            foreach (string pair in data.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0) continue;
                string key = pair.Substring(0, eq);
                lock (state)
                {
                    state.Remove(key);
                    state.Add(key, data.get_param(key));
                }
            }
            string username = data.get_param("username");
            string classroom = data.get_param("classroom");
            if (username != null && classroom != null)
                Server.add(data.get_param("teacher") ?? "", host, classroom, username, isudp);
        }

        /// <summary>
        /// Asks the lookup service named by the server_ip setting; false when the setting is empty
        /// or no +OK comes back.
        /// </summary>
        public static bool eyestudy_cmd(string cmd, out string reply)
        {
            reply = null;
            string host = Ini.getstring(En.server_ip);
            if (host.Length == 0) return false;
            string reason;
            reply = WebLib.get_web_cmd("http://" + host + "/cmd/lookup.cgi?cmd=" + cmd, 10, out reason, true);
            return reply != null && reply.StartsWith("+OK");
        }

        /// <summary>
        /// Sends a command to the current server with its session; null when not logged in or
        /// no answer came.
        /// </summary>
        public static string send_cmd(string cmd, string args)
        {
            Server s = cur_server;
            if (s == null) return null;
            string reason;
            string d = WebLib.get_web_cmd(string.Format("http://{0}/cmd/client.cgi?cmd={1}&session={2}&{3}", s.host(), cmd, s.sid, args), 10, out reason, true);
            clib.imsg("MONCLIENT: {0} gave {1}", cmd, d ?? reason);
            return d;
        }

        public static void que_cmd(string cmd, string data)
        {
            lock (commands)
                commands.Enqueue(() => send_cmd(cmd, "data=" + clib.url_encode(data)));
        }

        /// <summary>
        /// Queues a picture file for upload with cmd (setimage, setface) to the current server.
        /// </summary>
        public static void send_picture_start(string file, string cmd)
        {
            lock (commands)
                commands.Enqueue(() => send_picture(file, cmd));
        }

        static void send_picture(string file, string cmd)
        {
            Server s = cur_server;
            if (s == null) return;
            try
            {
                NameValueCollection nv = new NameValueCollection();
                nv.Add("data", Convert.ToBase64String(File.ReadAllBytes(file)));
                using (MyWebClient wc = new MyWebClient())
                    wc.UploadValues(string.Format("http://{0}/cmd/client.cgi?cmd={1}&session={2}", s.host(), cmd, s.sid), nv, true);
            }
            catch (Exception e)
            {
                clib.imsg("send_picture {0} failed {1}", file, e.Message);
            }
        }

        public static void add_user_msg(string who, string msg)
        {
            clib.imsg("USER MSG from {0}: {1}", who, msg);
            lock (user_msgs)
                user_msgs.Enqueue(msg);
        }

        /// <summary>
        /// The oldest message for the user not yet shown, or null.
        /// </summary>
        public static string next_user_msg()
        {
            lock (user_msgs)
                return user_msgs.Count > 0 ? user_msgs.Dequeue() : null;
        }

        /// <summary>
        /// Joins in the background: find the server, join, and on +OK mark it joined, save it and
        /// log in. cb gets progress text.
        /// </summary>
        public static void join_classroom_start(Server server, Action<string> cb)
        {
            new Thread(() =>
            {
                bool samehost;
                cb("Looking for the class");
                if (!server.find_server(false, out samehost))
                {
                    cb("Class not found");
                    ConMod.anevent(ConState.joinfail, "-ERR class not found");
                    return;
                }
                cb("Joining " + server.classroom);
                string reason;
                string d = WebLib.get_web_cmd(string.Format("http://{0}/cmd/client.cgi?cmd=join&student_name={1}&classname={2}&code={3}&teacher={4}&device={5}",
                    server.host(), sd.name.url_space_encode(), server.classroom.url_space_encode(), server.mycode, server.username, Porting.device), 10, out reason, true);
                if (d == null || !d.StartsWith("+OK"))
                {
                    cb("Join failed");
                    ConMod.anevent(ConState.joinfail, d ?? "-ERR " + reason);
                    return;
                }
                server.joined = true;
                Server.save();
                ConMod.anevent(ConState.joined, d);
                string fail;
                open_server(server, out fail, cb, false);
            }).Start();
        }

        /// <summary>
        /// Finds the server and logs in; on success it becomes the current server.
        /// </summary>
        public static bool open_server(Server server, out string fail, Action<string> cb, bool retry)
        {
            bool samehost;
            fail = null;
            cb("Looking for the class");
            if (!server.find_server(retry, out samehost))
            {
                fail = "class not found";
                cb("Class not found");
                return false;
            }
            cb("Logging in");
            if (!Server.student_login(server, out fail))
            {
                cb("Login failed");
                return false;
            }
            cur_server = server;
            teacher_name = server.teachername;
            pneed_connect = false;
            cb("Logged in to " + server.classroom);
            return true;
        }
    }
}
