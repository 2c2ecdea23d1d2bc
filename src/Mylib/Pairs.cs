/*
 * Wraps a string dictionary whose keys compare case-insensitively, so "Key" and "KEY" are one
 * entry, and adds position-based reading and a lookup that returns null when the key is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mylib
{
    [Serializable]
    public class Pairs
    {

        private Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Pairs()
        {
        }

        public void clear()
        {
            this.d.Clear();
        }

        public bool TryGetValue(string a, out string b)
        {
            return this.d.TryGetValue(a, out b);
        }

        public void Remove(string a)
        {
            this.d.Remove(a);
        }

        public void Add(string a, string b)
        {
            this.d.Add(a, b);
        }

        public int Count()
        {
            return Enumerable.Count(d);
        }
        /// <summary>
        /// Walks the enumeration from the start on each call, counting up to i; an i that is
        /// negative or not below Count() yields two empty strings.
        /// </summary>
        public void get(int i, out string a, out string b)
        {
            int c = 0;
            foreach (KeyValuePair<string, string> kvp in this.d)
            {
                if (i == c)
                {
                    a = kvp.Key; b = kvp.Value;
                    return;
                }
                c++;
            }
            a = b = "";

        }

        /// <summary>
        /// A missing key leaves b at null, which is returned.
        /// </summary>
        public string find(string a)
        {
            string b;
            this.TryGetValue(a, out b);
            return b;
        }

    }



}
