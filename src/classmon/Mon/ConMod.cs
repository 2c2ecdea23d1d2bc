using System.Collections.Generic;
using FenneRo;

namespace classmon.Mon
{
    /// <summary>
    /// Connection events, raised on the back end's threads and taken by the GUI in its tick.
    /// </summary>
    public static class ConMod
    {
        static Queue<KeyValuePair<ConState, string>> events = new Queue<KeyValuePair<ConState, string>>();

        public static void anevent(ConState state, string text)
        {
            clib.imsg("CONMOD: {0} {1}", state, text);
            lock (events)
                events.Enqueue(new KeyValuePair<ConState, string>(state, text));
        }

        /// <summary>
        /// The oldest event not yet taken; false when there is none.
        /// </summary>
        public static bool next_event(out ConState state, out string text)
        {
            lock (events)
            {
                state = ConState.info;
                text = null;
                if (events.Count == 0) return false;
                var e = events.Dequeue();
                state = e.Key;
                text = e.Value;
                return true;
            }
        }
    }
}
