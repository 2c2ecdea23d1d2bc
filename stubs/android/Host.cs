// The host runner: a plain stand-in that does Android's part for the app. It loads the app's
// assembly, creates its [Application] class, starts its MainLauncher activity, runs the
// activities' lifecycle and results and the main thread's queue, and reads typed lines for the
// user (see the README). Layouts, strings, assets and the manifest are read from the app's own
// files beside its assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using SD = System.Drawing;

namespace AndroidHost
{
    public static class Host
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly object gate = new object();
        static List<Tuple<DateTime, long, Action>> queue = new List<Tuple<DateTime, long, Action>>();
        static long seq;
        static Thread main;
        static TextWriter ui;
        static Dictionary<string, string> strings;
        static List<Activity> stack = new List<Activity>();
        static List<AlertDialog> dialogs = new List<AlertDialog>();
        static Tuple<Activity, int, string> pending;

        internal static string app_dir, package_name, version_name;
        internal static Application application;

        static int Main(string[] args)
        {
            string file = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "student.dll"));
            Assembly app = Assembly.LoadFrom(file);
            app_dir = Path.GetDirectoryName(file);
            XElement manifest = XDocument.Load(Path.Combine(app_dir, "AndroidManifest.xml")).Root;
            package_name = (string)manifest.Attribute("package");
            version_name = (string)manifest.Attribute(android + "versionName");
            ui = Console.Out;
            // The app's own console lines (its log) go to stderr, the screen to stdout.
            Console.SetOut(Console.Error);
            main = Thread.CurrentThread;

            post(() =>
            {
                Type at = app.GetTypes().First(t => t.IsSubclassOf(typeof(Application)) && t.IsDefined(typeof(ApplicationAttribute), false));
                application = (Application)Activator.CreateInstance(at, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                Type launcher = app.GetTypes().First(t => attribute(t) != null && attribute(t).MainLauncher);
                start(null, new Intent(application, launcher), -1);
            }, 0);
            new Thread(read_lines) { IsBackground = true }.Start();
            loop();
            return 0;
        }

        static void read_lines()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string l = line;
                post(() => command(l), 0);
            }
            post(() => command("quit"), 0);
        }

        #region main thread's queue

        internal static void post(Action action, long ms)
        {
            lock (gate)
            {
                queue.Add(Tuple.Create(DateTime.UtcNow.AddMilliseconds(ms), seq++, action));
                Monitor.Pulse(gate);
            }
        }

        internal static void remove(Action action)
        {
            lock (gate)
                queue.RemoveAll(x => x.Item3 == action);
        }

        internal static void run_on_ui(Action action)
        {
            if (Thread.CurrentThread == main) action();
            else post(action, 0);
        }

        static void loop()
        {
            for (;;)
            {
                Tuple<DateTime, long, Action> next;
                lock (gate)
                {
                    for (;;)
                    {
                        next = queue.OrderBy(x => x.Item1).ThenBy(x => x.Item2).FirstOrDefault();
                        if (next == null)
                        {
                            Monitor.Wait(gate);
                            continue;
                        }
                        TimeSpan wait = next.Item1 - DateTime.UtcNow;
                        if (wait <= TimeSpan.Zero) break;
                        Monitor.Wait(gate, wait);
                    }
                    queue.Remove(next);
                }
                try
                {
                    next.Item3();
                }
                catch (Exception e)
                {
                    if (e is TargetInvocationException) e = e.InnerException;
                    Android.Runtime.AndroidEnvironment.Raise(e);
                    Console.Error.WriteLine(e);
                    say("crash: " + e.GetType().Name + ": " + e.Message);
                    Environment.Exit(1);
                }
            }
        }

        #endregion

        #region resources

        /// <summary>The Resource class that the app's assembly names as its own.</summary>
        internal static Type resource_class()
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var d = (Android.Runtime.ResourceDesignerAttribute)a.GetCustomAttributes(typeof(Android.Runtime.ResourceDesignerAttribute), false).FirstOrDefault();
                if (d != null && d.IsApplication) return a.GetType(d.FullName);
            }
            return null;
        }

        static FieldInfo[] fields(string kind)
        {
            Type t = resource_class().GetNestedType(kind);
            return t == null ? new FieldInfo[0] : t.GetFields(BindingFlags.Public | BindingFlags.Static);
        }

        /// <summary>The app's name for a resource id, or the framework's for its own ids.</summary>
        internal static string resource_name(string kind, int id)
        {
            var f = fields(kind).Concat(kind == "Id" ? typeof(Android.Resource.Id).GetFields() : new FieldInfo[0])
                .FirstOrDefault(x => x.FieldType == typeof(int) && (int)x.GetValue(null) == id);
            return f == null ? null : f.Name;
        }

        /// <summary>"@+id/name" from the app's ids, "@android:id/name" from the framework's.</summary>
        static int id_of(string reference)
        {
            string name = reference.Substring(reference.IndexOf('/') + 1);
            FieldInfo f = reference.StartsWith("@android:")
                ? typeof(Android.Resource.Id).GetFields().First(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase))
                : fields("Id").First(x => x.Name == name);
            return (int)f.GetValue(null);
        }

        internal static string text_of(string value)
        {
            if (value == null || !value.StartsWith("@string/")) return value;
            if (strings == null)
                strings = XDocument.Load(Path.Combine(app_dir, "Resources", "values", "strings.xml")).Root.Elements("string")
                    .ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
            return strings[value.Substring(8)];
        }

        /// <summary>Builds the views of a layout file of the app.</summary>
        internal static View inflate(Context context, int layout)
        {
            string name = resource_name("Layout", layout).ToLowerInvariant();
            return make(context, XDocument.Load(Path.Combine(app_dir, "Resources", "layout", name + ".xml")).Root);
        }

        static View make(Context context, XElement e)
        {
            Type t = typeof(View).Assembly.GetType("Android.Widget." + e.Name.LocalName) ?? typeof(View).Assembly.GetType("Android.Views." + e.Name.LocalName);
            var v = (View)Activator.CreateInstance(t, context);
            string id = (string)e.Attribute(android + "id");
            if (id != null) v.Id = id_of(id);
            var tv = v as TextView;
            if (tv != null)
            {
                tv.Text = text_of((string)e.Attribute(android + "text")) ?? "";
                tv.Hint = text_of((string)e.Attribute(android + "hint"));
            }
            var ll = v as LinearLayout;
            if (ll != null && (string)e.Attribute(android + "orientation") == "vertical")
                ll.Orientation = Orientation.Vertical;
            foreach (XElement c in e.Elements())
                ((ViewGroup)v).AddView(make(context, c));
            return v;
        }

        internal static string media_dir()
        {
            string d = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-host-media");
            Directory.CreateDirectory(d);
            return d;
        }

        #endregion

        #region activities

        static ActivityAttribute attribute(Type t)
        {
            return (ActivityAttribute)t.GetCustomAttributes(typeof(ActivityAttribute), false).FirstOrDefault();
        }

        /// <summary>The activity in front; one that is finishing no longer counts.</summary>
        internal static Activity top()
        {
            return stack.LastOrDefault(a => !a.finishing);
        }

        internal static Activity create(Intent intent, Activity caller, TabHost tab)
        {
            var a = (Activity)Activator.CreateInstance(intent.component);
            a.Intent = intent;
            a.caller = caller;
            a.tab_owner = tab;
            return a;
        }

        internal static void start(Activity from, Intent intent, int requestCode)
        {
            post(() =>
            {
                Activity below = top();
                if (intent.component == null)
                {
                    outside(from, intent, requestCode);
                    return;
                }
                if ((intent.flags & ActivityFlags.SingleTop) != 0 && below != null && below.GetType() == intent.component)
                    return;
                Activity a = create(intent, from, null);
                a.request_code = requestCode;
                if (below != null) below.move_to(2);
                stack.Add(a);
                a.move_to(3);
                if (below == null) return;
                if (attribute(below.GetType()).NoHistory)
                {
                    stack.Remove(below);
                    below.move_to(0);
                }
                else below.move_to(1);
            }, 0);
        }

        internal static void finish(Activity a)
        {
            if (!stack.Contains(a) || a.finishing) return;
            bool was_top = a == top();
            a.finishing = true;
            post(() =>
            {
                a.move_to(2);
                stack.Remove(a);
                dialogs.RemoveAll(d => d.owner == a);
                Activity next = top();
                if (was_top && next != null)
                {
                    next.move_to(2);
                    if (a.caller != null && a.request_code >= 0)
                        a.caller.OnActivityResult(a.request_code, a.result, a.result_data);
                    next.move_to(3);
                }
                a.move_to(0);
                if (stack.Count == 0) quit();
            }, 0);
        }

        /// <summary>
        /// An intent for another app: the camera waits for the picture file that the user
        /// gives; a mail is printed and answered as cancelled.
        /// </summary>
        static void outside(Activity from, Intent intent, int requestCode)
        {
            var output = intent.extra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
            pending = Tuple.Create(from, requestCode, output == null ? null : new Uri(output.ToString()).LocalPath);
            top().move_to(1);
            if (intent.Action == "android.media.action.IMAGE_CAPTURE")
            {
                say("camera: waiting for a picture (camera FILE, or back)");
                return;
            }
            var mail = intent.extra(Intent.ExtraIntent) as Intent ?? intent;
            var to = mail.extra(Intent.ExtraEmail) as string[];
            say("mail: to " + (to == null ? "" : string.Join(", ", to)) + ", subject: " + mail.GetStringExtra(Intent.ExtraSubject));
            string[] text = (mail.GetStringExtra(Intent.ExtraText) ?? "").TrimEnd().Split('\n');
            foreach (string line in text.Take(10)) say("  " + line);
            if (text.Length > 10) say("  ... " + (text.Length - 10) + " more lines");
            say("mail: cancelled");
            answer(Result.Canceled);
        }

        static void answer(Result result)
        {
            var p = pending;
            pending = null;
            top().move_to(2);
            if (p.Item1 != null && p.Item2 >= 0) p.Item1.OnActivityResult(p.Item2, result, null);
            top().move_to(3);
        }

        internal static void show_dialog(AlertDialog d)
        {
            dialogs.Add(d);
            say("dialog: " + describe(d));
        }

        static string describe(AlertDialog d)
        {
            return Regex.Replace(string.Join(" | ", new[] { d.title, d.message }.Where(x => x != null)), "\\s+", " ") + " " + string.Join(" ", d.buttons.Select(b => "[" + b.Item1 + "]"));
        }

        static void quit()
        {
            if (application != null) application.OnTerminate();
            say("app closed");
            ui.Flush();
            Environment.Exit(0);
        }

        #endregion

        #region typed lines

        internal static void say(string text)
        {
            lock (gate)
            {
                ui.WriteLine(text);
                ui.Flush();
            }
        }

        /// <summary>
        /// Runs a typed line. A line that names nothing on the screen is answered with an error;
        /// what the app does then runs as any of its callbacks, and its exceptions end it.
        /// </summary>
        static void command(string line)
        {
            string[] w = line.Trim().Split(new[] { ' ' }, 3);
            string arg = line.Trim().Length > w[0].Length ? line.Trim().Substring(w[0].Length + 1) : "";
            Activity a = top();
            Action act;
            try
            {
                act = action(a, w, arg);
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentException || e is FormatException
                || e is InvalidCastException || e is NullReferenceException || e is InvalidOperationException || e is IOException)
            {
                say("error: " + line + ": " + e.Message);
                return;
            }
            act();
        }

        static Action action(Activity a, string[] w, string arg)
        {
            switch (w[0])
            {
                case "show":
                    return () => show(a);
                case "tap":
                    return tap(view(a, w[1]));
                case "type":
                    var field = (EditText)view(a, w[1]);
                    return () => field.Text = w.Length > 2 ? w[2] : "";
                case "enter":
                    return ((EditText)view(a, w[1])).perform_editor_action;
                case "row":
                    var list = (ListView)view(a, w[1]);
                    int row = int.Parse(w[2]);
                    if (row < 0 || row >= list.Adapter.Count) throw new ArgumentException("no such row");
                    return () => list.perform_item_click(row);
                case "dialog":
                    return press(arg);
                case "menu":
                    return menu(a, arg);
                case "tab":
                    return tap(a.FindViewById<TabHost>(Android.Resource.Id.TabHost).TabWidget.GetChildAt(int.Parse(w[1])));
                case "back":
                    return back(a);
                case "camera":
                    if (pending == null || pending.Item3 == null) throw new InvalidOperationException("the camera is not waiting");
                    File.Copy(arg, pending.Item3, true);
                    return () => answer(Result.Ok);
                case "quit":
                    return quit;
                case "":
                    return () => { };
            }
            throw new ArgumentException("unknown line");
        }

        static Action back(Activity a)
        {
            if (dialogs.Count > 0) return () => dialogs.RemoveAt(dialogs.Count - 1);
            if (pending != null) return () => answer(Result.Canceled);
            return a.Finish;
        }

        /// <summary>A tap goes to the view, or to the nearest view around it that takes taps.</summary>
        static Action tap(View v)
        {
            while (v != null && !v.clickable) v = v.parent;
            if (v == null) throw new ArgumentException("nothing to tap there");
            return v.perform_click;
        }

        static Action press(string text)
        {
            AlertDialog d = dialogs.Last(x => x.buttons.Any(b => b.Item1 == text));
            var button = d.buttons.First(b => b.Item1 == text);
            return () =>
            {
                dialogs.Remove(d);
                if (button.Item3 != null) button.Item3(d, new DialogClickEventArgs { Which = button.Item2 });
            };
        }

        internal class Menu : IMenu
        {
            internal List<Item> items = new List<Item>();

            internal class Item : IMenuItem
            {
                public int ItemId { get; set; }
                internal string title;
            }

            public IMenuItem Add(int groupId, int itemId, int order, string title)
            {
                var i = new Item { ItemId = itemId, title = title };
                items.Add(i);
                return i;
            }

            public IMenuItem Add(int groupId, int itemId, int order, int titleRes)
            {
                return Add(groupId, itemId, order, text_of("@string/" + resource_name("String", titleRes)));
            }
        }

        static Menu menu_of(Activity a)
        {
            if (a.menu == null)
            {
                a.menu = new Menu();
                a.OnCreateOptionsMenu(a.menu);
            }
            return a.menu;
        }

        /// <summary>The item goes to the tab in front first, as Android does, then to the activity.</summary>
        static Action menu(Activity a, string title)
        {
            IMenuItem item = menu_of(a).items.First(i => i.title == title);
            TabHost t = a.FindViewById<TabHost>(Android.Resource.Id.TabHost);
            Activity tab = t == null ? null : t.current_activity;
            return () =>
            {
                if (tab == null || !tab.OnMenuItemSelected(0, item))
                    a.OnMenuItemSelected(0, item);
            };
        }

        /// <summary>The views that show something, in screen order, as the user numbers them.</summary>
        static List<View> shown(View root)
        {
            var list = new List<View>();
            walk(root, list);
            return list;
        }

        static void walk(View v, List<View> list)
        {
            if (v is TextView || v is ImageView || v is ListView || v is WebView) list.Add(v);
            var g = v as ViewGroup;
            if (g != null && !(v is ListView))
                foreach (View c in g.children) walk(c, list);
        }

        static View view(Activity a, string number)
        {
            List<View> views = shown(a.content);
            int n = int.Parse(number);
            if (n < 1 || n > views.Count) throw new ArgumentException("no view " + n + " on the screen");
            return views[n - 1];
        }

        static void show(Activity a)
        {
            var lines = new List<string>();
            if (a != null)
            {
                TabHost t = a.FindViewById<TabHost>(Android.Resource.Id.TabHost);
                var attr = attribute(a.GetType());
                lines.Add("screen: " + a.GetType().Name + " \"" + attr.Label + "\"" + (t == null ? "" : " tab " + t.CurrentTab));
                List<View> views = a.content == null ? new List<View>() : shown(a.content);
                for (int i = 0; i < views.Count; i++)
                    lines.AddRange(describe(i + 1, views[i]));
                var m = menu_of(a);
                if (m.items.Count > 0) lines.Add("menu: " + string.Join(" | ", m.items.Select(x => x.title)));
            }
            foreach (AlertDialog d in dialogs) lines.Add("dialog: " + describe(d));
            if (pending != null) lines.Add("camera: waiting for a picture");
            lines.Add("end");
            say(string.Join(Environment.NewLine, lines));
        }

        static IEnumerable<string> describe(int n, View v)
        {
            string s = n + " " + v.GetType().Name;
            string id = v.Id == 0 ? null : resource_name("Id", v.Id);
            if (id != null) s += " #" + id;
            if (v.background != null) s += " @" + v.background;
            var tv = v as TextView;
            if (tv != null)
            {
                s += " \"" + tv.Text + "\"";
                if (tv.Text.Length == 0 && tv.Hint != null) s += " hint \"" + tv.Hint + "\"";
                if (tv.color != null) s += " " + tv.color;
            }
            var iv = v as ImageView;
            if (iv != null && iv.bitmap != null) s += " picture " + iv.bitmap.Width + "x" + iv.bitmap.Height;
            var wv = v as WebView;
            if (wv != null) s += " " + (wv.url != null && wv.url.StartsWith("data:") ? "(page from the app)" : wv.url);
            yield return s;
            if (wv != null) yield return "   page: " + page_text(wv.page);
            var lv = v as ListView;
            if (lv != null && lv.Adapter != null)
                for (int r = 0; r < lv.Adapter.Count; r++)
                    yield return "   row " + r + ": " + string.Join(" | ", shown(lv.Adapter.GetView(r, null, lv)).OfType<TextView>().Select(x => x.Text).Where(x => x.Length > 0));
        }

        static string page_text(string html)
        {
            string text = Regex.Replace(html ?? "", "<(script|style|head)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " "));
            return Regex.Replace(text, "\\s+", " ").Trim();
        }

        /// <summary>Draws the lines that show would print, and the pictures, top to bottom.</summary>
        internal static void draw(View root, Canvas canvas)
        {
            using (var g = SD.Graphics.FromImage(canvas.bitmap.bmp))
            using (var font = new SD.Font(SD.FontFamily.GenericSansSerif, 12))
            {
                g.Clear(SD.Color.White);
                float y = 4;
                List<View> views = shown(root);
                for (int i = 0; i < views.Count; i++)
                {
                    var iv = views[i] as ImageView;
                    if (iv != null && iv.bitmap != null)
                    {
                        g.DrawImage(iv.bitmap.bmp, 4, y);
                        y += iv.bitmap.Height;
                    }
                    foreach (string line in describe(i + 1, views[i]))
                    {
                        SD.SizeF size = g.MeasureString(line, font, canvas.bitmap.Width - 8);
                        g.DrawString(line, font, SD.Brushes.Black, new SD.RectangleF(4, y, canvas.bitmap.Width - 8, size.Height));
                        y += size.Height;
                    }
                }
            }
        }

        #endregion
    }
}
