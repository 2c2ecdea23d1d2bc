/*
 * Keeps a static, lock-guarded list of teacher servers that a student can join. Discovery fills it
 * through add and manual entry through add_manual, and joined or manual entries persist to
 * servers.dat as one JSON object per line. find_server picks a reachable address with testhost
 * HTTP probes, trying in order the previous working host, the stored local list, the addresses
 * from a cloud lookup, and last the cloud hosts. student_login then logs in to host() with the
 * random per-instance code and stores the session id and active flag. The static version counter
 * is bumped on construction, addition and removal.
 */
using System;
using System.Collections.Generic;
using System.IO;

using LordaRel.DroidLib;

using FenneRo;

using Newtonsoft.Json;

namespace classmon.Mon
{
    public class Server
    {
        /// <summary>
        /// Display name of the teacher; add overwrites it on every matching discovery.
        /// </summary>
        public string teachername = string.Empty;
        /// <summary>
        /// Teacher account identifier that add matches on and that every testhost and login request
        /// sends; add_manual stores the typed entry here.
        /// </summary>
        public string username = string.Empty;
        /// <summary>
        /// Comma-separated addresses probed in order by find_server_in; find_server refills it from
        /// the cloud lookup and puts udphost first.
        /// </summary>
        public string localhosts = string.Empty;
        /// <summary>
        /// Comma-separated addresses from the cloud lookup, probed only after every local one fails
        /// and only when Misc.nocloud is false.
        /// </summary>
        public string cloudhosts = string.Empty;

        public string classroom = string.Empty;

        /// <summary>
        /// Session id from the last successful login; excluded from JSON, so a reloaded entry
        /// starts without one.
        /// </summary>
        [JsonIgnore]
        public string sid = string.Empty;

        /// <summary>
        /// True only after a local address answered testhost; find_server clears it when none does,
        /// and fromfile resets it.
        /// </summary>
        public bool islocal = false;
        /// <summary>
        /// Set by add on discovery and by login when the reply has active=true; add clears it on
        /// other entries with the same username.
        /// </summary>
        public bool isactive = false;

        /// <summary>
        /// Random non-negative number sent as the login code; it is serialized with the other
        /// public fields.
        /// </summary>
        public string mycode = string.Empty;

        /// <summary>
        /// Time of the last discovery; visible and local_visible measure against it.
        /// </summary>
        [JsonIgnore]
        public DateTime lastseen;

        /// <summary>
        /// Marks entries made by add_manual; save keeps them even when not joined.
        /// </summary>
        public bool manual;

        /// <summary>
        /// Change counter shared by all instances; as a static field it is not written by tofile.
        /// </summary>
        public static int version;

        /// <summary>
        /// Address that last answered testhost; host() returns it unless the manual_host setting is
        /// non-empty, and fromfile clears it.
        /// </summary>
        public string working_host = string.Empty;

        // Only used in the teacher list, if we have joined or not
        public bool joined = false;
        /// <summary>
        /// Address the teacher was discovered at over UDP; find_server later merges it to the front
        /// of localhosts.
        /// </summary>
        [JsonIgnore]
        public string udphost = null;

        [JsonIgnore]
        public DateTime last_login;

        /// <summary>
        /// Stores host as udphost only for discovery entries. An entry not marked new gets a
        /// lastseen over an hour in the past, so visible and local_visible report false until add
        /// sees it again.
        /// </summary>
        public Server(string name, string host, string classroom, string user, bool isnew, bool isudp)
        {
            this.teachername = name;
            this.localhosts = host;
            this.classroom = classroom;
            this.username = user;
            if (isudp)
            {
                this.udphost = host;
            }

            // Four random bytes become an int, and masking with int.MaxValue clears the sign bit:
            // bytes that read as -1 yield 2147483647, so the code is never negative.
            byte[] buf = new byte[4];
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                rng.GetBytes(buf);
            this.mycode = string.Format("{0}", BitConverter.ToInt32(buf, 0) & int.MaxValue);

            lastseen = DateTime.Now.Subtract(new TimeSpan(1, 1, 1));

            if (isnew)
                lastseen = DateTime.Now;

            version++;
        }

        public static List<Server> list = new List<Server>();


        /// <summary>
        /// Requires islocal, isactive and a discovery within the last 20 seconds; with both flags
        /// set, a teacher seen 15 seconds ago is visible and one seen 25 seconds ago is not.
        /// </summary>
        public bool visible() // teacher has been seen over udp
        {
            TimeSpan ts = DateTime.Now.Subtract(lastseen);

            if (islocal == false)
                return false;

            if (isactive == false)
                return false;

            // The server is active, but we may not have seen the udp for a while,
            // like 
            // ie. if we have lost the multicast, but have direct
            // access, like with rdp

            if (ts.TotalSeconds < 20)
            {
                return true;
            }


            return false;
        }

        /// <summary>
        /// Looks only at lastseen, ignores the flags and uses a tighter 10 second window, so a
        /// teacher seen 15 seconds ago is visible but not local_visible.
        /// </summary>
        public bool local_visible() // this server was seen in the last, whenever..  of ever
        {
            TimeSpan ts = DateTime.Now.Subtract(lastseen);

            if (ts.TotalSeconds < 10)
            {
                return true;
            }

            return false;
        }

        // c active/inactive
        // cloud/local

        public string state()
        {
            // Builds Local or Cloud from islocal, then replaces it with Active when visible is
            // true; Trim drops the leading space, so a local entry last seen 30 seconds ago gives
            // Local.
            string s = string.Empty;

            if (islocal)
                s += " Local";
            if (!islocal)
                s += " Cloud";

            if (visible())
                s = " Active";

            return s.Trim();
        }

        /// <summary>
        /// A non-empty manual_host setting overrides the found address for every server; otherwise
        /// a null working_host becomes an empty string.
        /// </summary>
        public string host()
        {
            string str = Ini.getstring(En.manual_host);
            if (str.Length > 0)
            {
                return str;
            }

            if (working_host == null)
                return string.Empty;

            return working_host;
        }

        /// <summary>
        /// Removes under the list lock, then rewrites servers.dat so the removal persists.
        /// </summary>
        public static void remove(Server x)
        {
            lock (list)
                list.Remove(x);
            version++;

            save();
        }

        /// <summary>
        /// Same override as host, but when no working host is known it falls back to the whole
        /// localhosts string, which may hold several comma-separated addresses.
        /// </summary>
        public string host_extra()
        {
            string res = Ini.getstring(En.manual_host);
            if ((res != null) && res.Length > 0)
            {
                return res;
            }

            if ((working_host != null) && working_host.Length > 0)
            {
                return working_host;
            }

            if ((localhosts != null) && localhosts.Length > 0)
            {
                return localhosts;
            }

            return string.Empty;
        }

        public static int count_joined()
        {
            int num = 0;
            lock (list)
            {
                foreach (var y in list)
                {
                    if (y.joined)
                        num++;
                }
            }

            return num;
        }

        /// <summary>
        /// Returns the first joined entry in list order, or null when none is joined.
        /// </summary>
        public static Server default_server()
        {
            lock (list)
            {
                foreach (var y in list)
                {
                    if (y.joined)
                        return y;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when some address answered testhost, leaving that address in working_host;
        /// samehost is true only when the retry shortcut kept the previous host. A cloud success
        /// leaves islocal and isactive false, while a local success sets islocal and leaves
        /// isactive as it was. With an empty username the lookup is skipped and the current lists
        /// are probed as they are.
        /// </summary>
        public bool find_server(bool retry, out bool samehost)
        {
            string res;
            string found_host = string.Empty;

            samehost = false;

            // For the (rare) situation when we can't find a working host, ie "in host" is dodged..
            // and there is no reply.. at least try and go back to the old one if we are still
            // able to talk to it.

            clib.imsg("FIND_SERVER called");
            if (username.Length > 0)
            {
                // The shortcut applies only to retries of an entry already known to be local, and
                // it costs one request before any lookup.
                if ((islocal) && (retry) && (working_host != null) && (working_host.Length > 0))
                {
                    if (test_host(working_host, username))
                    {
                        clib.imsg("FIND_SERVER, FOUND WORKING HOST WAS STILL WORKING, SO RETURNING {0}", working_host);
                        samehost = true;
                        return true;
                    }
                }

               
                // if we have a udphost we don't need to do anything else, start here
                // else ask the cloud


                if (udphost != null)
                {
                    // With a discovery host set, the stored local list is probed before asking the
                    // cloud, and a hit returns without refreshing the lists.
                    found_host = find_server_in(localhosts, username);
                    if (found_host != null)
                    {
                        working_host = found_host;
                        islocal = true;
                        return true;
                    }
                }

                
                // Asks the cloud service for this teacher's addresses; the cloudip and localip
                // parameters of the reply replace both lists, and on failure the old lists stay.
                if (MonClient.eyestudy_cmd("connect&teacher=" + username, out res))
                {
                    // Strips trailing CR and LF so the last parameter value carries no line end.
                    res = res.TrimEnd("\r\n".ToCharArray());

                    cloudhosts = res.get_param("cloudip");
                    localhosts = res.get_param("localip");
                }
            }

            clib.imsg("Cloudhosts {0} \n", cloudhosts);
            clib.imsg("Localhosts {0} \n", localhosts);
            clib.imsg("udphost {0} \n", udphost);

            // If the local list came back null, the discovery host alone becomes the local list.
            if (localhosts == null)
                localhosts = udphost;

            // Puts the discovery host first unless the list already holds it exactly; with udphost
            // A and localhosts B,C the list becomes A,B,C.
            if (udphost != null && Array.IndexOf(localhosts.Split(','), udphost) < 0)
            {
                localhosts = udphost + "," + localhosts;
            }

            found_host = find_server_in(localhosts, username);
            clib.imsg("Working host is now1 {0}", found_host);

            if (found_host != null)
            {
                working_host = found_host;
                islocal = true;
                return true;
            }

            // if we havent found the server, the local status is 'false'..
            // we need this for later testing that the student still should be working
           
            clib.imsg("set active to false");
            // Cleared before the cloud probe, so a cloud result is never treated as local.
            islocal = false;
            isactive = false;

            // When Misc.nocloud is set, found_host is still null here, so working_host is cleared
            // and the method returns false.
            if (Misc.nocloud == false)
            {
                found_host = find_server_in(cloudhosts, username);
                clib.imsg("Working host is now2 {0}", found_host);
            }

            working_host = found_host;
            if (found_host != null)
                return true;


            return false;
        }

        /// <summary>
        /// Only queues the teacher name on MonClient.background_teacher under its lock and returns
        /// at once; no lookup is made here.
        /// </summary>
        public static void find_by_teacher_start(string teacher) 
        {
            lock (MonClient.background_teacher) MonClient.background_teacher.Add(teacher);
        }
        
        /// <summary>
        /// Looks up a teacher's addresses through the cloud, then probes local and after that cloud
        /// hosts, stopping at the first that answers. Nothing is added to the list; a hit acts only
        /// through what test_host does with the reply. A failed lookup returns without probing.
        /// </summary>
        public static void find_by_teacher(string teacher)
        {

            string res;
            string cloudhosts = string.Empty;
            string localhosts = string.Empty;

            if (MonClient.eyestudy_cmd("connect&teacher=" + teacher, out res))
            {
                res = res.TrimEnd("\r\n".ToCharArray());

                cloudhosts = res.get_param("cloudip");
                localhosts = res.get_param("localip");
            }
            else
            {
                return;
            }


            clib.imsg("Cloudhosts {0} \n", cloudhosts);
            clib.imsg("Localhosts {0} \n", localhosts);


            if (find_server_in(localhosts, teacher) != null)
                return;

            if (find_server_in(cloudhosts, teacher) != null)
                return;

        }

        /// <summary>
        /// Returns the first address in the comma list that answers testhost for this teacher, or
        /// null. Empty items from ",," are rejected by test_host; a missing list finds nothing.
        /// </summary>
        private static string find_server_in(string x, string username)
        {
            if (x == null)
                return null;
            string[] ary = x.Split(",".ToCharArray());

            foreach (var y in ary)
            {
                if (test_host(y, username))
                {
                    return y;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true only for a reply that does not start with a dash; it then stores the
        /// session id and active flag and saves. Failures raise a loginfail event and set reason to
        /// the reply, or keep the default text when there is no reply.
        /// </summary>
        public static bool student_login(Server x, out string reason)
        {

            reason = "no response from request";
            string h = x.host();
            if (h == null)
            {
                return false;
            }

            // The student name and classroom are space-encoded, while mycode, the username and the
            // device are inserted as they are.
            string request = string.Format("http://{0}/cmd/client.cgi?cmd=login&student_name={1}&classname={2}&code={3}&teacher={4}&device={5}", x.host(), clib.url_space_encode(MonClient.sd.name), clib.url_space_encode(x.classroom), x.mycode, x.username, Porting.device);


            clib.imsg("STUDENT_LOGIN: {0}", request);
            string err;
            string res = WebLib.get_web_cmd(request, out err, true);

            clib.imsg("STUDENT_LOGIN: RESPONSE {0}", res);

            // A missing reply also sets pneed_connect and puts the transport error text in the
            // event.
            if (res == null)
            {
                MonClient.pneed_connect = true;
                ConMod.anevent(ConState.loginfail, "-ERR " + err);
                return false;
            }
            else
            {
                // the error message is at the end of the input..
                if (res.StartsWith("-"))
                {

                    // These three refusals drop the joined flag, so the save below stops
                    // persisting the entry unless it is manual.
                    if (res.Contains("wrong teacher"))
                    {
                        x.joined = false;
                    }

                    if (res.Contains("not a member"))
                    {
                        x.joined = false;
                    }

                    if (res.Contains("login code"))
                    {
                        x.joined = false;
                    }

                    save();


                    reason = res;
                    ConMod.anevent(ConState.loginfail, res);
                    return false;
                }

                reason = res;

                x.sid = res.get_param("session");

                // Active is reset on every successful login and set again only when the reply says
                // active=true.
                x.isactive = false;

                if (res.get_param("active") == "true")
                {
                    x.isactive = true;
                    clib.imsg("SET TO ACTIVE AS WE SAW THE ACTIVE PARAMTER");
                }

                save();


                ConMod.anevent(ConState.loggedin, res);

            }


            // we did it..
            return true;
        }


        /// <summary>
        /// Returns true only for a reply that starts with +OK data:. A wrong-teacher refusal fails
        /// quietly, any other -ERR is also shown to the user, and no reply or any other text simply
        /// fails. An empty address fails without sending a request.
        /// </summary>
        private static bool test_host(string x, string username)
        {
            if (x.Length == 0)
                return false;

            string request = string.Format("http://{0}/cmd/client.cgi?cmd=testhost&student_name={1}&teacher={2}",
                x,
                clib.url_space_encode(MonClient.sd.name),
                username);

            clib.imsg("TEST_HOST: {0}", request);
            string err;
            string res = WebLib.get_web_cmd(request, 5, out err, true);

            if (res != null)
            {
                clib.imsg("INPUT: TEST_HOST response {0}", res);

                if (res.StartsWith("-ERR"))
                {
                    if (res.Contains("wrong teacher"))
                    {
                        return false;
                    }

                    clib.imsg("Unexpected response {0}", res);
                    MonClient.add_user_msg("test_host", "Unexpected response to testhost " + res);
                    return false;
                }
                else if (res.StartsWith("+OK data:"))
                {
                    // Substring(9) drops the nine characters of +OK data: and passes the rest,
                    // with the answering address, to MonClient.decode_cmd.
                    MonClient.decode_cmd(res.Substring(9), x, false);

                    clib.imsg("TEST_HOST: FOUND GOOD ONE {0}", res);
                    return true;
                }
                else
                {
                    clib.imsg("test_host: BAD ONE {0}", res);
                }
            }
            else
            {
                clib.imsg("test_host:  no response " + err);
            }



            return false;
        }


        public override string ToString()
        {
            return string.Format("c={0} n={1} h={2} u={3}", classroom, teachername, localhosts, username);
        }


        /// <summary>
        /// Every entry with this username whose classroom is empty or equal is marked seen and
        /// active and gets the new name, plus the UDP host when isudp. The last such entry stays
        /// active and others with that username are deactivated: with entries (empty, U) and (R1,
        /// U), a discovery for R1 matches both and only the second ends active. With no match, a
        /// new entry is added with lastseen set to now.
        /// </summary>
        public static void add(string teachername, string host, string classroom, string user, bool isudp)
        {
            bool updated = false;
            Server active = null;

            // SOmething was seen on multicast that was useless, so ignore it..
            if (classroom == "UNDEFINED")
                return;

            lock (list)
            {
                foreach (Server s in list)
                {
                    if ((s.classroom.Length > 0) && (s.classroom != classroom))
                        continue;

                    if (s.username != user)
                        continue;

                    s.lastseen = DateTime.Now;
                    s.isactive = true;
                    active = s;

                    // updated the server name
                    s.teachername = teachername;
                    if (isudp)
                    {
                        s.udphost = host;
                    }

                    updated = true;
                }
            }

            // only one username should be active in the system,i.e. the lastest teacher we have seen the discovery for
            // refresh the others.
            if (active != null)
            {
                lock (list)
                {
                    foreach (Server s in list)
                    {
                        if (s == active)
                            continue;

                        if (s.username == user)
                            s.isactive = false;
                    }
                }
            }

            // Updates to existing entries return here without bumping version.
            if (updated)
                return;

            lock (list)
                list.Add(new Server(teachername, host, classroom, user, true, isudp));

            version++;
        }


        /// <summary>
        /// The typed text becomes the username of an otherwise blank entry, which is probed at once
        /// through find_server without retry; since manual is set, save keeps it. Its lastseen
        /// starts in the past, so it is not visible until a discovery updates it.
        /// </summary>
        public static void add_manual(string ipemail)
        {
            Server s = new Server(string.Empty, string.Empty, string.Empty, string.Empty, false, false);

            s.username = ipemail;
            s.manual = true;
            lock (list)
                list.Add(s);

            version++;

            bool samehost;
            s.find_server(false, out samehost);
            version++;
        }

        /// <summary>
        /// Serializes the public fields not marked JsonIgnore; a failure yields an empty string,
        /// which save writes as a blank line that load skips.
        /// </summary>
        public string tofile()
        {
            string res;
            try
            {
                res = JsonConvert.SerializeObject(this);
            }
            catch (Exception e)
            {
                clib.imsg("serializeing this Server object failed {0}", e.Message);
                res = string.Empty;
            }
            return res;
        }

        /// <summary>
        /// Connection state is reset, so a reloaded entry is neither local nor active until it is
        /// found and logged in again; a line that does not parse throws to load.
        /// </summary>
        public static Server fromfile(string x)
        {
            Server res = JsonConvert.DeserializeObject<Server>(x);

            res.islocal = false;
            res.isactive = false;

            res.working_host = string.Empty;
            return res;
        }

        /// <summary>
        /// Rewrites servers.dat with one JSON line per manual or joined entry while holding the
        /// list lock, so entries that were only discovered are dropped from the file. Any exception
        /// is logged, which can leave a partial file.
        /// </summary>
        public static void save()
        {
            string path = clib.work("servers.dat");

            clib.create_path_if(path);
            try
            {
                clib.imsg("Saving...");
                using (TextWriter writer = new StreamWriter(path))
                {
                    clib.imsg("Saving...2");
                    lock (list)
                        foreach (var y in list)
                        {
                            clib.imsg("Saving...3");
                            // only save the ones we have joined
                            if ((y.manual) || (y.joined))
                            {
                                writer.Write(y.tofile() + "\n");
                            }
                            clib.imsg("Saving...4");
                        }
                    clib.imsg("Saving...5");
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                clib.imsg("Swriting to file {0} failed {1} {2}", path, ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Appends every non-blank line to the list without clearing it, so a second call
        /// duplicates entries. A line that fails to parse ends the read and keeps the entries
        /// already added; a missing file is only logged.
        /// </summary>
        public static void load()
        {
            string path = clib.work("servers.dat");

            try
            {
                TextReader reader = new StreamReader(path);
                try
                {
                    while (true)
                    {
                        string x = reader.ReadLine();
                        if (x == null)
                            break;
                        if (x.Length == 0)
                            continue;

                        clib.imsg("reading {0}", x);

                        lock (list)
                            list.Add(fromfile(x));
                    }
                }
                catch (Exception e)
                {
                    clib.imsg("load failedza {0}", e.ToString());
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                clib.imsg("load failedb {0} {1}", path, ex.Message);

            }
        }

    }
}
