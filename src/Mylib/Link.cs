using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace Mylib
{
    /// <summary>
    /// One TCP connection, with TLS when asked. Teachers' servers use self-signed certificates,
    /// so any certificate is accepted. Lines and bodies are read from one buffer.
    /// </summary>
    public class Link
    {
        TcpClient tcp;
        Stream stream;
        byte[] buf = new byte[8192];
        int start, end;

        public bool open(string host, int port, out string err, bool ssl)
        {
            err = "";
            try
            {
                tcp = new TcpClient();
                IAsyncResult ar = tcp.BeginConnect(host, port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(10000))
                {
                    tcp.Close();
                    err = "connect timed out " + host + ":" + port;
                    return false;
                }
                tcp.EndConnect(ar);
                stream = tcp.GetStream();
                if (ssl)
                {
                    SslStream s = new SslStream(stream, false, (sender, cert, chain, errors) => true);
                    s.AuthenticateAsClient(host);
                    stream = s;
                }
                return true;
            }
            catch (Exception e)
            {
                tcp.Close();
                err = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Ends the connection and releases its socket.
        /// </summary>
        public void close()
        {
            if (stream != null) stream.Close();
            tcp.Close();
        }

        /// <summary>
        /// Sends the text, formatted only when arguments are given.
        /// </summary>
        public void netprintf(string format, params object[] args)
        {
            byte[] b = Encoding.UTF8.GetBytes(args.Length == 0 ? format : string.Format(format, args));
            stream.Write(b, 0, b.Length);
            stream.Flush();
        }

        /// <summary>
        /// Reads one line with its CR LF kept. False at the end of the stream or on an error;
        /// a wait past timeout ms also sets timedout.
        /// </summary>
        public bool readline(out string line, string who, int timeout, out bool timedout, out string err)
        {
            line = null;
            timedout = false;
            err = "";
            tcp.ReceiveTimeout = timeout;
            for (;;)
            {
                int nl = Array.IndexOf(buf, (byte)'\n', start, end - start);
                if (nl >= 0)
                {
                    line = Encoding.UTF8.GetString(buf, start, nl + 1 - start);
                    start = nl + 1;
                    return true;
                }
                int n;
                try
                {
                    n = fill();
                }
                catch (IOException e)
                {
                    SocketException se = e.InnerException as SocketException;
                    timedout = se != null && (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock);
                    err = who + ": " + (timedout ? "timeout" : e.Message);
                    return false;
                }
                if (n == 0)
                {
                    err = who + ": connection closed";
                    if (end == start) return false;
                    line = Encoding.UTF8.GetString(buf, start, end - start);
                    start = end;
                    return true;
                }
            }
        }

        /// <summary>
        /// Reads exactly len bytes (fewer if the connection ends first) and gives them as text.
        /// </summary>
        public bool read_exact(out string data, int len)
        {
            while (end - start < len)
            {
                try
                {
                    if (fill() == 0) break;
                }
                catch (IOException)
                {
                    break;
                }
            }
            int n = Math.Min(len, end - start);
            data = Encoding.UTF8.GetString(buf, start, n);
            start += n;
            return n == len;
        }

        int fill()
        {
            if (start > 0)
            {
                Array.Copy(buf, start, buf, 0, end - start);
                end -= start;
                start = 0;
            }
            if (end == buf.Length)
                Array.Resize(ref buf, buf.Length * 2);
            int n = stream.Read(buf, end, buf.Length - end);
            end += n;
            return n;
        }
    }
}
