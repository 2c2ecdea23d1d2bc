#region Imports

using System;
using System.Net;

#endregion

namespace FenneRo
{
    // implements a timeout version of webget
    public class WebDownload : WebClient
    {
        /// <summary>
        /// Time in milliseconds
        /// </summary>
        private int _timeout;

        /// <summary>
        /// Default of 60000 ms is 60 seconds.
        /// </summary>
        public WebDownload()
        {
            this._timeout = 60000;
        }

        public WebDownload(int timeout)
        {
            this._timeout = timeout;
        }

        public int Timeout
        {
            get
            {
                return this._timeout;
            }
            set
            {
                this._timeout = value;
            }
        }

        /// <summary>
        /// Every request from this client goes out as HTTP/1.0 with the current Timeout, so a
        /// change to Timeout applies from the next request on.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address) as HttpWebRequest;
            result.ProtocolVersion = HttpVersion.Version10;
            result.Timeout = this._timeout;
            return result; 
        }

    }
}
