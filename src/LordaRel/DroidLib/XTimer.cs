/*
 * Runs an action once after a delay, or repeatedly on an interval, on an Android looper thread;
 * Invalidate cancels either one. SetTimeout posts a single callback through a Handler. SetInterval
 * ticks a System.Timers.Timer on a pool thread and forwards each tick to the main looper.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace LordaRel.DroidLib
{
    class XTimer
    {
        private Action action;
        private Action callback;
        private Handler h;
        private bool busy;
        private int ms;
        private System.Timers.Timer timer;

        public XTimer()
        {
        }

        public static XTimer SetTimeout(int ms, Action action)
        {
            XTimer t = new XTimer();
            t.ms = ms;
            t.action = action;
            // new Handler() binds to the calling thread's looper, so SetTimeout must be called
            // from a thread that has one, and the action runs on that thread.
            t.h = new Handler();
            t.callback =
                () =>
                {
                    // Exceptions are caught and written to the console so they do not escape into
                    // the looper.
                    try
                    {
                        t.action();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception in timer callback {0}", ex);
                    }
                };
            t.h.PostDelayed(t.callback, t.ms);
            return t;
        }

        public static XTimer SetInterval(int ms, Action action)
        {
            XTimer t = new XTimer();
            t.ms = ms;
            t.action = action;
            t.timer = new System.Timers.Timer(t.ms);
            t.timer.Elapsed +=
                (object o, System.Timers.ElapsedEventArgs e) =>
                {
                    // busy stays true from a tick until its posted action finishes, so ticks that
                    // arrive meanwhile are dropped rather than queued. With a 100 ms interval and
                    // a 250 ms action, the ticks at 200 and 300 ms are skipped and the one at 400
                    // runs.
                    if (t.busy)
                        return;
                    t.busy = true;
                    Handler x = new Handler(Looper.MainLooper);
                    x.Post(
                        () =>
                        {
                            // Catching here means busy is always cleared afterwards, so one
                            // failing action does not stop later ticks.
                            try
                            {
                                t.action();
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Exception in timer callback {0}", ex);
                            }
                            t.busy = false;
                        });
                };
            t.timer.Interval = t.ms;
            t.timer.Enabled = true;
            return t;
        }

        public void Invalidate()
        {
            // Each part is nulled after it is cancelled, so a second call does nothing.
            if (h != null)
            {
                h.RemoveCallbacks(this.callback);
                h = null;
            }
            if (timer != null)
            {
                timer.Enabled = false;
                timer = null;
            }
        }

    }
}
