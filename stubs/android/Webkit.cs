// Stand-in of the Android web view members that the app calls: a web view fetches its page
// over HTTP on a worker thread and calls its client on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidHost;

namespace Android.Webkit
{
    public enum ClientError
    {
        Unknown = -1,
        Connect = -6,
    }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebChromeClient : Java.Lang.Object
    {
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }
    }

    public class WebView : ViewGroup
    {
        WebViewClient client = new WebViewClient();
        List<string> back = new List<string>(), forward = new List<string>();
        int loads;

        /// <summary>The page's HTML and where it came from.</summary>
        internal string page = "", url;

        public WebView(Context context) : base(context)
        {
            Settings = new WebSettings();
        }

        public WebSettings Settings { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            this.client = client;
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
        }

        public void SaveState(Bundle outState)
        {
        }

        /// <summary>
        /// As on Android, data that is not base64 is the body of a data: URL: %xx escapes are
        /// decoded, and a '#' starts the URL's fragment, which is not part of the page.
        /// </summary>
        public void LoadData(string data, string mimeType, string encoding)
        {
            int n = ++loads;
            string html = Uri.UnescapeDataString(data.Split('#')[0]);
            string u = "data:" + mimeType + "," + Uri.EscapeDataString(html);
            Host.post(() => shown(n, u, html), 0);
        }

        public void LoadUrl(string url)
        {
            if (url == null) return;
            int n = ++loads;
            new Thread(() =>
            {
                string html = null, error = null;
                try
                {
                    var req = (HttpWebRequest)WebRequest.Create(url);
                    req.Timeout = 10000;
                    using (var resp = req.GetResponse())
                    using (var r = new StreamReader(resp.GetResponseStream()))
                        html = r.ReadToEnd();
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                Host.post(() =>
                {
                    if (html != null) shown(n, url, html);
                    else if (n == loads) client.OnReceivedError(this, ClientError.Connect, error, url);
                }, 0);
            }) { IsBackground = true }.Start();
        }

        /// <summary>Shows a page that came in, unless a later load has started since.</summary>
        void shown(int n, string u, string html)
        {
            if (n != loads) return;
            if (url != null && url != u && !url.StartsWith("data:") && !u.StartsWith("data:"))
            {
                back.Add(url);
                forward.Clear();
            }
            url = u;
            page = html;
            client.OnPageFinished(this, u);
        }

        public void Reload()
        {
            if (url != null && !url.StartsWith("data:")) LoadUrl(url);
        }

        public void GoBack()
        {
            if (back.Count == 0) return;
            string u = back[back.Count - 1];
            back.RemoveAt(back.Count - 1);
            forward.Add(url);
            url = null;
            LoadUrl(u);
        }

        public void GoForward()
        {
            if (forward.Count == 0) return;
            string u = forward[forward.Count - 1];
            forward.RemoveAt(forward.Count - 1);
            LoadUrl(u);
        }
    }
}
