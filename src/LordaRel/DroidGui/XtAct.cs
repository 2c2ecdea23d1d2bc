/*
 * Gives activities three shared helpers: a repeating timer that calls the overridable tick_tock, a
 * single BackgroundWorker created on demand, and methods that render text or HTML into a WebView.
 * tick_start comes before tick_stop. setup_worker comes before worker_run and worker_busy. After
 * reset_worker, the next setup_worker creates a new worker with the handler it is given.
 */
using System;
using System.ComponentModel;
using Android.Widget;
using Android.App;
using Android.Content;
using System.Text.RegularExpressions;
using Android.Webkit;
using System.Diagnostics;
using LordaRel.DroidLib;

namespace LordaRel.DroidGui
{
	public class ActivityBase : Activity
	{
		XTimer tick_timer;
		BackgroundWorker bg;

		public ActivityBase()
		{
		}

		public void tick_start(double period)
		{
			// The period is in seconds and is converted to milliseconds, so 0.5 gives 500.
			tick_timer = XTimer.SetInterval((int)(period * 1000), () => { tick_tock(); });
		}

		public virtual void tick_tock()
		{
		}

		public void tick_stop()
		{
			// Stopping when no timer is running does nothing.
			if (tick_timer == null)
				return;

			tick_timer.Invalidate();
			tick_timer = null;
		}

		public void setup_worker(DoWorkEventHandler work)
		{
			// While a worker exists, later calls are ignored and their handlers are never
			// attached.
			if (bg != null)
				return;

			bg = new BackgroundWorker();
			bg.DoWork += work;
		}

		public void worker_run()
		{
			// setup_worker must have run first, or bg is null.
			bg.RunWorkerAsync();
		}

		public bool worker_busy()
		{
			return bg.IsBusy;
		}

		public void reset_worker()
		{
			// This drops only the reference; a job that is already running is not cancelled.
			bg = null;
		}

		public void dismiss()
		{
			this.Finish();
		}

		public void show_string_spaced(WebView vw, string txt, int offset)
		{
			if (vw == null)
				return;

			// An empty string becomes an empty page. Text that does not start with <html> or
			// <!DOCTYPE is wrapped in a centred div whose top margin is offset+80 px, so an offset
			// of 20 gives 100px.
			if (txt.Length == 0)
				txt = "<html><head></head><body></body></html>";
			else if (!txt.StartsWith("<html>") && !txt.StartsWith("<!DOCTYPE"))
				txt = "<html><head></head><body style=\"background:#999;\"><div style=\"font-size:22px;width:100%;color:#ddd;text-align:center;margin-top:"+(offset+80).ToString()+"px;font-family:Arial;text-shadow: rgba(0, 0, 0, 0.298039) 0px 1px 0px;\">"+txt+"</div></body></html>";

			// The match is case-sensitive, so only a lowercase <head> gets the viewport tag.
			txt = Regex.Replace(txt, "<head>", "<head><meta name='viewport' content='width=device-width, initial-scale=1.0' />");
			txt = Regex.Replace(txt, "<h1>", "<h1 style='font-family: Arial; font-size:24px;' />");
			// The data is a data: URL's body, so it goes %-escaped: a bare '#' (the wrapper's colours)
			// would end the page there.
			vw.LoadData(Uri.EscapeDataString(txt), "text/html", null);
		}

		/// <summary>
		/// Unlike show_string_spaced, it has no grey background, zero body padding and margin, the
		/// Noteworthy font, and a viewport that locks zoom at scale 1.
		/// </summary>
		public void show_string_spaced_clear(WebView vw, string txt, int offset)
		{
			if (vw == null)
				return;

			if (txt.Length == 0)
				txt = "<html><head></head><body></body></html>";
			else if (!txt.StartsWith("<html>") && !txt.StartsWith("<!DOCTYPE"))
				txt = "<html><head></head><body style=\"padding:0;margin:0;\"><div style=\"font-size:22px;width:100%;color:#ddd;text-align:center;margin-top:" + (offset + 80).ToString() + "px;font-family:Noteworthy;text-shadow: rgba(0, 0, 0, 0.298039) 0px 1px 0px;\">" + txt + "</div></body></html>";

			txt = Regex.Replace(txt, "<head>", "<head><meta name='viewport' content='width=device-width, initial-scale=1, minimum-scale=1, maximum-scale=1, user-scalable=0' />");
			txt = Regex.Replace(txt, "<h1>", "<h1 style='font-family: Arial; font-size:24px;' />");
			vw.LoadData(Uri.EscapeDataString(txt), "text/html", null);
		}
	}

	public class BadgeView : TextView
	{
		public BadgeView(Context context, Android.Views.View target) : base(context)
		{
			Text = "Foo";
		}
	}
}
