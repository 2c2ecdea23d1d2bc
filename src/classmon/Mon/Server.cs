/*
 * Keeps a shared static list of teacher servers a student can reach, each holding comma-separated
 * local and cloud candidate hosts and the host that last answered. Discovery announcements enter
 * through add and typed entries through add_manual; find_server then probes candidates with
 * test_host, which sends an HTTP testhost request and hands a good reply to MonClient.decode_cmd.
 * student_login sends the login to host() and stores the session id and active flag from the
 * reply. Every static method that touches list locks it first, and version rises on membership
 * changes. save and load keep joined or manual entries in servers.dat, one JSON object per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenneRo;
using System.IO;
using Newtonsoft.Json;
using classmon;
using WebStuff;
using System.Security.Cryptography;

namespace classmon.Mon
{
    public class Server
    {
        public string username = "";        //login id (always email now)
        public string teachername = "";     //teacher name, might be the same, might not
        public string localhosts = "";     //ip addresses seperated by commas
        public string cloudhosts = "";      //ip addresses in the cloud
        public string classroom = "";       //class name
        /// <summary>
        /// Set true when find_server gets an answer from a local candidate and false when none
        /// answers; fromfile also clears it, and visible() requires it.
        /// </summary>
        public bool islocal;
        /// <summary>
        /// Set by add on an announcement and from the active parameter of a login reply; add leaves
        /// only one entry per username active.
        /// </summary>
        public bool isactive;
        public string working_host = "";        //once we have found a host that works this is it.
        public string mycode = "";
        [JsonIgnore]
        public DateTime lastseen;           //last time we heard of this server 
        [JsonIgnore]
        public string sid = "";              //the session id we got back at login
        /// <summary>
        /// The constructor raises it too, so add_manual raises it by three and a new entry from add
        /// raises it by two.
        /// </summary>
        public static int version = 0;      //so we know when the list changes
        public bool manual = false;      //for manually added items we wnat them to stay there

        /// <summary>
        /// Counted by count_joined and picked by default_server; student_login clears it on some
        /// login refusals, and save keeps only joined or manual entries.
        /// </summary>
        public bool joined = false;      //try to avoid dups we have joined'

        /// <summary>
        /// Filled only when the entry came from a UDP announcement; find_server puts it at the
        /// front of localhosts.
        /// </summary>
        [JsonIgnore]
        public string udphost;

        [JsonIgnore]
        public DateTime last_login;

        /// <summary>
        /// Needs both flags and a lastseen under 20 seconds old; an entry last seen 25 seconds ago
        /// is not visible even when it is local and active.
        /// </summary>
        public bool visible()
        {
            TimeSpan s = DateTime.Now.Subtract(lastseen);
            if (!islocal) return false;
            if (!isactive) return false;
            if (s.TotalSeconds < 20) return true;
            return false;
        }
        /// <summary>
        /// Uses only the 10-second age of lastseen and ignores the flags, so an entry heard 15
        /// seconds ago can be visible() but not local_visible().
        /// </summary>
        public bool local_visible()
        {
            TimeSpan s = DateTime.Now.Subtract(lastseen);
            if (s.TotalSeconds < 10)
                return true;
            return false;
        }

        /// <summary>
        /// visible() implies islocal, so the result is "Active", "Local" or "Offline"; an active
        /// local entry heard 5 seconds ago gives "Active".
        /// </summary>
        public string state()
        {
            string text = "";
            if (islocal) text += " Local";
            if (!islocal) text += " Offline";
            if (visible()) text = " Active";
            return text.Trim();
        }
        /// <summary>
        /// A non-empty manual_host setting overrides every entry, so all servers then report that
        /// same host; otherwise a null working_host becomes an empty string.
        /// </summary>
        public string host()
        {
            string x = Ini.getstring(En.manual_host);
            if (x.Length > 0)
                return x;
            if (working_host == null) return "";
            return working_host;
        }

        /// <summary>
        /// The save afterwards rewrites servers.dat, so a removed joined or manual entry is also
        /// dropped from disk.
        /// </summary>
        public static void remove(Server x)
        {
            lock(list)
            {
                list.Remove(x);
            }
            version++;
            save();
        }
        /// <summary>
        /// Like host(), but with no working host it falls back to the whole localhosts string,
        /// which may hold several comma-separated addresses.
        /// </summary>
        public string host_extra()
        {
            string x= Ini.getstring(En.manual_host);
            if (x != null && x.Length > 0)
                return x;
            if (working_host != null && working_host.Length > 0)
                return working_host;
            if (localhosts != null && localhosts.Length > 0)
                return localhosts;
            return "";
        }
        public static int count_joined()
        {
            int c = 0;
            lock (list)
            {
                foreach (Server sd in list)
                {
                    if (sd.joined)
                        c++;
                }
            }
            return c;
        }
        /// <summary>
        /// Returns the first joined entry in list order, or null if none is joined.
        /// </summary>
        public static Server default_server()
        {
            lock (list)
            {
                foreach (Server sd in list)
                {
                    if (sd.joined)
                        return sd;
                }
            }
            return null;
        }
        /// <summary>
        /// Tries candidates in this order: the current working host, when retry is set on a local
        /// entry; the local candidates, when a UDP host is known; fresh candidates from the teacher
        /// lookup, with the UDP host put first; and finally the cloud candidates. It returns true
        /// when any host answers and stores that host in working_host; samehost is set only in the
        /// first case.
        /// </summary>
        public bool find_server(bool retry,out bool samehost)
        {
            string x;
            string ips = null;
            samehost = false;
            clib.imsg("FIND_SERVER called");
            if (username.Length > 0)
            {
                if (islocal)        //continue to look for someone better since current one might have died.
                {
                    if (retry)
                    {
                        if (working_host != null)
                        {
                            if (working_host.Length > 0)
                            {
                                if (test_host(working_host, username))
                                {
                                    clib.imsg("FIND_SERVER, FOUND WORKING HOST WAS STILL WORKING, SO RETURNING {0}", working_host);
                                    samehost = true;
                                    return true;
                                }
                            }
                        }
                    }
                }
                // This pass tries the stored localhosts before any connect request, so a
                // UDP-announced entry can connect without one.
                if(udphost !=null)
                {
                    ips = find_server_in(localhosts,username);
                    if(ips != null)
                    {
                        working_host = ips;
                        islocal = true;
                        return true;
                    }
                }
                // A successful lookup replaces both candidate lists; on failure the stored lists
                // are kept.
                if (MonClient.eyestudy_cmd("connect&teacher=" + username, out x))
                {
                    x = x.TrimEnd("\r\n".ToCharArray());
                    cloudhosts = x.get_param("cloudip");
                    localhosts = x.get_param("localip");

                }
            }

            clib.imsg("Cloudhosts {0} \n", cloudhosts);
            clib.imsg("Localhosts {0} \n", localhosts);
            clib.imsg("udphost {0} \n", udphost);

            // With udphost hostA and localhosts "hostB,hostC" the list becomes
            // "hostA,hostB,hostC"; if hostA is already listed, the list is left as it is.
            if (localhosts == null)
                localhosts = udphost;
            if(udphost !=null)
                if(Array.IndexOf(localhosts.Split(','), udphost) < 0)
                    localhosts = udphost +","+localhosts;

            ips = find_server_in(localhosts,username);
            clib.imsg("Working host is now1 {0}", ips);
            if(ips !=null)
            {
                working_host = ips;
                islocal = true;
                return true;
            }
            // No local candidate answered, so both flags are cleared before any cloud attempt.
            clib.imsg("set active to false");
            islocal = false;
            isactive = false;
            if (!Misc.nocloud)
            {
                ips = find_server_in(cloudhosts, username);
                clib.imsg("Working host is now2 {0}", ips);
            }
            // ips is null here when no cloud host answered or cloud use is off, which leaves
            // working_host null; host() then gives an empty string unless manual_host is set.
            working_host = ips;
            if(ips !=null)
                return true;
            return false;
        }
        /// <summary>
        /// Adds the name to the shared collection under its lock and does no lookup itself.
        /// </summary>
        public static void find_by_teacher_start(string teacher)
        {
            lock (MonClient.background_teacher) MonClient.background_teacher.Add(teacher);
        }
        /// <summary>
        /// Local addresses are tried before cloud ones. The only effect is what test_host does on
        /// success.
        /// </summary>
        public static void find_by_teacher(string teacher)
        {
            string x;
            string cloudips = "";
            string localips ="";

            // When the lookup fails, no host is probed.
            if (MonClient.eyestudy_cmd("connect&teacher=" + teacher, out x))
            {
                x = x.TrimEnd("\r\n".ToCharArray());
                cloudips = x.get_param("cloudip");
                localips = x.get_param("localip");
            }
            else
            {
                return;
            }
            clib.imsg("Cloudhosts {0} \n", cloudips);
            clib.imsg("Localhosts {0} \n", localips);
            if (find_server_in(localips,teacher) !=null)
                return;
            if (find_server_in(cloudips, teacher) != null)
                return;
            return;

        }

        /// <summary>
        /// Tries hosts in list order and returns the first one that answers. Empty entries fail in
        /// test_host without a request; a missing list (a lookup reply without it) finds nothing.
        /// </summary>
        private static string find_server_in(string x, string username )
        {
            if (x == null)
                return null;
            string[] hostlist = x.Split(",".ToCharArray());
            foreach (string host in hostlist)
            {
                if (test_host(host,username))
                {
                   return host;
                }
            }
            return null;

        }
        /// <summary>
        /// reason starts as the no-response text and is replaced by the server's reply when one
        /// arrives, whether the login is refused or accepted.
        /// </summary>
        public static bool student_login(Server x, out string reason)
        {
            reason = "no response from request";
            string h = x.host();
            if (h == null) return false;
            string cmd = String.Format("http://{0}/cmd/client.cgi?cmd=login&student_name={1}&classname={2}&code={3}&teacher={4}&device={5}",
                x.host(),
                MonClient.sd.name.url_space_encode(),
                x.classroom.url_space_encode(),
                x.mycode,
                x.username,
                Porting.device );
            clib.imsg("STUDENT_LOGIN: {0}", cmd);
            string s;
            string d = WebLib.get_web_cmd(cmd,out s,true) ;
            clib.imsg("STUDENT_LOGIN: RESPONSE {0}", d);
            // With no reply, pneed_connect is set and a loginfail event carries the request's
            // error text after "-ERR ".
            if (d == null)
            {
                MonClient.pneed_connect = true;
                ConMod.anevent(ConState.loginfail, "-ERR " + s);
                return false;
            }
            // A reply starting with "-" is a refusal; each of the three matched phrases clears
            // joined, and the save that follows drops such an entry from servers.dat unless it is
            // manual.
            if (d.StartsWith("-"))
            {
                if (d.Contains("wrong teacher"))
                    x.joined = false;
                if (d.Contains("not a member"))
                    x.joined = false;
                if (d.Contains("login code"))
                    x.joined = false;
                save();
                reason = d;
                ConMod.anevent(ConState.loginfail, d);
                return false;
            }
            reason = d;
            // isactive is reset first, so a reply without active=true leaves the entry inactive.
            x.sid = d.get_param("session");
            x.isactive = false;
            if (d.get_param("active") == "true")
            {
                x.isactive = true;
                clib.imsg("SET TO ACTIVE AS WE SAW THE ACTIVE PARAMTER");
            }
            save();
            ConMod.anevent(ConState.loggedin, d);
            return true;

        }
        /// <summary>
        /// Every static method that reads or changes this list locks it first.
        /// </summary>
        public static List<Server> list = new List<Server>();
        /// <summary>
        /// mycode is a fresh random non-negative number as text, sent as the login code. lastseen
        /// starts 1 hour 1 minute 1 second in the past unless isnew is set, so such an entry is
        /// neither visible() nor local_visible() until add refreshes it.
        /// </summary>
        public Server(string name, string host, string classroom, string user, bool isnew, bool isudp)
        {
            teachername = name;
            localhosts = host;
            this.classroom = classroom;
            username = user;
            if (isudp)
                udphost = host;
            Random r = new Random();
            mycode = String.Format("{0}", r.Next());
            lastseen = DateTime.Now.Subtract(new TimeSpan(1, 1, 1));
            if (isnew) lastseen = DateTime.Now;
            version++;
        }


        /// <summary>
        /// An announcement matches an entry with the same username whose classroom is empty or
        /// equal to it; every match is refreshed and marked active, and newone ends up as the last
        /// match.
        /// </summary>
        public static void add(string teachername, string host, string classroom, string user, bool isudp)
        {
            bool found = false;
            Server newone = null;
            if (classroom == "UNDEFINED")
                return;


            lock (list)
            {
                foreach (Server c in list)
                {
                    if (c.classroom.Length > 0) if (c.classroom != classroom) continue;
                    if (c.username == user)
                    {
                        c.lastseen = DateTime.Now;
                        c.isactive = true;
                        newone = c;
                        c.teachername = teachername;
                        if (isudp)
                            c.udphost = host;
                        found = true;
                    }
                }
            }
            // Other entries with this username, whatever their classroom, are marked inactive, so
            // only newone stays active for that username.
            if (newone != null)
            {
                lock (list)

                    foreach (Server c in list)
                    {
                        if (c == newone) continue;
                        if (c.username == user)
                            c.isactive = false;
                    }
            }
            // An announcement that matched nothing becomes a new entry seen now.
            if (found) return;
            lock (list)
                list.Add(new Server(teachername, host, classroom, user, true, isudp));
            version++;
        }
        /// <summary>
        /// The entry is listed before searching, so it stays in the list even if no host answers;
        /// manual keeps it in servers.dat when save runs.
        /// </summary>
        public static void add_manual(string ipemail)
        {
            Server x = new Server("","","","",false,false);
            x.username = ipemail;
            x.manual = true;
            bool samehost;
            lock (list)
            {
                list.Add(x);
            }
            version++;
            x.find_server(false ,out samehost);     //go look for it
            version++;

        }




        /// <summary>
        /// JsonIgnore fields are not written. On failure this returns an empty string, which save
        /// writes as a blank line and load skips.
        /// </summary>
        public String tofile()
        {
            try
            {
                return JsonConvert.SerializeObject(this);
            }
            catch (Exception e)
            {
                clib.imsg("serializeing this Server object failed {0}", e.Message);
                return "";
            }
        }

        /// <summary>
        /// Connection state is reset, so a loaded entry has no working host until find_server runs;
        /// host() still returns manual_host if it is set.
        /// </summary>
        public static Server fromfile(string x)
        {
            Server newone = JsonConvert.DeserializeObject<Server>(x);
            newone.islocal = false;
            newone.isactive = false;
            newone.working_host = "";
            return newone;
        }

        /// <summary>
        /// The file is rewritten from scratch with only manual or joined entries while the list
        /// lock is held; an I/O failure is logged, not thrown.
        /// </summary>
        public static void save()
        {

            string fname = clib.work("servers.dat");
            clib.create_path_if(fname);
            try
            {
                clib.imsg("Saving...");
                using (TextWriter writer = new StreamWriter(fname))
                {
                    clib.imsg("Saving...2");
                    lock (list)
                    {
                        foreach (Server s in list)
                        {
                            clib.imsg("Saving...3");
                            if (s.manual||s.joined)
                                writer.Write(s.tofile() + "\n");
                            clib.imsg("Saving...4");
                        }
                    }
                    clib.imsg("Saving...5");

                    writer.Close();
                }
            }
            catch (Exception e)
            {
                clib.imsg("Swriting to file {0} failed {1} {2}", fname, e.Message, e.ToString());
            }
        }
        /// <summary>
        /// Entries are appended to the current list without clearing it. A line that fails to parse
        /// ends the reading but keeps the lines read before it; a missing file is logged and leaves
        /// the list unchanged.
        /// </summary>
        public static void load()
        {
            string fname = clib.work("servers.dat");
            TextReader reader;
            string line;
            try
            {

                reader = new StreamReader(fname);
                try
                {
                    while (true)
                    {
                        line = reader.ReadLine();
                        if (line == null)
                            break;
                        // A blank line, which a failed tofile() writes, holds no server.
                        if (line.Length == 0)
                            continue;
                        clib.imsg("reading {0}", line);
                        lock (list)
                        {
                            list.Add(fromfile(line));
                        }

                    }
                }
                catch (Exception e)
                {
                    clib.imsg("load failedza {0}", e.ToString());
                }
                reader.Close();
            }
            catch (Exception e)
            {
                clib.imsg("load failedb {0} {1}", fname, e.Message);
            }
        }
        /// <summary>
        /// An empty host fails without a request. A "-ERR" reply mentioning wrong teacher fails
        /// quietly, and other "-ERR" replies also go to MonClient.add_user_msg. For a "+OK data:"
        /// reply, the text after those 9 characters is passed with the host to MonClient.decode_cmd
        /// before returning true. Any other reply, or no reply, fails.
        /// </summary>
        private static bool test_host(string x, string username)
        {

            if (x.Length == 0) return false;
            string cmd = String.Format("http://{0}/cmd/client.cgi?cmd=testhost&student_name={1}&teacher={2}", x, MonClient.sd.name.url_space_encode(), username);
            clib.imsg("TEST_HOST: {0}", cmd);
            string emesg;
            string d = WebLib.get_web_cmd(cmd, 5, out emesg, true);
            if (d != null)
            {
                clib.imsg("INPUT: TEST_HOST response {0}", d);
                if (d.StartsWith("-ERR"))
                {
                    if (d.Contains("wrong teacher"))
                        return false;
                    clib.imsg("Unexpected response {0}", d);
                    MonClient.add_user_msg("test_host", "Unexpected response to testhost " + d);
                    return false;
                }
                if (d.StartsWith("+OK data:"))
                {
                    MonClient.decode_cmd(d.Substring(9),x,false);
                    clib.imsg("TEST_HOST: FOUND GOOD ONE {0}", d);
                    return true;
                }
                clib.imsg("test_host: BAD ONE {0}", d);
            }
            else
            {
                clib.imsg("test_host:  no response " + emesg);
            }
            return false;
        }

        public override string ToString()
        {
            return String.Format("c={0} n={1} h={2} u={3}",classroom,teachername,localhosts,username);
        }
    }
}
