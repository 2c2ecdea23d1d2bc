using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using classmon.Mon;
using FenneRo;
using LordaRel.MWLib;

namespace student.UI
{
    /// <summary>
    /// The GUI logic shared by the platforms: the start-up steps, asking for the class, and the
    /// 100 ms tick that turns the back end's state into screen updates. A platform derives it and
    /// does the screen work.
    /// </summary>
    public abstract class GenericGui
    {
        public static GenericGui Instance;

        /// <summary>
        /// Cleared by a page load error; the tick then asks for the class again.
        /// </summary>
        public static bool with_auto = true;

        /// <summary>
        /// Set while the Connect or Choose screen is open.
        /// </summary>
        public static bool showing_connect;

        public GenericScreenRef tabs_screen;

        public event EventHandler<EventArgs<string>> OnBlackboardChanged;
        public event EventHandler<EventArgs<string>> OnLearningChanged;
        public event EventHandler<EventArgs<string>> OnDiscussionChanged;
        public event EventHandler<EventArgs<string>> OnTeacherChanged;
        public event EventHandler<EventArgs<string>> OnBrowserChanged;

        /// <summary>
        /// The poll keys of page_tabs, in the same order ("chat" is the Teacher tab).
        /// </summary>
        static readonly string[] poll_keys = { "blackboard", "lesson", "discussion", "chat" };
        static readonly MonUrl[] page_tabs = { MonUrl.BlackBoard, MonUrl.LessonModule, MonUrl.Discussion, MonUrl.Teacher };

        IPHASE phase = IPHASE.START;
        bool camera;
        bool face_pending;
        Action<string, bool> name_cb;
        bool msg_showing;
        volatile bool opening;
        volatile bool class_asked;
        DateTime last_connect;
        Dictionary<string, string> last_seen = new Dictionary<string, string>();
        string last_active;

        protected GenericGui()
        {
            Instance = this;
        }

        static string crash_file()
        {
            return clib.work("crash_last.txt");
        }

        static string face_file()
        {
            return clib.work("face_send.jpg");
        }

        /// <summary>
        /// Loads the settings, the server and teacher lists and the student's name, and starts
        /// Misc's thread. Runs once, before the GUI exists.
        /// </summary>
        public static void static_init()
        {
            string ini = clib.work("student.ini");
            clib.create_path_if(ini);
            Ini.init(ini);
            Server.load();
            Teacher.load();
            Misc.init();
            set_name(Ini.getstring(En.student_name));
        }

        static void set_name(string name)
        {
            MonClient.sd.name = name;
            Misc.set_myname(name);
        }

        /// <summary>
        /// The text of the last crash, or "" when there is none.
        /// </summary>
        public static string crash_info()
        {
            return File.Exists(crash_file()) ? File.ReadAllText(crash_file()) : "";
        }

        /// <summary>
        /// One start-up step a call, in IPHASE order; the WAIT and CRASH_REPORT steps wait for a
        /// callback to move on. Called every 100 ms until startup_complete() stops it.
        /// </summary>
        public void timed_startup()
        {
            try
            {
                startup_step();
            }
            catch (Exception e)
            {
                clib.imsg("timed_startup {0} failed {1}", phase, e.ToString());
            }
        }

        void startup_step()
        {
            switch (phase)
            {
                case IPHASE.START:
                    if (tabs_screen != null)
                        phase = IPHASE.CRASH_CHECK;
                    break;
                case IPHASE.CRASH_CHECK:
                    if (!File.Exists(crash_file()))
                    {
                        phase = IPHASE.ASK_NAME;
                        break;
                    }
                    // The report is offered once: the file goes when the user has answered.
                    phase = IPHASE.CRASH_REPORT;
                    show_crash_warning(() =>
                    {
                        File.Delete(crash_file());
                        phase = IPHASE.ASK_NAME;
                    });
                    break;
                case IPHASE.ASK_NAME:
                    if (!string.IsNullOrEmpty(MonClient.sd.name))
                    {
                        phase = IPHASE.START_CORE;
                        break;
                    }
                    phase = IPHASE.WAIT_NAME;
                    NameSelect(tabs_screen, name_done, true);
                    break;
                case IPHASE.ASK_FACE:
                    phase = IPHASE.WAIT_FACE;
                    ImageSelect(tabs_screen, () => ImageSelect_cb(face_file(), true), camera, true);
                    break;
                case IPHASE.START_CORE:
                    MonClient.start_thread();
                    MonClient.scan_servers_begin();
                    phase = IPHASE.ASK_CLASS;
                    break;
                case IPHASE.ASK_CLASS:
                    phase = IPHASE.WAIT_CLASS;
                    connect_now(tabs_screen, true);
                    break;
                case IPHASE.WAIT_CLASS:
                    if (MonClient.cur_server != null || showing_connect || class_asked)
                        phase = IPHASE.START_COMPLETE;
                    break;
                case IPHASE.START_COMPLETE:
                    phase = IPHASE.RUNNING;
                    startup_complete();
                    break;
            }
        }

        /// <summary>
        /// The name screen's answer; with no name the name is asked again.
        /// </summary>
        void name_done(string name, bool use_camera)
        {
            if (string.IsNullOrEmpty(name))
            {
                phase = IPHASE.ASK_NAME;
                return;
            }
            set_name(name);
            camera = use_camera;
            phase = IPHASE.ASK_FACE;
        }

        /// <summary>
        /// With auto and a joined server, logs in to it in the background (ConState.showrooms
        /// when that fails); else opens the Choose screen when a class is joined, the Connect
        /// screen when none is.
        /// </summary>
        public void connect_now(GenericScreenRef gsr, bool auto)
        {
            with_auto = true;
            last_connect = DateTime.Now;
            Server s = Server.default_server();
            if (auto && s != null)
            {
                opening = true;
                Thread t = new Thread(() => open_in_background(s));
                t.IsBackground = true;
                t.Start();
                return;
            }
            class_asked = true;
            if (Server.count_joined() > 0)
                show_join_screen(gsr);
            else
                show_connect_screen(gsr);
        }

        void open_in_background(Server s)
        {
            string fail;
            try
            {
                if (!MonClient.open_server(s, out fail, x => clib.imsg("CONNECT: {0}", x), true))
                    ConMod.anevent(ConState.showrooms, fail);
            }
            catch (Exception e)
            {
                ConMod.anevent(ConState.showrooms, e.Message);
            }
            opening = false;
            class_asked = true;
        }

        /// <summary>
        /// Every 100 ms on the GUI thread: connection events, user messages, reconnecting, the
        /// poll counters, the chat refresh and the app in front. Never throws.
        /// </summary>
        public void tick_tock()
        {
            try
            {
                take_events();
                show_user_msg();
                reconnect_if_needed();
                poll_counters();
                if (Misc.discussion_refresh)
                {
                    Misc.discussion_refresh = false;
                    tab_event(MonUrl.Discussion, "reload");
                    tab_event(MonUrl.Teacher, "reload");
                }
                report_active_app();
            }
            catch (Exception e)
            {
                clib.imsg("tick_tock failed {0}", e.ToString());
            }
        }

        void take_events()
        {
            ConState state;
            string text;
            while (ConMod.next_event(out state, out text))
            {
                status1_update(state.ToString());
                status2_update(text ?? "", DateTime.Now.ToLongTimeString());
                if (state == ConState.showrooms)
                    show_join_screen(tabs_screen);
                else if (state == ConState.loggedin)
                    logged_in();
            }
        }

        /// <summary>
        /// A new login: each tab loads its page, the app in front is reported to the new session,
        /// and a face picture taken at start-up goes to the teacher.
        /// </summary>
        void logged_in()
        {
            last_active = null;
            foreach (MonUrl tab in page_tabs)
                tab_event(tab, "force");
            if (face_pending && File.Exists(face_file()))
            {
                face_pending = false;
                MonClient.send_picture_start(face_file(), "setface");
            }
        }

        /// <summary>
        /// One message at a time: the next one only after the last one's callback.
        /// </summary>
        void show_user_msg()
        {
            if (msg_showing) return;
            string msg = MonClient.next_user_msg();
            if (msg == null) return;
            msg_showing = true;
            warning_show_one(msg, () => msg_showing = false);
        }

        /// <summary>
        /// Once running, a lost connection or a page error asks for the class again, at most every
        /// ten seconds and not while a Connect or Choose screen is open or a login is running.
        /// </summary>
        void reconnect_if_needed()
        {
            if (phase <= IPHASE.ASK_CLASS || tabs_screen == null) return;
            if (!MonClient.pneed_connect && with_auto) return;
            if (showing_connect || opening || DateTime.Now.Subtract(last_connect).TotalSeconds < 10) return;
            MonClient.pneed_connect = false;
            connect_now(tabs_screen, true);
        }

        void poll_counters()
        {
            for (int i = 0; i < page_tabs.Length; i++)
            {
                if (!counter_up(poll_keys[i])) continue;
                tab_event(page_tabs[i], "reload");
                tab_highlight_update(page_tabs[i], 1);
            }
            if (counter_up("shot"))
                take_screenshot();
            string url, old;
            if (changed("url", out url, out old) && url.Length > 0)
            {
                fire(OnBrowserChanged, url);
                tab_highlight_update(MonUrl.Browser, 1);
            }
        }

        /// <summary>
        /// Takes the polled value of key; true when it differs from the last one seen. The first
        /// one seen only sets the baseline.
        /// </summary>
        bool changed(string key, out string value, out string old)
        {
            lock (MonClient.state)
                value = MonClient.state.find(key);
            old = null;
            if (value == null) return false;
            bool known = last_seen.TryGetValue(key, out old);
            last_seen[key] = value;
            return known && value != old;
        }

        bool counter_up(string key)
        {
            string value, old;
            return changed(key, out value, out old) && clib.atoi(value) > clib.atoi(old);
        }

        void report_active_app()
        {
            if (MonClient.cur_server == null) return;
            string app = Plist.get_active();
            if (app == last_active) return;
            last_active = app;
            MonClient.que_cmd("active", app);
        }

        void tab_event(MonUrl tab, string value)
        {
            switch (tab)
            {
                case MonUrl.BlackBoard: fire(OnBlackboardChanged, value); break;
                case MonUrl.LessonModule: fire(OnLearningChanged, value); break;
                case MonUrl.Discussion: fire(OnDiscussionChanged, value); break;
                case MonUrl.Teacher: fire(OnTeacherChanged, value); break;
            }
        }

        void fire(EventHandler<EventArgs<string>> handler, string value)
        {
            if (handler != null)
                handler(this, new EventArgs<string>(value));
        }

        /// <summary>
        /// The current server's page of a tab, e.g. http://host/student/blackboard?session=sid.
        /// </summary>
        public string classmon_url(MonUrl tab)
        {
            Server s = MonClient.cur_server;
            return Local.server_url() + "/student/" + tab.ToString().ToLowerInvariant() + "?session=" + (s == null ? "" : s.sid);
        }

        public void tab_highlight_reset(MonUrl tab)
        {
            tab_highlight_update(tab, 0);
        }

        /// <summary>
        /// Asks for the student's name; the platform shows its screen and passes the answer to
        /// NameSelect_cb.
        /// </summary>
        public virtual void NameSelect(GenericScreenRef gsr, Action<string, bool> completion_cb, bool initial)
        {
            name_cb = completion_cb;
        }

        public void NameSelect_cb(string name, bool camera)
        {
            Action<string, bool> cb = name_cb;
            name_cb = null;
            if (cb != null)
                cb(name, camera);
        }

        /// <summary>
        /// Ends the face step; ok means a picture was saved to face_send.jpg, which goes to the
        /// teacher once logged in.
        /// </summary>
        public void ImageSelect_cb(string file, bool ok)
        {
            clib.imsg("ImageSelect_cb {0} {1}", file, ok);
            if (ok)
                face_pending = true;
            if (phase == IPHASE.WAIT_FACE)
                phase = IPHASE.START_CORE;
        }

        public abstract void startup_complete();
        public abstract void event_on_gui_thread(Action fn);
        public abstract void show_crash_warning(Action done_cb);
        public abstract void show_connect_screen(GenericScreenRef gsr);
        public abstract void show_join_screen(GenericScreenRef gsr);
        public abstract void status1_update(string txt);
        public abstract void status2_update(string line1, string line2);
        public abstract void tab_highlight_update(MonUrl tab, int val);
        public abstract void ImageSelect(GenericScreenRef gsr, Action callback, bool camera, bool initial);
        public abstract void take_screenshot();
        public abstract void check_for_upgrade();
        public abstract void warning_show_one(string text, Action cb);
    }
}
