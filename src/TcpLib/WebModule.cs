/*
 * Defines the contract for a web service's pluggable handlers. A module claims a request by path
 * and URL, then handles headers, body chunks and the body's end through a Websvc, and is told when
 * the connection drops.
 */
using System;

namespace TcpLib
{
    public abstract class WebModule : ICloneable
    {
        public abstract bool isforme(string pathonly, string url);
        public abstract void data_in(byte[] inbf, int inlen);
        public abstract bool do_headers(Websvc w);
        public abstract bool do_body(Websvc w, byte[] inbf, int len);
        public abstract bool do_body_end(Websvc w);
        public abstract string myname();
        public abstract void dropconnection(Websvc w);

        protected WebModule()
        {
        }

        /// <summary>
        /// Any subclass that gets cloned must override this, since the base always throws.
        /// </summary>
        public virtual Object Clone()
        {
            throw new System.Exception("Derived clases must override Clone method.");
        }
    }
}
