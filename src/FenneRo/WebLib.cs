using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Collections.Specialized;

namespace FenneRo
{
    class WebLib
    {
        public WebLib() { }
        /// <summary>
        /// Sends an HTTP/1.0 GET and returns the body, or null with a reason starting "-ERR".
        /// timeout is in seconds and applies to each line read; for example 30 becomes 30000 ms.
        /// </summary>
        public static string get_web_cmd(string url, int timeout, out string reason, bool usessl)
        {
            bool timedout = false;
            Uri uri;
            int content_length = -1;
            clib.imsg("web_get: {0}", url);
            try
            {
                uri = new Uri(url);
            }
            catch (Exception ex)
            {
                clib.imsg("get_wb_cmd {0}", ex.Message);
                reason = "-ERR url invalid " + url;
                return null;
            }
            Mylib.Link link = new Mylib.Link();

            bool doing_header = true;
            StringBuilder header = new StringBuilder();
            StringBuilder body = new StringBuilder();

            string rline, err;

            string hostname = uri.Host;
            int port = uri.Port;
            bool ssl = uri.Scheme == "https";
            if (usessl && !ssl)
            {
                ssl = true;
                port++;
            }
            clib.imsg("Open {0} {1} protocol {2}", hostname, port, ssl ? "HTTPS/SSL" : "http/Plain");
            if (!link.open(hostname, port, out err, ssl))
            {
                reason = "-ERR " + err;
                return null;
            }
            link.netprintf("GET {0} HTTP/1.0\r\n", uri.PathAndQuery);
            link.netprintf("Host: {0}\r\n", uri.Host);
            link.netprintf("\r\n");
            if (!link.readline(out rline, "get_web_cmd", timeout * 1000, out timedout, out err))
            {
                link.close();
                reason = "-ERR " + err;
                return null;
            }
            string[] words = rline.string_words();
            if (words.Count() < 2)
            {
                link.close();
                reason = "-ERR NO HTTP RESPONSE";
                return null;
            }
            int response = clib.atoi(words[1]);
            // Only status codes 0 to 299 pass, so redirects fail too; the whole status line
            // becomes the reason.
            if (response >= 300 || response < 0)
            {
                link.close();
                reason = "-ERR " + rline;
                return null;
            }
            while (true)
            {
                if (!link.readline(out rline, "get_web_cmd", timeout * 1000, out timedout, out err))
                {
                    break;
                }
                if (timedout)
                {
                    break;
                }
                // When an exit is requested the loop stops, and whatever was read so far is
                // returned as a success.
                if (clib.is_exit())
                    break;
                if (doing_header)
                {
                    header.Append(rline);
                    if (rline.StartsWith("Content-Length: ", StringComparison.OrdinalIgnoreCase))
                    {
                        // The prefix is 16 characters long and matched in any capitalisation, as
                        // HTTP allows.
                        content_length = clib.atoi(rline.Substring(16));
                    }
                }
                else
                {
                    body.Append(rline);
                }
                if (doing_header)
                {
                    // The comparison relies on readline keeping the line ending, so a bare "\r\n"
                    // is the blank line that ends the header.
                    if (rline == "\r\n")
                    {
                        doing_header = false;

                    }
                }
                if (!doing_header)
                {
                    clib.imsg("End of header clen={0} ", content_length);

                    // Without a Content-Length header the body is read line by line to the end of
                    // the connection; otherwise exactly that many are read in one call and the loop
                    // ends.
                    if (content_length < 0)
                    {
                        continue;
                    }
                    if (content_length == 0)
                    {
                        break;
                    }
                    link.read_exact(out rline, content_length);
                    body.Append(rline);
                    break;
                }
                        
                
            }
            link.close();
            // Only a timeout turns a partial read into an error; a failed readline inside the loop
            // still returns what was collected.
            if (timedout)
            {
                reason = "-ERR timeout occurred\r\n";
                return null;
            }
            clib.imsg("Got header {0}", header.ToString());
            clib.imsg("got body {0}", body.ToString());
            
            reason = "all good";
            return body.ToString();
        }

        public static string get_web_cmd(string url, out string reason, bool forcessl)
        {
            // Allows 600 seconds for each line read.
            return get_web_cmd(url, 600, out reason, forcessl);
        }

        /// <summary>
        /// Same protocol handling as get_web_cmd, but sends data as a url-encoded form body.
        /// </summary>
        public static string web_post(string url, NameValueCollection data, int timeout, out string reason, bool forcessl)
        {
            bool timedout = false;
            clib.imsg("web_post: {0}", url);
            Uri uri;
            int content_length = -1;
            try
            {
                uri = new Uri(url);
            }
            catch (Exception ex)
            {
                clib.imsg("get_wb_cmd {0}", ex.Message);
                reason = "-ERR url invalid " + url;
                return null;
            }
            Mylib.Link link = new Mylib.Link();

            bool doing_header = true;
            StringBuilder header = new StringBuilder();
            StringBuilder body = new StringBuilder();

            
            string rline, err;
            StringBuilder formdata = new StringBuilder();
            string hostname = uri.Host;
            // Every pair gets a trailing "&"; for example a=1 and b=2 give "a=1&b=2&", 8
            // characters. An empty collection sends Content-Length 0.
            foreach (string key in data)
            {
                formdata.AppendFormat("{0}={1}",
                                        HttpUtility.UrlEncode(key, Encoding.UTF8),
                                        HttpUtility.UrlEncode(data[key], Encoding.UTF8));
                formdata.AppendFormat("&");
            }
            int port = uri.Port;
            bool ssl = uri.Scheme == "https";
            if(forcessl && !ssl)
            {
                ssl = true;
                port++;
            }
            if (!link.open(hostname, port, out err, ssl))
            {
                reason = "-ERR " + err;
                return null;
            }
            link.netprintf("POST {0} HTTP/1.0\r\n", uri.PathAndQuery);
            link.netprintf("Host: {0}\r\n", uri.Host);
            link.netprintf("Content-Type: application/x-www-form-urlencoded\r\n");
            // UrlEncode output is ASCII, so this character count equals the byte count.
            link.netprintf("Content-Length: {0}\r\n", formdata.Length);
            link.netprintf("\r\n");
            link.netprintf("{0}\r\n", formdata.ToString());
            if (!link.readline(out rline, "get_web_cmd", timeout * 1000, out timedout, out err))
            {
                link.close();
                reason = "-ERR " + err;
                return null;
            }
            string[] words = rline.string_words();
            if (words.Count() < 2)
            {
                link.close();
                reason = "-ERR NO HTTP RESPONSE";
                return null;
            }
            int response = clib.atoi(words[1]);
            if (response >= 300 || response < 0)
            {
                link.close();
                reason = "-ERR " + rline;
                return null;
            }
            while (true)
            {
                // Unlike get_web_cmd, this loop has no exit check and stops only on a read
                // failure, a timeout or the end of the body.
                if (!link.readline(out rline, "get_web_cmd", timeout * 1000, out timedout, out err))
                {
                    break;
                }
                if (timedout)
                {
                    break;
                }
                
                if (doing_header)
                {
                    header.Append(rline);
                    if (rline.StartsWith("Content-Length: ", StringComparison.OrdinalIgnoreCase))
                    {
                        content_length = clib.atoi(rline.Substring(16));
                    }
                }
                else
                {
                    body.Append(rline);
                }
                if (doing_header)
                {
                   
                    if (rline == "\r\n")
                    {
                        doing_header = false;

                    }
                }
                if (!doing_header)
                {
                    clib.imsg("End of header clen={0} ", content_length);

                    if (content_length < 0)
                    {
                        continue;
                    }
                    if (content_length == 0)
                    {
                        break;
                    }
                    link.read_exact(out rline, content_length);
                    body.Append(rline);
                    break;
                }


            }
            link.close();
            if (timedout)
            {
                reason = "-ERR timeout occurred\r\n";
                return null;
            }
            clib.imsg("Got header {0}", header.ToString());
            clib.imsg("got body {0}", body.ToString());

            reason = "all good";
            return body.ToString();
        }
    }
}
