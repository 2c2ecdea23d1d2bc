using FenneRo;

namespace classmon.Mon
{
    /// <summary>
    /// The current server as seen by the pages and the chat.
    /// </summary>
    public static class Local
    {
        public static string server_url()
        {
            Server s = MonClient.cur_server;
            return "http://" + (s == null ? "" : s.host());
        }

        /// <summary>
        /// Sends a chat message to the current server: to is "*" for the class, else the teacher.
        /// </summary>
        public static void dis_send(string to, string msg)
        {
            MonClient.send_cmd("dis_send", "to=" + clib.url_encode(to) + "&msg=" + clib.url_encode(msg));
            Misc.discussion_refresh = true;
        }
    }
}
