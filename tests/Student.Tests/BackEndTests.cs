using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using classmon.Mon;
using FenneRo;
using LordaRel.MWLib;
using Xunit;

namespace Student.Tests
{
    [Collection("teacher")]
    public class BackEndTests
    {
        TeacherFixture t;

        public BackEndTests(TeacherFixture t)
        {
            this.t = t;
        }

        [Fact]
        public void AnnouncementOnTheScanPortListsTheClass()
        {
            lock (Server.list) Server.list.Clear();
            MonClient.scan_servers_begin();
            try
            {
                Assert.True(TeacherFixture.WaitFor(() => TeacherFixture.Find(TeacherFixture.Id) != null, 10));
            }
            finally
            {
                MonClient.scan_servers_end();
            }
            Server s = TeacherFixture.Find(TeacherFixture.Id);
            Assert.Equal(TeacherFixture.Room, s.classroom);
            Assert.Equal("Teacher", s.teachername);
            Assert.Equal(t.Host, s.udphost);
        }

        [Fact]
        public void TeacherIdLookupListsTheClass()
        {
            lock (Server.list) Server.list.Clear();
            Server.find_by_teacher_start(TeacherFixture.Id);
            Assert.True(TeacherFixture.WaitFor(() => TeacherFixture.Find(TeacherFixture.Id) != null, 15));
            Assert.Equal(t.Host, TeacherFixture.Find(TeacherFixture.Id).localhosts);
            Assert.NotNull(t.WaitLine("lookup.cgi?cmd=connect&teacher=" + TeacherFixture.Id, 1));
        }

        [Fact]
        public void UnknownTeacherIdListsNothing()
        {
            lock (Server.list) Server.list.Clear();
            Server.find_by_teacher("nobody@example.org");
            Assert.Empty(Server.list);

            // A lookup reply without the local list: nothing to try there.
            using (var lookup = new OneReplyServer("HTTP/1.0 200 OK\r\nContent-Length: 12\r\n\r\n+OK cloudip=", t.Dir))
            {
                Ini.do_set(En.server_ip, lookup.Host);
                try
                {
                    Server.find_by_teacher("nobody@example.org");
                    bool samehost;
                    Assert.False(new Server("Gone", "", TeacherFixture.Room, "gone@example.org", true, false).find_server(false, out samehost));
                    Assert.Empty(Server.list);
                }
                finally
                {
                    Ini.do_set(En.server_ip, t.Host);
                }
            }
        }

        [Fact]
        public void JoinThenLoginSetsTheCurrentServer()
        {
            Server s = t.LoggedIn();
            Assert.True(s.joined);
            Assert.False(string.IsNullOrEmpty(s.sid));
            Assert.Equal("Teacher", MonClient.teacher_name);
            Assert.Contains("\"joined\":true", File.ReadAllText(clib.work("servers.dat")));
            Assert.NotNull(t.WaitLine("cmd=join&student_name=Ann%20Lee", 1));
        }

        [Fact]
        public void LoginBeforeJoiningFailsAndDropsTheJoin()
        {
            string name = MonClient.sd.name;
            MonClient.sd.name = "Not Joined";
            try
            {
                Server s = new Server("Teacher", t.Host, TeacherFixture.Room, TeacherFixture.Id, true, false);
                s.joined = true;
                string fail;
                Assert.False(MonClient.open_server(s, out fail, x => { }, false));
                Assert.Contains("not a member", fail);
                Assert.False(s.joined);
                Assert.NotEqual(s, MonClient.cur_server);
            }
            finally
            {
                MonClient.sd.name = name;
            }
        }

        [Fact]
        public void PollReachesTheDecodedState()
        {
            t.LoggedIn();
            Assert.True(TeacherFixture.WaitFor(() => MonClient.state.find("blackboard") != null, 10));
            int before = clib.atoi(MonClient.state.find("blackboard"));
            t.Type("board Fractions today");
            t.Type("url http://example.org/a?b=c&d=e");
            Assert.True(TeacherFixture.WaitFor(() => clib.atoi(MonClient.state.find("blackboard")) > before, 10));
            Assert.True(TeacherFixture.WaitFor(() => MonClient.state.find("url") == "http://example.org/a?b=c&d=e", 10));
            Assert.False(MonClient.pneed_connect);
        }

        [Fact]
        public void NavigationChatAndPictureReachTheTeacher()
        {
            Server s = t.LoggedIn();
            MonClient.que_cmd("navigating", "http://example.org/page?q=1");
            Assert.NotNull(t.WaitLine("cmd=navigating&session=" + s.sid + "&data=http%3a%2f%2fexample.org%2fpage%3fq%3d1", 10));

            Misc.discussion_refresh = false;
            Misc.dis_send("*", "hello class");
            Assert.NotNull(t.WaitLine("cmd=dis_send", 10));
            Assert.True(TeacherFixture.WaitFor(() => Misc.discussion_refresh, 10));
            string page = new WebClient().DownloadString(Local.server_url() + "/student/discussion?session=" + s.sid);
            Assert.Contains("hello class", page);

            string file = clib.work("screen.png");
            byte[] picture = { 137, 80, 78, 71, 1, 2, 3, 250 };
            File.WriteAllBytes(file, picture);
            MonClient.send_picture_start(file, "setimage");
            string saved = t.WaitLine("saved ", 10);
            Assert.NotNull(saved);
            Assert.Equal(picture, File.ReadAllBytes(saved.Substring(6).Trim()));
        }

        [Fact]
        public void PollWithoutAnswerAsksToConnect()
        {
            Server logged = t.LoggedIn();
            Server dead = new Server("Gone", "127.0.0.1:1", TeacherFixture.Room, "gone@example.org", true, false);
            dead.working_host = "127.0.0.1:1";
            MonClient.pneed_connect = false;
            MonClient.cur_server = dead;
            try
            {
                Assert.True(TeacherFixture.WaitFor(() => MonClient.pneed_connect, 10));
            }
            finally
            {
                MonClient.cur_server = logged;
                MonClient.pneed_connect = false;
            }
        }

        [Fact]
        public void PostOverPlainHttpAndTlsGetsTheBody()
        {
            NameValueCollection nv = new NameValueCollection();
            nv.Add("note", "a&b c");
            string url = "http://" + t.Host + "/cmd/lookup.cgi?cmd=connect&teacher=" + TeacherFixture.Id;
            using (MyWebClient wc = new MyWebClient())
            {
                Assert.Equal("+OK cloudip=&localip=" + t.Host, wc.UploadValues(url, nv, false).Trim());
                Assert.Equal("+OK cloudip=&localip=" + t.Host, wc.UploadValues(url, nv, true).Trim());
                Assert.Throws<ArgumentException>(() => wc.UploadValues("http://127.0.0.1:1/x", nv, false));

                // A body that ends with the connection, not with a length.
                using (var server = new OneReplyServer("HTTP/1.0 200 OK\r\n\r\n+OK no length\r\n", t.Dir))
                    Assert.Equal("+OK no length\r\n", wc.UploadValues("http://" + server.Host + "/x", nv, true));
            }
        }

        [Fact]
        public void RequestsAndPostsCloseTheirConnection()
        {
            string reply;
            using (var server = new OneReplyServer("HTTP/1.0 200 OK\r\nContent-Length: 3\r\n\r\n+OK", t.Dir))
            {
                Ini.do_set(En.server_ip, server.Host);
                try
                {
                    Assert.True(MonClient.eyestudy_cmd("connect&teacher=" + TeacherFixture.Id, out reply));
                }
                finally
                {
                    Ini.do_set(En.server_ip, t.Host);
                }
                using (MyWebClient wc = new MyWebClient())
                    Assert.Equal("+OK", wc.UploadValues("http://" + server.Host + "/x", new NameValueCollection(), true));
                Assert.True(TeacherFixture.WaitFor(() => server.Closed == 2, 5));
            }
        }

        [Fact]
        public void LookupNeedsTheServerIpSetting()
        {
            string reply;
            Ini.do_set(En.server_ip, "");
            try
            {
                Assert.False(MonClient.eyestudy_cmd("connect&teacher=" + TeacherFixture.Id, out reply));
            }
            finally
            {
                Ini.do_set(En.server_ip, t.Host);
            }
            Assert.True(MonClient.eyestudy_cmd("connect&teacher=" + TeacherFixture.Id, out reply));
            Assert.Equal(t.Host, reply.get_param("localip"));
        }

        [Fact]
        public void SettingsServersAndTeachersSurviveSaveAndLoad()
        {
            Ini.do_set(En.student_name, "Ann Lee");
            Ini.save();
            Ini.do_set(En.student_name, "changed");
            Ini.init(clib.work("student.ini"));
            Assert.Equal("Ann Lee", Ini.getstring(En.student_name));
            Assert.Equal(t.Host, Ini.getstring(En.server_ip));

            lock (Server.list)
            {
                Server.list.Clear();
                Server joined = new Server("Teacher", t.Host, "maths", TeacherFixture.Id, true, false);
                joined.joined = true;
                joined.working_host = t.Host;
                Server.list.Add(joined);
                Server.list.Add(new Server("Other", "10.0.0.9:4080", "art", "seen@example.org", true, false));
            }
            Server.save();
            lock (Server.list) Server.list.Clear();
            Server.load();
            Server back = Assert.Single(Server.list);
            Assert.Equal("maths", back.classroom);
            Assert.True(back.joined);
            Assert.Equal("", back.working_host);

            Teacher.list.Clear();
            Teacher.add("first@example.org");
            Teacher.add("second@example.org");
            Teacher.save();
            Teacher.list.Clear();
            Teacher.load();
            Assert.Equal(new[] { "first@example.org", "second@example.org" }, Teacher.list.ConvertAll(x => x.username));
        }
    }

    /// <summary>
    /// A server on this machine that answers every request over TLS (with the stand-in teacher's
    /// certificate) with one fixed reply. Host is what the app is given: it adds one to the port
    /// for TLS. A reply without a Content-Length ends its connection; after one with it, the server
    /// waits for the client to end it, and counts it in Closed.
    /// </summary>
    class OneReplyServer : IDisposable
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public string Host;
        public int Closed;

        public OneReplyServer(string reply, string dir)
        {
            var cert = new X509Certificate2(Path.Combine(dir, "teacher.pfx"), "");
            listener.Start();
            Host = "127.0.0.1:" + (((IPEndPoint)listener.LocalEndpoint).Port - 1);
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient c;
                    try
                    {
                        c = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    try
                    {
                        using (c)
                        using (var ssl = new SslStream(c.GetStream()))
                        {
                            ssl.AuthenticateAsServer(cert);
                            string head = "";
                            for (int ch; !head.EndsWith("\r\n\r\n") && (ch = ssl.ReadByte()) >= 0; )
                                head += (char)ch;
                            byte[] b = Encoding.ASCII.GetBytes(reply);
                            ssl.Write(b, 0, b.Length);
                            if (!reply.Contains("Content-Length")) continue;
                            c.ReceiveTimeout = 10000;
                            while (ssl.Read(b, 0, b.Length) > 0) { }
                            Interlocked.Increment(ref Closed);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    public class HelperTests
    {
        [Fact]
        public void ReplyParametersAreDecodedOrNull()
        {
            string reply = "+OK session=a%20b&active=true\r\n";
            Assert.Equal("a b", reply.get_param("session"));
            Assert.Equal("true", reply.get_param("active"));
            Assert.Null(reply.get_param("sess"));
            Assert.Equal(200, clib.atoi(" 200 OK"));
            Assert.Equal(0, clib.atoi("OK"));
        }

        [Fact]
        public void DisplayHelpersOfMwlib()
        {
            Assert.Equal("1.5MB", mwlib.int_pretty(1550000));
            Assert.Equal("2 hours ago", mwlib.ago_pretty(clib.time() - 7200));
            Assert.Equal("just now", mwlib.ago_pretty(clib.time()));
            Assert.Equal("package-generic.png", mwlib.choose_image("a.zip.down_tmp"));
            Assert.True(mwlib.is_text("notes.LOG"));
        }
    }
}
