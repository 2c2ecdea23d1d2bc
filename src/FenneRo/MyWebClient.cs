/*
 * Sends one form POST through WebLib.web_post with a timeout argument of 10, logs the outcome
 * through clib.imsg, and returns the response text or throws on failure; disposal releases
 * nothing.
 */
using System;
using System.Collections.Specialized;

using Ionic.Zip;


namespace FenneRo {
   /// <summary>
   /// Posts form values to a web page and returns the response text.
   /// </summary>
   public class MyWebClient : IDisposable
   {
      public MyWebClient()
      {
      }

      public string UploadValues(string url, NameValueCollection nv, bool forcessl)
      {
         String response;
         // A null return is treated as failure; response is then the text that gets logged and put
         // into the exception.
         string s = WebLib.web_post(url, nv, 10, out response, forcessl);

         if (s == null)
         {
            clib.imsg("MyWebClient: post failed {0}", response);
            throw new ArgumentException("UploadValues failed", response);
         }

         clib.imsg("MyWebClient: Response from uploadvalues " + s);

         return s;
      }

   #region IDisposable Members

      public void Dispose(){
         Dispose(true);
         GC.SuppressFinalize(this);
      }


      /// <summary>
      /// Holds no resources, so subclasses override this to release their own.
      /// </summary>
      protected virtual void Dispose(bool disposing) {
      }


   #endregion

   }
}
